/*
 * Enumerates how bodies clip against others, how far a body has left its room, the rotation
 * directions and the three body types.
 */
using Microsoft.Xna.Framework;
namespace TelraNix.Engine
{
    public enum ClippingModes { DoesNotClip, ClipsWeightedBodiesOnly, ClipsNonWeightedBodiesOnly, ClipsAllBodyTypes };

    public enum RoomBoundsState { WithinRoom, PartiallyLeavingRoom, CompletelyLeftRoom };

    public enum RotationDirections { None, Clockwise, Counterclockwise, Neutral }
    public enum BodyTypes { NonMoving, MovingKinematic, Dynamic }
}
