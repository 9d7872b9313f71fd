/*
 * Checks the engine's small value types and extension helpers with direct assertions. It covers
 * room coordinates and their text form, wall maps, tile timing, direction rotation and conversion,
 * grid snapping of rectangles, and speed and sprite-layer values. No game frames run here, and
 * each Fact builds its values inline, so the tests share no state. The nested box supplies the
 * rectangle interface to the grid and edge helpers.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Square rectangle provider: one size sets both Width and Height, and Right and Bottom are
        /// derived. A box at (20,20) of size 16 spans 20 to 36 on both axes.
        /// </summary>
        class Box : IRectangleProvider
        {
            public Box(float left, float top, float size) { Left = left; Top = top; Width = Height = size; }
            public float Left { get; private set; }
            public float Top { get; private set; }
            public float Right { get { return Left + Width; } }
            public float Bottom { get { return Top + Height; } }
            public float Width { get; private set; }
            public float Height { get; private set; }
        }

        [Fact]
        public void MapRoomEdgeTileAndGeometryHelpersAnswer()
        {
            // "3,-2" parses to X 3, Y -2. The next lines show that Left lowers X by one and Down
            // raises Y by one, so room Y grows downward.
            var room = MapPosition.FromString("3,-2");
            Assert.Equal(new MapPosition(2, -2), room.GetAdjacentRoom(Directions.Left));
            Assert.Equal(new Point(3, -1), room.GetAdjacentRoom(Directions.Down).ToPoint());
            Assert.Equal("4, MapPos: [3,-2], RoomPos: {X:5 Y:6}", new ThingLocation(4, room, new Point(5, 6)).ToString());

            // The Length checks show that the first argument sizes the Up edge and the second
            // sizes the Right edge.
            var walls = new AdjacentRoomWallMap(5, 3);
            Assert.Equal(5, walls[Directions.Up].Length);
            Assert.Equal(3, walls[Directions.Right].Length);
            Assert.False(walls.HasEdge(Directions.None));

            var tile = new TileIndex(1, 2, 4, 0);
            Assert.Equal(1, tile.FrameDelay);
            Assert.Equal(3, tile.AnimationTimeInFrames);

            // Round trip through the XML text form keeps a negative coordinate.
            Assert.Equal(new Point(-7, 12), new Point(-7, 12).ToCleanXml().ToPointFromCleanXml());
            Assert.Equal(new Rectangle(2, 7, 4, 4), new Rectangle(2, 3, 4, 4).Offset(Directions.Down, 4));
            Assert.Equal(new Point(6, 3), new Point(2, 3).Offset(Directions.Right, 4));
            // Grid points come from the box's left and top, both 20. Moving left snaps to 16, and
            // moving right or down snaps to 32, the multiples of 16 on either side.
            var box = new Box(20, 20, 16);
            Assert.Equal(16f, box.NextGridPoint(Directions.Left));
            Assert.Equal(32f, box.NextGridPoint(Directions.Right));
            Assert.Equal(32f, box.NextGridPoint(Directions.Down));
            // The second box starts at y 36, the first box's Bottom, and overlaps it on X (24 to
            // 40 against 20 to 36), so the edge they share is Down.
            Assert.Equal(Directions.Down, box.GetSharedEdge(new Box(24, 36, 16)));
            // A 4-pixel box at (30,30) lies wholly inside 20 to 36.
            Assert.True(box.IntersectsWith(new Box(30, 30, 4)));
            // One adjacent square down is 16 pixels: (10,10) becomes (10,26).
            Assert.Equal(new Vector2(10, 26), new Vector2(10, 10).AdjacentSquare(Directions.Down));
            Assert.Equal(1f, MoveSpeeds.Fast.Value());
            Assert.Equal(Constants.TileSize * 8, MoveSpeeds.Normal.ValueInSubpixels());
            // The result is random, so it is drawn many times, and every draw must lie within 3 to
            // 5 inclusive.
            for (int i = 0; i < 50; i++)
                Assert.InRange(Extensions.RandomNumber(3, 5), 3, 5);
            Assert.Equal(1 / 31f, SpriteLayers.UICursor.ToFloat());
        }

        [Fact]
        public void MapPositionsCompareByValueAndRejectBadInput()
        {
            Assert.True(new MapPosition(1, 2) == MapPosition.FromPoint(new Point(1, 2)));
            Assert.True(new MapPosition(1, 2) != new MapPosition(2, 1));
            // Empty is the position (-100,-100), so that value compares equal to Empty.
            Assert.Equal(new MapPosition(-100, -100), MapPosition.Empty);
            Assert.Equal("[1,2]", new MapPosition(1, 2).ToString());
            // ToString and FromString round trip, including a negative Y.
            Assert.Equal(new MapPosition(1, -2), MapPosition.FromString(new MapPosition(1, -2).ToString()));
            // Bad input fails in three ways: None has no adjacent room, non-numeric parts fail to
            // parse, and a string without a comma lacks its second part.
            Assert.Throws<InvalidOperationException>(() => new MapPosition(0, 0).GetAdjacentRoom(Directions.None));
            Assert.Throws<FormatException>(() => MapPosition.FromString("a,b"));
            Assert.Throws<IndexOutOfRangeException>(() => MapPosition.FromString("7"));
        }

        [Fact]
        public void DirectionRulesRotateInvertAndConvert()
        {
            // Runs over the four cardinal directions. Two clockwise turns equal Opposite, the rail
            // conversion round trips, a direction shares its axis with its opposite, and a quarter
            // turn changes the axis.
            foreach (var d in new[] { Directions.Up, Directions.Right, Directions.Down, Directions.Left })
            {
                Assert.Equal(d, d.Rotate90Clockwise().Rotate90Counterclockwise());
                Assert.Equal(d.Opposite(), d.Rotate90Clockwise().Rotate90Clockwise());
                Assert.Equal(d, d.ToRailDirection().ToDirection());
                Assert.Equal(d.GetAxis(), d.Opposite().GetAxis());
                Assert.NotEqual(d.GetAxis(), d.Rotate90Clockwise().GetAxis());
            }
            // Clockwise order runs Up, Right, Down, Left, so Down turns to Left.
            Assert.Equal(Directions.Left, Directions.Down.Rotate90Clockwise());
            // None is its own opposite, but asking None for an axis or a rotation throws.
            Assert.Equal(Directions.None, Directions.None.Opposite());
            Assert.Throws<ArgumentException>(() => Directions.None.GetAxis());
            Assert.Throws<InvalidOperationException>(() => Directions.None.Rotate90Clockwise());

            // With clockwise rotation, feet facing Down give Right and feet facing Right give Up.
            Assert.Equal(Directions.Right, RotationDirections.Clockwise.GetDirectionFromFeetOrientation(Directions.Down));
            Assert.Equal(Directions.Up, RotationDirections.Clockwise.GetDirectionFromFeetOrientation(Directions.Right));
            Assert.Equal(RotationDirections.Counterclockwise, RotationDirections.Clockwise.Opposite());
            Assert.Equal(RotationDirections.None, RotationDirections.None.Opposite());
            Assert.Equal(Directions.Left, Creature.GetDirectionFromFeetOrientation(Directions.Down, Directions.Left));

            // Screen coordinates apply, so negative Y is Up. Diagonal and zero vectors have no
            // single direction and throw.
            Assert.Equal(Directions.Up, new Vector2(0, -3).GetDirection());
            Assert.Throws<ArgumentException>(() => new Vector2(1, 1).GetDirection());
            Assert.Throws<ArgumentException>(() => Vector2.Zero.GetDirection());
            // A diagonal compass direction has no four-way equivalent and maps to None.
            Assert.Equal(Directions.None, CardinalDirections.NorthEast.ToDirection());
        }
    }
}
