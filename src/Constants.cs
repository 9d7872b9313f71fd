/*
 * Compile-time tuning values shared across the engine: gravity, velocity caps, push forces,
 * creature movement defaults, collision and grid sizes, audio volumes and stereo pan limits.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace TelraNix.Engine
{
	public class Constants
	{
		public const int GravitySubPixelsPerFrameSquared = 32;
		public const int GravityAccumulatorStart = 0;

		public const int MusicFadeTime = 180;

		public const float SfxVolume = 0.8f;
		public const float MusicVolume = 0.4f;

		public const int TileSize = 16;
		public const int DefaultPushForce = 10;
		public const int KinematicObstructionGridSize = 8;
		/// <summary>
		/// 128 is what MoveSpeeds.Normal gives from ValueInSubpixels (16 * 8), so this cap is 14
		/// times that speed, 1792, and GlobalMaxVelocity is 62 times it, 7936.
		/// </summary>
		public const int TerminalVelocity = 128 * 14;
		public const int GlobalMaxVelocity = 128 * 62;
		public const int WallPushForce = 9999;
		public const int ShockwavePushForce = 500;
		public const int ShockwaveVelocity = 128 * 3;

		public const int FallJumpForgivenessTime = 8;
		public const int SquishToleranceDistance = 8;
		public const int IntersectingDeathTime = 4;

		public const int DefaultCreatureWalkVelocityMax = 128 * 2;
		public const int DefaultCreatureWalkAcceleration = 48;
		public const int DefaultCreatureAirControlAcceleration = 16;
		public const float DefaultCreatureAirDragFriction = 0.85f; // To the power of * frames.
		public const int DefaultCreatureJumpVelocity = 128 * 6;
		public const int DefaultCreatureAttackDelay = 45;

		/// <summary>
		/// One and a half tiles: 16 + 8 = 24.
		/// </summary>
		public const int CollisionSectorSize = TileSize + TileSize / 2;

		public const int GroupIDMax = 7;

		public const float PanCoefficient = 0.75f;
		public const float PanMinimum = -0.8f;
		public const float PanMaximum = 0.8f;
	}
}
