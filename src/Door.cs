/*
 * A door actor that, while open, hands any creature trying to enter it to
 * WorldService.TryEnterDoor. Its DoorStates value picks one of three sprites each frame, and
 * UnlockBurstOpen opens it for good, throwing debris when it was closed.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    public class Door : KinematicActor
    {
        public DoorStates CurrentState;

        protected Sprite OpenSprite;
        protected Sprite ClosedSprite;
        protected Sprite DestroyedSprite;

        protected bool _wasLocked = false;
        protected bool _permanentlyOpened = false;

        public Door()
            : base(BodyTypes.NonMoving)
        {
            // The body is non-moving with intersections on so OnIntersection fires, but it clips
            // neither dynamic bodies nor kinematically, so other bodies can overlap it.
            DebrisIndex = new TileIndex(9, 6);
            this.Body.IgnoreIntersections = false;
            this.Body.DoNotClipDynamics = true;
            this.KinematicBody.KinematicClippingMode = ClippingModes.DoesNotClip;

            OpenSprite = GraphicsProvider.CreateSprite(new TileIndex(1,2));
            ClosedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 2));
            DestroyedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 0));
            this.Sprite = OpenSprite;

            this.Body.SetDimensions(5, 5);

        }

        protected void UnlockBurstOpen()
        {
            // One-shot: later calls do nothing, even if CurrentState has since been changed.
            if (_permanentlyOpened) return;
            _permanentlyOpened = true;
            if (CurrentState == DoorStates.Closed)
            {
                // Debris flies only when a closed door bursts; an open door just stays open.
                SpawnDebris(-32 * 8, -96 * 8);
                SpawnDebris(-32 * 8, 0 * 8);

                SpawnDebris(32 * 8, -96 * 8);
                SpawnDebris(32 * 8, 0 * 8);
            }


            CurrentState = DoorStates.Open;
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            // Closed and sealed doors ignore contact, and a creature must also have
            // TryingToEnterDoor set.
            if (CurrentState != DoorStates.Open) return;

            Creature c = collidedActor as Creature;

            if (c != null && c.TryingToEnterDoor)
            {
                WorldService.TryEnterDoor(this, c);
            }
        }

        

        public override void UpdateGraphics()
        {
            // The sprite is chosen before base.UpdateGraphics so the chosen one is the one
            // updated; reassigning the same sprite each frame does not restart its animation.
            switch (CurrentState)
            {
                case DoorStates.Closed:
                    this.Sprite = ClosedSprite;
                    break;
                case DoorStates.Open:
                    this.Sprite = OpenSprite;
                    break;
                case DoorStates.Sealed:
                    this.Sprite = DestroyedSprite;
                    break;
            }
            this.Sprite.Layer = SpriteLayers.EnvironmentBackgroundAboveRails;
            base.UpdateGraphics();
        }
    }
}
