/*
 * Lists the styles a cursor can be drawn in.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    public enum CursorStyles { SolidSquare, OuterBorder, SpinningSoul, Flame };
}
