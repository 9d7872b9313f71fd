/*
 * Shows a text message over a framed child window for a set number of frames, then hides itself.
 * Show sets the text and the frame count, and Update counts the frames down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Engine.Menus
{
    public class ModalPopup : Control
    {
        Window _window;
        private int _lifeTimer;
        TextSprite _textSprite;

        public override void Initialize()
        {
            _window = new Window();
            _window.SetDimensions(new Rectangle(8, 5, 8, 3), Color.White, Color.DarkGray);
            _window.Active = true;
            AddChildControl(_window);
            _textSprite = GraphicsProvider.CreateTextSprite(true);
            base.Initialize();
        }
        public void Show(string text, int frames)
        {
            Visible = true;
            _lifeTimer = frames;
            _textSprite.Text = text;
            _textSprite.Center(12);
        }
        public void Hide()
        {
            _lifeTimer = 0;
        }
        public override void Update(GameTime gameTime)
        {
            // Show(text, 3) keeps the popup visible through three updates, and the fourth update
            // takes the timer below zero and hides it. Hide sets the timer to 0, so the next
            // update hides the popup.
            if (--_lifeTimer < 0)
            {
                Visible = false;
                _lifeTimer = 0;
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // The text is drawn before base.Draw draws the child window, and this happens whether
            // or not the control is enabled.
            _textSprite.Draw();
            base.Draw(gameTime);
        }
    }

}
