/*
 * Moves a body one cell at a time on a coarse obstruction grid, with pushing and gravity. TryMove
 * asks the collision provider for a blocker and a list of bodies to move.
 * MoveToAdjacentGridPosition then picks each body's new coordinate, and SetNewGridPosition stores
 * it with a velocity and acceleration, recaches the obstruction rectangle and raises
 * GridPositionChanged. Each frame MoveWithVelocity advances the pixel position until it reaches or
 * passes that cell's target pixel, then snaps onto it. Update runs ApplyGravity, which acts only
 * once the body sits on its vertical target, and either records a supporting body or tries a
 * one-cell fall.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Engine;

namespace TelraNix.Engine
{
    public class KinematicBody : Body, IOffsetProvider
    {
        public ClippingModes KinematicClippingMode = ClippingModes.ClipsAllBodyTypes;
        public Directions AlwaysClipDirection;
        /// <summary>
        /// Indexed by a direction's integer value, so only direction values below 5 fit.
        /// </summary>
        bool[] DirectionsNeverClipped = new bool[5];
        public float SurfaceFriction = .75f;

        Point KinematicOffsetWithinTile = new Point();
        public Point ActorOffsetFromKinematicOrigin = new Point();

        /// <summary>
        /// Copied from VelocityY at the end of every ApplyGravity that does not return early. A
        /// negative value makes the next fall step go against gravity.
        /// </summary>
        private int _gravityAccumulator;
        private int _xGridPosition;
        private int _yGridPosition;
        private int _accelerationX;
        private int _accelerationY;
        /// <summary>
        /// Grid position at the last grounded check. ApplyGravity compares it with GridPosition to
        /// skip the full support search while the body has not moved.
        /// </summary>
        private Point _lastGravityCheckedPosition;
        public bool _blockedRight;

        private int GridWidth = 2;
        private int GridHeight = 2;
        public Rectangle KinematicObstructionRect {get; private set; }

        /// <summary>
        /// Force needed to move this body in each direction. TryMove checks a mover's entry for the
        /// move direction, while CannotBePushedBy reads the entry for the side that is hit. The
        /// constructor fills only the four directions, so looking up any other key throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<Directions, int> _pushForces = new Dictionary<Directions, int>();

        List<KinematicBody> _pushableBodies = new List<KinematicBody>();
        public KinematicBody _blockingBody;

        #region Events

        public event CollisionEventHandler Bumped;
        public event GridPositionChangedEventHandler GridPositionChanged;
        
        public void OnBump(Body collidingBody, Directions direction)
        {
            if (Bumped != null)
                Bumped(this, collidingBody, direction);
        }

        #endregion

        public KinematicBody(BodyTypes bodyType)
            : base(bodyType)
        {
            SetPushForce(Constants.DefaultPushForce);
            AffectedByGravity = false;
            IgnoreIntersections = false;
            IgnoreIntersectionsWithKinematics = true;
        }

        public override void StorePositionAtStartOfFrame()
        {
            _blockedRight = false;

            base.StorePositionAtStartOfFrame();
        }

        //=========================================================================================
        // Configure:
        //=========================================================================================
      
        public void SetKinematicObstructionRect(int x, int y, int width, int height)
        {
            // Only the offset and size are stored here. KinematicObstructionRect picks them up at
            // the next WarpTo or grid move, when it is recached.
            KinematicOffsetWithinTile = new Point(x, y);
            GridWidth = width;
            GridHeight = height;
        }
      
        public void SetPushForce(Directions direction, int f)
        {
            _pushForces[direction] = f;
        }

        public void SetPushForce(int f)
        {
            _pushForces[Directions.Up] = f;
            _pushForces[Directions.Down] = f;
            _pushForces[Directions.Left] = f;
            _pushForces[Directions.Right] = f;
        }

        public void SetNeverClipDirection(Directions d)
        {
            DirectionsNeverClipped[(int)d] = true;
        }

        //=========================================================================================
        // Ask:
        //=========================================================================================

        public bool ZoomerCanClingTo(Body zoomer)
        {
            if (SurfaceFriction > .90f)
                return false;

            return true;
        }

        public bool CanClipDirection(Directions d)
        {
            KinematicBody b = CollisionProvider.GetAdjacentKinematic(this, d, true);
            return b == null;
        }

        public bool KinematicObstructionIncludesPoint(int gridX, int gridY)
        {
            if (KinematicObstructionRect.Contains(gridX, gridY))
                return true;            

            return false;
        }

        public bool CollidesWithKinematic(KinematicBody movingBody, Directions moveDirection)
        {
            // The mover's rectangle is taken one cell over in moveDirection, then tested edge by
            // edge. Right and Bottom are exclusive, so rectangles that only touch do not collide.
            // Example: a mover at X 9..10 (Right 11) moving right becomes Left 10, Right 12;
            // against a body with Left 12, the test 12 <= 12 gives no collision.
            Rectangle r = movingBody.KinematicObstructionRect.Offset(moveDirection, 1);

            if (r.Right <= KinematicObstructionRect.Left) return false; // Left
            if (r.Bottom <= KinematicObstructionRect.Top) return false; // Above
            if (r.Left >= KinematicObstructionRect.Right) return false; // Right
            if (r.Top >= KinematicObstructionRect.Bottom) return false; // Below

            return true;
        }

        public bool CannotBePushedBy(Directions d, int force)
        {
            if (BodyType == BodyTypes.NonMoving)
                return true;

            // A push moving in d hits this body's opposite side, and equal force fails. Resistance
            // 3 blocks a force of 3 but not a force of 4.
            int pushForceOnThisBody = _pushForces[d.Opposite()];
            return (pushForceOnThisBody >= force);
        }

        public bool StartedMovingX
        {
            get { return (VelocityX != 0 && _velocityLastFrameX == 0); }
        }

        public void PushBodiesRestingOnMe(RotationDirections rotation, int velocity, int acceleration, bool ignoreKinematics)
        {            
            CollisionProvider.PushAndRotateBodiesOnMe(this, rotation, velocity, acceleration, ignoreKinematics);
        }

        //=========================================================================================
        // Move:
        //=========================================================================================

        public KinematicBody GetSupportingBody()
        {
            // Looks straight down with zero force and no push list. The body below counts as
            // support only if it cannot fall: it is NonMoving, ignores gravity, is already
            // supported, or rests on support found by the same recursion. A column of bodies that
            // are all falling gives no support.
            KinematicBody obstructor = CollisionProvider.GetBlockingKinematic(this, Directions.Down, 0, null);

            if (obstructor == null)
                return null;

            if (obstructor.BodyType == BodyTypes.NonMoving)
            {
                return obstructor;
            }

            if (!obstructor.AffectedByGravity) return obstructor;
            if (obstructor.IsSupported) return obstructor;

            if (obstructor.GetSupportingBody() != null)
                return obstructor;

            return null;
        }
       
        public bool TryMove(Directions d, int velocity, int acceleration, int force)
        {
            if (BodyType == BodyTypes.NonMoving)
            {
                return false;
            }

            // The mover's own push force for d is the threshold. The shorter overloads pass
            // exactly that value, so they always pass this check.
            if (force < _pushForces[d])
            {
                // I'm not strong enough to move.
                return false;
            }

            _pushableBodies.Clear();
            // This body moves only if it is in the list GetBlockingKinematic fills; nothing below
            // moves it directly.
            KinematicBody blockingKinematic = CollisionProvider.GetBlockingKinematic(this, d, force - 1, _pushableBodies);

            // Bail with nothing to push.
            if (blockingKinematic == null || blockingKinematic.IsExpired)
            {
                foreach (var body in _pushableBodies)
                {
                    // Each listed body moves one cell. wasPushed is true when force reaches that
                    // body's resistance on its d.Opposite() side, and it lets a step be queued
                    // even mid-travel.
                    bool wasPushed = force >= body._pushForces[d.Opposite()];
                    body.MoveToAdjacentGridPosition(d, velocity, acceleration, wasPushed);
                }

                return _pushableBodies.Count > 0;
            }            

            // When blocked, both bodies raise Bumped, each with the direction it was hit from. A
            // gravity-affected mover passes 0 to SetMaximumVelocity for the direction against
            // gravity.
            _blockingBody = blockingKinematic;
            blockingKinematic.OnBump(this, d);
            OnBump(blockingKinematic, d.Opposite());

            if (AffectedByGravity)
                SetMaximumVelocity(GravityDirection.Opposite(), 0);

            return false;
        }

        public bool TryMove(Directions d, int velocity, int acceleration)
        {
            return TryMove(d, velocity, acceleration, _pushForces[d]);
        }

        public bool TryMove(Directions d, int velocity)
        {
            return TryMove(d, velocity, 0, _pushForces[d]);
        }

        public void MoveToAdjacentGridPosition(Directions d, int velocity, int acceleration, bool wasPushed)
        {
            if (d == Directions.None)
                throw new ArgumentException("Direction cannot be none.");

            MovementAxis axis = d.GetAxis();
            int newGridCoordinate = -1;
            int vel = 0;

            switch (d)
            {
                case Directions.Left:
                    vel = -velocity;

                    // Moving left, the coordinate steps only when the body is at or left of its
                    // current target pixel. If it is still travelling left toward that target, the
                    // coordinate stays and SetNewGridPosition does nothing. Example: target 32
                    // with the body at 40 gives 32 >= 40 false, so no step is queued. The other
                    // three cases mirror this.
                    if (XTargetPixels >= XScreenPixels || wasPushed)
                        newGridCoordinate = _xGridPosition - 1;
                    else
                        newGridCoordinate = _xGridPosition;

                    break;
                case Directions.Right:
                    vel = velocity;

                    if (XTargetPixels <= XScreenPixels || wasPushed)
                        newGridCoordinate = _xGridPosition + 1;
                    else
                        newGridCoordinate = _xGridPosition;

                    break;
                case Directions.Up:
                    vel = -velocity;

                    if (YTargetPixels >= YScreenPixels || wasPushed)
                        newGridCoordinate = _yGridPosition - 1;
                    else
                        newGridCoordinate = _yGridPosition;
                    break;
                case Directions.Down:
                    vel = velocity;

                    if (YTargetPixels <= YScreenPixels || wasPushed)
                        newGridCoordinate = _yGridPosition + 1;
                    else
                        newGridCoordinate = _yGridPosition;

                    break;
            }

            SetNewGridPosition(axis, newGridCoordinate, vel, acceleration, wasPushed);
        }

        public void SetNewGridPosition(MovementAxis axis, int newCoordinate, int velocity, int acceleration, bool wasPushed)
        {
            // Acceleration is added before the zero check. Velocity 0 with acceleration 2 moves at
            // 2, while 0 with 0 throws even if the coordinate is unchanged.
            velocity += acceleration;

            if (velocity == 0)
                throw new ArgumentException("Cannot move with velocity and acceleration of 0.");

            Directions d = Directions.None;

            // An unchanged coordinate returns before any state is touched, so no velocity,
            // acceleration or event is set.
            if (axis == MovementAxis.X && newCoordinate == _xGridPosition)
                return;

            if (axis == MovementAxis.Y && newCoordinate == _yGridPosition)
                return;

            if (axis == MovementAxis.X)
            {
                _accelerationX = acceleration;
                VelocityX = velocity;
                _xGridPosition = newCoordinate;
                // Direction comes from the sign after acceleration is added, so it can differ from
                // the requested side when acceleration outweighs velocity.
                d = velocity < 0 ? Directions.Left : Directions.Right;
            }
            else
            {
                _accelerationY = acceleration;

                if (newCoordinate == _yGridPosition)
                    return;

                VelocityY = velocity;
                _yGridPosition = newCoordinate;
                d = velocity < 0 ? Directions.Up : Directions.Down;
            }

            // The rectangle is recached before the event, so handlers see the new obstruction. The
            // event gets the absolute speed.
            CacheKinematicObstructionRect();

            if (GridPositionChanged != null)
                GridPositionChanged(this, d, Math.Abs(velocity), acceleration, wasPushed);
        }

        //=========================================================================================
        // Update: ApplyPhysics:
        //=========================================================================================

        public int XGridPosition
        {
            get
            {
                return _xGridPosition;
            }
        }

        public int YGridPosition
        {
            get
            {
                return _yGridPosition;
            }
        }

        public Point GridPosition { get { return new Point(_xGridPosition, _yGridPosition); } }
        public KinematicBody SupportingBody { get; private set; }

        public override void WarpTo(int x, int y)
        {
            base.WarpTo(x, y);
            // Integer division truncates toward zero. Pixels from 2×size up to 3×size−1 land in
            // cell 2, and pixel -1 lands in cell 0.
            _xGridPosition = x / Constants.KinematicObstructionGridSize;
            _yGridPosition = y / Constants.KinematicObstructionGridSize;
            
            CacheKinematicObstructionRect();
        }

        private void CacheKinematicObstructionRect()
        {
            // Centred on the cell plus offset, using integer halves. Cell (10, 4) with offset (0,
            // 0) and size 2×2 gives X 9..10 and Y 3..4; a width of 3 gives X 9..11.
            KinematicObstructionRect = new Rectangle(_xGridPosition + KinematicOffsetWithinTile.X - (GridWidth / 2), _yGridPosition + KinematicOffsetWithinTile.Y - (GridHeight / 2), GridWidth, GridHeight);
        }

        public override void Update()
        {
            if (AffectedByGravity)
            {
                ApplyGravity();
            }
            else
            {
                IsSupported = true;
            }
        }

        protected override void ApplyGravity()
        {
            bool applyGravity = false;

            // Between cells, no support check runs and the body keeps its current vertical
            // velocity.
            if ( ReachedTargetY )
            {
                // Check first to see if we're still supported by SupportingBody.
                if (_lastGravityCheckedPosition == GridPosition && SupportingBody != null && SupportingBody.CollidesWithKinematic(this, Directions.Down))
                {
                    // The fast path needs the grid position unchanged since grounding, the old
                    // SupportingBody still overlapping this body shifted one cell down, and
                    // CanBlock still true. If only CanBlock fails, the cached position is set to
                    // (-100, -100) so it cannot match, forcing the full search.
                    if (CollisionService.CanBlock(this, SupportingBody))
                    {
                        // Yup - still on SupportingBody.
                        return;
                    }

                    _lastGravityCheckedPosition = new Point(-100, -100);
                }
                    
                KinematicBody supportingBody = GetSupportingBody();
                bool hasGround = supportingBody != null;

                if ( hasGround )
                {
                    // Grounded:
                    SupportingBody = supportingBody;
                    // Grounding zeroes velocity and the accumulator, and records the position for
                    // the next fast-path check.
                    IsSupported = true;
                    VelocityY = 0;
                    _gravityAccumulator = 0;
                    _lastGravityCheckedPosition = GridPosition;
                }
                else
                {
                    // Ungrounded:
                    SupportingBody = null;

                    // The accumulator's sign picks the step. Zero or positive tries one cell
                    // toward gravity at that speed; negative tries one cell against gravity at its
                    // magnitude. Both add gravity's acceleration.
                    if ( _gravityAccumulator >= 0 )
                    {
                        TryMove(GravityDirection, _gravityAccumulator, Constants.GravitySubPixelsPerFrameSquared, _pushForces[GravityDirection] );
                    }
                    else
                    {
                        TryMove(GravityDirection.Opposite(), -_gravityAccumulator, Constants.GravitySubPixelsPerFrameSquared, _pushForces[GravityDirection]);
                    }

                    IsSupported = false;
                    applyGravity = true;
                    _accelerationY = Constants.GravitySubPixelsPerFrameSquared;
                }
            }

            // Also runs while the body is between cells, so the next check starts from the current
            // VelocityY.
            _gravityAccumulator = VelocityY;

            if ( applyGravity )
            {
                VelocityY = _gravityAccumulator;
            }
        }

        public override void MoveWithVelocity(MovementAxis axis)
        {
            // Move instantaneously:
            if (BodyType == BodyTypes.NonMoving)
            {
                // The dynamic rectangle is built once, while its width is still 0, and frame
                // movement is zeroed.
                if (DynamicObstructionRect.Width == 0) CacheDynamicObstructionRect();
                MovementSinceLastFrame = Vector2.Zero;
                return;
            }

            base.MoveWithVelocity(axis);

            if (axis == MovementAxis.X)
            {
                // Acceleration is added after the base move, so it changes the next frame's step.
                // The target test looks only along velocity's sign, so a body that overshoots is
                // snapped back onto its target.
                VelocityX += _accelerationX;

                if ((VelocityX < 0 && XScreenPixels <= XTargetPixels) || (VelocityX > 0 && XScreenPixels >= XTargetPixels))
                {
                    // We reached our MoveToPosition.
                    SnapToTargetPosition(axis);
                }
            }
            else
            {
                VelocityY += _accelerationY;

                if ((VelocityY < 0 && YScreenPixels <= YTargetPixels) || (VelocityY > 0 && YScreenPixels >= YTargetPixels))
                {
                    // We reached our MoveToPosition.
                    SnapToTargetPosition(axis);
                    return;
                }
            }
        }

        /// <summary>
        /// Target pixel for the current cell: the cell index times the grid size, less the actor's
        /// offset from the kinematic origin.
        /// </summary>
        private int XTargetPixels { get { return (_xGridPosition * Constants.KinematicObstructionGridSize) - ActorOffsetFromKinematicOrigin.X; } }
        private int YTargetPixels { get { return (_yGridPosition * Constants.KinematicObstructionGridSize) - ActorOffsetFromKinematicOrigin.Y; } }

        private void SnapToTargetPosition(MovementAxis axis)
        {
            if (axis == MovementAxis.X)
            {
                VelocityX = 0;
                _accelerationX = 0;
                // Sub-pixels are 256 per pixel, so this lands exactly on the target pixel and
                // stops motion on that axis.
                XSubPixelLocal = XTargetPixels * 256;
            }
            else
            {
                VelocityY = 0;
                _accelerationY = 0;
                YSubPixelLocal = YTargetPixels * 256;
            }
        }

        public bool ReachedTargetX
        {
            get
            {
                // Exact equality, so a body between cells reports false.
                return (XScreenPixels == XTargetPixels);
            }
        }

        public bool ReachedTargetY
        {
            get
            {
                return ( YScreenPixels == YTargetPixels );
            }
        }

        public bool ReachedTarget
        {
            get 
            {
                return ( ReachedTargetX && ReachedTargetY );
            }
        }

        public bool IsSupported { get; private set; }
    }
}
