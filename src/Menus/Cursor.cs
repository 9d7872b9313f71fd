/*
 * A menu cursor that holds a grid cell (X, Y) clamped to 0..XMax and 0..YMax. Move steps one cell
 * per call with a hold-to-repeat delay, and moves raise Moved while clamping raises HitBoundary.
 * Initialize builds the four style sprites. Update must then pick the sprite for Style and place
 * it from the cell, the padding and TopLeftPosition, before Draw shows it. A countdown blinks the
 * cursor unless BlinkOff is set.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Engine.Menus
{
	public class Cursor : Control
	{
		static readonly TileIndex OuterBorderIndex = new TileIndex(0, 1, 32);
		static readonly TileIndex SolidWhiteIndex = new TileIndex(14, 2);
		static readonly TileIndex SpinningSoulIndex = new TileIndex(0, 12, 12, 4);

		const int BlinkTime = 40;
		const int RepeatDelayTime = 20;
		const int RepeatRate = 4;

		Sprite Sprite;
		/// <summary>
		/// Counts down each Update and wraps back to BlinkTime (40). Draw shows the sprite only
		/// while the count is above 20, so the cursor is visible for about half of each cycle. Move
		/// resets it to 40 so the cursor shows at once after a step.
		/// </summary>
		int _blinkTimer;

		int _repeatDelayTimer;
		int _repeatRateTimer;
		/// <summary>
		/// Direction from the previous Move call. The repeat delay is rearmed only when Move
		/// receives None, so a new direction pressed without first releasing keeps the old delay
		/// count.
		/// </summary>
		Directions _lastMove;

		public CursorStyles Style { get; set; }
		public bool BlinkOff { get; set; }
		public int Padding;

		public event EventHandler Moved;

		public int XMax { get; set; }
		public int YMax { get; set; }
		public int X { get; private set; }
		public int Y { get; private set; }

		public Point Position
		{
			get
			{
				return new Point(X, Y);
			}
		}

		public void ResetPosition()
		{
			X = 0;
			Y = 0;
		}

		public Color DrawColor = Color.White;
		Sprite OuterBorderSprite;
		Sprite SolidWhiteSprite;
		Sprite SpinningSoul;
		Sprite Flame;

		public override void Initialize()
		{
			OuterBorderSprite = GraphicsProvider.CreateParticle(OuterBorderIndex);
			OuterBorderSprite.Layer = SpriteLayers.UICursor;

			SolidWhiteSprite = GraphicsProvider.CreateParticle(SolidWhiteIndex);
			SolidWhiteSprite.Layer = SpriteLayers.UICursor;

			SpinningSoul = GraphicsProvider.CreateParticle(SpinningSoulIndex);
			SpinningSoul.Layer = SpriteLayers.UICursor;
			SpinningSoul.RotationFine = true;
			SpinningSoul.AutoRotateDirection = RotationDirections.Clockwise;
			SpinningSoul.AutoRotateFrameDelay = 1;

			Flame = GraphicsProvider.CreateParticle(new TileIndex(0, 7, 4, 8));
			Flame.Rotation = Directions.Left;
			Flame.Layer = SpriteLayers.UICursor;

			base.Initialize();
		}

		/// <summary>
		/// Raises Moved even when the clamped cell did not change. WarpTo below sets the cell
		/// without raising Moved.
		/// </summary>
		public void MoveTo(Point position)
		{
			X = position.X;
			Y = position.Y;
			BoundsCheck();

			if (Moved != null)
				Moved(this, null);
		}

		public void WarpTo(Point position)
		{
			X = position.X;
			Y = position.Y;
			BoundsCheck();
		}

		/// <summary>
		/// Meant to be called each frame with the held direction, or None when nothing is held.
		/// Holding a direction moves once at once, then nothing for the next 19 calls. The 20th
		/// call moves again, and after that every 4th call moves. A step blocked by a boundary
		/// returns false but still resets the blink timer.
		/// </summary>
		public bool Move(Directions d)
		{
			if (d == Directions.None)
			{
				_lastMove = d;
				_repeatDelayTimer = RepeatDelayTime;
				return false;
			}

			if (d == _lastMove)
			{
				if (--_repeatDelayTimer <= 0)
				{
					_repeatDelayTimer = 0;
					if (--_repeatRateTimer <= 0)
						_repeatRateTimer = RepeatRate;
					else
						return false;
				}
				else
				{
					return false;
				}
			}

			var lastX = X;
			var lastY = Y;
			_lastMove = d;

			switch (d)
			{
				case Directions.Up: --Y; break;
				case Directions.Down: ++Y; break;
				case Directions.Left: --X; break;
				case Directions.Right: ++X; break;
				default: return false;
			}

			BoundsCheck();
			_blinkTimer = BlinkTime;

			if (X == lastX && Y == lastY)
				return false;

			if (Moved != null)
				Moved(this, null);

			return true;
		}

		public event DirectionEventHandler HitBoundary;
		/// <summary>
		/// Each axis is clamped on its own, so a single call can raise HitBoundary twice, once per
		/// axis.
		/// </summary>
		void BoundsCheck()
		{
			if (X < 0)
			{
				X = 0;
				if (HitBoundary != null) HitBoundary.Invoke(this, Directions.Left);
			}
			else if (X > XMax)
			{
				X = XMax;
				if (HitBoundary != null) HitBoundary.Invoke(this, Directions.Right);
			}

			if (Y < 0)
			{
				Y = 0;
				if (HitBoundary != null) HitBoundary.Invoke(this, Directions.Up);
			}
			else if (Y > YMax)
			{
				Y = YMax;
				if (HitBoundary != null) HitBoundary.Invoke(this, Directions.Down);
			}
		}

		/// <summary>
		/// Pixel position is cell * (TileSize + Padding) + TopLeftPosition, minus a small per-style
		/// offset. For example, X = 2, Padding = 4 and TopLeftPosition.X = 10 give 50, or 42 with
		/// the OuterBorder shift of 8. SpinningSoul and Flame set BlinkOff, and it stays set after
		/// Style changes.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (--_blinkTimer < 0)
				_blinkTimer = BlinkTime;

			if (Style == CursorStyles.SolidSquare)
			{
				Sprite = SolidWhiteSprite;
				Sprite.DrawPosition = new Point(X * (Constants.TileSize + Padding) + TopLeftPosition.X, Y * (Constants.TileSize + Padding) + TopLeftPosition.Y);
			}
			else if (Style == CursorStyles.OuterBorder)
			{
				Sprite = OuterBorderSprite;
				Sprite.DrawPosition = new Point(X * (Constants.TileSize + Padding) + TopLeftPosition.X - 8, Y * (Constants.TileSize + Padding) + TopLeftPosition.Y - 8);
			}
			else if (Style == CursorStyles.SpinningSoul)
			{
				BlinkOff = true;
				Sprite = SpinningSoul;
				Sprite.DrawPosition = new Point(X * (Constants.TileSize + Padding) + TopLeftPosition.X - 8, Y * (Constants.TileSize + Padding) + TopLeftPosition.Y - 4);
				Sprite.Update();
			}
			else if (Style == CursorStyles.Flame)
			{
				BlinkOff = true;
				Sprite = Flame;
				Sprite.DrawPosition = new Point(X * (Constants.TileSize + Padding) + TopLeftPosition.X - 4, Y * (Constants.TileSize + Padding) + TopLeftPosition.Y - 8);
				Sprite.Update();
			}

			Sprite.DrawColor = DrawColor;
		}

		public override void Draw(GameTime gameTime)
		{
			if (BlinkOff || _blinkTimer > RepeatDelayTime)
				Sprite.Draw();
		}

		public override string ToString()
		{
			// Shows the cell, e.g. "[2, 3]".
			return "[" + X + ", " + Y + "]";
		}
	}
}
