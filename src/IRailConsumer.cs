/*
 * Declares an object that rides rails: it reports its grid position and accepts a rail system.
 */
using Microsoft.Xna.Framework;
namespace TelraNix.Engine
{
    public interface IRailConsumer
    {
        IRailSystem RailProvider { set; }
        Point GridPosition { get; }
    }
}
