/*
 * Tests menu display and navigation through the game's MenuService, using simulated keys and
 * rendered pixels. Each frame updates input and then the service, and passes input to the menu
 * only while it is visible. Open builds a main menu with a sub-menu and records each item
 * selection. Drawing checks count text-coloured pixels in screen regions, and the Cursor test
 * calls Move directly to trace bounds and repeat timing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Engine.Input;
using TelraNix.Engine.Menus;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Treats as text any pixel whose red and green are both above 150; CountPixels counts such
        /// pixels in a region.
        /// </summary>
        static bool Text(Color c) { return c.R > 150 && c.G > 150; }

        /// <summary>A frame of a game that shows menus: input, then the menu service.</summary>
        static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
                TestGame.Do(g =>
                {
                    InputProvider.Instance.Update();
                    g.MenuService.Update(new GameTime());
                    if (g.MenuService.MenuIsVisible)
                        g.MenuService.HandleInput();
                });
        }

        static void Press(string key)
        {
            TestGame.Key("down", key);
            Frames();
            TestGame.Key("up", key);
            Frames();
        }

        /// <summary>Shows a main menu (One, Sub, Quit) whose Sub item opens a sub-menu (Deep); selections are listed.</summary>
        static void Open(List<string> selected)
        {
            var sub = new Menu { Header = "Sub" };
            var main = new Menu { Header = "Main menu" };
            foreach (var text in new[] { "One", "Sub", "Quit" })
                main.Add(new MenuItem(text));
            main[1].Tag = sub;
            main[1].ToolTipText = "More";
            sub.Add(new MenuItem("Deep"));
            foreach (var item in new[] { main[0], main[1], main[2], sub[0] })
                item.Selected += (s, e) => selected.Add(s.ToString());
            TestGame.Do(g => g.MenuService.ShowMenu(main));
            Frames(8);
        }

        [Fact]
        public void MenuShowsItsItemsAndTheCursorSelectsEntersSubMenusAndCloses()
        {
            var selected = new List<string>();
            Open(selected);
            Assert.True(TestGame.Get(g => g.MenuService.MenuIsVisible));

            var pixels = TestGame.Get(g => g.Render(() => g.MenuService.Draw(new GameTime())));
            // The header text is drawn from y 46, and the three item rows follow at y 62, 78 and
            // 94, 16 pixels apart.
            Assert.True(TestGame.CountPixels(pixels, new Rectangle(64, 46, 120, 14), Text) > 30);
            for (int row = 0; row < 3; row++)
                Assert.True(TestGame.CountPixels(pixels, new Rectangle(80, 62 + row * 16, 100, 14), Text) > 10);

            Press("Down");
            pixels = TestGame.Get(g => g.Render(() => g.MenuService.Draw(new GameTime())));
            Assert.True(TestGame.CountPixels(pixels, new Rectangle(96, 176, 100, 14), Text) > 10);
            // The first z selects Sub and enters the sub-menu; the second selects Deep. The menu
            // stays open after both.
            Press("z");
            Press("z");
            Assert.Equal(new[] { "Sub", "Deep" }, selected);
            Assert.True(TestGame.Get(g => g.MenuService.MenuIsVisible));

            TestGame.Do(g => g.MenuService.ShowToolTip("Hint"));
            pixels = TestGame.Get(g => g.Render(() => g.MenuService.Draw(new GameTime())));
            Assert.True(TestGame.CountPixels(pixels, new Rectangle(150, 16, 100, 16), Text) > 10);

            Press("Down");
            Press("Down");
            Press("Down");
            // Selecting Quit, then three more frames, leaves no menu visible.
            Press("z");
            Frames(3);
            Assert.Equal(new[] { "Sub", "Deep", "Quit" }, selected);
            Assert.False(TestGame.Get(g => g.MenuService.MenuIsVisible));
        }

        [Fact]
        public void BGoesBackFromASubMenuToWhereTheCursorWasThenCloses()
        {
            var selected = new List<string>();
            Open(selected);
            // Down moves to Sub, z enters its sub-menu, and x (B) goes back with the cursor still
            // on Sub. That is why the next z records Sub a second time.
            Press("Down");
            Press("z");
            Press("x");
            Assert.True(TestGame.Get(g => g.MenuService.MenuIsVisible));
            Press("z");
            Assert.Equal(new[] { "Sub", "Sub" }, selected);
            // The first x leaves the sub-menu and the second closes the main menu.
            Press("x");
            Press("x");
            Frames(3);
            Assert.False(TestGame.Get(g => g.MenuService.MenuIsVisible));
        }

        [Fact]
        public void CursorStaysInBoundsAndRepeatsOnlyAfterADelay()
        {
            TestGame.Do(g =>
            {
                // Bounds are inclusive from zero: X runs 0 to 2 and Y runs 0 to 1.
                var cursor = new Cursor { XMax = 2, YMax = 1 };
                cursor.Initialize();
                var hits = new List<Directions>();
                cursor.HitBoundary += (s, d) => hits.Add(d);

                // As in a menu, Move is called every frame, with None while no direction is held.
                cursor.Move(Directions.None);
                // Move returns true only when the position changes. Left at X 0 fails and fires
                // HitBoundary Left. A held Right moves once and then waits, and the None between
                // presses lets the next press move at once. At X 2, Right fails and fires
                // HitBoundary Right. The held repeat that fails fires no event.
                Assert.False(cursor.Move(Directions.Left));
                cursor.Move(Directions.None);
                Assert.True(cursor.Move(Directions.Right));
                Assert.False(cursor.Move(Directions.Right));
                cursor.Move(Directions.None);
                Assert.True(cursor.Move(Directions.Right));
                cursor.Move(Directions.None);
                Assert.False(cursor.Move(Directions.Right));
                Assert.True(cursor.Move(Directions.Down));
                Assert.Equal(new Point(2, 1), cursor.Position);
                Assert.Equal(new[] { Directions.Left, Directions.Right }, hits);

                cursor.XMax = 50;
                cursor.MoveTo(new Point(0, 0));
                cursor.Move(Directions.None);
                int early = 0, late = 0;
                // Holding Right for 40 frames moves once on the first frame and not again before
                // frame 20. The last 20 frames then repeat 4 to 6 times.
                for (int frame = 0; frame < 40; frame++)
                    if (cursor.Move(Directions.Right))
                    {
                        if (frame < 20) early++;
                        else late++;
                    }
                Assert.Equal(1, early);
                Assert.InRange(late, 4, 6);

                cursor.XMax = 2;
                // MoveTo clamps each axis into range, so (9,-3) becomes (2,0).
                cursor.MoveTo(new Point(9, -3));
                Assert.Equal(new Point(2, 0), cursor.Position);
            });
        }
    }
}
