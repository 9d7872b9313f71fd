/*
 * Collects enums shared across the engine for support states, connections, fades, directions,
 * creatures, damage, movement and rail shapes.
 */
namespace TelraNix.Engine
{
    public enum BodySupportStates
    {
        Unsupported,
        FullySupported,
        SupportedByFallingObject
    }

    public enum ConnectionStates { DisconnectedFloating, DisconnectedLocked, ConnectedFloating, ConnectedLocked }

    public enum FaderStages { FullyFadedIn, FadingOut, FullyFadedOut, FadingIn, Suspended };

    /// <summary>
    /// These are bit flags: North 1, South 2, East 4 and West 8 combine by OR, so NorthWest is 1|8
    /// = 9 and All is 15. Empty is a separate bit, 16, outside All.
    /// </summary>
    public enum CardinalDirections
    {
        None = 0,
        North = 1,
        South = 2,
        East = 4,
        West = 8,
        Empty = 16,
        NorthSouth = 3,
        NorthWest = 9,
        NorthEast = 5,
        EastWest = 12,
        SouthWest = 10,
        SouthEast = 6,
        NorthWestSouth = 11,
        NorthEastSouth = 7,
        NorthEastWest = 13,
        SouthEastWest = 14,
        All = 15
    }

    public enum CreatureFactions { Neutral, Heroes, Foes, Sawblades }

    public enum CreaturePoses
    {
        Idle,
        Walking,
        Jumping,
        Falling,
        Dashing,
        Teleporting,
        DroppingDown,
        Attacking,
        TakingDamage,
        Dying,
        Sleeping
    }

    public enum DamageTypes { Fire, Blast, Electricity, Harmless }

    /// <summary>
    /// None comes first, so an unset Directions value is None, and DynamicBody.ClipToEdge throws on
    /// it.
    /// </summary>
    public enum Directions { None, Up, Down, Left, Right }

    public enum Edges { None, Top, Bottom, Left, Right }

    public enum EightWayDirections
    {
        None,
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft
    }

    public enum FeetSupportedStatuses { NeitherFoot, LeftFootOnly, RightFootOnly, BothFeet }

    public enum MoveSpeeds { DoesNotMove, VerySlow, Slow, Normal, Fast, VeryFast }

    public enum MovementAxis { X, Y }

    public enum RailTypes { Straight, Terminal, Cross, ElbowLeft, ElbowRight }
}
