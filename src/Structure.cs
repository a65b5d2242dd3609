/*
 * Tile-content base whose empty virtual Awake and Update let subclasses override them and call
 * base.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class Structure : NetworkTileContentBase, IStructure
    {
        protected virtual void Awake()
        {
        }

        protected virtual void Update()
        {
        }
    }
}
