/*
 * Keeps a 100 by 100 grid of allowed rail directions, filled by rail providers as they are added.
 * Cars ask whether they can move a given way from their grid cell, or which way to continue. Clear
 * resets both the grid and the rail list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TelraNix.Engine
{
    public class RailSystem : IRailSystem
    {
        List<IRailProvider> _rails = new List<IRailProvider>();
        /// <summary>
        /// Each cell ORs together the directions rails allow from it; any coordinate outside 0 to
        /// 99 throws IndexOutOfRangeException.
        /// </summary>
        CardinalDirections[,] _railDirectionTable = new CardinalDirections[100, 100];
        public RailSystem()
        {

        }
        public void AddRail(IRailProvider rail)
        {
            _rails.Add(rail);
            // Each rail writes its own directions back into the grid through AddDirection.
            rail.AddAvailableDirections(this);
        }
        public void AddDirection(int x, int y, CardinalDirections railDirection)
        {
            _railDirectionTable[x, y] |= railDirection;
        }
        public void Clear()
        {
            // A fresh table drops all directions, so rails must be added again to restore them.
            _railDirectionTable = new CardinalDirections[100, 100];
            _rails.Clear();

        }
        /// <summary>
        /// Returns the first rail, in the order added, whose area contains the car; otherwise it
        /// returns null.
        /// </summary>
        private IRailProvider GetRailFor(IRailConsumer car)
        {
            var carPoint = car.GridPosition;
            foreach (var p in _rails)
            {
                if (p.GridArea.Contains(carPoint))
                {
                    return p;
                }
            }
            return null;
        }
        public bool CanMove(IRailConsumer car, Directions desiredDirection)
        {
            var carPoint = car.GridPosition;
            var possibleRail = _railDirectionTable[carPoint.X, carPoint.Y];
            if ((possibleRail & desiredDirection.ToRailDirection()) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Keeps the current direction if the cell allows it, then tries the
        /// Rotate90Counterclockwise turn, then the opposite of that turn, then reversing. It
        /// returns None when none of these four is set.
        /// </summary>
        public Directions GetNextDirection(IRailConsumer car, Directions currentDirection)
        {
            var carPoint = car.GridPosition;
            var possibleRail = _railDirectionTable[carPoint.X, carPoint.Y];
            var current = currentDirection.ToRailDirection();

            if ((possibleRail & current) != 0)
            {
                return current.ToDirection();
            }
            current = currentDirection.Rotate90Counterclockwise().ToRailDirection();
            if ((possibleRail & current) != 0)
            {
                return current.ToDirection();
            }
            current = currentDirection.Rotate90Counterclockwise()
                .Opposite().ToRailDirection();
            if ((possibleRail & current) != 0)
            {
                return current.ToDirection();
            }
            current = currentDirection.Opposite().ToRailDirection();
            if ((possibleRail & current) != 0)
            {
                return current.ToDirection();
            }

            return Directions.None;
        }
        public override string ToString()
        {
            return "Rails: " + _rails.Count;
        }
    }
}
