/*
 * Tests how power spreads between relays. Relays are grouped either through a PowerPlant by group
 * ID or directly in a Circuit. One relay's local state either carries to the others in its group
 * or is held back by disconnection from the plant, by locks, or by a relay that disables remote
 * control. The first test also renders powered actors to check that decals take their group's
 * colour.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class PowerTests
    {
        /// <summary>The caller's powered actor: a switch with a decal in its group's colour.</summary>
        class Switch : PoweredActor
        {
            /// <summary>
            /// A non-moving actor with a sprite and a decal; the decal is what shows the group
            /// colour when drawn.
            /// </summary>
            public Switch(int groupID) : base(BodyTypes.NonMoving, groupID)
            {
                Sprite = GraphicsProvider.CreateSprite(new TileIndex(2, 2));
                SetDecal(GraphicsProvider.CreateSprite(new TileIndex(3, 3)));
            }
        }

        [Fact]
        public void RelaysOfAGroupPowerTogetherAndDropTogetherAndDecalsShowTheGroupColour()
        {
            TestGame.Do(g =>
            {
                var plant = new PowerPlant(3);
                var first = new Switch(1);
                var second = new Switch(1);
                var other = new Switch(2);
                foreach (var s in new[] { first, second, other })
                    plant.ConnectRelay(s.Relay, s.GroupID);

                // Connecting one relay in group 1 powers every relay in group 1 but none in group
                // 2. Disconnecting any one of them drops power for the whole group.
                first.Relay.SetStateLocally(ConnectionStates.ConnectedFloating);
                Assert.True(second.Relay.HasPower);
                Assert.False(other.Relay.HasPower);
                second.Relay.SetStateLocally(ConnectionStates.DisconnectedFloating);
                Assert.False(first.Relay.HasPower);
                Assert.False(second.Relay.HasPower);
                // Once first is detached from group 1 at the plant, its state no longer reaches
                // second.
                plant.DisconnectRelay(first.Relay, 1);
                first.Relay.SetStateLocally(ConnectionStates.ConnectedFloating);
                Assert.False(second.Relay.HasPower);

                first.WarpToScreenPosition(40, 40);
                other.WarpToScreenPosition(80, 40);
                var pixels = g.Render(() => { first.Draw(); other.Draw(); });
                // Pixels are read by row times Width plus column. Group 1 draws blue and group 2
                // draws green; a negative group is gray, and any group above the maximum is black.
                Assert.Equal(Color.Blue, pixels[40 * TestGame.Width + 40]);
                Assert.Equal(Color.Green, pixels[40 * TestGame.Width + 80]);
                Assert.Equal(Color.Gray, PoweredActor.GetColorForGroup(-1));
                Assert.Equal(Color.Black, PoweredActor.GetColorForGroup(Constants.GroupIDMax + 1));
            });
        }

        [Fact]
        public void LocksAndDisabledRemoteControlHoldInACircuit()
        {
            var circuit = new Circuit(1);
            var local = new Relay();
            var remote = new Relay();
            var locked = new Relay();
            circuit.AddRelay(local);
            circuit.AddRelay(remote);
            circuit.AddRelay(locked);
            locked.SetStateLocally(ConnectionStates.DisconnectedLocked);

            // A locked relay keeps its state whatever the circuit does.
            local.SetStateLocally(ConnectionStates.ConnectedFloating);
            Assert.True(remote.HasPower);
            Assert.False(locked.HasPower);

            // A disconnected relay that disables remote control keeps the circuit from completing...
            local.SetStateLocally(ConnectionStates.DisconnectedFloating);
            remote.DisableRemoteControl = true;
            local.SetStateLocally(ConnectionStates.ConnectedFloating);
            Assert.False(local.HasPower);
            Assert.False(remote.HasPower);

            // ...and a connected one keeps it from breaking.
            remote.SetStateLocally(ConnectionStates.ConnectedFloating);
            // The disabled remote relay is now connected, so the circuit stays complete when local
            // disconnects.
            Assert.True(local.HasPower);
            local.SetStateLocally(ConnectionStates.DisconnectedFloating);
            Assert.True(remote.HasPower);
        }
    }
}
