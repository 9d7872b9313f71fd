/*
 * Abstract base for living actors that walk, jump, dash and die by losing life or being crushed.
 * OnIntersection flags an overlap with solid actors, and the next SetIntention consumes that flag
 * to run a crush countdown. SetIntention also ticks timers and hands control to AI or controller
 * input. ValidateIntention then advances the pose state machine and sets gravity and support
 * flags. UpdateGraphics picks the sprite for the current pose from AnimationTable. Many private
 * countdown timers are decremented once per call of these per-frame methods, so their frame counts
 * assume each is called once per frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace TelraNix.Engine
{
    /// <summary>
    /// Subclasses must put a sprite into AnimationTable for every pose the creature can reach,
    /// including Idle and Falling, because UpdateGraphics reads the dictionary directly and a
    /// missing key throws KeyNotFoundException.
    /// </summary>
    public abstract class Creature :
        DynamicActor,
        IControllable
    {
        /// <summary>
        /// When true, SetIntention calls MoveWithAI instead of UseControllerInput, but only while
        /// CanBeControlled allows any control at all.
        /// </summary>
        public bool UseAIControl { get; set; }
        public CreatureFactions Faction { get; set; }
        /// <summary>
        /// WalkLaterally sets this to Left or Right; Left mirrors the sprite, and Down makes
        /// UpdateGraphics show the Falling animation whatever the pose.
        /// </summary>
        public Directions Facing { get; set; }
        public CreaturePoses Pose { get; protected set; }
        /// <summary>
        /// Set by EnterDoor and cleared at the start of every SetIntention, so it stays true only
        /// from the call until the next SetIntention.
        /// </summary>
        public bool TryingToEnterDoor { get; private set; }

        /// <summary>
        /// Nothing in ValidateIntention moves a creature out of Sleeping, and CanMove does not
        /// block it, so the pose lasts until some action such as walking, jumping or dashing
        /// overwrites it.
        /// </summary>
        public void FallAsleep()
        {
            this.Pose = CreaturePoses.Sleeping;
        }

        /// <summary>
        /// mapped animation function for each pose.
        /// </summary>
        protected Dictionary<CreaturePoses, Sprite> AnimationTable = new Dictionary<CreaturePoses, Sprite>();

        /// <summary>
        /// Handles some logic of automatically squishing creatures between adjacent walls.
        /// </summary>
        protected int SquishTolerancePixels = 0;

        /// <summary>
        /// Used by WalkLaterally; on surfaces with friction above 0.9 only a quarter of
        /// WalkAcceleration is applied, while the same WalkVelocityMax cap still holds.
        /// </summary>
        protected int WalkVelocityMax = Constants.DefaultCreatureWalkVelocityMax;
        protected int WalkAcceleration = Constants.DefaultCreatureWalkAcceleration;
        // in the open air, we don't get as much friction to maintain control.
        // so we slow down our momentum.
        protected int AirControlAcceleration = Constants.DefaultCreatureAirControlAcceleration;
        /// <summary>
        /// Multiplies X velocity on every frame a dash lasts, in the dash branch of
        /// ValidateIntention.
        /// </summary>
        float AirDragFriction = Constants.DefaultCreatureAirDragFriction; // 1.0 means no friction, 1.1 speeds up, 0.9 slows down

        /// <summary>
        /// JumpBegin raises the speed away from the feet to at least this value, so a faster
        /// existing velocity is kept.
        /// </summary>
        protected int JumpVelocity = Constants.DefaultCreatureJumpVelocity;

        /// <summary>
        /// This class only decrements it, in JumpBegin and when a creature walks off a ledge; once
        /// it is zero JumpBegin does nothing.
        /// </summary>
        protected int _jumpsLeftCounter = 0;
        /// <summary>
        /// Dash checks it through CanDash and decrements it; this class never raises it.
        /// </summary>
        protected int _dashesLeftCounter = 0;

        /// <summary>
        /// Counts down in UpdateGraphics; while it is non-zero the sprite blinks.
        /// </summary>
        private int _flashTimer;
        /// <summary>
        /// CanMove is false while this is positive; SetIntention counts it down to zero, and Stun
        /// only ever raises it.
        /// </summary>
        private int _stunTimer;
        /// <summary>
        /// WalkLaterally sets this to 2 and ValidateIntention decrements it. A creature that walks
        /// every frame goes 2 to 1 and stays Walking; one frame without a walk call takes it to 0
        /// and the pose drops to Idle. While it is positive, NeutralMovement returns early, so
        /// surface friction does not fight the walk.
        /// </summary>
        private int _walkingTimer;
        /// <summary>
        /// Dash sets this to 15; the ValidateIntention calls that leave it at 14 down to 1 keep the
        /// dash going, and the call that reaches 0 turns Dashing into Falling.
        /// </summary>
        private int _dashPoseTimer;
        /// <summary>
        /// Refilled in SetIntention on every supported frame and counted down only while Walking
        /// without support, which gives a short grace period after stepping off a ledge before
        /// Falling and the lost jump apply.
        /// </summary>
        private int _fallJumpForgivenessTimer;

        /// <summary>
        /// NeutralMovement only lets the pose return to Idle while _attackTimer is below half of
        /// AttackDelay by integer division; with AttackDelay 20, that means below 10.
        /// </summary>
        protected int AttackDelay = Constants.DefaultCreatureAttackDelay;
        protected int _attackTimer = 0;

        /// <summary>
        /// Frames of overlap left before the creature is destroyed; it is reset to
        /// Constants.IntersectingDeathTime on every frame without overlap.
        /// </summary>
        private int _intersectingDeathTimer;
        /// <summary>
        /// Point.Zero means no clear position has been recorded yet, so the crush check is skipped;
        /// while overlapping, UpdateGraphics also draws the sprite at this position.
        /// </summary>
        private Point _lastNonIntersectingPosition = Point.Zero;
        private bool _intersectingThisFrame;
        private int _intersectingFrameCounter;

        /// <summary>
        /// JumpBegin sets this to 2 and SetIntention counts it down, so the Jumping pose cannot
        /// turn into Falling until it has run out, even if vertical velocity is already zero.
        /// </summary>
        private int _jumpPoseTimer;

        /// <summary>
        /// The two arrays are read pairwise by index, giving eight star velocities that start
        /// straight up (negative Y) and step around the circle; OnDestroyed spawns one star per
        /// entry.
        /// </summary>
        private int[] starXVelocities = { 0, 128, 210, 128, 0, -128, -210, -128 };
        private int[] starYVelocities = { -210, -128, 0, 128, 210, 128, 0, -128 };

        protected Color StarColor = Color.White;

        /// <summary>
        /// Life starts at 1, so a single Damage call leaves it at 0 and the next SetIntention
        /// destroys the creature.
        /// </summary>
        protected Creature()
        {
            this.Material = Materials.Flesh;
            this.Name = "Creature";
            this.Body.Name = this.Name;
            this.Facing = Directions.Right;
            this.Pose = CreaturePoses.Falling;

            this.Body.SetDimensions(6, 6);
            this.TileOffset = new Point(8, 10);
            this.OffsetWithinCellForMapPlacement = new Point(0, 2);
            this.Life = 1;
        }

        /// <summary>
        /// The axis at right angles to the feet: feet Down or Up rotate to a horizontal direction
        /// and give X, while feet Left or Right give Y.
        /// </summary>
        public virtual MovementAxis WalkAxis
        {
            get
            {
                return DynamicBody.FeetDirection.Rotate90Clockwise().GetAxis();
            }
        }

        /// <summary>
        /// Only overlaps with non-dynamic actors that clip dynamics count toward the crush
        /// countdown; other creatures and pass-through bodies are ignored.
        /// </summary>
        protected override void OnIntersection(Actor collidedActor)
        {
            if (collidedActor is DynamicActor)
                return;

            if (collidedActor.Body.DoNotClipDynamics)
            {
                return;
            }

            _intersectingThisFrame = true;
        }

        /// <summary>
        /// Every damage zone costs exactly one life point; destruction happens later, in
        /// SetIntention, once Life is zero or below.
        /// </summary>
        public override void Damage(DamageZone dmg)
        {
            this.Life--;
            return;
        }

        public virtual void UseSkill(Buttons buttons)
        {
        }

        public void TurnAround()
        {
            this.Facing = this.Facing.Opposite();
        }

        public override void SetIntention()
        {
            // The flag was set by OnIntersection since the last SetIntention and is cleared here,
            // so each frame of overlap must report itself again.
            if (_intersectingThisFrame)
            {
                this.DynamicBody.OrientationCollisionMode = true;

                _intersectingThisFrame = false;
                // Pre-decrement: starting from IntersectingDeathTime N, the values run N-1 down to
                // 0 and the next overlapping frame reaches -1, so the creature dies on the (N+1)th
                // consecutive overlapping frame.
                if (--_intersectingDeathTimer < 0)
                {
                    this.Destroy();
                    DebugHud.Log("intersecting death timeout!");
                }
            }
            else
            {
                // Runs only on the first clear frame after an overlap, when the timer is not yet
                // back to full, and only if a clear position was recorded before.
                if (_intersectingDeathTimer != Constants.IntersectingDeathTime
                    && _lastNonIntersectingPosition != Point.Zero)
                {
                    // The allowed displacement grows with the time left on the countdown: with 3
                    // frames left and a tolerance of 5, moving more than 8 pixels on either axis
                    // from the last clear spot counts as crushed.
                    int distance = _intersectingDeathTimer + Constants.SquishToleranceDistance;
                    int diffX = Math.Abs(this.DynamicBody.PositionPixel.X - _lastNonIntersectingPosition.X);
                    int diffY = Math.Abs(this.DynamicBody.PositionPixel.Y - _lastNonIntersectingPosition.Y);
                    if (diffX > distance || diffY > distance)
                    {
                        // Warping back before Destroy means anything that reads the body position
                        // during or after destruction, such as the stars spawned in OnDestroyed,
                        // sees the last clear spot.
                        this.Body.WarpTo(_lastNonIntersectingPosition.X, _lastNonIntersectingPosition.Y);
                        this.Destroy();
                        DebugHud.Log("Crushed!");
                    }
                }
                // Done on every clear frame, so the countdown and the reference position always
                // describe the most recent frame without overlap.
                _intersectingDeathTimer = Constants.IntersectingDeathTime;
                _lastNonIntersectingPosition = this.Body.PositionPixel;
                this.DynamicBody.OrientationCollisionMode = false;
            }

            if (this.Life <= 0)
            {
                this.Destroy();
            }

            // Clamps at zero so that Stun comparisons and CanMove never see a negative value.
            if (--_stunTimer < 0)
            {
                _stunTimer = 0;
            }

            if (--_jumpPoseTimer < 0)
            {
                _jumpPoseTimer = 0;
            }

            this.TryingToEnterDoor = false;

            // Dashing and Teleporting block both AI and controller input for the whole pose.
            if (this.CanBeControlled)
            {
                if (this.UseAIControl)
                {
                    this.MoveWithAI();
                }
                else
                {
                    this.UseControllerInput();
                }
            }

            // Runs after control, so a jump made this frame has already cleared SupportingBody
            // before support is tested.
            if (this.DynamicBody.IsSupportedThisFrame)
            {
                _fallJumpForgivenessTimer = Constants.FallJumpForgivenessTime;
            }
        }

        void UseControllerInput()
        {
        }

        protected virtual bool CanBeControlled
        {
            get
            {
                if (this.Pose == CreaturePoses.Dashing)
                    return false;

                if (this.Pose == CreaturePoses.Teleporting)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// By default the AI only lets momentum settle through NeutralMovement; subclasses override
        /// this to act.
        /// </summary>
        protected virtual void MoveWithAI()
        {
            MovementAxis axis = this.DynamicBody.FeetDirection.Rotate90Counterclockwise().GetAxis();
            this.NeutralMovement(axis);
        }

        protected virtual void OnLand()
        {
        }

        public override void ValidateIntention()
        {
            // Pre-decrement with a zero clamp: see _walkingTimer for how Walking persists only
            // while walk calls keep coming.
            if (--_walkingTimer <= 0)
            {
                _walkingTimer = 0;
                if (this.Pose == CreaturePoses.Walking)
                    this.Pose = CreaturePoses.Idle;
            }

            // During a dash every frame re-forces Dashing, turns gravity off, drops support and
            // stops vertical motion, so the dash travels only horizontally and slows by
            // AirDragFriction each frame.
            if (--_dashPoseTimer <= 0)
            {
                _dashPoseTimer = 0;
                if (this.Pose == CreaturePoses.Dashing)
                {
                    this.Pose = CreaturePoses.Falling;
                }
            }
            else
            {
                this.Pose = CreaturePoses.Dashing;

                this.Body.AffectedByGravity = false;
                this.DynamicBody.SupportingBody = null;
                this.Body.Halt(MovementAxis.Y);

                this.Body.ApplyFriction(MovementAxis.X, AirDragFriction);
            }

            // gravity is off by default
            if (!this.DynamicBody.IsWallZoomer)
                this.DynamicBody.AffectedByGravity = true;

            switch (this.Pose)
            {
                case CreaturePoses.Dashing:
                case CreaturePoses.Teleporting:
                    this.DynamicBody.AffectedByGravity = false;
                    break;
                case CreaturePoses.Jumping:
                    // Jumping ends only when VelocityY is no longer negative and the pose timer
                    // from JumpBegin has expired.
                    if (this.Body.VelocityY >= 0)
                        if (_jumpPoseTimer <= 0)
                        {
                            this.Pose = CreaturePoses.Falling;
                        }
                    break;
                case CreaturePoses.Falling:
                    if (this.DynamicBody.IsSupportedThisFrame)
                    {
                        this.Pose = CreaturePoses.Idle;
                    }
                    break;
                // The grace period keeps the Walking pose and the jump count intact for a few
                // unsupported frames; when it runs out the fall costs one jump, so a creature with
                // two jumps has one left in the air.
                case CreaturePoses.Walking:
                    if (!this.DynamicBody.IsSupportedThisFrame)
                    {
                        // if we walk off a cliff, give ourselves a few frames before falling off
                        if (--_fallJumpForgivenessTimer <= 0)
                        {
                            this.Pose = CreaturePoses.Falling;
                            _jumpsLeftCounter--;
                        }
                    }
                    break;
                // Without this, a dash interrupted by damage could resume once the TakingDamage
                // pose ended.
                case CreaturePoses.TakingDamage:
                    // knocking down our dash pose timer so that we don't restore from idle to dash when hit
                    _dashPoseTimer = 0;
                    break;
            }

            // can't land on creatures
            if (this.Pose == CreaturePoses.Jumping || this.Pose == CreaturePoses.Dashing)
                this.DynamicBody.CannotBeSupported = true;
            else
                this.DynamicBody.CannotBeSupported = false;

            if (this.DynamicBody.IsSupportedThisFrame)
            {
                // OnSupported fires only on the frame support begins, not on every supported
                // frame.
                if (!this.DynamicBody.WasSupportedLastFrame)
                {
                    OnSupported();
                }
            }
            else
            {
                // Only Idle falls immediately on losing support; Walking goes through the grace
                // period above.
                if (this.Pose == CreaturePoses.Idle)
                    this.Pose = CreaturePoses.Falling;
            }

            // The base call comes last, so it sees the final pose and gravity settings for this
            // frame.
            base.ValidateIntention();
        }

        protected virtual void OnSupported()
        {
        }

        /// <summary>
        /// The longer stun wins: with 10 frames left, Stun(5) changes nothing and Stun(20) sets 20.
        /// </summary>
        public void Stun(int frames)
        {
            if (frames > _stunTimer)
                _stunTimer = frames;
        }

        /// <summary>
        /// velocity downwards towards zero if no forces are being applied.
        /// </summary>
        public void NeutralMovement(MovementAxis axis)
        {
            if (_walkingTimer > 0)
                return;

            axis = this.DynamicBody.FeetDirection.Rotate90Counterclockwise().GetAxis();
            if (Creature.HasControlInAxis(this.Body.FeetDirection, axis))
            {
                if (this.DynamicBody.IsSupportedThisFrame)
                {
                    this.DynamicBody.ApplyFriction(axis, this.DynamicBody.SupportingBody.SurfaceFriction);
                    if (axis != this.DynamicBody.FeetDirection.GetAxis())
                    {
                        // Returns to Idle only when supported, not Jumping, and not in the first
                        // half of an attack as measured by _attackTimer.
                        if (this.DynamicBody.IsSupportedThisFrame
                            && this.Pose != CreaturePoses.Jumping)
                            if (_attackTimer < AttackDelay / 2)
                                this.Pose = CreaturePoses.Idle;
                    }
                }
            }
        }

        /// <summary>
        /// Stun and the Dashing, Teleporting and TakingDamage poses all block walking, jumping and
        /// dashing.
        /// </summary>
        protected virtual bool CanMove
        {
            get
            {
                if (_stunTimer > 0)
                    return false;

                switch (this.Pose)
                {
                    case CreaturePoses.Dashing:
                    case CreaturePoses.Teleporting:
                    case CreaturePoses.TakingDamage:
                        return false;
                }

                return true;
            }
        }

        public virtual void MoveForward()
        {
            this.WalkLaterally(this.Facing);
        }

        public virtual void EnterDoor()
        {
            this.TryingToEnterDoor = true;
        }

        /// <summary>
        /// Any facing other than Right, including Up or Down, yields the opposite of the feet's
        /// counterclockwise rotation, so the result is always lateral to the feet.
        /// </summary>
        public static Directions GetDirectionFromFeetOrientation(Directions feetDirection, Directions facing)
        {
            Directions right = feetDirection.Rotate90Counterclockwise();
            if (facing != Directions.Right)
                return right.Opposite();  // on the ground, if we look to the left side X decreases
            else
            {
                return right; // X increases if we're on the ground looking right
            }
        }

        /// <summary>
        /// Only Left and Right are accepted; anything else is ignored. The world direction comes
        /// from the feet orientation, so walking works the same on walls and ceilings.
        /// </summary>
        public virtual void WalkLaterally(Directions moveDirection)
        {
            if (moveDirection != Directions.Left && moveDirection != Directions.Right)
                return;

            if (!this.CanMove)
                return;
            
            this.Facing = moveDirection;

            _walkingTimer = 2;
            Directions walkDir = Creature.GetDirectionFromFeetOrientation(this.Body.FeetDirection, moveDirection);
            // Grippy surfaces above 0.9 friction give a quarter of the acceleration by integer
            // division: a WalkAcceleration of 40 becomes 10 per call, with the same top speed.
            if (DynamicBody.SupportingBody != null 
                && DynamicBody.SupportingBody.SurfaceFriction > 0.9f)
            {
                this.DynamicBody.Accelerate(walkDir, WalkAcceleration / 4, WalkVelocityMax);
            }
            else
            {
                this.DynamicBody.Accelerate(walkDir, WalkAcceleration, WalkVelocityMax);
            }

            // The pose switches to Walking only on the ground; in the air, walking just steers.
            if (this.DynamicBody.IsSupportedThisFrame
                && this.Pose != CreaturePoses.Jumping)
                this.Pose = CreaturePoses.Walking;
        }

        protected virtual void OnJump()
        {
        }

        public void JumpBegin()
        {
            if (!this.CanMove)
                return;

            // Each jump consumes one counter; the pose timer of 2 keeps Jumping from ending on the
            // very next ValidateIntention.
            if (_jumpsLeftCounter > 0)
            {
                --_jumpsLeftCounter;
                this.Pose = CreaturePoses.Jumping;
                _jumpPoseTimer = 2;
                this.Body.SetMinimumVelocity(this.Body.FeetDirection.Opposite(), JumpVelocity);
                // Clearing support makes this frame's checks treat the creature as airborne at
                // once.
                this.DynamicBody.SupportingBody = null;
                this.OnJump();
            }
        }

        /// <summary>
        /// Each call while still Jumping halves vertical velocity, so releasing early cuts the jump
        /// short; in other poses it does nothing.
        /// </summary>
        public void JumpRelease()
        {
            if (this.Pose == CreaturePoses.Jumping)
            {
                this.Body.ApplyFriction(MovementAxis.Y, 0.5f);
            }
        }

        protected virtual bool CanDash
        {
            get
            {
                if (!this.CanMove) return false;
                if (_dashesLeftCounter <= 0) return false;
                return true;
            }
        }

        protected virtual void OnDash()
        {
        }

        /// <summary>
        /// Sets at least 1536 speed along Facing with gravity off and a 15 frame timer that
        /// ValidateIntention runs down; the counter check repeats CanDash's test.
        /// </summary>
        public void Dash()
        {
            if (!this.CanDash)
                return;

            if (_dashesLeftCounter > 0)
            {
                --_dashesLeftCounter;
                this.Pose = CreaturePoses.Dashing;
                this.DynamicBody.AffectedByGravity = false;
                Body.SetMinimumVelocity(Facing, 1536);
                _dashPoseTimer = 15;
                this.OnDash();
            }
        }

        /// <summary>
        /// Overwrites rather than extends any current flash.
        /// </summary>
        public void Flash(int frames)
        {
            _flashTimer = frames;
        }

        protected override void OnDestroyed()
        {
            for (int i = 0; i < starXVelocities.Length; i++)
            {
                Particle star = this.CreateStar(i);
                WorldService.AddActor(star);
            }
        }

        /// <summary>
        /// Odd indices spin clockwise and even ones counterclockwise. Each star lives 60 frames,
        /// passes through dynamic bodies, has zero mass, and starts at the creature's screen
        /// position with its velocity pair from the star tables.
        /// </summary>
        private Particle CreateStar(int index)
        {
            Particle star = new Particle(new TileIndex(10, 7));
            star.Sprite.AutoRotateDirection = index % 2 != 0 ? RotationDirections.Clockwise : RotationDirections.Counterclockwise;
            star.Sprite.AutoRotateFrameDelay = 2;
            star.WarpToScreenPosition(this.Body.XScreenPixels, this.Body.YScreenPixels);
            star.SetLife(60);
            star.Sprite.DrawColor = this.StarColor;
            star.Body.DoNotClipDynamics = true;
            star.Body.HasZeroMass = true;
            star.Body.SetVelocityVector(starXVelocities[index], starYVelocities[index]);

            return star;
        }

        public override void UpdateGraphics()
        {
            if (this.Sprite == null)
                this.Sprite = this.AnimationTable[CreaturePoses.Idle];

            // Facing Down overrides the pose with the Falling animation; Facing Left mirrors the
            // chosen sprite.
            if (this.Facing == Directions.Down)
                this.Sprite = this.AnimationTable[CreaturePoses.Falling];
            else
                this.Sprite = this.AnimationTable[this.Pose];

            this.Sprite.SpriteEffect = this.Facing == Directions.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

            if (--_flashTimer < 0)
                _flashTimer = 0;

            // Hidden while the remainder of _flashTimer divided by 8 is 4 to 7: after Flash(16),
            // the values 15 to 12 and 7 to 4 are hidden, so the sprite blinks in 4-frame halves
            // and is visible again at 0.
            this.Sprite.Invisible = (_flashTimer % 8) > 3;

            base.UpdateGraphics();

            // Set after the base call so this is the position left in place for drawing; while
            // overlapping, the sprite stays at the last clear position, shifted by TileOffset from
            // the body pixel to the sprite corner.
            if (this.DynamicBody.OrientationCollisionMode)
            {
                this.Sprite.DrawPosition = new Point(_lastNonIntersectingPosition.X - this.TileOffset.X, _lastNonIntersectingPosition.Y - this.TileOffset.Y) ;
            }
        }

        public override string ToString()
        {
            return base.ToString() + ", " + Pose;
        }

        /// <summary>
        /// Feet None allows control on any axis; Up or Down allows X only; Left or Right allows Y
        /// only. Any other value throws InvalidOperationException.
        /// </summary>
        private static bool HasControlInAxis(Directions feetDirection, MovementAxis axis)
        {
            switch (feetDirection)
            {
                case Directions.None:
                    return true;
                case Directions.Up:
                case Directions.Down:
                    return axis == MovementAxis.X;
                case Directions.Left:
                case Directions.Right:
                    return axis == MovementAxis.Y;
            }

            throw new InvalidOperationException();
        }
    }
}
