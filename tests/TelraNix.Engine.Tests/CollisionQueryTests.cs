/*
 * Queries World.Collision after building tile rows and bodies and stepping enough frames for them
 * to settle. The tests cover which feet have support, which kinematic lies beside another, how
 * many bodies share nearby sectors and how a rotating kinematic's push moves its riders. They also
 * cover line of sight between bodies, the nearest clear point for a body, and halting only the
 * riders of a kinematic.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class CollisionQueryTests
    {
        [Fact]
        public void FeetAdjacencyNeighbourCountAndRotatingPushAnswerFromTheRoom()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                var floor = world.Row(0, 5, 13);
                var crates = world.Row(8, 9, 11);
                var onFloor = world.AddBody(40, 180);
                // With 16-pixel tiles this floor row ends at x 96. A 12-pixel body centred there
                // spans 90..102, so only its left half rests on tile 5.
                var onEdge = world.AddBody(96, 180);
                world.Step(40);

                Assert.Equal(FeetSupportedStatuses.BothFeet, world.Collision.GetFeetSupportedStatus(onFloor));
                Assert.Equal(FeetSupportedStatuses.LeftFootOnly, world.Collision.GetFeetSupportedStatus(onEdge));
                // The two crates are neighbouring tiles, so crate 0 has crate 1 on its right and
                // nothing on its left.
                Assert.Same(crates[1].KinematicBody, world.Collision.GetAdjacentKinematic(crates[0].KinematicBody, Directions.Right));
                Assert.Null(world.Collision.GetAdjacentKinematic(crates[0].KinematicBody, Directions.Left));
                // Sectors are 24 pixels: around (40, 202) lie floor tiles 0 to 3 and the body itself.
                Assert.Equal(5, world.Collision.GetBodyCountNearMe(onFloor));

                // onFloor rests on floor tile 2 (32..48). A clockwise push moves it 2 pixels right
                // in one step and a counterclockwise push moves it back, while onEdge on tile 5
                // stays at 96.
                world.Collision.PushAndRotateBodiesOnMe(floor[2].KinematicBody, RotationDirections.Clockwise, 512, 0);
                world.Step(1);
                Assert.Equal(42, onFloor.XScreenPixels);
                world.Collision.PushAndRotateBodiesOnMe(floor[2].KinematicBody, RotationDirections.Counterclockwise, 512, 0);
                world.Step(1);
                Assert.Equal(40, onFloor.XScreenPixels);
                Assert.Equal(96, onEdge.XScreenPixels);
            });
        }

        [Fact]
        public void LineOfSightIsBrokenOnlyByABodyThatClipsDynamics()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var looker = world.Add(new Hero(), 40, 200);
                var target = world.Add(new Hero(), 200, 200);
                world.Step(10);
                // Two heroes on open floor see each other. A Door between them leaves the line
                // clear, but a NonMoving block breaks it in both directions.
                Assert.True(world.Collision.LineOfSightBetweenBodies(looker.Body, target.Body));

                var door = world.Add(new Door(), 120, 200);
                world.Step(2);
                Assert.True(world.Collision.LineOfSightBetweenBodies(looker.Body, target.Body));

                world.Add(new Block(BodyTypes.NonMoving), 120, 200);
                world.Step(2);
                Assert.False(world.Collision.LineOfSightBetweenBodies(looker.Body, target.Body));
                Assert.False(world.Collision.LineOfSightBetweenBodies(target.Body, looker.Body));
            });
        }

        [Fact]
        public void NearestSafePointIsThePositionWhenClearElseTheClosestClearSpot()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var wall = world.Row(10, 10, 12)[0];
                var hero = world.Add(new Hero(), 40, 180);
                world.Step(3);

                // A position that is already clear comes back unchanged, here the hero's placed
                // point.
                Assert.Equal(new Point(40, 180), hero.Body.GetNearestSafePoint(hero.Body));

                // Inside the wall (tile 10, pixels 160..176 wide, 192..208 high): the nearest clear spot
                // for a 12x12 body lies just beside or above it, never overlapping it or the floor.
                Point safe = world.Collision.GetNearestSafePoint(new Point(166, 200), hero.Body);
                // This is a 12 by 12 box centred on the answer. It must miss the wall, end no
                // lower than the floor top at y 208 and lie within 16 pixels of the asked point by
                // Manhattan distance.
                var area = new Rectangle(safe.X - 6, safe.Y - 6, 12, 12);
                Assert.False(area.Intersects(wall.Body.DynamicObstructionRect));
                Assert.True(area.Bottom <= 208);
                Assert.True(System.Math.Abs(safe.X - 166) + System.Math.Abs(safe.Y - 200) <= 16);
            });
        }

        [Fact]
        public void HaltStopsOnlyTheBodiesRestingOnTheKinematic()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                var floor = world.Row(0, 24, 13);
                var rider = world.Add(new Hero(), 40, 150);
                var flyer = world.Add(new Hero(), 100, 100);
                // The flyer ignores gravity, so it never rests on the floor and keeps its velocity
                // when the floor tile's riders are halted.
                flyer.Body.AffectedByGravity = false;
                world.Step(60);
                Assert.Same(floor[2].KinematicBody, rider.DynamicBody.SupportingBody);

                rider.Body.SetVelocityVector(300, 0);
                flyer.Body.SetVelocityVector(300, 0);
                world.Collision.HaltBodiesRestingOnMe(floor[2].KinematicBody);
                Assert.Equal(0, rider.Body.VelocityX);
                Assert.Equal(300, flyer.Body.VelocityX);
            });
        }
    }
}
