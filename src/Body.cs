/*
 * Simulates a rectangular body in fixed point, where 256 subpixels make one pixel. Velocities in
 * subpixels per frame move a local center position, and an offset provider shifts it into screen
 * pixels. The cached DynamicObstructionRect, in whole pixels, is what the overlap, support and
 * room-edge tests compare. Each frame StorePositionAtStartOfFrame runs first, then a subclass's
 * Update moves the body one axis at a time, and per-frame deltas, halts and velocity changes are
 * measured against the values stored at that first step. Nudges requested during a frame wait in
 * private fields until MoveWithVelocity applies and clears them.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    public abstract class Body : IOffsetProvider
    {
        /// <summary>
        /// Sentinel for no pending warp target. MoveWithVelocity compares each component against
        /// it, so a real warp target at pixel -1000 on an axis would be ignored on that axis.
        /// </summary>
        private static readonly Point EmptyPoint = new Point(-1000, -1000);

        /// <summary>
        /// Zero-offset provider for bodies that are not part of a composite. The private
        /// constructor stops callers outside Body from creating more, so such bodies share
        /// Instance.
        /// </summary>
        protected class DefaultOffsetProvider : IOffsetProvider
        {
            public static readonly IOffsetProvider Instance = new DefaultOffsetProvider();

            #region IOffsetProvider Members

            public Int32 XSubPixelLocal
            {
                get
                {
                    return 0;
                }
            }

            public Int32 YSubPixelLocal
            {
                get
                {
                    return 0;
                }
            }

            #endregion

            private DefaultOffsetProvider()
            {
            }
        }
        /// <summary>
        /// BodyType is fixed here; GetSupportedStatus reads it to rule out moving kinematics.
        /// </summary>
        protected Body(BodyTypes bodyType)
            : base()
        {
            BodyType = bodyType;
        }

        /// <summary>
        /// When set on a kinematic that is tested as a floor, GetSupportedStatus reports any
        /// dynamic body on it as Unsupported.
        /// </summary>
        public Boolean DoNotClipDynamics = false;
        public Boolean IgnoreIntersections = false;
        public Boolean IgnoreIntersectionsWithKinematics = false;
        public Boolean CannotBeSupported = false;
        public Boolean AffectedByGravity = false;
        public String Name;
        public Boolean HasZeroMass = false;

        public readonly BodyTypes BodyType;
        public Object Tag { get; set; }

        /// <summary>
        /// Pending nudge for this frame in signed subpixels: positive means Right or Down, negative
        /// means Left or Up. Nudge decides which request wins, and MoveWithVelocity adds the value
        /// and then clears it.
        /// </summary>
        private Int32 _xSubPixelsToNudgeThisFrame;
        private Int32 _ySubPixelsToNudgeThisFrame;
        /// <summary>
        /// Screen-pixel position and velocity captured by StorePositionAtStartOfFrame.
        /// MovedThisFrame, MovementSinceLastFrame, VelocityHalted and VelocityChangeSinceLastFrame
        /// all measure against these.
        /// </summary>
        protected Int32 _prevScreenX;
        protected Int32 _prevScreenY;
        protected Int32 _velocityLastFrameX;
        protected Int32 _velocityLastFrameY;
        /// <summary>
        /// Backing fields for VelocityX and VelocityY, whose setters clamp to plus or minus
        /// Constants.GlobalMaxVelocity. StorePositionAtStartOfFrame reads these fields directly.
        /// </summary>
        private Int32 _velocityX;
        private Int32 _velocityY;


        public event CollisionEventHandler IntersectionDetected;
        public event CollisionEventHandler Clipped;
       

        /// <summary>
        /// Raises IntersectionDetected with Directions.None, because an overlap carries no edge. An
        /// override that skips the base call silences the event.
        /// </summary>
        public virtual void OnIntersection(Body collidedBody)
        {
            if (this.IntersectionDetected != null)
            {
                this.IntersectionDetected(this, collidedBody, Directions.None);
            }
        }

        /// <summary>
        /// Raises Clipped with the wall and the edge the caller passes in, with this body as
        /// sender.
        /// </summary>
        public virtual void OnClip(KinematicBody wall, Directions clipDirection)
        {            
            if(this.Clipped != null)
                this.Clipped(this, wall, clipDirection);
        }

        /// <summary>
        /// Must be set before GetNearestSafePoint is called, because that method forwards to it.
        /// </summary>
        public ICollisionService CollisionProvider { get; set; }

        #region Destruction

        public event EventHandler Destroyed;

        /// <summary>
        /// Indicates this object should be removed from the attached scene.
        /// </summary>
        public void Destroy()
        {
            // IsExpired is set before the event fires, so Destroyed handlers already see the body
            // as expired.
            this.IsExpired = true;

            if (this.Destroyed != null)
            {
                this.Destroyed(this, null);
            }
        }

        /// <summary>
        /// Indicates if this object should be removed from the attached scene.
        /// </summary>
        public Boolean IsExpired { get; private set; }

        #endregion

        #region Position

        // Every body has a screen offset or "position" that is added to all position properties of
        // the body which is more significant when the body is part of a composite.
        public IOffsetProvider OffsetProvider = DefaultOffsetProvider.Instance;

        // X & Y describe where the CENTER of the Body will be.
        public Directions GravityDirection = Directions.Down;
        /// <summary>
        /// Pending warp target in whole pixels. On each axis, MoveWithVelocity places the body
        /// there before adding velocity and then resets that component.
        /// </summary>
        private Point _warpTargetPosition = EmptyPoint;
        /// <summary>
        /// Half extents in subpixels. The default of 8 * 256 makes a 16 by 16 pixel body, and
        /// SetDimensions sets them from pixels.
        /// </summary>
        public Int32 HalfWidthSubpixel = 8 * 256;
        public Int32 HalfHeightSubpixel = 8 * 256;
        /// <summary>
        /// Per-body speed cap, 7 pixels per frame by default. Only Accelerate and
        /// SetMinimumVelocity enforce it; the velocity setters enforce only the global cap.
        /// </summary>
        public Int32 MaxVelocity = 7 * 256;
        public Directions FeetDirection = Directions.Down;
        
        /// <summary>
        /// All body types must implement this method.
        /// Once per frame, the engine (actually, its parent) calls this to determine how forces (gravity, user interaction, etc.) move the body.
        /// Update will usually update its velocity and then defer to MoveWithVelocity(MovementAxes.X).
        /// </summary>
        public abstract void Update();

        protected abstract void ApplyGravity();

        /// <summary>
        /// Jumps at once to a whole-pixel position and drops any fraction. The cached rectangle and
        /// the start-of-frame position are not touched here, so the next MoveWithVelocity counts
        /// the jump in MovementSinceLastFrame.
        /// </summary>
        public virtual void WarpTo(Int32 x, Int32 y)
        {
            this.XSubPixelLocal = x * 256;
            this.YSubPixelLocal = y * 256;
        }

        /// <summary>
        /// Must run after any position change so that overlap, support and room-bounds tests see
        /// the new place. MoveWithVelocity calls it after each axis.
        /// </summary>
        public void CacheDynamicObstructionRect()
        {
            this.DynamicObstructionRect = this.GetDynamicObstructionRect();
        }

        private Rectangle GetDynamicObstructionRect()
        {            
            // The half extents are truncated to whole pixels and the rectangle is placed around
            // the screen-pixel center. Example: a local X of 40*256+100 with half width 8*256
            // gives screen X 40, left edge 32 and width 16.
            return new Rectangle(this.XScreenPixels - this.HalfWidthSubpixel / 256, this.YScreenPixels - this.HalfHeightSubpixel / 256, this.WidthSubpixel / 256, this.HeightSubpixel / 256);
        }

        /// <summary>
        /// Called by level initialization to kickstart pushing behavior.
        /// </summary>
        public void Nudge(Directions d, Int32 subPixels)
        {
            // A negative amount becomes a positive nudge the opposite way, so Nudge(Left, -100)
            // acts as Nudge(Right, 100).
            if (subPixels < 0)
            {
                d = d.Opposite();
                subPixels = -subPixels;
            }
            switch (d)
            {
                case Directions.Right:
                    // Within one frame the larger request in the same direction wins: Nudge(Right,
                    // 300) followed by Nudge(Right, 200) leaves 300. A request in the opposite
                    // direction always replaces a pending one, because a positive value is never
                    // below a negative one.
                    if (_xSubPixelsToNudgeThisFrame < subPixels)
                    {
                        _xSubPixelsToNudgeThisFrame = subPixels;
                    }
                    break;
                case Directions.Down:
                    if (_ySubPixelsToNudgeThisFrame < subPixels)
                    {
                        _ySubPixelsToNudgeThisFrame = subPixels;
                    }
                    break;
                case Directions.Left:
                    if (_xSubPixelsToNudgeThisFrame > -subPixels)
                    {
                        _xSubPixelsToNudgeThisFrame = -subPixels;
                    }
                    break;
                case Directions.Up:
                    if (_ySubPixelsToNudgeThisFrame > -subPixels)
                    {
                        _ySubPixelsToNudgeThisFrame = -subPixels;
                    }
                    break;
                default:
                    // Any direction other than the four cardinals throws, because it has no axis
                    // to push along.
                    throw new InvalidOperationException();
            }

            // StorePositionAtStartOfFrame clears this again at the start of the next frame.
            this.WasNudgedThisFrame = true;
        }

        public Boolean WasNudgedThisFrame { get; private set; }

        public void SetDimensions(Int32 halfWidthInPixels, Int32 halfHeightInPixels)
        {           
            this.HalfWidthSubpixel = halfWidthInPixels * 256;
            this.HalfHeightSubpixel = halfHeightInPixels * 256;
        }

        public Int32 WidthSubpixel { get { return this.HalfWidthSubpixel * 2; } }
        public Int32 HeightSubpixel { get { return this.HalfHeightSubpixel * 2; } }

        #region Local Coordinates

        /// <summary>
        /// Position of the body's center in subpixels, relative to its OffsetProvider. These also
        /// serve as Body's own IOffsetProvider members, so one body can act as the offset of
        /// another.
        /// </summary>
        public Int32 XSubPixelLocal { get; protected set; }
        public Int32 YSubPixelLocal { get; protected set; }

        #endregion

        #region Global Coordinates

        // Global coordinates include the parent offset of any surrounding composite.

        public Int32 XFractional { get { return (this.XSubPixelLocal + this.OffsetProvider.XSubPixelLocal) % 256; } }
        /// <summary>
        /// Integer division and remainder truncate toward zero. A global position of -300 subpixels
        /// therefore gives -1 pixel and a fraction of -44, not -2 and 212.
        /// </summary>
        public Int32 YFractional { get { return (this.YSubPixelLocal + this.OffsetProvider.YSubPixelLocal) % 256; } }
        public Int32 XScreenPixels { get { return (this.XSubPixelLocal + this.OffsetProvider.XSubPixelLocal) / 256; } }
        public Int32 YScreenPixels { get { return (this.YSubPixelLocal + this.OffsetProvider.YSubPixelLocal) / 256; } }

        #endregion

        /// <summary>
        /// These edges are in local subpixels and leave out the offset provider, unlike the
        /// screen-pixel rectangle.
        /// </summary>
        public Int32 TopSubPixel { get { return this.YSubPixelLocal - this.HalfHeightSubpixel; } }
        public Int32 BottomSubPixel { get { return this.YSubPixelLocal + this.HalfHeightSubpixel; } }
        public Int32 LeftSubPixel { get { return this.XSubPixelLocal - this.HalfWidthSubpixel; } }
        public Int32 RightSubPixel { get { return this.XSubPixelLocal + this.HalfWidthSubpixel; } }

        public Point PositionPixel { get { return new Point(this.XScreenPixels, this.YScreenPixels); } }

        #endregion
        
        #region Velocity

        /// <summary>
        /// The x-velocity as recorded at the start of this frame.
        /// </summary>
        public Int32 VelocityLastFrameX { get { return this._velocityLastFrameX; } }
        public Int32 VelocityLastFrameY { get { return this._velocityLastFrameY; } }

        /// <summary>
        /// True only on a frame in which velocity on that axis is zero after being nonzero at the
        /// start of the frame.
        /// </summary>
        public Boolean VelocityHaltedX { get { return this.VelocityX == 0 && _velocityLastFrameX != 0; } }
        public Boolean VelocityHaltedY { get { return this.VelocityY == 0 && _velocityLastFrameY != 0; } }


        /// <summary>
        /// Called once at the beginning of any frame.  Records the starting position, used for collision detection and 
        /// calculation purposes.
        /// </summary>
        public virtual void StorePositionAtStartOfFrame()
        {
            // Reset our flags.
            this.WasNudgedThisFrame = false;
            // Stored in whole screen pixels, so movement within one pixel does not count for
            // MovedThisFrame.
            _prevScreenX = XScreenPixels;
            _prevScreenY = YScreenPixels;
            _velocityLastFrameX = _velocityX;
            _velocityLastFrameY = _velocityY;
        }

        public Boolean MovedThisFrame
        {
            get
            {
                return (XScreenPixels != _prevScreenX || this.YScreenPixels != this._prevScreenY);
            }
        }

        /// <summary>
        /// MoveWithVelocity recomputes this in whole screen pixels, measured from
        /// StorePositionAtStartOfFrame. GetClippingEdgeByRelativeMovement compares two bodies
        /// through it.
        /// </summary>
        public Vector2 MovementSinceLastFrame { get; protected set; }

        public Vector2 VelocityChangeSinceLastFrame
        {
            get
            {
                return new Vector2(_velocityX - _velocityLastFrameX, _velocityY - _velocityLastFrameY);
            }
        }
        public Int32 VelocityX
        {
            get
            {
                return this._velocityX;
            }
            protected set
            {
                // Clamps on every write, including writes from Accelerate, Bounce and
                // ApplyFriction.
                if (value < -Constants.GlobalMaxVelocity || value > Constants.GlobalMaxVelocity)
                {
                    value = value < 0 ? -Constants.GlobalMaxVelocity : Constants.GlobalMaxVelocity;
                }
                this._velocityX = value;
            }
        }

        public Int32 VelocityY
        {
            get
            {
                return this._velocityY;
            }
            protected set
            {
                if (value < -Constants.GlobalMaxVelocity || value > Constants.GlobalMaxVelocity)
                {
                    value = value < 0 ? -Constants.GlobalMaxVelocity : Constants.GlobalMaxVelocity;
                }

                this._velocityY = value;
            }
        }

        /// <summary>
        /// Moves by velocity and then applies and nudging that happened this frame.
        /// </summary>
        public virtual void MoveWithVelocity(MovementAxis axis)
        {
            // Each call moves along one axis only, so callers can test collisions on X before
            // moving on Y. Within an axis the order is warp, then velocity, then the pending
            // nudge, which is cleared so it acts for one frame only.
            if (axis == MovementAxis.X)
            {
                if (this._warpTargetPosition.X != Body.EmptyPoint.X)
                {
                    this.XSubPixelLocal = this._warpTargetPosition.X * 256;
                    this._warpTargetPosition = new Point(Body.EmptyPoint.X, this._warpTargetPosition.Y);
                }

                this.XSubPixelLocal += this.VelocityX;

                XSubPixelLocal += _xSubPixelsToNudgeThisFrame;
                _xSubPixelsToNudgeThisFrame = 0;
            }
            else
            {
                if (this._warpTargetPosition.Y != Body.EmptyPoint.Y)
                {
                    this.YSubPixelLocal = this._warpTargetPosition.Y * 256;
                    this._warpTargetPosition = new Point(Body.EmptyPoint.Y, this._warpTargetPosition.Y);
                }

                this.YSubPixelLocal += this.VelocityY;                

                YSubPixelLocal += _ySubPixelsToNudgeThisFrame;
                _ySubPixelsToNudgeThisFrame = 0;
            }

            // The rectangle and the movement are refreshed after each axis. After the X call, the
            // Y component of MovementSinceLastFrame still reflects the start-of-frame Y.
            CacheDynamicObstructionRect();

            this.MovementSinceLastFrame = new Vector2(XScreenPixels - _prevScreenX, YScreenPixels - _prevScreenY);
        }

        /// <summary>
        /// Both components go through the clamping setters; MaxVelocity is not applied here.
        /// </summary>
        public void SetVelocityVector(Int32 xSubpixelsPerFrame, Int32 ySubpixelsPerFrame)
        {
            this.VelocityX = xSubpixelsPerFrame;
            this.VelocityY = ySubpixelsPerFrame;
        }

        public void AdjustVelocity(Vector2 v)
        {
            // The vector components are truncated toward zero to whole subpixels before they are
            // added, and the sums are limited only by the global cap.
            VelocityX += (Int32)v.X;
            VelocityY += (Int32)v.Y;
        }

        public void Bounce(MovementAxis axis)
        {
            // Speeds under 128 subpixels, half a pixel per frame, stop instead of rebounding. A
            // faster X velocity reverses at full speed and a faster Y velocity at half speed, and
            // both then lose 5 percent. Example: VelocityY 1000 becomes -500 and then -475;
            // VelocityX 1000 becomes -1000 and then -950.
            if (axis == MovementAxis.X)
            {
                if (Math.Abs(VelocityX) < 128)
                {
                    this.VelocityX = 0;                    
                }
                else
                {
                    this.VelocityX = -VelocityX;
                }
                ApplyFriction(MovementAxis.X, .95f);
            }
            else
            {
                if (Math.Abs(VelocityY) < 128)
                {
                    this.VelocityY = 0;                    
                }
                else
                {
                    this.VelocityY = -VelocityY / 2;
                }
                ApplyFriction(MovementAxis.Y, .95f);
            }
        }

        /// <summary>
        /// Sets the velocity to the minimum of the current or provided value, unless the value or current is zero.
        /// Also clips based on MaxVelocity;
        /// </summary>
        public void SetMinimumVelocity(Directions direction, Int32 newVelocity)
        {
            // A negative speed flips the direction, so SetMinimumVelocity(Right, -500) guarantees
            // at least 500 moving left.
            if (newVelocity < 0)
            {
                // We can always set the minimum, but it changes direction.
                direction = direction.Opposite();
                newVelocity = -newVelocity;
            }
            
            if (newVelocity > Constants.GlobalMaxVelocity)
            {
                newVelocity = Constants.GlobalMaxVelocity;
            }

            // Velocity changes only when it is slower in the requested direction. With VelocityX
            // 300, Right 500 gives 500; VelocityX 800 stays 800; Left 500 starting from 300 gives
            // -500. The other axis is untouched.
            switch (direction)
            {
                #region case Left

                case Directions.Left:
                    this.VelocityX = Math.Min(this.VelocityX, -newVelocity);
                    break;

                #endregion

                #region case Right

                case Directions.Right:
                    this.VelocityX = Math.Max(this.VelocityX, newVelocity);
                    break;

                #endregion

                #region case Up

                case Directions.Up:
                    this.VelocityY = Math.Min(VelocityY, -newVelocity);
                    break;

                #endregion

                #region case Down

                case Directions.Down:
                    this.VelocityY = Math.Max(VelocityY, newVelocity);
                    break;

                    #endregion
            }

            // The axis is then clipped to this body's MaxVelocity, which can leave it below
            // newVelocity when MaxVelocity is smaller.
            ClipVelocityToMax(direction.GetAxis(), MaxVelocity);
        }

        /// <summary>
        /// Applies the same Min and Max comparisons as SetMinimumVelocity, but without sign
        /// handling or clipping. It throws on any direction other than the four cardinals.
        /// </summary>
        protected void SetMaximumVelocity(Directions d, Int32 newVelocity)
        {
            switch (d)
            {
                case Directions.Up:
                    this.VelocityY = Math.Min(VelocityY, -newVelocity);
                    break;
                case Directions.Down:
                    this.VelocityY = Math.Max(VelocityY, newVelocity);
                    break;
                case Directions.Left:
                    this.VelocityX = Math.Min(VelocityX, -newVelocity);
                    break;
                case Directions.Right:
                    this.VelocityX = Math.Max(VelocityX, newVelocity);
                    break;
                default:
                    throw new InvalidOperationException();
            }

        }

        public void Halt(MovementAxis axis)
        {
            if (axis == MovementAxis.Y)
            {
                this.VelocityY = 0;
            }
            else
            {
                this.VelocityX = 0;
            }
        }

        public void Accelerate(Directions d, Int32 subPixelsPerFrame)
        {
            Accelerate(d, subPixelsPerFrame, MaxVelocity);
        }

        /// <summary>
        /// Adds along one axis and then clamps that axis to max. Example: VelocityX 1700
        /// accelerated Right by 200 reaches 1900 and is clipped to the default cap of 1792.
        /// </summary>
        public void Accelerate(Directions d, Int32 subPixelsPerFrame, Int32 max)
        {
            switch (d)
            {
                case Directions.Down:
                    VelocityY += subPixelsPerFrame;
                    break;
                case Directions.Up:
                    VelocityY -= subPixelsPerFrame;
                    break;
                case Directions.Right:
                    VelocityX += subPixelsPerFrame;
                    break;
                case Directions.Left:
                    VelocityX -= subPixelsPerFrame;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            ClipVelocityToMax(d.GetAxis(), max);
        }

        public void ApplyFriction(MovementAxis axis, float friction)
        {
            if (friction < 0 || friction > 1)
            {
                throw new ArgumentException("Friction must be between 0 and 1.");
            }
            
            if (axis == MovementAxis.X)
            {
                // The cast truncates toward zero, so small speeds die out: 0.95 * 19 = 18.05
                // becomes 18, and 0.95 * 1 becomes 0.
                VelocityX = (int)(friction * VelocityX);
            }
            else
            {
                VelocityY = (int)(friction * VelocityY);
            }
        }

        /// <summary>
        /// Clamps one axis to plus or minus maximum and leaves the other axis alone.
        /// </summary>
        private void ClipVelocityToMax(MovementAxis axis, Int32 maximum)
        {
            if (axis == MovementAxis.X)
            {
                if (VelocityX > maximum)
                {
                    VelocityX = maximum;
                }
                else if (VelocityX < -maximum)
                {
                    VelocityX = -maximum;
                }
            }
            else
            {
                if (VelocityY > maximum)
                {
                    VelocityY = maximum;
                }
                else if (VelocityY < -maximum)
                {
                    VelocityY = -maximum;
                }
            }
        }

        #endregion

        #region Collision/Clipping

        public Point GetNearestSafePoint(Body checkBody)
        {
            // The result comes from CollisionProvider, which is given this body's pixel center and
            // checkBody.
            return this.CollisionProvider.GetNearestSafePoint(this.PositionPixel, checkBody);
        }

        public static Directions GetSharedEdge(Rectangle rm, Rectangle rw)
        {
            // Each pair of comparisons amounts to equality, so the edges must touch exactly while
            // the rectangles strictly overlap on the other axis; touching only at a corner gives
            // None. Checks run in the order Down, Right, Left, Up, and the result names the side
            // of rm that touches rw. Example: rm (0,0,16,16) and rw (8,16,16,16) share rm's bottom
            // at 16, so the result is Down.
            if (rm.Bottom >= rw.Top && rm.Bottom <= rw.Top && rm.Right > rw.Left && rm.Left < rw.Right)
            {
                return Directions.Down;
            }
            else if (rm.Right >= rw.Left && rm.Right <= rw.Left && rm.Bottom > rw.Top && rm.Top < rw.Bottom)
            {
                return Directions.Right;
            }
            else if (rm.Left >= rw.Right && rm.Left <= rw.Right && rm.Bottom > rw.Top && rm.Top < rw.Bottom)
            {
                return Directions.Left;
            }
            else if (rm.Top >= rw.Bottom && rm.Top <= rw.Bottom && rm.Right > rw.Left && rm.Left < rw.Right)
            {
                return Directions.Up;
            }
            return Directions.None;
        }

        /// <summary>
        /// True when this body is standing on the possibleFloor.
        /// </summary>
        public static Boolean IsStandingOn(Body weightedBody, KinematicBody possibleFloor)
        {
            
            // Uses the cached rectangles, so both bodies need CacheDynamicObstructionRect or
            // MoveWithVelocity to have run since they last moved.
            Rectangle a = weightedBody.DynamicObstructionRect;
            Rectangle b = possibleFloor.DynamicObstructionRect;

            // The feet edge must touch the floor's opposite edge exactly, with strict overlap on
            // the other axis. Example: with feet Down and a bottom edge at 100, the body stands on
            // a floor whose top is at 100. Any other FeetDirection returns false.
            switch (weightedBody.FeetDirection)
            {
                case Directions.Down:
                    if (a.Left < b.Right && a.Right > b.Left && a.Bottom == b.Top)
                    {
                        return true;
                    }
                    break;
                case Directions.Right:
                    if (a.Top < b.Bottom && a.Bottom > b.Top && a.Right == b.Left)
                    {
                        return true;
                    }
                    break;
                case Directions.Up:
                    if (a.Left < b.Right && a.Right > b.Left && a.Top == b.Bottom)
                    {
                        return true;
                    }
                    break;
                case Directions.Left:
                    if (a.Top < b.Bottom && a.Bottom > b.Top && a.Left == b.Right)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Calculates whether this body is supported by possibleFloor, respects settings like IgnoreIntersectionsWithKinematics and DoNotClipDynamics.
        /// </summary>
        public BodySupportStates GetSupportedStatus(KinematicBody possibleFloor)
        {
            // Assumption: Kinematics don't SUPPORT, only dynamics do.  So handle the case where we are actually a kinematic.
            if (this.BodyType == BodyTypes.MovingKinematic)
            {
                // If we are a kinematic, we don't care about support.
                return BodySupportStates.Unsupported;
            }

            if (possibleFloor == null)
            {
                // Because maybe the only "floor" we were trying to be checked against has been destroyed?  Eh, whatever.
                return BodySupportStates.Unsupported;
            }

            if (this == possibleFloor)
            {
                // Because we can never support ourselves.  This is a typical call when "NoClip" is enabled.
                return BodySupportStates.Unsupported;
            }

            if (this is KinematicBody && possibleFloor.KinematicClippingMode == ClippingModes.DoesNotClip)
            {
                // Because:
                // 1) We're a Kinematic we can never be supported (assumption!).
                // 2) possibleFloor presents as NoSupport, so it never supports, so this body is definitively Unsupported.
                return BodySupportStates.Unsupported;
            }

            if (this is DynamicBody && possibleFloor.DoNotClipDynamics)
            {
                // Because possibleFloor will let you go through them when rising up, so when falling down they never support you.
                return BodySupportStates.Unsupported;
            }

            // The big check.  Is this body visibly standing on possibleFloor?
            // We mimic the vanilla behavior by checking, "if this.y + this.height == otherwall.y."
            Boolean standingOn = IsStandingOn(this, possibleFloor);
            // This method only ever produces Unsupported or FullySupported.
            if (!standingOn)
            {
                return BodySupportStates.Unsupported;
            }
            else
            {
                return BodySupportStates.FullySupported;
            }
        }

        /// <summary>
        /// A rectangle positioned in global screen coords, suitable for drawing from a camera.
        /// </summary>
        public Rectangle DynamicObstructionRect { get; private set; }

        /// <summary>
        /// The comparisons are strict, so rectangles that only share an edge do not collide. All
        /// three overloads apply this same test to cached rectangles.
        /// </summary>
        public Boolean CollidesWithDynamic(Rectangle rect)
        {
            if (DynamicObstructionRect.Right > rect.X &&
                DynamicObstructionRect.Bottom > rect.Y &&
                DynamicObstructionRect.X < rect.Right &&
                DynamicObstructionRect.Y < rect.Bottom)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Boolean CollidesWithDynamic(Body body2)
        {
            if (DynamicObstructionRect.Right > body2.DynamicObstructionRect.X &&
                DynamicObstructionRect.Bottom > body2.DynamicObstructionRect.Y &&
                DynamicObstructionRect.X < body2.DynamicObstructionRect.Right &&
                DynamicObstructionRect.Y < body2.DynamicObstructionRect.Bottom)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public static Boolean CollidesWithDynamic(Body body1, Body body2)
        {
            if (body1.DynamicObstructionRect.Right > body2.DynamicObstructionRect.X &&
                body1.DynamicObstructionRect.Bottom > body2.DynamicObstructionRect.Y &&
                body1.DynamicObstructionRect.X < body2.DynamicObstructionRect.Right &&
                body1.DynamicObstructionRect.Y < body2.DynamicObstructionRect.Bottom)
            {
                return true;
            }
            else
            {
                return false;
            }

        }


        public static Directions GetClippingEdgeByRelativeMovement(Body movingBody, Body checkBody, MovementAxis axis)
        {
            // Subtracting the other body's movement means a body carried along with checkBody
            // shows no relative motion. Example: a moving body that moved +3 pixels on X against a
            // checkBody that moved +1 gives +2 and Right; equal movement gives None.
            var relativeMovement = (movingBody.MovementSinceLastFrame - checkBody.MovementSinceLastFrame);

            if (axis == MovementAxis.X)
            {
                // Direction is in relation to the clipee, i.e. the body with velocity and NOT the body with movement due to "other forces."
                if (relativeMovement.X < 0)
                {
                    return Directions.Left;
                }
                else if (relativeMovement.X > 0)
                {
                    return Directions.Right;
                }
            }
            else
            {
                if (relativeMovement.Y > 0)
                {
                    return Directions.Down;
                }
                else if (relativeMovement.Y < 0)
                {
                    return Directions.Up;
                }
            }

            return Directions.None;
        }

        /// <summary>
        /// Typically used to calculate clipping orientation or the direction that a body should be Nudged.
        /// The orientation returned is from the perspective of body1; orientation is the direction body1 should be moved to be OUTSIDE of body2.
        /// </summary>
        public static Directions GetOrientationWith(Body body1, Body body2, out Int32 delta, MovementAxis axis)
        {
            // The shorter side of the overlap picks the axis to separate on, and delta is that
            // side's length in pixels; a tie goes to X. The direction points body1 away from
            // body2's center, and equal centers give Down or Right. Example: an overlap 16 wide
            // and 3 high, with body1's center below body2's, gives Up with delta 3.
            var distanceToMove = Rectangle.Intersect(body1.DynamicObstructionRect, body2.DynamicObstructionRect);

            if (distanceToMove.Height < distanceToMove.Width)
            {
                delta = distanceToMove.Height;
                if (body1.YScreenPixels > body2.YScreenPixels)
                {
                    return Directions.Up;
                }
                else
                {
                    return Directions.Down;
                }
            }
            else
            {
                delta = distanceToMove.Width;
                if (body1.XScreenPixels > body2.XScreenPixels)
                {
                    return Directions.Left;
                }
                else
                {
                    return Directions.Right;
                }
            }
        }

        #endregion == Collision/Clipping ==

        #region Room Edges

        public event RoomBoundsEventHandler LeavingRoom;

        /// <summary>
        /// max is the room's extent in pixels on the given axis, and the test uses the cached
        /// rectangle. X checks the left edge before the right, and Y checks the bottom before the
        /// top. An edge exactly at max counts as leaving: with max 320, a 16 pixel rectangle at
        /// left 310 reaches 326 and reports PartiallyLeavingRoom Right, and at left 320 it reports
        /// CompletelyLeftRoom.
        /// </summary>
        public void CheckWithinRoomBounds(MovementAxis axis, Int32 max)
        {
            Directions direction = Directions.None;
            RoomBoundsState roomBoundsState = RoomBoundsState.WithinRoom;
            Rectangle r = this.DynamicObstructionRect;
            if (axis == MovementAxis.X)
            {
                if (r.Left < 0)
                {
                    direction = Directions.Left;
                    if (r.Right <= 0)
                    {
                        roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
                    }
                    else
                    {
                        roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
                    }
                }
                else if (r.Right >= max)
                {
                    direction = Directions.Right;
                    if (r.Left >= max)
                    {
                        roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
                    }
                    else
                    {
                        roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
                    }
                }
            }
            else
            {
                if (r.Bottom >= max)
                {
                    direction = Directions.Down;
                    if (r.Top >= max)
                    {
                        roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
                    }
                    else
                    {
                        roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
                    }
                }
                else if (r.Top < 0)
                {
                    direction = Directions.Up;
                    if (r.Bottom <= 0)
                    {
                        roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
                    }
                    else
                    {
                        roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
                    }
                }
            }

            // Fires only when the body is outside the room and the event has listeners; the body
            // itself is not moved or changed.
            if (roomBoundsState != RoomBoundsState.WithinRoom && LeavingRoom != null)
            {
                LeavingRoom(this, roomBoundsState, direction);
            }

        }

        #endregion
        public override string ToString()
        {
            // The fraction prints as a count out of 256, not as a decimal, so 40.100 means 40
            // pixels plus 100/256.
            return Name + " [" + XScreenPixels + '.' + XFractional + "," + YScreenPixels + '.' + YFractional + "], " +
                "Velocity[" + VelocityX + "," + VelocityY + "]";
        }
    }
}
