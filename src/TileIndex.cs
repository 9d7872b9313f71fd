/*
 * Describes one tilemap graphic by its sheet position, pixel size, rotation, and animation as a
 * frame count with a delay per frame. Each constructor chains toward the six-argument one,
 * defaulting to one frame, a delay of one, Constants.TileSize and Down rotation.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    #region TileIndex

    /// <summary>
    /// Defines the x, y, and duration properties of a tilemap graphic.  
    /// See EmptyIndex and BlockIndex as examples.
    /// </summary>
    public struct TileIndex
    {
        public readonly int X;
        public readonly int Y;
        public readonly int Size;
        public readonly int FrameCount;
        public readonly int FrameDelay;
        public readonly Directions Rotation;

        /// <summary>
        /// Last frame number of one animation cycle: 4 frames with a delay of 6 give 23, and a
        /// single still frame gives 0.
        /// </summary>
        public int AnimationTimeInFrames { get { return (FrameCount * FrameDelay) - 1; } }

        public TileIndex(int x, int y)
            : this(x, y, Directions.Down)
        {
        }

        /// <summary>
        /// Chains to a one-frame tile whose rotation defaults to Down, then overwrites Rotation,
        /// which a struct constructor may do after chaining.
        /// </summary>
        public TileIndex(int x, int y, Directions rotation)
            : this(x, y, 1, 1)
        {
            this.Rotation = rotation;
        }

        public TileIndex(int x, int y, int frames, int frameDelay, int size)
            : this(x, y, frames, frameDelay, size, Directions.Down)
        {
        }

        public TileIndex(int x, int y, int frames, int frameDelay, int size, Directions rotation)
        {
            this.Rotation = rotation;
            this.X = x;
            this.Y = y;
            this.Size = size;
            this.FrameCount = frames;
            this.FrameDelay = frameDelay;
            // A delay of zero or less becomes 1, so every frame lasts at least one game frame and
            // AnimationTimeInFrames is not negative for a positive frame count.
            if (this.FrameDelay <= 0)
            {
                this.FrameDelay = 1;
            }
        }

        public TileIndex(int x, int y, int frames, int frameDelay) : this(x, y, frames, frameDelay, Constants.TileSize)
        {
        }

        public TileIndex(int x, int y, int size) : this(x, y, 1, 1, size)
        {
        }

        public override string ToString()
        {
            return "[" + this.X + ", " + this.Y + "] Size: " + this.Size;
        }
    }

    #endregion
}
