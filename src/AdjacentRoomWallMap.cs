using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    /// <summary>
    /// An AdjacentRoomWallMap is aware of the doors on each edge of an adjacent room.
    /// </summary>
    public class AdjacentRoomWallMap
    {
        /// <summary>
        /// One flag per tile along that edge; all start false.
        /// </summary>
        private Dictionary<Directions, Boolean[]> _adjacentRoomDoorTable = new Dictionary<Directions, Boolean[]>();

        /// <summary>
        /// The width and height here refers to the dimensions of THIS ROOM in tiles.
        /// </summary>
        public AdjacentRoomWallMap(Int32 roomWidthInTiles, Int32 roomHeightInTiles)
        {
            // When we are examining the room to our "left," we are most interested in the wall along our right edge.
            // The above rule means the arrays are structured opposite of what you'd otherwise expect.
            _adjacentRoomDoorTable[Directions.Up] = new Boolean[roomWidthInTiles];
            _adjacentRoomDoorTable[Directions.Down] = new Boolean[roomWidthInTiles];
            _adjacentRoomDoorTable[Directions.Left] = new Boolean[roomHeightInTiles];
            _adjacentRoomDoorTable[Directions.Right] = new Boolean[roomHeightInTiles];
        }

        public bool[] this[Directions edge]
        {
            // Returns the stored array, so writes mark doors in place; an edge with no entry
            // throws KeyNotFoundException.
            get { return _adjacentRoomDoorTable[edge]; }
        }

        public Boolean HasEdge(Directions edge)
        {
            // Only the four edges added in the constructor ever have entries.
            return _adjacentRoomDoorTable.ContainsKey(edge);
        }
    }
}
