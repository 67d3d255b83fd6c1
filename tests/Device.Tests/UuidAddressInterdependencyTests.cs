/*
 * Checks that the controller keeps a one-to-one mapping between unit UUIDs and addresses. Each
 * test changes it through Update and queries it in both directions.
 */
using System.Collections.Generic;
using Solnerel.Device;
using Utilities.Device;
using Xunit;

namespace Device.Tests
{
    public class UuidAddressInterdependencyTests
    {
        [Fact]
        public void ANewAddressForAUnitReplacesItsFormerOneAndReportsIt()
        {
            var controller = new UuidAddressInterdependencyController();
            var changes = new List<UuidAddressInterdependencyChangedEventArgs>();
            // The handler records every InterdependencyChanged event in order.
            controller.InterdependencyChanged += (sender, e) => changes.Add(e);

            controller.Update("tx-1", IPAddressEx.Parse("10.0.0.1"));
            // Repeating the same address for a unit raises no event, so three updates give two
            // events.
            controller.Update("tx-1", IPAddressEx.Parse("10.0.0.1"));
            controller.Update("tx-1", IPAddressEx.Parse("10.0.0.2"));

            Assert.Equal(2, changes.Count);
            Assert.Equal(IPAddressEx.Parse("10.0.0.1"), changes[1].DiscardedAddress);
            Assert.True(controller.TryGetAddress("tx-1", out var address));
            Assert.Equal(IPAddressEx.Parse("10.0.0.2"), address);
            // The replaced address no longer resolves to any unit.
            Assert.False(controller.TryGetUUID(IPAddressEx.Parse("10.0.0.1"), out _));
        }

        [Fact]
        public void AnAddressTakenByAnotherUnitLeavesTheFormerUnitWithout()
        {
            var controller = new UuidAddressInterdependencyController();
            controller.Update("tx-1", IPAddressEx.Parse("10.0.0.1"));

            // Moving an address to tx-2 removes tx-1's entry instead of leaving two units on one
            // address.
            controller.Update("tx-2", IPAddressEx.Parse("10.0.0.1"));

            Assert.False(controller.TryGetAddress("tx-1", out _));
            Assert.True(controller.TryGetUUID(IPAddressEx.Parse("10.0.0.1"), out var uuid));
            Assert.Equal("tx-2", uuid);
        }
    }
}
