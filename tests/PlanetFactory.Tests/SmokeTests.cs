using Xunit;

namespace ZenleVia.PlanetFactory.Tests
{
    public class SmokeTests : GameTest
    {
        [Fact]
        public void HostTwice1() { Assert.NotNull(BootAndHost()); Assert.Empty(Errors); }
        [Fact]
        public void HostTwice2() { Assert.NotNull(BootAndHost()); Assert.Empty(Errors); }
    }
}
