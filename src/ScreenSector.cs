/*
 * One square cell of the collision sector grid, holding its pixel bounds, the bodies stored in it
 * and its neighbours. BuildScreenSectors creates every cell and links each one to the cells around
 * it. A search can then scan a sector's AdjacentSectors instead of every body. Callers add and
 * remove bodies; IsProperSectorFor and Validate check positions against the bounds.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System;
using System.Diagnostics;

/* To speed up collision operations, the Provider classes keep track of every game object in a 
 * grid of sectors.  By iterating only the items within sectors
 * close to one another, we avoid iterating large lists of collidable objects.
 */

namespace TelraNix.Engine
{
    class ScreenSector
    {
        public List<Body> Bodies = new List<Body>();
        public List<ScreenSector> AdjacentSectors = new List<ScreenSector>();
        
        private readonly int GridX;
        private readonly int GridY;
        private readonly int XMin;
        private readonly int YMin;
        private readonly int XMax;
        private readonly int YMax;

        public static ScreenSector[][] BuildScreenSectors(int gridXMax, int gridYMax, List<ScreenSector> outputList)
        {
            // Rows come first, as sectorTable[y][x]. outputList receives the same cells row by
            // row, left to right.
            ScreenSector[][] sectorTable = new ScreenSector[gridYMax][];

            /* Build our grid: */

            for (int y = 0; y < gridYMax; y++)
            {
                sectorTable[y] = new ScreenSector[gridXMax];

                for (int x = 0; x < gridXMax; x++)
                {
                    ScreenSector s = new ScreenSector(x, y);
                    sectorTable[y][x] = s;
                    outputList.Add(s);
                }
            }

            /* For each square, we'll find out which other squares intersect it: */

            foreach (ScreenSector sector in outputList)
            {
                int gridX = sector.GridX;
                int gridY = sector.GridY;

                // Every pair is tested, so building takes time in proportion to the square of the
                // cell count. Any cell within one step on both axes is a neighbour, up to 8, and
                // each cell adds itself last. Example: corner (0, 0) in a 3×3 grid gets (1, 0),
                // (0, 1) and (1, 1), then itself.
                foreach (ScreenSector s in outputList)
                {
                    if ( s != sector )
                    {
                        if (s.GridX >= gridX - 1 && s.GridX <= gridX + 1 && s.GridY >= gridY - 1 && s.GridY <= gridY + 1)
                        {
                            sector.AdjacentSectors.Add(s);
                        }
                    }
                }

                sector.AdjacentSectors.Add(sector);
            }              

            return sectorTable;
        }

        private ScreenSector(int gridX, int gridY)
        {
            GridX = gridX;
            GridY = gridY;
            // Pixel bounds come from the grid index. Cell (2, 1) spans X from 2×size to 3×size and
            // Y from size to 2×size.
            XMin = GridX * Constants.CollisionSectorSize;
            YMin = GridY * Constants.CollisionSectorSize;
            XMax = XMin + Constants.CollisionSectorSize;
            YMax = YMin + Constants.CollisionSectorSize;
        }

        public void AddBody(Body body)
        {
            Bodies.Add(body);
        }

        [Conditional("DEBUG")]
        private void EnsureWithinBounds(Body body)
        {
            if (!IsProperSectorFor(body))
            {
                // Something's wrong!
                throw new InvalidOperationException("Adding body to wrong sector: " + body + ", " + this);
            }
        }

        public void RemoveBody(Body body)
        {
            // A missing body is ignored. List.Remove drops only the first match, so a body added
            // twice stays in the list once.
            if ( !Bodies.Contains( body ) )
            {
                return;
            }

            Bodies.Remove(body);
        }

        public void ClearBodies()
        {
            Bodies.Clear();
        }

        public bool IsProperSectorFor(Body body)
        {
            // Bounds are inclusive at both ends, so a body exactly on a shared edge fits both
            // sectors.
            if (body.XScreenPixels < XMin || body.XScreenPixels > XMax || body.YScreenPixels < YMin || body.YScreenPixels > YMax)
            {
                // Nope.
                return false;
            }

            return true;
        }

        public bool ContainsBody(Body body)
        {
            return Bodies.Contains(body);
        }

        public void Validate()
        {
            foreach (Body body in Bodies)
            {
                if (body.LeftSubPixel < XMin || body.TopSubPixel < YMin || body.LeftSubPixel > XMax || body.TopSubPixel > YMax)
                {
                    // A body outside the bounds throws, unless its left or top is negative, in
                    // which case it is skipped.
                    if (body.LeftSubPixel < 0 || body.TopSubPixel < 0)
                    {
                        // ignore
                        continue;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Sector[" + XMin + ", " + YMin + "], body count: " + Bodies.Count;
        }
    }
}
