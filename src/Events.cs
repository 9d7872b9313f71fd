/*
 * Declares the delegate signatures for actor, body, collision, door, movement, input and
 * room-bounds events.
 */
using TelraNix.Engine.Menus;
namespace TelraNix.Engine
{
    public delegate void ActorEventHandler(object sender, ActorEventArgs e);
    /// <summary>
    /// DynamicBody raises these with itself, the wall or support involved, and the edge or feet
    /// direction. BeginFall passes the support held at the start of the frame.
    /// </summary>
    public delegate void BodyEventHandler(DynamicBody body, KinematicBody wall, Directions bumpDirection);
    public delegate void CollisionEventHandler(Body movingBody, Body collidedBody, Directions direction);
    public delegate void DirectionEventHandler(object sender, Directions direction);
    public delegate void DoorEventHandler(Door door, Creature creature);
    public delegate void GridPositionChangedEventHandler(KinematicBody movedBody, Directions moveDirection, int velocity, int acceleration, bool wasPushed);
    public delegate void MovementEventHandler(Body movedBody, Directions moveDirection, int subPixelsMoved);
    public delegate void PlayerInputEventHandler(object sender, PlayerInputEventArgs e);
    public delegate void RoomBoundsEventHandler(Body leavingBody, RoomBoundsState myState, Directions leaveDirection);
}
