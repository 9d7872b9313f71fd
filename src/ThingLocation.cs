/*
 * Immutable record of where a thing sits: a region ID, a MapPosition and a room position, with
 * ToString joining all three for display.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using TelraNix.Engine.Audio;
using Microsoft.Xna.Framework.Audio;

namespace TelraNix.Engine
{
    public class ThingLocation
    {
        public readonly int RegionID;
        public readonly MapPosition MapPosition;
        public readonly Point RoomPosition;

        public ThingLocation(int regionID, MapPosition mapPosition, Point roomPosition)
        {
            this.RegionID = regionID;
            this.MapPosition = mapPosition;
            this.RoomPosition = roomPosition;
        }

        public override string ToString()
        {
            // The region ID comes first and unlabeled, followed by the labeled map and room
            // positions.
            return RegionID.ToString() + ", MapPos: " + this.MapPosition + ", RoomPos: " + this.RoomPosition;
        }
    }
}
