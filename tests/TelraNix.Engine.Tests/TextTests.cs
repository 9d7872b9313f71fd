using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class TextTests
    {
        static int Brightest(Color[] pixels, Rectangle area)
        {
            int brightest = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    brightest = Math.Max(brightest, pixels[y * TestGame.Width + x].G);
            return brightest;
        }

        [Fact]
        public void TextSpriteDrawsCentredFadesInHoldsFadesOutAndZooms()
        {
            TestGame.Do(g =>
            {
                var text = g.GraphicsProvider.CreateTextSprite(false);
                text.Text = "Telra";
                text.Center(10);
                var row = new Rectangle(0, 80, TestGame.Width, 20);

                var pixels = g.Render(text.Draw);
                Assert.Equal(255, Brightest(pixels, row));
                int left = Enumerable.Range(0, TestGame.Width).First(x => Brightest(pixels, new Rectangle(x, 80, 1, 20)) > 0);
                int right = Enumerable.Range(0, TestGame.Width).Last(x => Brightest(pixels, new Rectangle(x, 80, 1, 20)) > 0);
                Assert.InRange(left + right - TestGame.Width, -4, 4);

                text.Fade(10, 5, 10);
                for (int i = 0; i < 5; i++) text.Update();
                Assert.InRange(Brightest(g.Render(text.Draw), row), 80, 180);
                for (int i = 0; i < 8; i++) text.Update();
                Assert.Equal(255, Brightest(g.Render(text.Draw), row));
                for (int i = 0; i < 10; i++) text.Update();
                Assert.InRange(Brightest(g.Render(text.Draw), row), 1, 200);
                for (int i = 0; i < 5; i++) text.Update();
                Assert.Equal(0, Brightest(g.Render(text.Draw), new Rectangle(0, 0, TestGame.Width, TestGame.Height)));

                text.FadeFull();
                text.AutoZoom(10);
                for (int i = 0; i < 5; i++) text.Update();
                var zoomed = g.Render(text.Draw);
                int zoomedWidth = Enumerable.Range(0, TestGame.Width).Count(x => Brightest(zoomed, new Rectangle(x, 0, 1, TestGame.Height)) > 0);
                Assert.True(zoomedWidth > right - left + 20);
            });
        }
    }
}
