/*
 * Extension and helper methods used across the engine. They cover turning, reversing and
 * converting the four-way Directions and CardinalDirections values. They test how axis-aligned
 * IRectangleProvider boxes touch or overlap, snap coordinates to a tile grid, and write and read a
 * Point as comma text. They also hold the MoveSpeeds lookup tables and random helpers. The random
 * helpers all draw from one shared Random instance.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Engine
{
	public static class Extensions
	{
		/// <summary>
		/// Created once and shared by RandomNumber, RandomMax, RandomCoinToss and
		/// GetRandomDirection.
		/// </summary>
		static Random rnd = new Random();

		public static bool ContainsButton(this Buttons buttons, Buttons checkButton)
		{
			if ((buttons & checkButton) != 0)
				return true;
			return false;
		}

		public static Vector2 ToVector2(this Point p)
		{
			return new Vector2(p.X, p.Y);
		}

		/// <summary>
		/// Writes "X,Y" with no spaces, e.g. Point(3, -4) becomes "3,-4", which ToPointFromCleanXml
		/// reads back.
		/// </summary>
		public static string ToCleanXml(this Point p)
		{
			var s = new StringBuilder();
			s.Append(p.X);
			s.Append(',');
			s.Append(p.Y);
			return s.ToString();
		}

		/// <summary>
		/// Only the first two comma-separated parts are parsed. Text with no comma throws at
		/// coordinates[1], and a non-numeric part throws from int.Parse.
		/// </summary>
		public static Point ToPointFromCleanXml(this string s)
		{
			string[] coordinates = s.Split(',');
			return new Point(int.Parse(coordinates[0]), int.Parse(coordinates[1]));
		}

		public static float ToFloat(this SpriteLayers layer)
		{
			// The float cast keeps this from being integer division, which would give 0 for every
			// layer below MAXIMUM. A layer whose value is half of MAXIMUM maps to 0.5.
			return (int)layer / (float)SpriteLayers.MAXIMUM;
		}

		public static RotationDirections Opposite(this RotationDirections rot)
		{
			if (rot == RotationDirections.Clockwise)
				return RotationDirections.Counterclockwise;
			else if (rot == RotationDirections.Counterclockwise)
				return RotationDirections.Clockwise;

			// Any value other than the two named rotations is returned unchanged.
			return rot;
		}

		/// <summary>
		/// Turns a rotation input into a travel direction along the surface under the feet. For
		/// example, feet Down with Clockwise gives Right, and feet Left with Clockwise gives Down.
		/// Any rotation other than Clockwise is treated as counterclockwise, and a feet direction
		/// of None throws.
		/// </summary>
		public static Directions GetDirectionFromFeetOrientation(this RotationDirections inputRotation, Directions feetDirection)
		{
			switch (feetDirection)
			{
				case Directions.Down:
					return inputRotation == RotationDirections.Clockwise ? Directions.Right : Directions.Left;
				case Directions.Left:
					return inputRotation == RotationDirections.Clockwise ? Directions.Down : Directions.Up;
				case Directions.Right:
					return inputRotation == RotationDirections.Clockwise ? Directions.Up : Directions.Down;
				case Directions.Up:
					return inputRotation == RotationDirections.Clockwise ? Directions.Left : Directions.Right;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Cycles Down, Left, Up, Right, which is clockwise on a screen whose Y grows downward.
		/// Rotate90Counterclockwise is its exact inverse, and both throw on None.
		/// </summary>
		public static Directions Rotate90Clockwise(this Directions inputDirection)
		{
			switch (inputDirection)
			{
				case Directions.Down: return Directions.Left;
				case Directions.Right: return Directions.Down;
				case Directions.Up: return Directions.Right;
				case Directions.Left: return Directions.Up;
				default: throw new InvalidOperationException();
			}
		}

		public static Directions Rotate90Counterclockwise(this Directions inputDirection)
		{
			switch (inputDirection)
			{
				case Directions.Down: return Directions.Right;
				case Directions.Right: return Directions.Up;
				case Directions.Up: return Directions.Left;
				case Directions.Left: return Directions.Down;
				default: throw new InvalidOperationException();
			}
		}

		public static MovementAxis GetAxis(this Directions direction)
		{
			switch (direction)
			{
				case Directions.Up:
				case Directions.Down:
					return MovementAxis.Y;
				case Directions.Left:
				case Directions.Right:
					return MovementAxis.X;
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// An edge counts only when the coordinates are exactly equal and the other axis overlaps
		/// by more than zero, so two boxes touching only at a corner give None. Down is tested
		/// first, then Up, Left and Right, and the result names the side of rect that touches.
		/// </summary>
		public static Directions GetSharedEdge(this IRectangleProvider rect, IRectangleProvider checkRect)
		{
			if (rect.Bottom == checkRect.Top && rect.Right > checkRect.Left && rect.Left < checkRect.Right)
				return Directions.Down;
			else if (rect.Top == checkRect.Bottom && rect.Right > checkRect.Left && rect.Left < checkRect.Right)
				return Directions.Up;
			else if (rect.Left == checkRect.Right && rect.Bottom > checkRect.Top && rect.Top < checkRect.Bottom)
				return Directions.Left;
			else if (rect.Right == checkRect.Left && rect.Bottom > checkRect.Top && rect.Top < checkRect.Bottom)
				return Directions.Right;

			return Directions.None;
		}

		/// <summary>
		/// Left and Right use the same full span overlap as GetSharedEdge. Up and Down only check
		/// that rect.Left lies strictly between possibleWall.Left - 16 and possibleWall.Right. For
		/// example, a wall spanning 32 to 48 accepts rect.Left from 17 to 47.
		/// </summary>
		public static bool SharesEdgeWith(this IRectangleProvider rect, IRectangleProvider possibleWall, Directions direction)
		{
			switch (direction)
			{
				case Directions.Down:
					return rect.Bottom == possibleWall.Top && rect.Left > possibleWall.Left - 16 && rect.Left < possibleWall.Right;
				case Directions.Right:
					return rect.Right == possibleWall.Left && rect.Bottom > possibleWall.Top && rect.Top < possibleWall.Bottom;
				case Directions.Left:
					return rect.Left == possibleWall.Right && rect.Bottom > possibleWall.Top && rect.Top < possibleWall.Bottom;
				case Directions.Up:
					return rect.Top == possibleWall.Bottom && rect.Left > possibleWall.Left - 16 && rect.Left < possibleWall.Right;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Compares only the top-left corners, and the axis with the larger distance wins. Example:
		/// me at (0, 40) and r1 at (10, 0) gives x 10 &lt; y 40 with me lower, so the result is Up.
		/// Equal distances, including identical corners, give None.
		/// </summary>
		public static Directions GetOrientationWith(this IRectangleProvider me, IRectangleProvider r1)
		{
			float yDistance = Math.Abs(me.Top - r1.Top);
			float xDistance = Math.Abs(me.Left - r1.Left);

			if (yDistance == xDistance)
				return Directions.None;

			if (xDistance < yDistance)
			{
				if (me.Top > r1.Top)
					return Directions.Up;
				else if (me.Top < r1.Top)
					return Directions.Down;
			}

			if (xDistance > yDistance)
			{
				if (me.Left > r1.Left)
					return Directions.Left;
				else if (me.Left < r1.Left)
					return Directions.Right;
			}

			return Directions.None;
		}

		/// <summary>
		/// All comparisons are strict, so boxes that only share an edge, such as r2.Right 16
		/// against r1.Left 16, do not intersect.
		/// </summary>
		public static bool IntersectsWith(this IRectangleProvider r2, IRectangleProvider r1)
		{
			if (r1.Right > r2.Left && r1.Bottom > r2.Top && r1.Left < r2.Right && r1.Top < r2.Bottom)
				return true;
			return false;
		}

		/// <summary>
		/// Values other than the four compass points map to Directions.None, and ToRailDirection
		/// below maps the same way in reverse.
		/// </summary>
		public static Directions ToDirection(this CardinalDirections railDirection)
		{
			switch (railDirection)
			{
				case CardinalDirections.North: return Directions.Up;
				case CardinalDirections.South: return Directions.Down;
				case CardinalDirections.East: return Directions.Right;
				case CardinalDirections.West: return Directions.Left;
				default: return Directions.None;
			}
		}

		public static CardinalDirections ToRailDirection(this Directions direction)
		{
			switch (direction)
			{
				case Directions.Up: return CardinalDirections.North;
				case Directions.Down: return CardinalDirections.South;
				case Directions.Left: return CardinalDirections.West;
				case Directions.Right: return CardinalDirections.East;
				default: return CardinalDirections.None;
			}
		}

		/// <summary>
		/// Up subtracts from Y and Down adds, matching the rest of this class. None or any other
		/// value returns the point unchanged, as the Rectangle overload does.
		/// </summary>
		public static Point Offset(this Point p, Directions d, int pixels)
		{
			switch (d)
			{
				case Directions.Left: return new Point(p.X - pixels, p.Y);
				case Directions.Right: return new Point(p.X + pixels, p.Y);
				case Directions.Up: return new Point(p.X, p.Y - pixels);
				case Directions.Down: return new Point(p.X, p.Y + pixels);
				default: return p;
			}
		}

		public static Rectangle Offset(this Rectangle rect, Directions d, int pixels)
		{
			switch (d)
			{
				case Directions.Left: return new Rectangle(rect.X - pixels, rect.Y, rect.Width, rect.Height);
				case Directions.Right: return new Rectangle(rect.X + pixels, rect.Y, rect.Width, rect.Height);
				case Directions.Up: return new Rectangle(rect.X, rect.Y - pixels, rect.Width, rect.Height);
				case Directions.Down: return new Rectangle(rect.X, rect.Y + pixels, rect.Width, rect.Height);
				default: return rect;
			}
		}

		/// <summary>
		/// Exactly one component must be nonzero. A diagonal or zero vector throws, and the sign of
		/// the nonzero component picks the direction.
		/// </summary>
		public static Directions GetDirection(this Vector2 vector)
		{
			if (vector.X != 0 && vector.Y != 0)
				throw new ArgumentException("Vector has two dimensions, only one allowed.");
			if (vector.X == 0 && vector.Y == 0)
				throw new ArgumentException("Vector cannot be zero.");

			if (vector.X > 0)
				return Directions.Right;
			else if (vector.X < 0)
				return Directions.Left;
			else if (vector.Y > 0)
				return Directions.Down;
			else if (vector.Y < 0)
				return Directions.Up;

			throw new InvalidOperationException("Unknown vector state.");
		}

		public static float NextGridPoint(this IRectangleProvider rect, Directions d)
		{
			return NextGridPoint(rect, d, Constants.TileSize);
		}

		/// <summary>
		/// Only Left and Top are used. Left and Right return the current line when already aligned,
		/// while Up and Down always step past it. With gridSize 16 and Left = 20, Left gives 16 and
		/// Right gives 32; with Left = 32, both give 32. With Top = 20, Up gives 16 and Down gives
		/// 32; with Top = 32, Up gives 16 and Down gives 48.
		/// </summary>
		public static float NextGridPoint(this IRectangleProvider rect, Directions d, float gridSize)
		{
			float gridPoint;

			switch (d)
			{
				case Directions.Left:
					gridPoint = (float)Math.Floor(rect.Left / gridSize);
					return gridPoint * gridSize;
				case Directions.Right:
					gridPoint = (float)Math.Ceiling(rect.Left / gridSize);
					return gridPoint * gridSize;
				case Directions.Up:
					gridPoint = (float)Math.Ceiling(rect.Top / gridSize) - 1;
					return gridPoint * gridSize;
				case Directions.Down:
					gridPoint = (float)Math.Floor(rect.Top / gridSize) + 1;
					return gridPoint * gridSize;
				default:
					throw new ArgumentException("Unsupported");
			}
		}

		/// <summary>
		/// Returns the same edge NextGridPoint reads for that direction, so the two results can be
		/// compared directly.
		/// </summary>
		public static float GetRelevantCoordinate(this IRectangleProvider rect, Directions d)
		{
			if (d == Directions.Up || d == Directions.Down)
				return rect.Top;
			else if (d == Directions.Left || d == Directions.Right)
				return rect.Left;

			throw new ArgumentException("Cannot get axis for direction " + d);
		}

		public static Directions GetRandomDirection()
		{
			// RandomMax is inclusive, so r is 0 to 3 with equal odds, and 3 falls through to
			// Right.
			var r = RandomMax(3);
			if (r == 0) return Directions.Up;
			if (r == 1) return Directions.Down;
			if (r == 2) return Directions.Left;
			return Directions.Right;
		}

		public static Vector2 AdjacentSquare(this Vector2 v, Directions d)
		{
			switch (d)
			{
				case Directions.Up: return new Vector2(v.X, v.Y - Constants.TileSize);
				case Directions.Down: return new Vector2(v.X, v.Y + Constants.TileSize);
				case Directions.Left: return new Vector2(v.X - Constants.TileSize, v.Y);
				case Directions.Right: return new Vector2(v.X + Constants.TileSize, v.Y);
				default: return v;
			}
		}

		public static Directions Opposite(this Directions d)
		{
			switch (d)
			{
				case Directions.Up: return Directions.Down;
				case Directions.Down: return Directions.Up;
				case Directions.Left: return Directions.Right;
				case Directions.Right: return Directions.Left;
				default: return Directions.None;
			}
		}

		/// <summary>
		/// Each speed is a multiple of TileSize (32, 64, 128, 256, 512). Each is 256 times the
		/// float that Value returns for the same speed, so the two tables must change together.
		/// </summary>
		public static int ValueInSubpixels(this MoveSpeeds speed)
		{
			switch (speed)
			{
				case MoveSpeeds.VerySlow: return Constants.TileSize * 2;
				case MoveSpeeds.Slow: return Constants.TileSize * 4;
				case MoveSpeeds.Normal: return Constants.TileSize * 8;
				case MoveSpeeds.Fast: return Constants.TileSize * 16;
				case MoveSpeeds.VeryFast: return Constants.TileSize * 32;
				default: throw new InvalidOperationException();
			}
		}

		public static float Value(this MoveSpeeds speed)
		{
			switch (speed)
			{
				case MoveSpeeds.VerySlow: return 0.125f;
				case MoveSpeeds.Slow: return 0.25f;
				case MoveSpeeds.Normal: return 0.50f;
				case MoveSpeeds.Fast: return 1.00f;
				case MoveSpeeds.VeryFast: return 2.0f;
				default: throw new InvalidOperationException("No value found for move speed: " + speed);
			}
		}

		public static int RandomNumber(int min, int max)
		{
			// Random.Next excludes its upper bound, so adding 1 makes max reachable:
			// RandomNumber(2, 5) returns 2 to 5. A max of int.MaxValue wraps to int.MinValue in
			// this addition.
			return rnd.Next(min, max + 1);
		}

		public static int RandomMax(int max)
		{
			return RandomNumber(0, max);
		}

		public static bool RandomCoinToss()
		{
			// RandomNumber(0, 1) yields 0 or 1, so this is true about half the time.
			return RandomNumber(0, 1) == 0;
		}
	}
}
