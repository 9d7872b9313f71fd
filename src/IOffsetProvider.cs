/*
 * Supplies the sub-pixel offset that a linked DynamicBody measures its local position from.
 */
namespace TelraNix.Engine
{
    public interface IOffsetProvider
    {
        int XSubPixelLocal { get; }
        int YSubPixelLocal { get; }
    }
}
