using Microsoft.Xna.Framework;
using TelraNix.Engine;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void LoadedContentDrawsStringsWithBothFontsAndSpritesFromEverySheet()
        {
            TestGame.Do(game =>
            {
                var provider = game.GraphicsProvider;
                var sprites = new[]
                {
                    provider.CreateSprite(new TileIndex(1, 1)),
                    provider.CreateCreatureSprite(new TileIndex(1, 1)),
                    provider.CreateParticle(new TileIndex(1, 1)),
                    provider.CreateRegionTile(1, 1),
                };
                for (int i = 0; i < sprites.Length; i++)
                {
                    sprites[i].DrawColor = Color.Red;
                    sprites[i].DrawPosition = new Point(20 + i * 40, 200);
                }

                var pixels = game.Render(() =>
                {
                    provider.DrawString("MENU", new Point(20, 20), false, Color.White, false);
                    provider.DrawTinyString("tiny", 20, 100, Color.White);
                    foreach (var s in sprites)
                        s.Draw();
                });

                bool White(Color c) => c.R > 128 && c.G > 128 && c.B > 128;
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(20, 20, 60, 20), White) > 20);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(20, 100, 40, 14), White) > 5);
                Assert.Equal(0, TestGame.CountPixels(pixels, new Rectangle(20, 60, 60, 20), White));
                for (int i = 0; i < sprites.Length; i++)
                    Assert.Equal(16 * 16, TestGame.CountPixels(pixels, new Rectangle(20 + i * 40, 200, 16, 16), c => c == Color.Red));
            });
        }
    }
}
