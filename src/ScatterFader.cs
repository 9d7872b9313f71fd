/*
 * Fades the screen with a grid of black tiles that drop out in random order. Each tile gets a
 * random threshold, stored at the same index in a parallel list. While the inherited FadeLevel is
 * below 1, any tile whose threshold is below it is hidden. At 1 or more, no tile is updated or
 * drawn.
 */
using Microsoft.Xna.Framework;
using TelraNix.Engine;
namespace TelraNix.Engine
{
    public class ScatterFader : Fader
    {
        System.Collections.Generic.List<Sprite> _blackBoxes;
        System.Collections.Generic.List<float> _fadeThresholds;
        public ScatterFader(int widthInTiles, int heightInTiles)
        {
            this._blackBoxes = new System.Collections.Generic.List<Sprite>();
            this._fadeThresholds = new System.Collections.Generic.List<float>();
            for (int j = 0; j < heightInTiles; j++)
            {
                for (int i = 0; i < widthInTiles; i++)
                {
                    Sprite sprite = GraphicsProvider.CreateParticle(new TileIndex(0, 0));
                    sprite.DrawPosition = new Point(i * Constants.TileSize, j * Constants.TileSize);
                    sprite.DrawColor = Color.Black;
                    this._blackBoxes.Add(sprite);
                    // The threshold is a random integer divided by the width plus one. For
                    // example, 10 drawn for a 20-tile-wide grid gives 10/21, about 0.48.
                    this._fadeThresholds.Add((float)Extensions.RandomMax(widthInTiles) / (widthInTiles + 1));
                }
            }
        }
        public override void Update(GameTime gameTime)
        {
            if (base.FadeLevel < 1f)
            {
                for (int i = 0; i < this._blackBoxes.Count; i++)
                {
                    this._blackBoxes[i].Invisible = this._fadeThresholds[i] < base.FadeLevel;
                }
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (base.FadeLevel < 1f)
            {
                foreach (Sprite sprite in this._blackBoxes)
                {
                    sprite.Draw();
                }
            }
        }
    }
}
