using System;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Flags, so an item can be in several categories and structures accept any overlap.
    /// </summary>
    [Flags]
    public enum ItemCategories
    {
        None = 0,
        Resource = 1 << 0,
        Product = 1 << 1,
        Fuel = 1 << 2,
        Weapon = 1 << 3,
    }
}
