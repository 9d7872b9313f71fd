/*
 * A central drawing service that loads tile sheets and fonts once through the game's content
 * service. It then hands out sprites cut from those sheets and draws text, textures and filled
 * rectangles through one shared SpriteBatch. LoadContent must run before any draw or
 * sprite-creation call, because every sheet and font field stays null until then. Positions given
 * in tiles are multiplied by Constants.TileSize. Every draw passes a SpriteLayers depth, so
 * stacking order follows that depth under a depth-sorting batch rather than the order of calls.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Engine
{
    public class GraphicsProvider : IGraphicsService
    {
        public SpriteBatch SpriteBatch { get; private set; }
        /// <summary>
        /// Screen width in pixels; centered text is placed relative to it.
        /// </summary>
        public readonly int WidthInPixels;
        public readonly int HeightInPixels;

        private Texture2D RegionTileSheet;
        private Texture2D GadgetsTileSheet;
        private Texture2D _creatureTileSet;
        private Texture2D _particleSheet;
        private IContentService ContentProvider;
        private SpriteFont VinqueFont;
        private SpriteFont TinyFont;

        public GraphicsProvider(SpriteBatch spriteBatch, int widthInPixels, int heightInPixels)
        {
            WidthInPixels = widthInPixels;
            HeightInPixels = heightInPixels;
            SpriteBatch = spriteBatch;
        }

        public void LoadContent(Game game)
        {
            // Needs an IContentService registered in game.Services; without one, ContentProvider
            // is null and the loads below throw.
            ContentProvider = game.Services.GetService(typeof(IContentService)) as IContentService;

            RegionTileSheet = ContentProvider.Content.Load<Texture2D>("Graphics/RegionTileMap");
            GadgetsTileSheet = ContentProvider.Content.Load<Texture2D>("Graphics/TileMap2");
            _creatureTileSet = ContentProvider.Content.Load<Texture2D>("Graphics/Creatures");
            _particleSheet = ContentProvider.Content.Load<Texture2D>("Graphics/Particles");
            VinqueFont = ContentProvider.Content.Load<SpriteFont>("Vinque");
            TinyFont = ContentProvider.Content.Load<SpriteFont>("TinyFont");
        }

        /// <summary>
        /// Asset names are resolved inside the Graphics folder, so a name X loads "Graphics/X".
        /// </summary>
        public Texture2D LoadTexture(string assetName)
        {
            return ContentProvider.Content.Load<Texture2D>("Graphics/" + assetName);
        }

        public void DrawTexture
            (Texture2D texture, Point position, SpriteLayers layer)
        {
            // Draws at native scale with no tint and no rotation, at the layer's depth.
            SpriteBatch.Draw(texture, position.ToVector2(), null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, layer.ToFloat());
        }

        /// <summary>
        /// Tile (15, 0) of the gadgets sheet, converted to a pixel source rectangle, is the swatch
        /// that DrawSolidRectangle stretches and tints.
        /// </summary>
        private static readonly TileIndex WhiteTileIndex = new TileIndex(15, 0);
        private static readonly Rectangle WhiteTileSourceRect = new Rectangle(WhiteTileIndex.X * Constants.TileSize,
            WhiteTileIndex.Y * Constants.TileSize, Constants.TileSize, Constants.TileSize);

        public void DrawSolidRectangle(Rectangle rect, Color drawColor, SpriteLayers layer)
        {
            // The swatch is stretched over rect and multiplied by drawColor.
            SpriteBatch.Draw(GadgetsTileSheet, rect, WhiteTileSourceRect, drawColor, 0, new Vector2(0, 0), SpriteEffects.None, layer.ToFloat());
        }

        public void DrawString(string text, Point tilePosition)
        {
            // A zero offset places the text two pixels above the top edge of the tile cell.
            DrawString(text, tilePosition, Point.Zero);
        }


        /// <summary>
        /// When centered, screenPosition.X is ignored and X comes from integer halves. Example: a
        /// width of 640 and text 101 pixels wide give X = 320 - 50 = 270.
        /// </summary>
        public void DrawString(string text, Point screenPosition, bool shadowed, Color color, bool centered)
        {
            Vector2 absolutePosition;
            if (centered)
            {
                var width = (int)VinqueFont.MeasureString(text).X;
                absolutePosition = new Vector2(WidthInPixels / 2 - width / 2, screenPosition.Y);
            }
            else
                absolutePosition = screenPosition.ToVector2();

            SpriteBatch.DrawString(VinqueFont, text, absolutePosition, color, 0, Vector2.Zero, 1f, SpriteEffects.None, SpriteLayers.UIText.ToFloat());
            // The shadow is a black copy one pixel down and right on the UITextShadow layer. It is
            // drawn after the text, so only its layer depth can place it behind the text.
            if (shadowed)
            {
                SpriteBatch.DrawString(VinqueFont, text, new Vector2(absolutePosition.X + 1, absolutePosition.Y + 1), Color.Black, 0, Vector2.Zero, 1f, SpriteEffects.None, SpriteLayers.UITextShadow.ToFloat());
            }
        }

        public void DrawString(string text, Point tilePosition, bool shadowed)
        {
            // Tile coordinates become pixels raised by 2; the text is light gray and left-aligned.
            DrawString(text, new Point(tilePosition.X * Constants.TileSize, tilePosition.Y * Constants.TileSize - 2), shadowed, Color.LightGray, false);
        }

        /// <summary>
        /// Maps gamepad buttons to icon tiles on the particle sheet.
        /// </summary>
        private static readonly Dictionary<Buttons, TileIndex> ButtonTiles = new Dictionary<Buttons, TileIndex>()
        {
            {Buttons.A, new TileIndex(7, 3)},
            {Buttons.B, new TileIndex(7, 4)},
            {Buttons.X, new TileIndex(7, 5)},
            {Buttons.Y, new TileIndex(7, 6)},
            {Buttons.LeftStick, new TileIndex(11, 3)},
            {Buttons.RightStick, new TileIndex(11, 4)},
            {Buttons.LeftTrigger, new TileIndex(9, 4)},
            {Buttons.RightTrigger, new TileIndex(9, 3)},
            {Buttons.Back, new TileIndex(9, 5)},
            {Buttons.Start, new TileIndex(9, 6)}
        };

        public Sprite CreateButtonIcon(Buttons button)
        {
            // An unmapped button gets a fixed fallback tile instead of throwing.
            if (ButtonTiles.ContainsKey(button))
                return new Sprite(SpriteBatch, _particleSheet, ButtonTiles[button]);
            return new Sprite(SpriteBatch, _particleSheet, new TileIndex(4, 2)); //Insert Unknown
        }

        public void DrawTinyString(string text, int x, int y, Color color)
        {
            var textPos = new Vector2(x, y);
            SpriteBatch.DrawString(TinyFont, text, textPos, color, 0, Vector2.Zero, 1f, SpriteEffects.None, SpriteLayers.UIText.ToFloat());
        }

        public void DrawString(string text, Point tilePosition, Point offsetInPixels)
        {
            // Uses the same tile-to-pixel conversion and 2-pixel lift as the other overloads, then
            // shifts by offsetInPixels.
            var textPos = new Vector2(tilePosition.X * Constants.TileSize + offsetInPixels.X, tilePosition.Y * Constants.TileSize -2 + offsetInPixels.Y);
            SpriteBatch.DrawString(VinqueFont, text, textPos, Color.LightGray, 0, Vector2.Zero, 1f, SpriteEffects.None, SpriteLayers.UIText.ToFloat());
        }

        public TextSprite CreateTextSprite(bool smallFont)
        {
            // smallFont selects TinyFont; otherwise VinqueFont is used.
            return new TextSprite(this, smallFont ? TinyFont : VinqueFont);
        }

        public Sprite CreateSprite(TileIndex index)
        {
            var sprite = new Sprite(SpriteBatch, GadgetsTileSheet, index);
            // Gadget sprites take their rotation from the tile index and sit on the wall layer.
            sprite.Rotation = index.Rotation;
            sprite.Layer = SpriteLayers.EnvironmentWalls;
            return sprite;
        }

        public Sprite CreateCreatureSprite(TileIndex index)
        {
            var sprite = new Sprite(SpriteBatch, _creatureTileSet, index);
            sprite.Layer = SpriteLayers.Creatures;
            return sprite;
        }

        public Sprite CreateParticle(TileIndex index)
        {
            var sprite = new Sprite(SpriteBatch, _particleSheet, index);
            sprite.Layer = SpriteLayers.Particles;
            return sprite;
        }

        public int TileSetID { get; set; }

        /// <summary>
        /// The region sheet holds TilesPerRegion rows per tile set, so TileSetID shifts the row.
        /// Example: TileSetID 3 with y 1 selects row 7.
        /// </summary>
        public Sprite CreateRegionTile(int x, int y)
        {
            const int TilesPerRegion = 2;
            var tileOffset = TileSetID * TilesPerRegion;
            var index = new TileIndex(x, y + tileOffset);
            var regionTile = new Sprite(SpriteBatch, RegionTileSheet, index);
            regionTile.Layer = SpriteLayers.EnvironmentWalls;
            return regionTile;
        }
        /// <summary>
        /// A new sprite is built on every read of this property.
        /// </summary>
        public Sprite WhiteTile
        {
            get 
            {
                return new Sprite(SpriteBatch, _particleSheet, new TileIndex(0, 0));
            }
        }
        /// <summary>
        /// Frame pieces used by BuildWindowTiles; the three top pieces also draw the interior
        /// divider lines.
        /// </summary>
        private static TileIndex WindowTopLeft = new TileIndex(5, 2);
        private static TileIndex WindowTop = new TileIndex(6, 2);
        private static TileIndex WindowTopRight = new TileIndex(7, 2);
        private static TileIndex WindowBottomLeft = new TileIndex(0, 2);
        private static TileIndex WindowBottom = new TileIndex(3, 1);
        private static TileIndex WindowBottomRight = new TileIndex(1, 2);
        private static TileIndex WindowLeft = new TileIndex(2, 2);
        private static TileIndex WindowRight = new TileIndex(3, 2);

        /// <summary>
        /// Adds frame sprites for a rectangle given in tiles: only corners and edges are created,
        /// and interior cells get no sprite. The countdown starts at 0, so the first row resets it
        /// to horizontalLineInterval. Each time it reaches zero again, that row is drawn with top
        /// pieces as a divider, unless it is the bottom row. A non-positive interval gives no
        /// dividers. Example: Top 0, Bottom 6, interval 3 gives top-style rows 0 and 3, side pieces
        /// on rows 1, 2 and 4, and the bottom on row 5.
        /// </summary>
        public void BuildWindowTiles(List<Sprite> listToCreate, Rectangle areaInTiles, Color drawColor, int horizontalLineInterval)
        {
            int countdownToNextHorizontalLine = 0;
            for (int y = areaInTiles.Top; y < areaInTiles.Bottom; y++)
            {
                if ((--countdownToNextHorizontalLine) <= 0)
                    countdownToNextHorizontalLine = horizontalLineInterval;

                for (int x = areaInTiles.Left; x < areaInTiles.Right; x++)
                {
                    Sprite s = null;
                    if (y == areaInTiles.Top || (y < areaInTiles.Bottom - 1 && countdownToNextHorizontalLine > 0 && countdownToNextHorizontalLine == horizontalLineInterval)) //top + horizontal lines
                    {
                        if (x == areaInTiles.Left)
                            s = new Sprite(SpriteBatch, _particleSheet, WindowTopLeft);
                        else if (x == areaInTiles.Right - 1)
                            s = new Sprite(SpriteBatch, _particleSheet, WindowTopRight);
                        else
                            s = new Sprite(SpriteBatch, _particleSheet, WindowTop);
                    }
                    else if (y == areaInTiles.Bottom - 1) //bottom
                    {
                        if (x == areaInTiles.Left)
                            s = new Sprite(SpriteBatch, _particleSheet, WindowBottomLeft);
                        else if (x == areaInTiles.Right - 1)
                            s = new Sprite(SpriteBatch, _particleSheet, WindowBottomRight);
                        else
                            s = new Sprite(SpriteBatch, _particleSheet, WindowBottom);
                    }
                    else if (x == areaInTiles.Left) //left
                    {
                        s = new Sprite(SpriteBatch, _particleSheet, WindowLeft);
                    }
                    else if (x == areaInTiles.Right - 1) //right
                    {
                        s = new Sprite(SpriteBatch, _particleSheet, WindowRight);
                    }
                    if (s != null)
                    {
                        s.Layer = SpriteLayers.UIGraphics;
                        s.DrawColor = drawColor;
                        // Tile coordinates are converted to a pixel draw position.
                        s.DrawPosition = new Point(x * Constants.TileSize, y * Constants.TileSize);
                        listToCreate.Add(s);
                    }

                }
            }
        }


    }
}
