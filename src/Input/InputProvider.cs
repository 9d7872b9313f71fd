/*
 * Reads all four game pads once per frame, plus the keyboard for player one, and folds each
 * player's input into a bit mask built from Buttons flag values. Update keeps the previous mask
 * beside the current one, so presses, holds and releases are found by bitwise comparison. Most
 * queries act on a single locked player, chosen either directly or by the first new Start press
 * after LockControllerOnNextStartPress. Update also counts down per-player rumble timers and
 * raises events when a player locks the controller or a second player presses Start.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace TelraNix.Engine.Input
{
    public class InputProvider
    {
        /// <summary>
        /// Created lazily on first access; Control reads input through this instance.
        /// </summary>
        public static InputProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InputProvider();
                }
                return _instance;
            }
        }
        public GamePadController[] Controllers { get; private set; }
        /// <summary>
        /// Before any lock, LockedPlayerIndex holds its default value, PlayerIndex.One, so this
        /// returns the first controller.
        /// </summary>
        public GamePadController LockedPlayerController
        {
            get
            {
                return Controllers[(int)LockedPlayerIndex];
            }
        }
        public InputProvider()
        {
            Controllers = new[]
            {
                new GamePadController(PlayerIndex.One, this),
                new GamePadController(PlayerIndex.Two, this),
                new GamePadController(PlayerIndex.Three, this),
                new GamePadController(PlayerIndex.Four, this)
            };
        }
        public PlayerIndex LockedPlayerIndex { get; private set; }
        public bool LockedPlayerIndexHasBeenSelected { get; private set; }
        private static InputProvider _instance;
        /// <summary>
        /// Per-player masks indexed by PlayerIndex. _lastStates holds the mask from the previous
        /// Update, which lets the code find new presses and releases.
        /// </summary>
        private readonly int[] _lastStates = new int[4];
        private readonly int[] _currentStates = new int[4];
        private readonly int[] _rumbleTimers = new int[4];
        private bool _lockControllerOnNextStartPress;
        public void LockControllerOnNextStartPress()
        {
            LockedPlayerIndexHasBeenSelected = false;
            _lockControllerOnNextStartPress = true;
        }
        /// <summary>
        /// Only the selected flag is cleared. LockedPlayerIndex keeps its value, so single-argument
        /// queries still read that player.
        /// </summary>
        public void UnlockController()
        {
            LockedPlayerIndexHasBeenSelected = false;
        }
        public event PlayerInputEventHandler PlayerLockedController;
        public event PlayerInputEventHandler SecondaryPlayerJoined;
        public void StopVibration()
        {
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                _rumbleTimers[(int)i] = 0;
                GamePad.SetVibration(i, 0, 0);
            }
        }
        public void Rumble(PlayerIndex index)
        {
            // A value of 6 gives five frames of vibration: Update pre-decrements the timer to 5,
            // 4, 3, 2 and 1, all above zero, and turns vibration off when it reaches 0.
            _rumbleTimers[(int)index] = 6;
        }

        /// <summary>
        /// Turns the left stick into one D-pad bit when one axis is larger than the other and
        /// beyond 0.35. For example, (0.5, -0.2) gives DPadRight, (0.3, 0.1) gives 0, and a tie
        /// such as (0.4, 0.4) gives 0. Positive Y maps to up.
        /// </summary>
        private static int GetThumbstickDirection(Vector2 direction)
        {
            var x = Math.Abs(direction.X);
            var y = Math.Abs(direction.Y);
            if (x > y && x > 0.35f)
            {
                return direction.X > 0 ? (int)Buttons.DPadRight : (int)Buttons.DPadLeft;
            }
            if (x < y && y > 0.35f)
            {
                return direction.Y > 0 ? (int)Buttons.DPadUp : (int)Buttons.DPadDown;
            }
            return 0;
        }

        private int GetCurrentState(PlayerIndex index)
        {
            var gamePadState = GamePad.GetState(index);
            // Only player one also reads the keyboard; other players get an empty keyboard state,
            // so only their pad counts.
            var keyboardState = index == PlayerIndex.One ? Keyboard.GetState() : new KeyboardState();
            var states = 0;
            // The stick and D-pad results are ORed into the same bits, so either one sets a
            // direction.
            states |= GetThumbstickDirection(gamePadState.ThumbSticks.Left);
            if (keyboardState.IsKeyDown(Keys.Down) || gamePadState.IsButtonDown(Buttons.DPadDown))
            {
                states |= (int)Buttons.DPadDown;
            }
            if (keyboardState.IsKeyDown(Keys.Up) || gamePadState.IsButtonDown(Buttons.DPadUp))
            {
                states |= (int)Buttons.DPadUp;
            }
            if (keyboardState.IsKeyDown(Keys.Left) || gamePadState.IsButtonDown(Buttons.DPadLeft))
            {
                states |= (int)Buttons.DPadLeft;
            }
            if (keyboardState.IsKeyDown(Keys.Right) || gamePadState.IsButtonDown(Buttons.DPadRight))
            {
                states |= (int)Buttons.DPadRight;
            }
            if (keyboardState.IsKeyDown(Keys.NumPad8) || gamePadState.IsButtonDown(Buttons.RightThumbstickUp))
            {
                states |= (int)Buttons.RightThumbstickUp;
            }
            if (keyboardState.IsKeyDown(Keys.NumPad2) || gamePadState.IsButtonDown(Buttons.RightThumbstickDown))
            {
                states |= (int)Buttons.RightThumbstickDown;
            }
            if (keyboardState.IsKeyDown(Keys.NumPad4) || gamePadState.IsButtonDown(Buttons.RightThumbstickLeft))
            {
                states |= (int)Buttons.RightThumbstickLeft;
            }
            if (keyboardState.IsKeyDown(Keys.NumPad6) || gamePadState.IsButtonDown(Buttons.RightThumbstickRight))
            {
                states |= (int)Buttons.RightThumbstickRight;
            }
            // Keys are mapped onto pad buttons, so code that tests Buttons works the same for
            // keyboard and pad.
            if (keyboardState.IsKeyDown(Keys.Z) || gamePadState.IsButtonDown(Buttons.A))
            {
                states |= (int)Buttons.A;
            }
            if (keyboardState.IsKeyDown(Keys.X) || gamePadState.IsButtonDown(Buttons.B))
            {
                states |= (int)Buttons.B;
            }
            if (keyboardState.IsKeyDown(Keys.A) || gamePadState.IsButtonDown(Buttons.X))
            {
                states |= (int)Buttons.X;
            }
            if (keyboardState.IsKeyDown(Keys.S) || gamePadState.IsButtonDown(Buttons.Y))
            {
                states |= (int)Buttons.Y;
            }
            if (keyboardState.IsKeyDown(Keys.C) || gamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                states |= (int)Buttons.RightTrigger;
            }
            if (keyboardState.IsKeyDown(Keys.D) || gamePadState.IsButtonDown(Buttons.LeftTrigger))
            {
                states |= (int)Buttons.LeftTrigger;
            }
            if (keyboardState.IsKeyDown(Keys.Enter) || gamePadState.IsButtonDown(Buttons.Start))
            {
                states |= (int)Buttons.Start;
            }
            if (keyboardState.IsKeyDown(Keys.F1) || gamePadState.IsButtonDown(Buttons.LeftStick))
            {
                states |= (int)Buttons.LeftStick;
            }
            if (keyboardState.IsKeyDown(Keys.F2) || gamePadState.IsButtonDown(Buttons.RightStick))
            {
                states |= (int)Buttons.RightStick;
            }
            if (keyboardState.IsKeyDown(Keys.F9) || gamePadState.IsButtonDown(Buttons.LeftShoulder))
            {
                states |= (int)Buttons.LeftShoulder;
            }
            if (keyboardState.IsKeyDown(Keys.F10) || gamePadState.IsButtonDown(Buttons.RightShoulder))
            {
                states |= (int)Buttons.RightShoulder;
            }
            if (keyboardState.IsKeyDown(Keys.F12) || gamePadState.IsButtonDown(Buttons.Back))
            {
                states |= (int)Buttons.Back;
            }
            return states;
        }

        public bool AllButtonsNeutral
        {
            get
            {
                // True when the locked player holds no mapped input this frame.
                return _currentStates[(int)LockedPlayerIndex] == 0;
            }
        }

        /// <summary>
        /// Call this once per frame before any query, because it moves current states into last
        /// states. A second call in the same frame would make every held button look not new.
        /// </summary>
        public void Update()
        {
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                // An idle timer drops to -1, is reset to 0, and has its vibration set to zero on
                // each frame.
                if (--_rumbleTimers[(int)i] > 0)
                {
                    GamePad.SetVibration(i, 0.5f, 0.65f);
                }
                else
                {
                    GamePad.SetVibration(i, 0, 0);
                    _rumbleTimers[(int)i] = 0;
                }
                _lastStates[(int)i] = _currentStates[(int)i];
                _currentStates[(int)i] = GetCurrentState(i);

                // Players are checked in order from One to Four. A pending lock goes to the first
                // player found with a new Start press. The lock clears the pending flag, so later
                // players pressing Start in the same frame raise SecondaryPlayerJoined instead.
                // Both events pass a null sender.
                if (IsButtonNew(Buttons.Start, i))
                {
                    if (_lockControllerOnNextStartPress)
                    {
                        LockMainPlayerIndex(i);
                    }
                    else if (i != LockedPlayerIndex && SecondaryPlayerJoined != null)
                    {
                        SecondaryPlayerJoined(null, new PlayerInputEventArgs(i));
                    }
                }
                // This runs after the new mask for this player has been stored.
                Controllers[(int)i].Update();
            }
        }
        public Buttons GetCurrentInput()
        {
            return (Buttons)_currentStates[(int)LockedPlayerIndex];
        }
        public void LockMainPlayerIndex(PlayerIndex index)
        {
            LockedPlayerIndex = index;
            LockedPlayerIndexHasBeenSelected = true;
            _lockControllerOnNextStartPress = false;
            if (PlayerLockedController != null)
            {
                PlayerLockedController(null, new PlayerInputEventArgs(index));
            }
        }
        /// <summary>
        /// Directions are checked in a fixed order, so if Up and Left are newly pressed together,
        /// only Up is returned; the three other four-way methods use the same order.
        /// </summary>
        public Directions GetDirectionInputNew()
        {
            if (IsButtonNew(Buttons.DPadUp))
            {
                return Directions.Up;
            }
            if (IsButtonNew(Buttons.DPadDown))
            {
                return Directions.Down;
            }
            if (IsButtonNew(Buttons.DPadLeft))
            {
                return Directions.Left;
            }
            if (IsButtonNew(Buttons.DPadRight))
            {
                return Directions.Right;
            }
            return Directions.None;
        }

        public Directions GetDirectionInput()
        {
            if (IsButtonDown(Buttons.DPadUp))
            {
                return Directions.Up;
            }
            if (IsButtonDown(Buttons.DPadDown))
            {
                return Directions.Down;
            }
            if (IsButtonDown(Buttons.DPadLeft))
            {
                return Directions.Left;
            }
            if (IsButtonDown(Buttons.DPadRight))
            {
                return Directions.Right;
            }
            return Directions.None;
        }
        public Directions GetDirectionInputRightStick()
        {
            if (IsButtonDown(Buttons.RightThumbstickUp))
            {
                return Directions.Up;
            }
            if (IsButtonDown(Buttons.RightThumbstickDown))
            {
                return Directions.Down;
            }
            if (IsButtonDown(Buttons.RightThumbstickLeft))
            {
                return Directions.Left;
            }
            if (IsButtonDown(Buttons.RightThumbstickRight))
            {
                return Directions.Right;
            }
            return Directions.None;
        }
        public Directions GetDirectionInputRightStickNew()
        {
            if (IsButtonNew(Buttons.RightThumbstickUp))
            {
                return Directions.Up;
            }
            if (IsButtonNew(Buttons.RightThumbstickDown))
            {
                return Directions.Down;
            }
            if (IsButtonNew(Buttons.RightThumbstickLeft))
            {
                return Directions.Left;
            }
            if (IsButtonNew(Buttons.RightThumbstickRight))
            {
                return Directions.Right;
            }
            return Directions.None;
        }
        /// <summary>
        /// Vertical bits come first and pair with a horizontal bit. Right is checked before Left,
        /// so Up plus Left plus Right gives UpRight.
        /// </summary>
        public EightWayDirections GetRightStickEightWayDirections()
        {
            if (IsButtonDown(Buttons.RightThumbstickUp))
            {
                if (IsButtonDown(Buttons.RightThumbstickRight))
                {
                    return EightWayDirections.UpRight;
                }
                if (IsButtonDown(Buttons.RightThumbstickLeft))
                {
                    return EightWayDirections.UpLeft;
                }
                return EightWayDirections.Up;
            }

            if (IsButtonDown(Buttons.RightThumbstickDown))
            {
                if (IsButtonDown(Buttons.RightThumbstickRight))
                {
                    return EightWayDirections.DownRight;
                }
                if (IsButtonDown(Buttons.RightThumbstickLeft))
                {
                    return EightWayDirections.DownLeft;
                }
                return EightWayDirections.Down;
            }

            if (IsButtonDown(Buttons.RightThumbstickLeft))
            {
                return EightWayDirections.Left;
            }

            if (IsButtonDown(Buttons.RightThumbstickRight))
            {
                return EightWayDirections.Right;
            }

            return EightWayDirections.None;
        }
        public bool IsButtonNew(Buttons b, PlayerIndex index)
        {
            // current & (current ^ last) keeps the bits set now but not set last frame: current
            // 0b101 with last 0b100 gives 0b001.
            var newStates = _currentStates[(int)index] & (_currentStates[(int)index] ^ _lastStates[(int)index]);
            return (newStates & (int)b) != 0;
        }
        public bool IsButtonDown(Buttons b, PlayerIndex index)
        {
            return (_currentStates[(int)index] & (int)b) != 0;
        }
        public bool IsButtonNew(Buttons b)
        {
            return IsButtonNew(b, LockedPlayerIndex);
        }
        public bool IsButtonDown(Buttons b)
        {
            return IsButtonDown(b, LockedPlayerIndex);
        }
        public bool IsButtonReleased(Buttons b)
        {
            return IsButtonReleased(b, LockedPlayerIndex);
        }
        public bool IsButtonReleased(Buttons b, PlayerIndex index)
        {
            // last & (current ^ last) keeps the bits set last frame but not set now: last 0b110
            // with current 0b010 gives 0b100.
            var releasedStates = _lastStates[(int)index] & (_currentStates[(int)index] ^ _lastStates[(int)index]);
            return (releasedStates & (int)b) != 0;
        }
    }
}
