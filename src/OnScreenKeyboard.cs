/*
 * Gets one line of text from the on-screen keyboard for a single waiting consumer. ShowKeyboard
 * records the consumer and the prompt text. Each Update then calls GetKeyboardInput, which opens
 * the keyboard while the Guide is hidden. Once the asynchronous call completes, a result that was
 * not discarded and is not null goes to the consumer, and the slot is freed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using TelraNix.Engine.Input;

namespace TelraNix.Engine
{
    public class OnScreenKeyboard : IOnScreenKeyboardService, IGameComponent, IUpdateable
    {
        readonly Game Game;

        private bool _keyboardInputRequested;

        public OnScreenKeyboard(Game game)
        {
            Game = game;
        }

        public void Initialize()
        {
        }

        #region IUpdateable Members

        public bool Enabled
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> EnabledChanged;

        #endregion

        #region IUpdateable Members

        public void Update(GameTime gameTime)
        {
            if (_keyboardInputRequested)
            {
                string text = GetKeyboardInput();

                if (text != null)
                {
                    _currentTextConsumer.SetKeyboardText(text);
                    _currentTextConsumer = null;
                }
            }

            // The consumer slot is released whenever the Guide is not showing, so a discarded
            // input does not block the next ShowKeyboard.
            if (_currentTextConsumer != null && !Guide.IsVisible)
                _currentTextConsumer = null;
        }


        public void ShowKeyboard(string title, string description, string defaultText, IKeyboardTextConsumer textConsumer)
        {
            // Only one consumer at a time; a second call before the slot is freed throws.
            if (_currentTextConsumer != null)
                throw new InvalidOperationException("Another object is currently using the keyboard: " + _currentTextConsumer);

            _currentTextConsumer = textConsumer;
            _keyboardInputRequested = true;

            _title = title;
            _description = description;
            _defaultText = defaultText;
        }

        private string _title;
        private string _description;
        private string _defaultText;
        private IKeyboardTextConsumer _currentTextConsumer;
        private bool useKeyboardResult = false;
        private IAsyncResult KeyboardResult;

        private string GetKeyboardInput()
        {
            /* Short circuit if the user gets impatient: */

            if (InputProvider.Instance.IsButtonDown(Buttons.B))
                useKeyboardResult = false;

            /* Start the keyboard if it isn't up and we haven't done this: */

            if (KeyboardResult == null && !Guide.IsVisible)
            {
                // The keyboard opens only when no call is pending and the Guide is hidden, and the
                // result is marked as wanted. Holding B on any later frame clears that mark, and
                // the text from that session is dropped.
                KeyboardResult = Guide.BeginShowKeyboardInput(InputProvider.Instance.LockedPlayerIndex, _title, _description, _defaultText, null, null);
                useKeyboardResult = true;
            }

            /* If the keyboard is done, return the resulting string (if any): */

            else if (KeyboardResult != null && KeyboardResult.IsCompleted)
            {
                // The request is cleared before the call ends, so Update stops polling even when
                // the result is discarded.
                _keyboardInputRequested = false;
                string result = Guide.EndShowKeyboardInput(KeyboardResult);
                KeyboardResult = null;
                
                if (useKeyboardResult)
                    return result;
            }

            /* Not quite finished - return null to indicate that we want to be called back. */

            return null;
        }

        #endregion

        #region IUpdateable Members

        public int UpdateOrder
        {
            get { return 1; }
        }

        public event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion
    }
}
