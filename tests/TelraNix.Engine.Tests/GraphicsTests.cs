/*
 * Draws through TestGame.Render, which returns the screen as a row-major Color array
 * TestGame.Width wide, and counts matching pixels in rectangles with TestGame.CountPixels. The
 * first test draws strings, a rectangle, a texture, a sprite from each provider factory and a
 * window border in one frame, then checks each region. The other tests step a Sprite's animation
 * and rotation, a ScatterFader's fade and DebugHud's log timeout, rendering again after each
 * change.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class GraphicsTests
    {
        /// <summary>
        /// Each channel only has to be above 128, so text that is not pure white still counts.
        /// </summary>
        static bool White(Color c) { return c.R > 128 && c.G > 128 && c.B > 128; }

        [Fact]
        public void LoadedContentDrawsStringsRectanglesWindowsAndSpritesFromEverySheet()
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
                    provider.CreateButtonIcon(Buttons.A),
                    provider.WhiteTile,
                };
                // The sprites sit 40 pixels apart on row 200, each tinted red, and every pixel of
                // each 16 by 16 cell is expected to be red.
                for (int i = 0; i < sprites.Length; i++)
                {
                    sprites[i].DrawColor = Color.Red;
                    sprites[i].DrawPosition = new Point(20 + i * 40, 200);
                }
                var window = new List<Sprite>();
                // The rectangle is measured in 16-pixel tiles: (15, 1, 6, 4) covers pixels
                // 240..336 by 16..80. Only its border is built, 6 tiles on top, 6 on the bottom
                // and 2 on each side, 16 in all, and each is expected fully lime.
                provider.BuildWindowTiles(window, new Rectangle(15, 1, 6, 4), Color.Lime, -1);
                var title = provider.CreateTextSprite(false);
                title.Text = "Title";
                title.SetPosition(2, 8);

                var pixels = game.Render(() =>
                {
                    provider.DrawString("MENU", new Point(20, 20), false, Color.White, false);
                    provider.DrawString("MIDDLE", new Point(0, 140), true, Color.White, true);
                    provider.DrawTinyString("tiny", 20, 100, Color.White);
                    provider.DrawString("Shadowed", new Point(9, 7), true);
                    provider.DrawSolidRectangle(new Rectangle(100, 100, 30, 20), Color.Blue, SpriteLayers.Background);
                    provider.DrawTexture(provider.LoadTexture("Particles"), new Point(380, 0), SpriteLayers.Background);
                    title.Draw();
                    foreach (var s in sprites)
                        s.Draw();
                    foreach (var s in window)
                        s.Draw();
                });

                Assert.True(TestGame.CountPixels(pixels, new Rectangle(20, 20, 60, 20), White) > 20);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(20, 100, 40, 14), White) > 5);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(16, 64, 60, 18), White) > 20);
                Assert.Equal(0, TestGame.CountPixels(pixels, new Rectangle(20, 60, 60, 4), White));
                // The centred string lands within 150..250 and leaves 0..140 free of white, and
                // black pixels are expected in the same band as well.
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(150, 140, 100, 18), White) > 20);
                Assert.Equal(0, TestGame.CountPixels(pixels, new Rectangle(0, 140, 140, 18), White));
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(150, 140, 100, 18), c => c == Color.Black) > 20);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(144, 108, 80, 20), White) > 20);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(144, 108, 80, 20), c => c == Color.Black) > 20);
                // The solid rectangle must be blue on every one of its 30 by 20 pixels.
                Assert.Equal(30 * 20, TestGame.CountPixels(pixels, new Rectangle(100, 100, 30, 20), c => c == Color.Blue));
                Assert.Equal(20 * 40, TestGame.CountPixels(pixels, new Rectangle(380, 0, 20, 40), c => c == Color.White));
                for (int i = 0; i < sprites.Length; i++)
                    Assert.Equal(16 * 16, TestGame.CountPixels(pixels, new Rectangle(20 + i * 40, 200, 16, 16), c => c == Color.Red));
                Assert.Equal(6 + 6 + 2 + 2, window.Count);
                Assert.Equal(16 * 16 * window.Count, TestGame.CountPixels(pixels, new Rectangle(240, 16, 96, 64), c => c == Color.Lime));
            });
        }

        [Fact]
        public void SpritesStepThroughTheirFramesAndRotate()
        {
            TestGame.Do(game =>
            {
                // A sheet of three frames, red, green and blue, each with a white top half.
                var sheet = new Texture2D(game.GraphicsDevice, 48, 16);
                var data = new Color[48 * 16];
                var frameColours = new[] { Color.Red, Color.Lime, Color.Blue };
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 48; x++)
                        data[y * 48 + x] = y < 8 ? Color.White : frameColours[x / 16];
                sheet.SetData(data);
                // The asserts show each frame held for two Updates: red, still red, lime after the
                // second, and red again after six, one full cycle of three frames.
                var sprite = new Sprite(game.SpriteBatch, sheet, new TileIndex(0, 0, 3, 2));
                sprite.DrawPosition = new Point(100, 100);
                // Renders afresh and reads pixel x, y inside the sprite's 16 by 16 cell at (100,
                // 100).
                Color At(int x, int y) { return game.Render(sprite.Draw)[(100 + y) * TestGame.Width + 100 + x]; }

                Assert.Equal(Color.Red, At(8, 12));
                sprite.Update();
                Assert.Equal(Color.Red, At(8, 12));
                sprite.Update();
                Assert.Equal(Color.Lime, At(8, 12));
                sprite.Update();
                sprite.Update();
                sprite.Update();
                sprite.Update();
                Assert.Equal(Color.Red, At(8, 12));
                // Reversed, two more Updates step back from red to blue, the last frame.
                sprite.AnimationReversed = true;
                sprite.Update();
                sprite.Update();
                Assert.Equal(Color.Blue, At(8, 12));

                // With the animation frozen on blue, Rotation Up puts the white half at the bottom
                // of the cell and the blue half on top.
                sprite.AnimationEnabled = false;
                sprite.Rotation = Directions.Up;
                Assert.Equal(Color.White, At(8, 12));
                Assert.Equal(Color.Blue, At(8, 3));
                sprite.Rotation = Directions.Down;
                // Starting from Down, clockwise auto-rotation every frame turns four times.
                // GetRotation then reads 4, with white on the right and blue on the left.
                sprite.AutoRotateDirection = RotationDirections.Clockwise;
                sprite.AutoRotateFrameDelay = 1;
                for (int i = 0; i < 4; i++)
                    sprite.Update();
                Assert.Equal(4, sprite.GetRotation());
                Assert.Equal(Color.Blue, At(3, 8));
                Assert.Equal(Color.White, At(12, 8));
            });
        }

        [Fact]
        public void ScatterFaderCoversTheScreenAsItFadesOutAndUncoversItFadingIn()
        {
            TestGame.Do(game =>
            {
                var fader = new ScatterFader(TestGame.Width / 16, TestGame.Height / 16);
                var screen = new Rectangle(0, 0, TestGame.Width, TestGame.Height);
                // Draws a white screen with the fader over it and counts how many pixels are still
                // white.
                int Shown()
                {
                    var pixels = game.Render(() =>
                    {
                        game.GraphicsProvider.DrawSolidRectangle(screen, Color.White, SpriteLayers.Background);
                        fader.Draw(new GameTime());
                    });
                    return TestGame.CountPixels(pixels, screen, c => c == Color.White);
                }
                int all = screen.Width * screen.Height;
                Assert.Equal(all, Shown());

                // Fader.Update decrements the timer before dividing, so after 5 of 10 updates
                // FadeLevel = 5 / 10 = 0.5. After the tenth it is 0 and the stage is
                // FullyFadedOut.
                fader.FadeOut(10);
                for (int i = 0; i < 5; i++) fader.Update(new GameTime());
                Assert.Equal(FaderStages.FadingOut, fader.Stage);
                Assert.InRange(Shown(), all / 10, all - all / 10);
                for (int i = 0; i < 5; i++) fader.Update(new GameTime());
                Assert.Equal(FaderStages.FullyFadedOut, fader.Stage);
                Assert.Equal(0f, fader.FadeLevel);
                // Once the stage is FullyFadedOut, Fader.Update leaves FadeLevel at 0 and only
                // calls base.Update. This extra call runs that before the screen is checked as
                // fully covered.
                fader.Update(new GameTime());
                Assert.Equal(0, Shown());

                // Fading in, FadeLevel is 1 minus the remaining fraction: 0.5 after 5 updates and
                // 1 after 10, when every pixel is white again.
                fader.FadeIn(10);
                for (int i = 0; i < 5; i++) fader.Update(new GameTime());
                Assert.InRange(Shown(), all / 10, all - all / 10);
                for (int i = 0; i < 5; i++) fader.Update(new GameTime());
                Assert.Equal(FaderStages.FullyFadedIn, fader.Stage);
                Assert.Equal(all, Shown());
            });
        }

        [Fact]
        public void DebugHudShowsLoggedLinesFor120FramesAndRegisteredValues()
        {
            TestGame.Do(game =>
            {
                // DebugHud is static, so the finally block clears its registration to keep the
                // watched value out of other tests.
                DebugHud.Font = game.Content.Load<SpriteFont>("TinyFont");
                DebugHud.Register("watched");
                DebugHud.Log("boom");
                try
                {
                    // Renders the hud and counts yellow pixels in an area. The asserts find the
                    // registered value near y 74 and the logged line near y 640.
                    int Yellow(Rectangle area) =>
                        TestGame.CountPixels(game.Render(() => DebugHud.Draw(game.SpriteBatch), 700), area, c => c == Color.Yellow);
                    var logRow = new Rectangle(10, 640, 60, 14);
                    Assert.True(Yellow(new Rectangle(10, 74, 60, 14)) > 10);
                    // The logged line survives 119 updates and is gone after the 120th.
                    for (int i = 0; i < 119; i++) DebugHud.Update();
                    Assert.True(Yellow(logRow) > 10);
                    DebugHud.Update();
                    Assert.Equal(0, Yellow(logRow));
                }
                finally
                {
                    DebugHud.ClearRegistration();
                }
            });
        }
    }
}
