/*
 * Checks how a RailSystem built from one-cell rail pieces steers a car: each Rail hands the system
 * the compass directions open at its cell, and each test moves a Car between cells and asks which
 * way it goes next, through straights, bends, dead ends, off-track cells and junctions.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class RailTests
    {
        /// <summary>The caller's rail piece and rail car.</summary>
        class Rail : IRailProvider
        {
            readonly CardinalDirections _directions;
            public Rail(int x, int y, CardinalDirections directions) { GridPosition = new Point(x, y); _directions = directions; }
            public Point GridPosition { get; private set; }
            public Rectangle GridArea { get { return new Rectangle(GridPosition.X, GridPosition.Y, 1, 1); } }
            /// <summary>
            /// Writes this piece's directions into the system at its own single cell.
            /// </summary>
            public void AddAvailableDirections(RailSystem railSystem) { railSystem.AddDirection(GridPosition.X, GridPosition.Y, _directions); }
        }

        class Car : IRailConsumer
        {
            /// <summary>
            /// The system handed to the car is ignored, because the tests pass the car to
            /// RailSystem themselves.
            /// </summary>
            public IRailSystem RailProvider { set { } }
            public Point GridPosition { get; set; }
        }

        static RailSystem Rails(params Rail[] rails)
        {
            var system = new RailSystem();
            foreach (var rail in rails)
                system.AddRail(rail);
            return system;
        }

        [Fact]
        public void CarsFollowTheRailsStraightRoundTurnsBackFromEndsAndStopOffThem()
        {
            var rails = Rails(new Rail(1, 1, CardinalDirections.EastWest),
                              new Rail(2, 1, CardinalDirections.NorthWest),
                              new Rail(3, 1, CardinalDirections.West));
            var car = new Car { GridPosition = new Point(1, 1) };
            Assert.True(rails.CanMove(car, Directions.Right));
            Assert.False(rails.CanMove(car, Directions.Up));
            Assert.Equal(Directions.Right, rails.GetNextDirection(car, Directions.Right));

            car.GridPosition = new Point(2, 1);
            // Entering the NorthWest bend from the west while heading right, the only other exit
            // is north, so the car turns Up.
            Assert.Equal(Directions.Up, rails.GetNextDirection(car, Directions.Right));
            car.GridPosition = new Point(3, 1);
            // A West-only piece is a dead end, so a car arriving while heading right is sent back
            // Left.
            Assert.Equal(Directions.Left, rails.GetNextDirection(car, Directions.Right));
            car.GridPosition = new Point(5, 5);
            // Cell (5,5) has no rail, so there is no next direction and no move in any direction
            // asked.
            Assert.Equal(Directions.None, rails.GetNextDirection(car, Directions.Right));
            Assert.False(rails.CanMove(car, Directions.Left));
        }

        [Fact]
        public void AtAJunctionACarKeepsStraightThenTurnsCounterclockwiseBeforeClockwise()
        {
            var rails = Rails(new Rail(1, 1, CardinalDirections.All),
                              new Rail(2, 1, CardinalDirections.NorthSouth),
                              new Rail(3, 1, CardinalDirections.EastWest));
            var car = new Car { GridPosition = new Point(1, 1) };
            Assert.Equal(Directions.Down, rails.GetNextDirection(car, Directions.Down));
            car.GridPosition = new Point(2, 1);
            // Heading right into a NorthSouth piece, straight on is closed; a quarter turn
            // counterclockwise from east is north, so Up, and heading left, counterclockwise from
            // west is south, so Down.
            Assert.Equal(Directions.Up, rails.GetNextDirection(car, Directions.Right));
            Assert.Equal(Directions.Down, rails.GetNextDirection(car, Directions.Left));
            car.GridPosition = new Point(3, 1);
            // Heading up into EastWest, counterclockwise from north gives west, so Left.
            Assert.Equal(Directions.Left, rails.GetNextDirection(car, Directions.Up));
        }
    }
}
