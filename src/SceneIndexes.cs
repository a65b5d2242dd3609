namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Build indexes of the scenes; the boot scene is loaded first.
    /// </summary>
    public enum SceneIndexes
    {
        Boot = 0,
        Game = 1,
    }
}
