/*
 * Simulates small physics worlds through the test World, built inside TestGame.Do. Rows of blocks
 * form floors and walls, bodies are added at screen pixel positions, and Step advances frames. The
 * tests check falling and landing, clipping against walls, bouncing, intersection and room-leaving
 * events, kinematic pushing governed by push forces, and blasts. Each test builds its own World,
 * so no state carries over.
 */
using System.Collections.Generic;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class PhysicsTests
    {
        [Fact]
        public void DynamicBodyFallsLandsOnTheFloorAndClipsAgainstAWall()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                // The floor is tile row 13, whose top is y 208 (13 × 16), which is why landed
                // bodies report Bottom 208.
                var floor = world.Row(0, 24, 13);
                var wall = world.Row(12, 12, 12)[0];
                var body = world.AddBody(104, 100);
                world.Step(10);
                Assert.True(body.YScreenPixels > 100);

                world.Step(60);
                // The body at x 104 lies over column 6 (104 / 16 = 6.5), so floor[6] supports it.
                Assert.Same(floor[6].KinematicBody, body.SupportingBody);
                Assert.Equal(208, body.DynamicObstructionRect.Bottom);
                Assert.Equal(0, body.VelocityY);

                // After the horizontal velocity is set, the body stops flush against the wall at
                // column 12, with X velocity zero, and stays on the floor.
                body.SetVelocityVector(512, 0);
                world.Step(60);
                Assert.Equal(wall.Body.DynamicObstructionRect.Left, body.DynamicObstructionRect.Right);
                Assert.Equal(0, body.VelocityX);
                Assert.Equal(208, body.DynamicObstructionRect.Bottom);

                // a block moved into the next sector and then destroyed no longer stops a falling body
                var block = world.Add(new Block(BodyTypes.NonMoving), 24, 168);
                world.Step();
                // The block ends at x 56, right where the faller drops from. Bottom 208 shows the
                // faller fell through to the floor instead of landing on the destroyed block.
                block.WarpToScreenPosition(56, 168);
                block.Destroy();
                world.Step(2);
                var faller = world.AddBody(56, 100);
                world.Step(60);
                Assert.Equal(208, faller.DynamicObstructionRect.Bottom);
            });
        }

        [Fact]
        public void DynamicBodyBouncesReportsIntersectionsAndLeavesTheRoom()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var bouncer = world.AddBody(60, 120);
                bouncer.Bounces = true;
                // A bounce is counted when the Y velocity turns from downward to upward between
                // two steps.
                bouncer.CannotBeSupported = true;
                var intersections = new List<Body>();
                var crossing = world.AddBody(300, 100);
                crossing.AffectedByGravity = false;
                // Moving right at 2 × 256, the crossing body reaches the body at x 330, and the
                // collided body is recorded.
                crossing.IntersectionDetected += (moving, collided, d) => intersections.Add(collided);
                var other = world.AddBody(330, 100);
                other.AffectedByGravity = false;
                var leaving = new List<RoomBoundsState>();
                var runner = world.AddBody(380, 50);
                runner.AffectedByGravity = false;
                // Only rightward leaving is recorded. The first state is partial and the last is
                // complete, so the runner passes through both as it exits.
                runner.LeavingRoom += (b, state, d) => { if (d == Directions.Right) leaving.Add(state); };
                world.Step(1);

                crossing.SetVelocityVector(256 * 2, 0);
                runner.SetVelocityVector(256 * 4, 0);
                bool bounced = false;
                for (int i = 0; i < 60; i++)
                {
                    int before = bouncer.VelocityY;
                    world.Step(1);
                    bounced |= before > 0 && bouncer.VelocityY < 0;
                }
                Assert.True(bounced);
                Assert.Contains(other, intersections);
                Assert.Equal(RoomBoundsState.PartiallyLeavingRoom, leaving[0]);
                Assert.Equal(RoomBoundsState.CompletelyLeftRoom, leaving[leaving.Count - 1]);
            });
        }

        [Fact]
        public void KinematicsStepPushLighterStopAtHeavierFallOntoSupportAndAreBlastedAway()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var wall = world.Row(9, 9, 12)[0];
                // Screen X is the block's centre, so the pusher sits in column 5 at 88 and the
                // crate in column 6 at 104. The wall is column 9, with its left edge at 144.
                var pusher = world.Add(new Block(BodyTypes.MovingKinematic), 5 * 16 + 8, 200);
                var crate = world.Add(new Block(BodyTypes.MovingKinematic), 6 * 16 + 8, 200);
                var faller = world.Add(new Block(BodyTypes.MovingKinematic), 14 * 16 + 8, 104);
                faller.Body.AffectedByGravity = true;
                world.Step(1);

                Assert.True(pusher.KinematicBody.TryMove(Directions.Right, 256, 0, 20));
                world.Step(10);
                // Ten steps move the pusher 8 pixels, and the crate in front moves with it to 112.
                Assert.Equal(96, pusher.Body.XScreenPixels);
                Assert.Equal(112, crate.Body.XScreenPixels);

                // A push force of 50 refuses the pusher's force of 20, while 10 lets it through.
                crate.KinematicBody.SetPushForce(50);
                Assert.False(pusher.KinematicBody.TryMove(Directions.Right, 256, 0, 20));
                crate.KinematicBody.SetPushForce(10);
                for (int i = 0; i < 6; i++)
                {
                    pusher.KinematicBody.TryMove(Directions.Right, 256, 0, 20);
                    world.Step(10);
                }
                // The crate stops flush at 144, with its centre at 136. The pusher stops one tile
                // behind it at 120.
                Assert.Equal(wall.Body.DynamicObstructionRect.Left, crate.Body.DynamicObstructionRect.Right);
                Assert.Equal(120, pusher.Body.XScreenPixels);

                world.Step(60);
                // With gravity turned on, the block falls from y 104 to rest with its centre at
                // 200 on the floor.
                Assert.Equal(200, faller.Body.YScreenPixels);
                Assert.True(faller.KinematicBody.IsSupported);

                // The bomb sits one tile left of the faller. After the blast the faller's centre
                // is 8 pixels further right, at 240.
                var bomb = world.AddBody(14 * 16 + 8 - 16, 200);
                world.Step(1);
                world.Collision.Blast(bomb);
                world.Step(10);
                Assert.Equal(14 * 16 + 8 + 8, faller.Body.XScreenPixels);
            });
        }

        [Fact]
        public void PushForcesDecideWhoMoves()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var weak = world.Add(new Block(BodyTypes.MovingKinematic), 40, 200);
                var crate = world.Add(new Block(BodyTypes.MovingKinematic), 56, 200);
                world.Step(1);

                // With its own Right force at 30, weak can't move right with force 20 but can with
                // 30.
                weak.KinematicBody.SetPushForce(Directions.Right, 30);
                Assert.False(weak.KinematicBody.TryMove(Directions.Right, 256, 0, 20));
                Assert.True(weak.KinematicBody.TryMove(Directions.Right, 256, 0, 30));

                crate.KinematicBody.SetPushForce(Directions.Left, 29);
                // A Left force of 29 resists pushes going Right: 29 is refused and 30 accepted, so
                // the push must exceed the set value. A push going Left is accepted at 11.
                Assert.True(crate.KinematicBody.CannotBePushedBy(Directions.Right, 29));
                Assert.False(crate.KinematicBody.CannotBePushedBy(Directions.Right, 30));
                Assert.False(crate.KinematicBody.CannotBePushedBy(Directions.Left, 11));
                // A block made by Row refuses any push, even with force 9999.
                Assert.True(world.Row(20, 20, 12)[0].KinematicBody.CannotBePushedBy(Directions.Left, 9999));
            });
        }
    }
}
