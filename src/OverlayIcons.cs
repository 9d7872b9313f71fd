/// <summary>
/// Represents an overlay of icons that should show up above an Actor (or the player) in the game.
/// </summary>
namespace TelraNix.Engine
{
    public enum OverlayIcons
    {
        None,
        OuterRotationClockwise,
        OuterRotationCounterclockwise,
        InnerRotationClockwise,
        InnerRotationCounterclockwise,
        /// <summary>
        /// Num0 through Num3 are consecutive, so Num0 + n gives digit n.
        /// </summary>
        Num0,
        Num1,
        Num2,
        Num3,
        Key
    }
}
