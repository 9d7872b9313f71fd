using Xunit;

namespace TelraNix.Engine.Tests
{
    public class PowerTests
    {
        [Fact]
        public void RelayThatDisablesRemoteControlKeepsItsCircuitUpWhenAnotherDisconnects()
        {
            var circuit = new Circuit(1);
            var local = new Relay();
            var remote = new Relay();
            circuit.AddRelay(local);
            circuit.AddRelay(remote);
            remote.DisableRemoteControl = true;

            remote.SetStateLocally(ConnectionStates.ConnectedFloating);
            Assert.True(local.HasPower);

            local.SetStateLocally(ConnectionStates.DisconnectedFloating);
            Assert.True(remote.HasPower);
        }
    }
}
