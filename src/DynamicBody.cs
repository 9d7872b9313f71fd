/*
 * Models a body moved by gravity that can stand on, cling to and ride kinematic bodies.
 * StorePositionAtStartOfFrame records the current support. CheckSupportingBodyStatus drops a
 * support that no longer holds, and TryFindNewSupportingBody asks the collision provider for a new
 * floor. Update applies gravity only while the body is unsupported. ClipToEdge snaps the body
 * against a wall and may make that wall its support. Assigning SupportingBody relinks the offset
 * provider, so the local sub-pixel position is measured from the body it stands on.
 */
using System;
using Microsoft.Xna.Framework;
using TelraNix;

namespace TelraNix.Engine
{
    public class DynamicBody : Body
    {
        #region Properties
        public bool CanZoomGrip;
        public ZoomerTypes ZoomerType;
        public bool IsWallZoomer;
        public bool Bounces;
        public event BodyEventHandler BeginFall;
        public event BodyEventHandler BeforeClip;
        public event BodyEventHandler AfterClip;

        public bool IsSupportedThisFrame { get { return SupportingBody != null; } }
        public bool WasSupportedLastFrame { get { return SupportingBodyLastFrame != null; } }
        public bool OrientationCollisionMode;
        public int OrientationCollisionTolerance;
        public int ClipTolerance = 16;
        KinematicBody _supportingBody = null;
        public KinematicBody SupportingBody
        {
            get
            {
                return _supportingBody;
            }
            set
            {
                if (_supportingBody == value)
                    return;
                _supportingBody = value;
                // A null support links the default provider, which detaches the body from any
                // platform offset.
                LinkOffsetProvider(_supportingBody);
            }
        }
        public KinematicBody SupportingBodyLastFrame { get; private set; }



        public bool HatesIce;
        public bool SuspendFindSupportingFloor;
        #endregion

        public DynamicBody() :
            base(BodyTypes.Dynamic)
        {
            this.AffectedByGravity = true;
        }

