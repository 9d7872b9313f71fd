/*
 * Draws a menu window as a filled backdrop inside a tile border, using one border set and backdrop
 * color when Active and the other pair when not. SetDimensions must run before drawing. It builds
 * both border sets, converts the tile rectangle to screen pixels, and insets the backdrop by four
 * pixels on each side.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using TelraNix.Engine;

namespace TelraNix.Engine.Menus
{
    /// <summary>
    /// A rectangular container to hold other controls
    /// </summary>
    public class Window : Control
    {
        #region Instance variables
        private List<Sprite> _borderSpritesActive = new List<Sprite>();
        private List<Sprite> _borderSpritesInactive = new List<Sprite>();
        private Rectangle screenArea;
        public Color BackgroundColorActive = Color.DarkBlue;
        public Color BackgroundColorInactive = Color.Black;
        public bool Active;
        #endregion

        #region Properties
        /// <summary>
        /// Chosen on every draw, so toggling Active switches the color without rebuilding anything.
        /// </summary>
        private Color BackgroundColor
        {
            get
            {
                if (!Active)
                    return BackgroundColorInactive;
                return BackgroundColorActive;
            }
        }
        Rectangle _innerScreenArea;
        #endregion

        #region Public Members
        public void SetDimensions(Rectangle sizeInTiles, Color activeColor, Color inactiveColor, int horizontalLineInterval)
        {
            GraphicsProvider.BuildWindowTiles(this._borderSpritesActive, sizeInTiles, activeColor, horizontalLineInterval);
            GraphicsProvider.BuildWindowTiles(this._borderSpritesInactive, sizeInTiles, inactiveColor, horizontalLineInterval);
            this.screenArea = new Rectangle(sizeInTiles.X * Constants.TileSize, sizeInTiles.Y * Constants.TileSize, sizeInTiles.Width * Constants.TileSize, sizeInTiles.Height * Constants.TileSize);
            // For example, a window 10 tiles wide spans 10 × TileSize pixels, and its backdrop
            // starts 4 pixels in and is 8 pixels narrower, leaving room for the border.
            this._innerScreenArea = new Rectangle(
                this.screenArea.X + 4,
                this.screenArea.Y + 4,
                this.screenArea.Width - (4 * 2),
                this.screenArea.Height - (4 * 2));
            base.SetDimensions(sizeInTiles);
        }
        public void SetDimensions(Rectangle sizeInTiles, Color activeColor, Color inactiveColor)
        {
            // Passes -1 as the line interval to BuildWindowTiles.
            this.SetDimensions(sizeInTiles, activeColor, inactiveColor, -1);
        }

        public override void Draw(GameTime gameTime)
        {
            // The base draws first, then the backdrop, then the border set for the current state.
            base.Draw(gameTime);
            GraphicsProvider.DrawSolidRectangle(_innerScreenArea, this.BackgroundColor, SpriteLayers.UIBackdrop);
            if (this.Active)
            {
                if (this._borderSpritesActive != null)
                    foreach (Sprite s in this._borderSpritesActive)
                        s.Draw();
            }
            else
            {
                if (this._borderSpritesInactive != null)
                    foreach (Sprite s in this._borderSpritesInactive)
                        s.Draw();
            }
        }
        #endregion
    }
}
