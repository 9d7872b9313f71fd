/*
 * Drives the process-wide InputProvider with simulated key events from TestGame and checks two
 * things: what reaches a controlled entity, and which player events fire. A frame is one
 * Input.Update run inside TestGame.Do. A press is key down, frame, key up, frame, so it captures
 * the calls from exactly two updates. Because the provider is shared, finally blocks restore the
 * controlled entity and the main player index and remove the event handlers.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine.Input;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class InputTests
    {
        /// <summary>The caller's controllable entity: it writes down what the controller asks of it.</summary>
        class Puppet : IControllable
        {
            /// <summary>
            /// Holds the calls in the order they arrive. Press clears it before each key.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// The walk axis is X; with it, the Right key arrives as lateral walking.
            /// </summary>
            public MovementAxis WalkAxis { get { return MovementAxis.X; } }
            public void MoveForward() { Calls.Add("forward"); }
            public void WalkLaterally(Directions d) { Calls.Add("walk " + d); }
            public void NeutralMovement(MovementAxis axis) { Calls.Add("neutral"); }
            public void UseSkill(Buttons buttons) { Calls.Add("skill"); }
            public void JumpBegin() { Calls.Add("jump"); }
            public void JumpRelease() { Calls.Add("release"); }
            public void Dash() { Calls.Add("dash"); }
            public void EnterDoor() { Calls.Add("door"); }
        }

        static InputProvider Input { get { return InputProvider.Instance; } }

        static void Frame()
        {
            TestGame.Do(g => Input.Update());
        }

        /// <summary>
        /// Returns the puppet's own list rather than a snapshot, so each later Press clears what an
        /// earlier call returned.
        /// </summary>
        static List<string> Press(Puppet puppet, string key)
        {
            puppet.Calls.Clear();
            TestGame.Key("down", key);
            Frame();
            TestGame.Key("up", key);
            Frame();
            return puppet.Calls;
        }

        [Fact]
        public void ControllerDrivesItsEntityAndStartLocksOrJoinsPlayers()
        {
            var puppet = new Puppet();
            Input.Controllers[0].ControlledEntity = puppet;
            try
            {
                // Each list holds the key-down frame's calls followed by the key-up frame's calls.
                // Right walks, then goes neutral on release. Every other button sends neutral
                // movement around its action on both frames, and jump adds release on the up
                // frame.
                Assert.Equal(new[] { "walk Right", "neutral" }, Press(puppet, "Right"));
                Assert.Equal(new[] { "neutral", "jump", "neutral", "release" }, Press(puppet, "z"));
                Assert.Equal(new[] { "neutral", "door", "neutral" }, Press(puppet, "Up"));
                Assert.Equal(new[] { "neutral", "dash", "neutral" }, Press(puppet, "c"));
                Assert.Equal(new[] { "neutral", "skill", "neutral" }, Press(puppet, "a"));
            }
            finally
            {
                // Detaches the puppet even if an assertion failed, so later input doesn't drive
                // it.
                Input.Controllers[0].ControlledEntity = null;
            }

            var locked = new List<PlayerIndex>();
            var joined = new List<PlayerIndex>();
            PlayerInputEventHandler onLocked = (s, e) => locked.Add(e.PlayerIndex);
            PlayerInputEventHandler onJoined = (s, e) => joined.Add(e.PlayerIndex);
            Input.PlayerLockedController += onLocked;
            Input.SecondaryPlayerJoined += onJoined;
            try
            {
                // Arms the lock. The next Start press, which is Return on the keyboard, selects
                // the main player, and the locked list shows that this is player One.
                Input.LockControllerOnNextStartPress();
                Assert.False(Input.LockedPlayerIndexHasBeenSelected);
                Press(puppet, "Return");
                Assert.True(Input.LockedPlayerIndexHasBeenSelected);
                Assert.Equal(new[] { PlayerIndex.One }, locked);
                Assert.Empty(joined);

                // Once player Two is main, a Start press from player One counts as a secondary
                // player joining, not as a lock.
                Input.LockMainPlayerIndex(PlayerIndex.Two);
                Press(puppet, "Return");
                Assert.Equal(new[] { PlayerIndex.One }, joined);
            }
            finally
            {
                // Puts player One back as the main index and unsubscribes, so the handlers and the
                // changed index don't outlive the test.
                Input.LockMainPlayerIndex(PlayerIndex.One);
                Input.PlayerLockedController -= onLocked;
                Input.SecondaryPlayerJoined -= onJoined;
            }
        }

        [Fact]
        public void ButtonsAreNewThenHeldThenReleasedAndDirectionsFollowThem()
        {
            // On the first frame after key down, the button is both new and down. The next frame
            // with no change makes it held, not new. New-direction queries then return None, while
            // the plain direction query still returns Left.
            TestGame.Key("down", "Left");
            Frame();
            Assert.True(TestGame.Get(g => Input.IsButtonNew(Buttons.DPadLeft) && Input.IsButtonDown(Buttons.DPadLeft)));
            Assert.Equal(Directions.Left, TestGame.Get(g => Input.GetDirectionInputNew()));
            Assert.True(TestGame.Get(g => Input.GetCurrentInput().ContainsButton(Buttons.DPadLeft)));
            Frame();
            Assert.False(TestGame.Get(g => Input.IsButtonNew(Buttons.DPadLeft)));
            Assert.Equal(Directions.None, TestGame.Get(g => Input.GetDirectionInputNew()));
            Assert.Equal(Directions.Left, TestGame.Get(g => Input.GetDirectionInput()));

            // Keypad 8 and 6 drive the right stick. Together they give UpRight as an eight-way
            // direction, while the four-way right-stick query reports Up.
            TestGame.Key("down", "KP_8");
            TestGame.Key("down", "KP_6");
            Frame();
            Assert.Equal(EightWayDirections.UpRight, TestGame.Get(g => Input.GetRightStickEightWayDirections()));
            Assert.Equal(Directions.Up, TestGame.Get(g => Input.GetDirectionInputRightStick()));
            TestGame.Key("up", "KP_8");
            TestGame.Key("up", "KP_6");
            TestGame.Key("up", "Left");
            Frame();
            // Released is true only on the first frame after key up; one frame later it is false
            // again.
            Assert.True(TestGame.Get(g => Input.IsButtonReleased(Buttons.DPadLeft) && !Input.IsButtonDown(Buttons.DPadLeft)));
            Assert.Equal(EightWayDirections.None, TestGame.Get(g => Input.GetRightStickEightWayDirections()));
            Frame();
            Assert.False(TestGame.Get(g => Input.IsButtonReleased(Buttons.DPadLeft)));
            // Every key pressed in this test has been released, so all buttons read neutral.
            Assert.True(TestGame.Get(g => Input.AllButtonsNeutral));
        }
    }
}
