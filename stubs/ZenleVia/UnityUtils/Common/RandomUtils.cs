// Stand-in for ZenleVia.UnityUtils.Common.RandomUtils (maker's Unity utilities): random helpers.
using System.Collections.Generic;
using System.Linq;

namespace ZenleVia.UnityUtils.Common
{
    public static class RandomUtils
    {
        /// <summary>A float in [0, 1) from the given generator.</summary>
        public static float NextFloat(System.Random rng) => (float)rng.NextDouble();

        /// <summary>A random element (UnityEngine.Random); default when the sequence is empty.</summary>
        public static T PickRandom<T>(this IEnumerable<T> source)
        {
            IList<T> list = source as IList<T> ?? source.ToList();
            return list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
