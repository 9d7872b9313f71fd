/*
 * A shadowed text label that Show centres and makes visible for a fixed number of updates. Update
 * hides it when the countdown ends, unless ShowForever keeps it up. Draw renders it after the base
 * control.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TelraNix.Engine.Menus
{
    public class ToolTip : Control
    {
        int _visibleTimer;
        int VisibleTime = 60;
        TextSprite _textSprite;
        public bool ShowForever;

        public ToolTip()
        {
            this._textSprite = this.GraphicsProvider.CreateTextSprite(false);
            this._textSprite.Shadowed = true;
        }

        /// <summary>
        /// Calling Show again replaces the text and restarts the full 60 update countdown.
        /// </summary>
        public void Show(string text)
        {
            _textSprite.IsVisible = true;
            _textSprite.Text = text;
            _textSprite.Center(2);
            this._visibleTimer = VisibleTime;
        }

        /// <summary>
        /// Only zeroes the countdown; the text disappears on the next Update, when the timer drops
        /// below zero, and stays visible while ShowForever is true.
        /// </summary>
        public void Hide()
        {
            this._visibleTimer = 0;
        }

        public override void Update(GameTime gameTime)
        {
            if (!this.ShowForever)
            {
                // After Show sets 60, the first 60 updates bring the timer down to 0 and the 61st
                // takes it to -1, which hides the text.
                if (--this._visibleTimer < 0)
                {
                    this._visibleTimer = 0;
                    this._textSprite.IsVisible = false;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            this._textSprite.Draw();
        }

    }
}
