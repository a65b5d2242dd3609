namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Marks content that conveyors can connect to.
    /// </summary>
    public interface IConveyorConnectable
    {
    }
}
