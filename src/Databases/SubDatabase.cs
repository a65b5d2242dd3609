/*
 * Holds one serialized list of wrapper assets. Entries unwraps each wrapper's Value into a new
 * list on every read, and Database.Initialize merges that list into its lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public abstract class SubDatabase<TValue, TWrapper> : ScriptableObject where TWrapper : DatabaseValueWrapper<TValue>
    {
        [SerializeField] protected List<TWrapper> entries;

        public IReadOnlyList<TValue> Entries => entries.ConvertAll<TValue>(e => e.Value);
    }

    public abstract class DatabaseValueWrapper<TValue> : ScriptableObject
    {
        public abstract TValue Value { get; }
    }
}
