/*
 * Declares a rail piece with a grid position and area that adds its available directions to a rail
 * system.
 */
using Microsoft.Xna.Framework;
namespace TelraNix.Engine
{
    public interface IRailProvider
    {
        Point GridPosition { get; }
        Rectangle GridArea { get; }

        void AddAvailableDirections(RailSystem railSystem);

    }
}
