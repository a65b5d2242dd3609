namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Component on the player object that NetworkPlayer initializes once the player's planet is
    /// known.
    /// </summary>
    public interface INetworkPlayerComponent
    {
        void Initialize();
    }
}
