/*
 * Checks stacking, per-stack lookup and withdrawal on the host player's PlayerResources, then that
 * withdrawal is refused with a logged error once the network is shut down.
 */
using Unity.Netcode;
using Xunit;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>Job 15: the local player's PlayerResources on the host.</summary>
    public class InventoryTests : GameTest
    {
        [Fact]
        public void ResourcesStackToTheItemStackSizeAndWithdrawOnlyOnTheServer()
        {
            var resources = BootAndHost().PlayerResources;
            ItemID rocket = ItemDatabase.Instance.GetItemByName("rocket").ItemID; // stacks of 10

            Assert.True(resources.AddResource(rocket, 6, out int remainder));
            Assert.Equal(0, remainder);
            // 6 + 18: four rockets fill the first stack to 10, ten make a second stack, and the
            // remaining 4 are returned as unadded.
            Assert.False(resources.AddResource(rocket, 18, out remainder)); // tops up to 10, one new stack of 10
            Assert.Equal(4, remainder);
            Assert.True(resources.HasResource(rocket, 10));
            // HasResource(11) fails although 20 are held, so a single stack has to hold the amount
            // asked for.
            Assert.False(resources.HasResource(rocket, 11));

            Assert.True(resources.TryWithdrawResource(rocket, 10));
            Assert.True(resources.HasResource(rocket, 10)); // the second stack
            Assert.True(resources.TryWithdrawResource(rocket, 10));
            Assert.False(resources.HasResource(rocket, 1));
            Assert.False(resources.TryWithdrawResource(rocket, 1));
            Assert.Empty(Errors);

            Assert.True(resources.AddResource(rocket, 5, out _));
            NetworkManager.Singleton.Shutdown();
            // After Shutdown this object is no longer on a server, so the withdrawal is refused
            // and an error is logged into Errors.
            Assert.False(resources.TryWithdrawResource(rocket, 1));
            Assert.Contains("TryWithdrawResource called on client!", string.Join("\n", Errors));
        }
    }
}
