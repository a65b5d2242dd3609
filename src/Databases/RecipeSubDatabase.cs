/*
 * Asset type that groups RecipeDefinition assets for RecipeDatabase, which lists them through
 * addressable references; it adds no members.
 */
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "RecipeSubDatabase", menuName = "PlanetFactory/Databases/Recipes/RecipeSubDatabase")]
    public class RecipeSubDatabase : 
        SubDatabase<Recipe, RecipeDefinition>
    {
        
    }
}
