/*
 * Base for actors whose body is a KinematicBody, keeping a typed reference to it alongside
 * Actor.Body. Non-moving bodies get the wall push force at construction. SetHalfObstruction
 * reshapes the body, the sprite offset and the kinematic obstruction rectangle so the actor fills
 * only one side of its tile, and CanSquish reports whether the body may crush dynamic actors.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    public abstract class KinematicActor : Actor
    {
        public KinematicBody KinematicBody { get; private set; }

        protected KinematicActor(BodyTypes bodyType)
            : base(new KinematicBody(bodyType))
        {
            // Same object as Body, cast once so subclasses can use kinematic members directly.
            this.KinematicBody = this.Body as KinematicBody;
            
            // Only NonMoving bodies receive WallPushForce; other body types keep their default.
            if (bodyType == BodyTypes.NonMoving) this.KinematicBody.SetPushForce(Constants.WallPushForce);  
        }

        public override void SetIntention()
        {
        }

        public virtual void Bash(Actor basher, Directions bashDirection)
        {
        }

        public void SetHalfObstruction(Directions side)
        {
            SetHalfObstruction(side, false);
        }
        public void SetHalfObstruction(Directions side, bool fullSizeKinematic)
        {
            //Vertical walls are half as wide as horizontal walls
            if (side.GetAxis() == MovementAxis.Y)
            {
                // Half-sizes are in subpixels, 256 per pixel: 4*128*2 = 1024 is 4 pixels and
                // 4*128*4 = 2048 is 8 pixels, so an Up or Down wall is 16 pixels wide and 8 tall,
                // and Left or Right the reverse.
                this.Body.HalfHeightSubpixel = 4 * 128 * 2;
                this.Body.HalfWidthSubpixel = 4 * 128 * 4;
            }
            else
            {
                this.Body.HalfHeightSubpixel = 4 * 128 * 4;
                this.Body.HalfWidthSubpixel = 4 * 128 * 2;
            }

            // Each side shifts the sprite and the map placement 4 pixels toward that side; the
            // obstruction rect, in KinematicObstructionGridSize cells, covers one row or column,
            // or a 2x2 block when fullSizeKinematic is set.
            switch (side)
            {
                case Directions.Up:
                    TileOffset = new Point(8, 4);
                    OffsetWithinCellForMapPlacement = new Point(0, -4);

                    if (fullSizeKinematic)
                    {
                        // For full-size Up the rect starts one cell down at (0, 1) and for Left
                        // one cell right at (1, 0); Down and Right start at (0, 0).
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 1,
                            2, 2);

                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, -4);
                    }
                    else
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 0,
                            2, 1);
                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, -4);
                    }
                    break;
                case Directions.Down:
                    TileOffset = new Point(8, 12);
                    OffsetWithinCellForMapPlacement = new Point(0, 4);
                    if (fullSizeKinematic)
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 0,
                            2, 2);

                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, 4);
                    }
                    else
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 0,
                            2, 1);
                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, 4);
                    }
                    break;
                case Directions.Left:
                    TileOffset = new Point(4, 8);
                    OffsetWithinCellForMapPlacement = new Point(-4, 0);
                    if (fullSizeKinematic)
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            1, 0,
                            2, 2);

                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(-4, 0);
                    }
                    else
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 0,
                            1, 2);
                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(-4, 0);
                    }
                    break;
                case Directions.Right:
                    TileOffset = new Point(12, 8);
                    OffsetWithinCellForMapPlacement = new Point(4, 0);
                    if (fullSizeKinematic)
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 0,
                            2, 2);

                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(4, 0);
                    }
                    else
                    {
                        this.KinematicBody.SetKinematicObstructionRect(
                            0, 0,
                            1, 2);
                        this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(4, 0);
                    }
                    break;
            }
        }

        public bool CanSquish(DynamicActor dynamicActor)
        {
            // A body that does not clip dynamics or has zero mass cannot squish; any other body
            // can.
            if (KinematicBody.DoNotClipDynamics || KinematicBody.HasZeroMass)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
