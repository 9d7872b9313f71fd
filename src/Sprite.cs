/*
 * A tile-sheet sprite: the first frame's area comes from the TileIndex, and further frames sit to
 * its right, one tile apart. Update steps the animation frame every FrameDelay calls and can
 * auto-rotate through a table of 16 or 64 evenly spaced angles. Draw renders through the shared
 * SpriteBatch, which by XNA's rules must be between Begin and End.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TelraNix.Engine
{
    public class Sprite
    {
        /// <summary>
        /// Resets to the first frame with full frame and rotation delays; the constructor calls it
        /// to start the counters.
        /// </summary>
        public void RestartAnimation()
        {
            this._currentFrame = 0;
            this._frameTimer = this.FrameDelay;
            this._autoRotateTimer = this.AutoRotateFrameDelay;
        }

        /// <summary>
        /// Number of Update calls each animation frame is shown for.
        /// </summary>
        public int FrameDelay;
        public float Scale = 1.0f;
        /// <summary>
        /// With the rotation origin at the tile centre, adding half a tile puts an unscaled,
        /// unrotated sprite's top-left corner at DrawPosition: for a 16 pixel tile it is drawn at
        /// DrawPosition + 8 with origin 8.
        /// </summary>
        public int OffsetX = Constants.TileSize / 2;
        public int OffsetY = Constants.TileSize / 2;

        private SpriteLayers _layer;
        public bool AnimationReversed;

        private float _layerDepth = .1f;

        private readonly Texture2D TileSheet;
        private readonly Rectangle SourceAreaForFirstFrame;
        public bool AnimationEnabled = true;

        public SpriteEffects SpriteEffect = SpriteEffects.None;

        public SpriteLayers Layer
        {
            get { return this._layer; }
            // The setter keeps the draw depth in step with the layer; until Layer is set, the
            // depth stays at 0.1.
            set
            {
                this._layer = value;
                this._layerDepth = value.ToFloat();
            }
        }

        public Point DrawPosition { get; set; }
        public Color DrawColor { get; set; }
        public int Width
        {
            get
            {
                return this.SourceAreaForFirstFrame.Width;
            }
        }

        public int Height
        {
            get
            {
                return this.SourceAreaForFirstFrame.Height;
            }
        }

        public bool Invisible { get; set; }

        private readonly int TotalFrames;

        private int _currentFrame;
        private int _frameTimer;

        private readonly SpriteBatch SpriteBatch;

        public RotationDirections AutoRotateDirection;
        private int _autoRotateFrameDelay;
        public bool RotationFine;

        /// <summary>
        /// Shrinking the delay also caps the pending countdown, so a faster spin starts at once: a
        /// timer of 5 becomes 2 when the delay is set to 2.
        /// </summary>
        public int AutoRotateFrameDelay
        {
            get { return this._autoRotateFrameDelay; }
            set
            {
                _autoRotateFrameDelay = value;
                if (_autoRotateTimer > AutoRotateFrameDelay)
                    _autoRotateTimer = AutoRotateFrameDelay;
            }
        }

        int _autoRotateTimer;
        int _rotationCompass;
        float _rotation;
        static readonly float[] RotationTable;
        static readonly float[] RotationTableFine;
        static int RotTicks = 16;
        static int RotTicksFine = 16 * 4;

        static readonly Vector2 Origin = new Vector2(Constants.TileSize / 2, Constants.TileSize / 2);

        /// <summary>
        /// Entry i is π·i/(n/2), that is 2π·i/n, so the coarse table steps by π/8 (22.5°) and the
        /// fine one by π/32 (5.625°).
        /// </summary>
        static Sprite()
        {
            RotationTable = new float[RotTicks];
            for (int i = 0; i < RotationTable.Length; i++)
            {
                RotationTable[i] = (float)(Math.PI * i / (RotationTable.Length/2));
            }
            RotationTableFine = new float[RotTicksFine];
            for (int i = 0; i < RotationTableFine.Length; i++)
            {
                RotationTableFine[i] = (float)(Math.PI * i / (RotationTableFine.Length/2));
            }
        }

        public int GetRotation()
        {
            return this._rotationCompass;
        }

        /// <summary>
        /// compassPoint must be zero or more: it wraps modulo the current table size, but a
        /// negative remainder would index outside the table.
        /// </summary>
        public void SetRotation(int compassPoint)
        {
            int ticks = this.RotationFine ? RotTicksFine : RotTicks;
            _rotationCompass = compassPoint % ticks;
            this._rotation = this.CurrentRotationTable[this._rotationCompass];
        }

        /// <summary>
        /// Maps 0 to 1 onto the table, and values outside that range throw ArgumentException. In
        /// coarse mode, 0.25 gives point 4, and 1.0 gives 16, which wraps back to 0.
        /// </summary>
        public void SetPercentRotation(float percent)
        {
            if (percent < 0 || percent > 1)
                throw new ArgumentException();
            if (this.RotationFine)
            {
                int compassPoint = (int) (percent * RotTicksFine);
                _rotationCompass = compassPoint;
                if (_rotationCompass >= RotTicksFine)
                    _rotationCompass -= RotTicksFine;
                this._rotation = this.CurrentRotationTable[this._rotationCompass];
                return;
            }
            int coarsePoint = (int) (percent * RotTicks);
            _rotationCompass = coarsePoint;
            if (_rotationCompass >= RotTicks)
                _rotationCompass -= RotTicks;
            this._rotation = this.CurrentRotationTable[this._rotationCompass];
        }

        /// <summary>
        /// Sides are given as coarse points (Down 0, Left 4, Up 8, Right 12) and scaled by the
        /// table size over 16, so fine mode uses 0, 16, 32 and 48; Down is the unrotated drawing.
        /// </summary>
        public Directions Rotation
        {
            set
            {
                switch (value)
                {
                    case Directions.Down:
                        _rotationCompass = 0;
                        break;
                    case Directions.Left:
                        _rotationCompass = 4;
                        break;
                    case Directions.Up:
                        _rotationCompass = 8;
                        break;
                    case Directions.Right:
                        _rotationCompass = 12;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                _rotationCompass = _rotationCompass * this.CurrentRotationTable.Length / RotTicks;
                this._rotation = this.CurrentRotationTable[_rotationCompass];
            }
        }

        public Sprite(SpriteBatch spriteBatch, Texture2D tileSheet, TileIndex index)
        {
            SpriteBatch = spriteBatch;
            this.DrawColor = Color.White;
            this.TileSheet = tileSheet;
            // Only the first frame's area is stored, sized by index.Size; Draw shifts it per
            // frame.
            this.SourceAreaForFirstFrame = new Rectangle(
                index.X * Constants.TileSize,
                index.Y * Constants.TileSize,
                index.Size,
                index.Size
                );
            this.TotalFrames = index.FrameCount;
            this.FrameDelay = index.FrameDelay;

            RestartAnimation();
        }

        public void Update()
        {
            // update animation
            if (TotalFrames > 1 && AnimationEnabled)
            {
                // Forward play wraps from the last frame to 0 and reversed play from 0 to the
                // last, so animations loop in either direction.
                if (--_frameTimer <= 0)
                {
                    this._frameTimer = this.FrameDelay;
                    if (this.AnimationReversed)
                    {
                        _currentFrame--;
                        if (_currentFrame < 0)
                        {
                            _currentFrame = this.TotalFrames - 1;
                        }
                    }
                    else
                    {
                        _currentFrame++;
                        if (_currentFrame >= this.TotalFrames)
                        {
                            _currentFrame = 0;
                        }
                    }
                }
            }

            if (this.AutoRotateDirection == RotationDirections.Clockwise
                || this.AutoRotateDirection == RotationDirections.Counterclockwise)
            {
                // Steps one table entry every AutoRotateFrameDelay updates and wraps at both ends:
                // with a delay of 2 and the coarse table, a full turn takes 32 updates.
                if (--this._autoRotateTimer <= 0)
                {
                    this._autoRotateTimer = this.AutoRotateFrameDelay;
                    if (AutoRotateDirection == RotationDirections.Clockwise)
                    {
                        _rotationCompass++;
                        if (_rotationCompass >= this.CurrentRotationTable.Length)
                        {
                            _rotationCompass = 0;
                        }
                    }
                    if (AutoRotateDirection == RotationDirections.Counterclockwise)
                    {
                        _rotationCompass--;
                        if (_rotationCompass < 0)
                        {
                            _rotationCompass = this.CurrentRotationTable.Length - 1;
                        }
                    }
                    _rotation = this.CurrentRotationTable[_rotationCompass];
                }
            }
        }

        /// <summary>
        /// RotationFine picks the table, so the same compass index means a different angle in each
        /// mode.
        /// </summary>
        private float[] CurrentRotationTable
        {
            get
            {
                if (!this.RotationFine)
                    return RotationTable;
                else
                    return RotationTableFine;
            }
        }

        public void Draw()
        {
            if (this.Invisible)
                return;

            Rectangle source = this.SourceAreaForFirstFrame;
            // Frames are offset by TileSize rather than by the frame size, so frames always sit
            // one tile apart on the sheet.
            source.X += Constants.TileSize * this._currentFrame;
            this.SpriteBatch.Draw(
                this.TileSheet,
                new Vector2(this.DrawPosition.X + OffsetX, this.DrawPosition.Y + OffsetY),
                source,
                this.DrawColor,
                this._rotation,
                Origin,
                this.Scale,
                this.SpriteEffect,
                this._layerDepth);
        }

        public override string ToString()
        {
            return this.SourceAreaForFirstFrame.ToString();
        }
    }
}