        /// <summary>
        /// Decides whether a dynamic body may rest against a wall on the given side. The order
        /// matters: the ice check runs first, so a HatesIce body slides off a wall with friction
        /// above 0.9 even when that wall is below it. Any other body may always stand on a floor
        /// (Down).
        /// </summary>
        public static bool CanClingTo(DynamicBody dynamicBody, KinematicBody wall, Directions direction)
        {
            //Ice prevents us from crossing most objects
            if (wall.SurfaceFriction > .9f && dynamicBody.HatesIce)
                return false;

            //Normal gravity, always allowed
            if (direction == Directions.Down)
                return true;

            //Even Zoomers wouldn't get past these
            if (!(wall.ZoomerCanClingTo(dynamicBody)))
                return false;

            // Only Up, Left, Right and None reach this point. So ZoomerTypes.None never clings,
            // CanWalkUpWalls clings to side walls but not ceilings, and CanWalkOnCeilings clings
            // wherever the wall allows.
            switch (dynamicBody.ZoomerType)
            {
                case ZoomerTypes.None:
                    return direction == Directions.Down;
                case ZoomerTypes.CanWalkUpWalls:
                    return direction != Directions.Up;
                case ZoomerTypes.CanWalkOnCeilings:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Re-bases the local sub-pixel position onto a new offset provider. For example, local X
        /// 600 on a platform with offset 400 is unlinked to 1000, then linked to a provider with
        /// offset 250 to become 750.
        /// </summary>
        private void LinkOffsetProvider(IOffsetProvider provider)
        {
            if (provider == this.OffsetProvider)
                return;
            if (this.OffsetProvider != Body.DefaultOffsetProvider.Instance)
                UnlinkOffsetProvider();
            if (provider == null)
                this.OffsetProvider = Body.DefaultOffsetProvider.Instance;
            else
                this.OffsetProvider = provider;
            this.XSubPixelLocal -= this.OffsetProvider.XSubPixelLocal;
            this.YSubPixelLocal -= this.OffsetProvider.YSubPixelLocal;
        }
        private void UnlinkOffsetProvider()
        {
            if (this.OffsetProvider is Body.DefaultOffsetProvider)
                return;
            this.XSubPixelLocal += this.OffsetProvider.XSubPixelLocal;
            this.YSubPixelLocal += this.OffsetProvider.YSubPixelLocal;
            this.OffsetProvider = Body.DefaultOffsetProvider.Instance;
        }

        /// <summary>
        /// Drops the current support when it can no longer hold the body. It never picks a new one;
        /// that is TryFindNewSupportingBody's job.
        /// </summary>
        public void CheckSupportingBodyStatus()
        {
            if (this.CannotBeSupported)
            {
                this.SupportingBody = null;
                return;
            }

            if (this.DoNotClipDynamics || IgnoreIntersections)
                return;

            if (this.IsSupportedThisFrame)
            {
                //But in case the supporting body has shrunk out from under us...
                if (SupportingBody.IsExpired || SupportingBody.DoNotClipDynamics || SupportingBody.KinematicClippingMode == ClippingModes.DoesNotClip)
                {
                    this.SupportingBody = null;
                    return;
                }

                // Checks that the body still touches its support. If not, clearing it through the
                // setter also unlinks the offset provider.
                bool stillCorrect = IsStandingOn(this, this.SupportingBody);

                if (!stillCorrect)
                    this.SupportingBody = null;
            }
        }
        /// <summary>
        /// Looks up a floor and makes it the support, even when the result is null. With
        /// clipToEdge, the body is snapped onto the floor and ClipToEdge raises the bump itself;
        /// otherwise only OnBump is called.
        /// </summary>
        public void TryFindNewSupportingBody(bool clipToEdge)
        {
            if (CannotBeSupported)
                return;

            KinematicBody body = CollisionProvider.FindSupportingFloor(this);
            this.SupportingBody = body;
            if (body != null)
            {
                if (clipToEdge)
                    this.ClipToEdge(body, FeetDirection);
                else
                    body.OnBump(this, FeetDirection);
            }
            else
            {
                //Find new platform
                bool loseSupport = WasSupportedLastFrame;
                // Only a crawling body that had support at frame start reacts here.
                // WasSupportedLastFrame depends on StorePositionAtStartOfFrame having already run.
                if (loseSupport && this.CrawlAroundEdges)
                {
                    if (this.SupportingBodyLastFrame.IsExpired || this.SupportingBodyLastFrame.DoNotClipDynamics)
                    {
                        this.CrawlAroundEdges = false;
                        Halt(MovementAxis.X);
                    }
                    else if (this.LostSupportingFloor != null)
                    {
                        //We lost our support on a crawl, so keep our gravity and
                        //find the new support.
                        this.LostSupportingFloor(this, this.SupportingBodyLastFrame, FeetDirection);
                    }
                }
            }
        }
        public bool CrawlAroundEdges;
        public event BodyEventHandler LostSupportingFloor;
        #region Methods
        public override void StorePositionAtStartOfFrame()
        {
            // Captured before this frame's support checks change SupportingBody, so a lost floor
            // can still be detected and passed on.
            this.SupportingBodyLastFrame = this.SupportingBody;
            base.StorePositionAtStartOfFrame();
        }

        protected override void ApplyGravity()
        {
            if (!AffectedByGravity)
                return;
            Accelerate(GravityDirection, Constants.GravitySubPixelsPerFrameSquared);
        }

        /// <summary>
        /// Kept apart from SupportingBodyLastFrame and updated at the end of Update, so BeginFall
        /// fires once, on the first unsupported frame after a supported one.
        /// </summary>
        bool _wasSupportedLastFrame = false;
        public override void Update()
        {
            if (IsSupportedThisFrame)
            {
                this.SetMaximumVelocity(this.FeetDirection.Opposite(), 0);
            }
            else
            {
                ApplyGravity();
                if (_wasSupportedLastFrame && !IsSupportedThisFrame && this.BeginFall != null)
                    this.BeginFall.Invoke(this, this.SupportingBodyLastFrame, this.FeetDirection);
            }

            _wasSupportedLastFrame = IsSupportedThisFrame;
        }

        /// <summary>
        /// Snaps the body so the given edge touches the wall, then adjusts its velocity and
        /// possibly its support. BeforeClip and AfterClip bracket this work, and the wall is bumped
        /// last, after the support is set.
        /// </summary>
        public void ClipToEdge(KinematicBody wall, Directions myEdge)
        {
            //Surrender physics control
            if (BeforeClip != null)
                BeforeClip(this, wall, myEdge);

            switch (myEdge)
            {
                case Directions.Left:
                    // The center goes half a width past the wall's right edge, and the provider
                    // offset is then subtracted to make it local. For example, a right edge of
                    // 3200 and a half width of 800 give 4000 before that offset.
                    this.XSubPixelLocal = wall.RightSubPixel + HalfWidthSubpixel - this.OffsetProvider.XSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.X);
                    else
                    {
                        this.SetMinimumVelocity(Directions.Left, -wall.VelocityX);
                        this.SetMaximumVelocity(Directions.Right, wall.VelocityX);
                    }
                    break;
                case Directions.Right:
                    this.XSubPixelLocal = wall.LeftSubPixel - HalfWidthSubpixel - this.OffsetProvider.XSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.X);
                    else
                    {
                        this.SetMinimumVelocity(Directions.Right, wall.VelocityX);
                        this.SetMaximumVelocity(Directions.Left, -wall.VelocityX);
                    }
                    break;
                case Directions.Up:
                    this.YSubPixelLocal = wall.BottomSubPixel + HalfHeightSubpixel - this.OffsetProvider.YSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.Y);
                    else
                    {
                        this.SetMinimumVelocity(Directions.Up, -wall.VelocityY);
                        this.SetMaximumVelocity(Directions.Down, wall.VelocityY);
                    }
                    break;
                case Directions.Down:
                    this.YSubPixelLocal = wall.TopSubPixel - HalfHeightSubpixel - this.OffsetProvider.YSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.Y);
                    else
                    {
                        this.SetMinimumVelocity(Directions.Down, wall.VelocityY);
                        this.SetMaximumVelocity(Directions.Up, -wall.VelocityY);
                    }
                    break;
                default:
                    throw new ArgumentException("Attempted to clip with edge " + myEdge);
            }
            this.CacheDynamicObstructionRect();

            bool supportedByGravity = false;
            // The wall becomes the support only when a non-bouncing body is pressed into it by its
            // own gravity, or when the body is a wall zoomer, which sticks on any edge.
            if (!Bounces && this.AffectedByGravity && GravityDirection == myEdge)
                supportedByGravity = true;
            else if (IsWallZoomer)
                supportedByGravity = true;

            if (supportedByGravity)
            {
                this.Halt(myEdge.GetAxis());
                // The position above was computed against the old provider; this setter then
                // re-bases it onto the wall's offset.
                this.SupportingBody = wall;
            }

            //Return physics control
            if (AfterClip != null)
                AfterClip(this, wall, myEdge);

            wall.OnBump(this, myEdge);
        }

        public override void WarpTo(int x, int y)
        {
            // Detaches from any platform offset first, so the warp target is not shifted by the
            // old support's offset.
            this.UnlinkOffsetProvider();
            base.WarpTo(x, y);
        }
        #endregion
    }
}
