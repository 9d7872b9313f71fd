/*
 * Checks text drawing against the live TestGame. It measures a text sprite's centring, fading and
 * zoom from rendered pixels, checks AddLineBreaks as a plain function, renders a ModalPopup and
 * counts it down, and drives StoryTextService frame by frame through an intro text and through
 * story providers. The drawing tests run inside TestGame.Do, so they have the game thread and its
 * graphics device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TelraNix.Engine.Menus;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class TextTests
    {
        /// <summary>
        /// Returns the highest green value in area: white text gives 255 and the black background
        /// gives 0, so this measures how lit the text is.
        /// </summary>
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
                // A band 20 pixels high starting at y 80, where the centred text is expected.
                var row = new Rectangle(0, 80, TestGame.Width, 20);

                var pixels = g.Render(text.Draw);
                Assert.Equal(255, Brightest(pixels, row));
                // The first and last columns with any lit pixel in the band give the text's left
                // and right edges.
                int left = Enumerable.Range(0, TestGame.Width).First(x => Brightest(pixels, new Rectangle(x, 80, 1, 20)) > 0);
                int right = Enumerable.Range(0, TestGame.Width).Last(x => Brightest(pixels, new Rectangle(x, 80, 1, 20)) > 0);
                // Centred text has left + right close to Width; for example, edges at 170 and 231
                // give 401 - 400 = 1, inside the ±4 allowed.
                Assert.InRange(left + right - TestGame.Width, -4, 4);

                // The checks fit 10 frames of fade-in, 5 held and 10 of fade-out: 5 updates give
                // about half brightness, 13 are past the fade-in, 23 are 8 frames into the
                // fade-out, and after 28 nothing is drawn anywhere on screen.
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
                // FadeFull brings the text back after the fade-out left it invisible, so the
                // zoomed text can be seen and measured.
                text.AutoZoom(10);
                for (int i = 0; i < 5; i++) text.Update();
                var zoomed = g.Render(text.Draw);
                // The zoomed width is counted over whole screen columns, since the text may grow
                // past the band used above.
                int zoomedWidth = Enumerable.Range(0, TestGame.Width).Count(x => Brightest(zoomed, new Rectangle(x, 0, 1, TestGame.Height)) > 0);
                Assert.True(zoomedWidth > right - left + 20);
            });
        }
    
        [Fact]
        public void LongTextBreaksIntoLinesBetweenWords()
        {
            string text = "The quick brown fox jumps over the lazy dog";
            // 10 is the line width: "jumps over" is exactly ten characters and still stays on one
            // line.
            string broken = TextAnimator.AddLineBreaks(text, 10);
            // Every line, the last included, ends in a line break, so RemoveEmptyEntries drops the
            // empty tail.
            var lines = broken.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "The quick", "brown fox", "jumps over", "the lazy", "dog" }, lines);
            Assert.Equal("short" + Environment.NewLine, TextAnimator.AddLineBreaks("short", 10));
        }

        [Fact]
        public void ModalPopupShowsItsTextInAWindowThenHides()
        {
            TestGame.Do(g =>
            {
                var popup = new ModalPopup();
                popup.Initialize();
                // The popup's 10 is a frame count: it stays visible through 10 updates and hides
                // on the 11th.
                popup.Show("Saved", 10);
                Assert.True(popup.Visible);
                var pixels = g.Render(() => popup.Draw(new GameTime()));
                // Three regions are checked: a white strip at the window's top edge, a dark blue
                // inside, and text pixels picked by a high red channel.
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(128, 80, 128, 4), c => c == Color.White) > 100);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(132, 84, 120, 40), c => c == Color.DarkBlue) > 1000);
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(170, 96, 60, 12), c => c.R > 150) > 5);

                for (int i = 0; i < 10; i++)
                    popup.Update(new GameTime());
                Assert.True(popup.Visible);
                popup.Update(new GameTime());
                Assert.False(popup.Visible);
            });
        }

        /// <summary>The caller's story tablet and its text table.</summary>
        class Tablet : IStoryTextProvider, IStoryTextRepository
        {
            public string Text { get; set; }
            /// <summary>
            /// With Text null the tablet has no custom text, so the service looks it up from the
            /// table by InstanceID, giving "Tablet 5".
            /// </summary>
            public bool HasCustomText { get { return Text != null; } }
            public float PercentComplete { get { return 1f; } }
            public bool Active { get; set; }
            public void Deactivate() { Active = false; }
            public int InstanceID { get { return 5; } }
            public Color CurrentColor { get { return Color.White; } }
            /// <summary>
            /// Counts MarkTextComplete calls, which tell the test that the service has finished
            /// showing a text.
            /// </summary>
            public int Completed;
            public void MarkTextComplete() { Completed++; }
            public int DrawRow { get { return 12; } }
            public string GetStoryText(int instanceID) { return "Tablet " + instanceID; }
        }

        [Fact]
        public void IntroTextFadesInTypesOutFadesOutAndProvidersTextTypesOutAndCompletes()
        {
            TestGame.Do(g =>
            {
                var story = new StoryTextService();
                story.Initialize();
                var animator = story.TextAnimator;
                animator.SetSpeed(MoveSpeeds.VeryFast);
                story.ShowIntroText("Long ago", 10, 10); // back to one letter every second frame
                story.Update(new GameTime());
                // One update into the fade-in the text is still dark; after eleven it is fully
                // white but only partly typed.
                Assert.True(animator.DrawColor.R < 60);
                for (int i = 0; i < 10; i++) story.Update(new GameTime());
                Assert.Equal(Color.White, animator.DrawColor);
                Assert.InRange(animator.CurrentSubString.Length, 2, 8);
                var pixels = g.Render(() => animator.Draw(new GameTime()));
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(0, 56, TestGame.Width, 16), c => c.R > 150) > 10);

                // frames starts at 11 because eleven updates have already run, and the 1000 cap
                // ends the loop if the intro never stops.
                int frames = 11;
                while (story.IntroTextAnimating && frames < 1000) { story.Update(new GameTime()); frames++; }
                Assert.Equal("Long ago" + Environment.NewLine, animator.CurrentSubString);
                // Fading in (10 frames) and typing (2 frames a character) overlap; then 180 frames shown, 10 fading out.
                Assert.InRange(frames, 10 + 180 + 10, 18 + 180 + 10);
                Assert.False(animator.Visible);

                var tablet = new Tablet { Active = true };
                int activated = 0;
                story.StoryTextActivated += (s, e) => activated++;
                // The same tablet serves as text table and as provider; the next update activates
                // it once and starts showing its text.
                story.SetStoryTable(tablet);
                story.AddStoryProvider(tablet);
                story.Update(new GameTime());
                Assert.Equal(1, activated);
                Assert.True(story.IsShowingText);
                // Up to 40 frames are allowed for "Tablet 5" and its line break to finish typing
                // and be marked complete.
                for (int i = 0; i < 40 && tablet.Completed == 0; i++) story.Update(new GameTime());
                Assert.Equal("Tablet 5" + Environment.NewLine, animator.CurrentSubString);
                Assert.True(tablet.Completed > 0);

                // Swapping in a provider with its own text makes the service show that text and
                // raise the activation event a second time.
                story.ClearTextProviders();
                var own = new Tablet { Active = true, Text = "My own words" };
                story.AddStoryProvider(own);
                animator.SetSpeed(MoveSpeeds.VeryFast);
                // Four letters a frame: the 13 letters show in four frames after the one that sets them.
                for (int i = 0; i < 5 && own.Completed == 0; i++) story.Update(new GameTime());
                Assert.Equal("My own words" + Environment.NewLine, animator.CurrentSubString);
                Assert.Equal(2, activated);
            });
        }
    }
}
