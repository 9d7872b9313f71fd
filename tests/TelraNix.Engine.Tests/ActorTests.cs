/*
 * Each test builds a World inside TestGame.Do, places actors at pixel positions with Add, and
 * advances frames with Step. Between steps it reads poses, velocities, expiry and event counts.
 * The nested classes reach protected members of Door, DamageZone and PickupItem, so the tests can
 * burst a door open, give a zone a lifetime and make a pickup of item type 7. Most tests first
 * step enough frames (often 60) for placed creatures to fall and settle on a floor row. The tests
 * rely on world.Input, once set, acting again on each later step until it is set to null.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class ActorTests
    {
        /// <summary>The caller's door, which a key bursts open.</summary>
        class LockedDoor : Door
        {
            /// <summary>
            /// Exposes UnlockBurstOpen. The door test calls it on a Closed door and then finds the
            /// door Open, four Debris added and the door recorded in DoorsEntered.
            /// </summary>
            public void Unlock() { UnlockBurstOpen(); }
        }

        /// <summary>The caller's damage zone.</summary>
        class Zone : DamageZone
        {
            /// <summary>
            /// Hands the lifetime to SetLifeTime. A persistent zone with life 5 is still alive
            /// after five steps and expired after the sixth. A life-0 zone that reaches a harmable
            /// victim is expired within three steps, while one over a same-faction creature is not.
            /// </summary>
            public Zone(Actor attacker, DamageTypes type, bool ignoreClipping, int life) : base(attacker, type, ignoreClipping)
            {
                SetLifeTime(life);
            }
        }

        class Heart : PickupItem
        {
            /// <summary>
            /// Item type 7 is the value the pickup test expects to find in hero.Items once the
            /// heart is taken.
            /// </summary>
            public Heart() : base(7) { }
        }

        [Fact]
        public void DestroyedActorExpiresOnItsNextUpdateAndWoodBurstsIntoDebris()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var crate = world.Add(new Block(BodyTypes.MovingKinematic), 104, 200);
                // Wood matters here: electricity leaves it unharmed, as the damage-rule test also
                // asserts, while fire destroys it.
                crate.Material = Materials.Wood;
                // This stray piece is used only at the end, to check that debris leaving the
                // screen expires.
                var straying = world.Add(new Debris(new TileIndex(0, 0)), 300, 100);
                int destroyedEvents = 0;
                crate.Destroyed += (sender, e) => destroyedEvents++;
                world.Step(2);

                crate.Damage(DamageTypes.Electricity);
                // One step after the harmless electricity hit, the crate is still there.
                world.Step(1);
                Assert.False(crate.IsExpired);

                // The fire hit does not expire the crate by itself. Expiry shows only after
                // UpdateGraphics runs, and at that point the crate and its body are both expired
                // and Destroyed has fired exactly once.
                crate.Damage(DamageTypes.Fire);
                Assert.False(crate.IsExpired);
                crate.UpdateGraphics();
                Assert.True(crate.IsExpired);
                Assert.True(crate.Body.IsExpired);
                Assert.Equal(1, destroyedEvents);
                // Bursting made four Debris. World.Count also counts the stray piece, hence the
                // minus one.
                Assert.Equal(4, world.Count<Debris>() - 1);

                // At x = -40 the piece lies left of the screen. Two steps later it is expired and
                // World has dropped it from Actors.
                straying.WarpToScreenPosition(-40, 100);
                world.Step(2);
                Assert.True(straying.IsExpired);
                Assert.DoesNotContain(straying, world.Actors);
            });
        }

        [Fact]
        public void CreatureWalksJumpsReleasesDashesAndItsPoseFollowsSupport()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var hero = world.Add(new Hero(), 40, 150);
                // Sixty steps let the hero fall from y 150 onto the floor, where it stands Idle
                // with one jump left.
                world.Step(60);
                Assert.Equal(CreaturePoses.Idle, hero.Pose);
                Assert.Equal(1, hero.JumpsLeft);

                // One assignment walks the hero right on each of the next 20 steps. A single step
                // of Left input is enough to flip Facing, and ten steps without input bring the
                // pose back to Idle.
                world.Input = () => hero.WalkLaterally(Directions.Right);
                world.Step(20);
                Assert.Equal(CreaturePoses.Walking, hero.Pose);
                Assert.True(hero.Body.XScreenPixels > 50);
                world.Input = () => hero.WalkLaterally(Directions.Left);
                world.Step(1);
                Assert.Equal(Directions.Left, hero.Facing);
                world.Input = null;
                world.Step(10);
                Assert.Equal(CreaturePoses.Idle, hero.Pose);
                hero.TurnAround();
                Assert.Equal(Directions.Right, hero.Facing);

                hero.JumpBegin();
                world.Step(1);
                Assert.Equal(CreaturePoses.Jumping, hero.Pose);
                // Negative VelocityY is upward.
                Assert.True(hero.Body.VelocityY < 0);
                int rising = hero.Body.VelocityY;
                // JumpRelease halves the upward speed with integer division, which truncates
                // toward zero: a rising -301 becomes -150. A second JumpBegin while airborne
                // leaves the speed unchanged.
                hero.JumpRelease();
                Assert.Equal(rising / 2, hero.Body.VelocityY);
                hero.JumpBegin();
                Assert.Equal(rising / 2, hero.Body.VelocityY);
                world.Step(60);
                Assert.Equal(CreaturePoses.Idle, hero.Pose);

                int x = hero.Body.XScreenPixels;
                // The dash carries the hero more than 20 pixels in 5 steps while YScreenPixels
                // stays at 202, its resting height on this floor. After 40 more steps the pose is
                // back to Idle.
                hero.Dash();
                world.Step(5);
                Assert.Equal(CreaturePoses.Dashing, hero.Pose);
                Assert.Equal(202, hero.Body.YScreenPixels);
                Assert.True(hero.Body.XScreenPixels > x + 20);
                world.Step(40);
                Assert.Equal(CreaturePoses.Idle, hero.Pose);
            });
        }

        [Fact]
        public void CreatureWithoutJumpsOrStunnedCannotMove()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var hero = world.Add(new Hero(), 40, 150);
                world.Step(60);

                // During the 10-frame stun, the jump, walk and dash requests all do nothing: the
                // pose stays Idle, Facing stays Right and VelocityX stays 0.
                hero.Stun(10);
                hero.JumpBegin();
                hero.WalkLaterally(Directions.Left);
                hero.Dash();
                world.Step(1);
                Assert.Equal(CreaturePoses.Idle, hero.Pose);
                Assert.Equal(Directions.Right, hero.Facing);
                Assert.Equal(0, hero.Body.VelocityX);

                world.Step(10);
                // Once the stun is over, the first jump starts. The second JumpBegin, three steps
                // into the air, changes nothing, so the next step alters VelocityY only by the
                // per-step +32 the assert pins.
                hero.JumpBegin();
                world.Step(3);
                hero.JumpBegin();
                int velocity = hero.Body.VelocityY;
                world.Step(1);
                Assert.Equal(velocity + 32, hero.Body.VelocityY);
            });
        }

        [Fact]
        public void CrushedCreatureDiesAndThrowsStarsThroughTheWorld()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                // Single tiles at columns 5 and 7 flank the hero's column (x 104 lies in 96..112
                // for 16-pixel tiles), making a pit one tile wide.
                world.Row(5, 5, 12);
                world.Row(7, 7, 12);
                var hero = world.Add(new Hero(), 104, 150);
                world.Step(60);

                // A block lands on the creature in a pit one tile wide: it has nowhere to go.
                world.Add(new Block(BodyTypes.NonMoving), 104, 200);
                world.Step(10);
                Assert.True(hero.IsExpired);
                // The crushed hero leaves eight Particle stars. Twenty steps later each star has
                // its own position, and they have spread more than 8 pixels right of, left of and
                // above the body.
                var stars = world.Actors.OfType<Particle>().ToList();
                Assert.Equal(8, stars.Count);
                world.Step(20);
                Assert.Equal(8, stars.Select(s => s.Body.PositionPixel).Distinct().Count());
                Assert.Contains(stars, s => s.Body.XScreenPixels > hero.Body.XScreenPixels + 8);
                Assert.Contains(stars, s => s.Body.XScreenPixels < hero.Body.XScreenPixels - 8);
                Assert.Contains(stars, s => s.Body.YScreenPixels < hero.Body.YScreenPixels - 8);
            });
        }

        [Fact]
        public void OpenDoorLetsAnEnteringCreatureThroughAndBurstsIntoDebrisWhenUnlocked()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var door = world.Add(new LockedDoor(), 104, 200);
                var hero = world.Add(new Hero(), 104, 150);
                world.Step(60);

                // Setting Open directly does not count as an entry, so DoorsEntered stays empty.
                door.CurrentState = DoorStates.Open;
                world.Step(1);
                Assert.Empty(world.DoorsEntered);
                door.CurrentState = DoorStates.Closed;
                // world.Input stays hero.EnterDoor for the rest of the test, so the entry recorded
                // after Unlock comes from this same input.
                world.Input = hero.EnterDoor;
                world.Step(1);
                var closed = door.Sprite;
                // A Sealed door turns the entering hero away and shows a sprite different from the
                // Closed one.
                door.CurrentState = DoorStates.Sealed;
                world.Step(1);
                Assert.Empty(world.DoorsEntered);
                Assert.NotSame(closed, door.Sprite);

                door.CurrentState = DoorStates.Closed;
                // Unlocking a Closed door opens it, changes its sprite and bursts four Debris. The
                // hero, still trying to enter, is then recorded in DoorsEntered.
                door.Unlock();
                world.Step(1);
                Assert.Equal(DoorStates.Open, door.CurrentState);
                Assert.NotSame(closed, door.Sprite);
                Assert.Equal(4, world.Count<Debris>());
                Assert.Equal(new[] { (Door)door }, world.DoorsEntered);
            });
        }

        [Fact]
        public void DebrisFliesBouncesBlinksAndExpiresAndAParticleLivesItsFrames()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                var debris = world.Add(new Debris(new TileIndex(0, 0)), 100, 150);
                var particle = world.Add(new Particle(new TileIndex(0, 0, 4, 5)), 200, 100);
                world.Step(1);
                // The velocity is set after the first step, so the debris flies right and upward
                // (negative Y) from where it was placed.
                debris.Body.SetVelocityVector(256, -512);

                bool bounced = false, blinked = false;
                int frames = 0;
                // The loop ends when the debris expires or after 200 frames. The 158..162 range
                // checked afterwards shows that expiry comes first.
                while (!debris.IsExpired && frames < 200)
                {
                    int before = debris.Body.VelocityY;
                    world.Step(1);
                    frames++;
                    // A bounce is a step in which VelocityY flips from positive (falling) to
                    // negative. A blink is any step in which the sprite is invisible while the
                    // debris has not yet expired.
                    bounced |= before > 0 && debris.Body.VelocityY < 0;
                    blinked |= debris.Sprite.Invisible && !debris.IsExpired;
                    // 4 frames of 5: the particle lives 19 frames (one was stepped before the loop).
                    if (frames == 17)
                        Assert.False(particle.IsExpired);
                    if (frames == 18)
                        Assert.True(particle.IsExpired);
                }
                Assert.True(bounced);
                Assert.True(blinked);
                Assert.InRange(frames, 158, 162);
                // The debris has also moved more than 10 pixels right of its start at x 100.
                Assert.True(debris.Body.XScreenPixels > 110);
            });
        }

        [Fact]
        public void DamageZoneHarmsFoesOnceOrPersistentlyForItsLifeAndEndsOnClipping()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                // The attacker and ally are Foes and the victim is Heroes, so the first zone tests
                // friendly fire.
                var attacker = world.Add(new Hero { Faction = CreatureFactions.Foes }, 300, 150);
                var ally = world.Add(new Hero { Faction = CreatureFactions.Foes }, 40, 150);
                var victim = world.Add(new Hero { Faction = CreatureFactions.Heroes }, 100, 150);
                world.Step(60);

                // A fire zone over the ally neither harms it nor expires within three steps.
                var friendly = world.Add(new Zone(attacker, DamageTypes.Fire, true, 0), 40, 202);
                world.Step(3);
                Assert.False(ally.IsExpired);
                Assert.False(friendly.IsExpired);

                // The same kind of zone placed over the victim kills it and is expired within
                // three steps.
                var once = world.Add(new Zone(attacker, DamageTypes.Fire, true, 0), 100, 202);
                world.Step(3);
                Assert.True(victim.IsExpired);
                Assert.True(once.IsExpired);

                // This persistent zone is placed away from every creature, so only its life of 5
                // decides when it ends.
                var lasting = world.Add(new Zone(attacker, DamageTypes.Fire, true, 5) { PersistentDamage = true }, 200, 100);
                world.Step(5);
                Assert.False(lasting.IsExpired);
                world.Step(1);
                Assert.True(lasting.IsExpired);

                // With ignoreClipping false and DestroyedOnClip set, a shot pushed downward at 512
                // expires on meeting the floor, while still above y 210.
                var shot = world.Add(new Zone(attacker, DamageTypes.Blast, false, 0) { DestroyedOnClip = true }, 200, 150);
                world.Step(1);
                shot.Body.SetVelocityVector(0, 512);
                world.Step(40);
                Assert.True(shot.IsExpired);
                Assert.True(shot.Body.YScreenPixels < 210);
            });
        }

        [Fact]
        public void DamageRulesFollowMaterialAndFaction()
        {
            TestGame.Do(g =>
            {
                var block = new Block(BodyTypes.NonMoving);
                // Hurts reuses one block and changes only its material, so each assert checks
                // IsDamagedBy for a single pair of material and damage type.
                bool Hurts(Materials material, DamageTypes type)
                {
                    block.Material = material;
                    return DamageZone.IsDamagedBy(type, block);
                }
                Assert.False(Hurts(Materials.Flesh, DamageTypes.Harmless));
                Assert.True(Hurts(Materials.Flesh, DamageTypes.Electricity));
                Assert.True(Hurts(Materials.Wood, DamageTypes.Blast));
                Assert.False(Hurts(Materials.Wood, DamageTypes.Electricity));
                Assert.True(Hurts(Materials.Metal, DamageTypes.Blast));
                Assert.False(Hurts(Materials.Metal, DamageTypes.Fire));
                Assert.True(Hurts(Materials.TNT, DamageTypes.Fire));
                Assert.False(Hurts(Materials.TNT, DamageTypes.Blast));
                Assert.False(Hurts(Materials.Stone, DamageTypes.Blast));

                var foe = new Hero { Faction = CreatureFactions.Foes };
                var neutral = new Hero { Faction = CreatureFactions.Neutral };
                // Here only the Foes-on-Foes pair is refused. Neutral can harm Neutral, and a pair
                // involving a block passes in either order.
                Assert.False(DamageZone.CanHarm(foe, new Hero { Faction = CreatureFactions.Foes }));
                Assert.True(DamageZone.CanHarm(foe, new Hero { Faction = CreatureFactions.Heroes }));
                Assert.True(DamageZone.CanHarm(neutral, new Hero { Faction = CreatureFactions.Neutral }));
                Assert.True(DamageZone.CanHarm(block, foe));
                Assert.True(DamageZone.CanHarm(foe, block));
            });
        }

        [Fact]
        public void PickupFallsAndItsObtainerGetsItsTypeThenItExpires()
        {
            TestGame.Do(g =>
            {
                var world = new World();
                world.Row(0, 24, 13);
                // The heart starts 46 pixels above the hero at the same x. After 2 steps it has
                // not reached him; after 60 more it sits in hero.Items as 7, has expired and is
                // below y 150.
                var hero = world.Add(new Hero(), 168, 150);
                var heart = world.Add(new Heart(), 168, 104);
                world.Step(2);
                Assert.Empty(hero.Items);
                world.Step(60);
                Assert.Equal(new[] { 7 }, hero.Items);
                Assert.True(heart.IsExpired);
                Assert.True(heart.Body.YScreenPixels > 150);
            });
        }
    }
}
