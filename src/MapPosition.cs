/*
 * A room coordinate on the map grid with value equality, a neighbour lookup by direction and a
 * text form of the shape [x,y] that FromString reads back. The coordinates can only be set through
 * the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
    public struct MapPosition 
    {
        int _x;

        public int X
        {
            get { return _x; }
            private set { _x = value; }
        }
        
        int _y;

        public int Y
        {
            get { return _y; }
            private set { _y = value; }
        }

        public static MapPosition FromPoint(Point inputPoint)
        {
            return new MapPosition(inputPoint.X, inputPoint.Y);
        }

        public MapPosition(int x, int y)
        {
            this._x = x;
            this._y = y;
        }

        /// <summary>
        /// A sentinel of (-100, -100) rather than (0, 0), so that the room at the origin stays a
        /// valid position.
        /// </summary>
        public static MapPosition Empty
        {
            get { return new MapPosition(-100, -100); }
        }

        /// <summary>
        /// Y grows downward: Up subtracts one and Down adds one. Any direction other than the four
        /// sides, such as None, throws InvalidOperationException.
        /// </summary>
        public MapPosition GetAdjacentRoom(Directions d)
        {
            switch (d)
            {
                case Directions.Left:
                    return new MapPosition(this.X - 1, this.Y);
                case Directions.Right:
                    return new MapPosition(this.X + 1, this.Y);
                case Directions.Up:
                    return new MapPosition(this.X, this.Y - 1);
                case Directions.Down:
                    return new MapPosition(this.X, this.Y + 1);
            }

            throw new InvalidOperationException();
        }

        public Point ToPoint()
        {
            return new Point(this.X, this.Y);
        }

        public static bool operator ==(MapPosition mp1, MapPosition mp2)
        {
            return mp1.Equals(mp2);
        }

        public static bool operator !=(MapPosition mp1, MapPosition mp2)
        {
            return !mp1.Equals(mp2);
        }

        /// <summary>
        /// Compares both coordinates; boxed values of other types, and null, are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is MapPosition))
                return false;
            MapPosition p = (MapPosition)obj;
            return this._x == p._x && this._y == p._y;
        }

        public override string ToString()
        {
            return "[" + this.X + "," + this.Y + "]";
        }

        /// <summary>
        /// Strips brackets from both ends and splits on the comma, so "[3,-2]" gives 3 and -2. A
        /// missing comma throws IndexOutOfRangeException, and non-numeric parts make int.Parse
        /// throw FormatException.
        /// </summary>
        public static MapPosition FromString(string input)
        {
            var split = input.Trim('[', ']').Split(',');
            int x = int.Parse(split[0]);
            int y = int.Parse(split[1]);
            return new MapPosition(x, y);
        }
    }
}
