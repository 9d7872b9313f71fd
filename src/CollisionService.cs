/*
 * Runs per-frame collision and support handling for bodies on one screen. Bodies are bucketed into
 * a grid of screen sectors, and nearly all queries only scan the sectors in the queried body's
 * AdjacentSectors. Update moves every body along X and then along Y, resolving
 * dynamic-versus-solid clipping after each axis. It then re-buckets bodies, fires intersection
 * callbacks, refreshes support, and only at the end applies queued additions and removals.
 * Kinematic grid moves raise an event that carries resting bodies along through
 * PushBodiesRestingOnMe. Blast uses a temporary shockwave body to shove weighted bodies outward.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
	public class CollisionService : ICollisionService
	{
		/// <summary>
		/// A moving kinematic body used only by Blast. With IgnoreIntersections set, intersection
		/// passes skip it, so it never triggers OnIntersection. ClipsWeightedBodiesOnly means
		/// CanBlock lets it block only bodies that are AffectedByGravity.
		/// </summary>
		class Shockwave : KinematicBody
		{
			public Shockwave() : base(BodyTypes.MovingKinematic)
			{
				IgnoreIntersections = true;
				KinematicClippingMode = ClippingModes.ClipsWeightedBodiesOnly;
				SetPushForce(Constants.ShockwavePushForce);
				Name = "Shockwave";
			}
		}

		/// <summary>
		/// The flat list lets ClearBodies reach every sector. The table is indexed as
		/// [row][column], matching GetSectorForPosition.
		/// </summary>
		readonly List<ScreenSector> _screenSectorList;
		readonly ScreenSector[][] _screenSectorTable;

		/// <summary>
		/// Holds the sector each registered body was last placed in. Queries index it directly, so
		/// querying a body before AddNewBodies has registered it throws KeyNotFoundException.
		/// </summary>
		Dictionary<Body, ScreenSector> _bodyTable = new Dictionary<Body, ScreenSector>();
		List<Body> _allBodies = new List<Body>();
		/// <summary>
		/// AddBody and RemoveBody only queue here, so callers never change _allBodies while one of
		/// the loops over it is running. Update applies both queues at its end.
		/// </summary>
		List<Body> _bodiesToRemove = new List<Body>();
		List<Body> _bodiesToAdd = new List<Body>();
		/// <summary>
		/// Room size in pixels, used by CheckWithinRoomBounds and by the safe-point search.
		/// </summary>
		readonly int ScreenXMax;
		readonly int ScreenYMax;

		public CollisionService(int screenWidthInTiles, int screenHeightInTiles)
		{
			ScreenXMax = screenWidthInTiles * Constants.TileSize;
			ScreenYMax = screenHeightInTiles * Constants.TileSize;
			_screenSectorList = new List<ScreenSector>();
			_screenSectorTable = ScreenSector.BuildScreenSectors(screenWidthInTiles, screenHeightInTiles, _screenSectorList);
		}

		/// <summary>
		/// NonMoving bodies are skipped, since they keep the sector they were given on
		/// registration. A moved body is taken out of its recorded sector before being re-added,
		/// because SetProperSectorFor does not remove it from the old one.
		/// </summary>
		public void ReassignBodiesToProperSectors()
		{
			ScreenSector correctSector;
			foreach (Body body in _allBodies)
			{
				if (body.BodyType != BodyTypes.NonMoving)
				{
					correctSector = GetSectorForPosition(body.XScreenPixels, body.YScreenPixels);
					if (!correctSector.ContainsBody(body))
					{
						_bodyTable[body].RemoveBody(body);
						SetProperSectorFor(body);
					}
				}
			}
		}

		/// <summary>
		/// Maps a pixel to a sector by integer division, clamped into the table. With 4 columns, x
		/// = 5 × CollisionSectorSize gives index 5, which clamps to 3. C# division truncates toward
		/// zero, so x = -1 gives 0 directly. Only coordinates at or below -CollisionSectorSize
		/// reach the "&lt; 0" clamp.
		/// </summary>
		ScreenSector GetSectorForPosition(int screenX, int screenY)
		{
			int xIndex = screenX / Constants.CollisionSectorSize;
			if (xIndex < 0)
			{
				xIndex = 0;
			}
			else if (xIndex >= _screenSectorTable[0].Length)
			{
				xIndex = _screenSectorTable[0].Length - 1;
			}

			int yIndex = screenY / Constants.CollisionSectorSize;
			if (yIndex < 0)
			{
				yIndex = 0;
			}
			if (yIndex >= _screenSectorTable.Length)
			{
				yIndex = _screenSectorTable.Length - 1;
			}

			return _screenSectorTable[yIndex][xIndex];
		}

		/// <summary>
		/// Adds the body to its sector and records that sector, overwriting any earlier entry. The
		/// body is not removed from a previous sector, so callers must do that first.
		/// </summary>
		private void SetProperSectorFor(Body body)
		{
			ScreenSector sector = GetSectorForPosition(body.XScreenPixels, body.YScreenPixels);
			sector.AddBody(body);
			_bodyTable[body] = sector;
		}

		/// <summary>
		/// Shifts the body's obstruction rect 1 pixel toward the direction and returns the first
		/// kinematic body in nearby sectors that overlaps it. The order follows the sector and body
		/// enumeration order. When ignoreIntangibleKinematics is true, bodies with
		/// DoNotClipDynamics are skipped. XNA's Rectangle.Intersect returns an empty rectangle when
		/// there is no overlap, so the size test only passes on a real overlap.
		/// </summary>
		public KinematicBody GetAdjacentKinematic(KinematicBody body, Directions direction, bool ignoreIntangibleKinematics)
		{
			Rectangle rect = body.KinematicObstructionRect;
			rect = rect.Offset(direction, 1);
			ScreenSector sector = _bodyTable[body];

			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if (b != body)
					{
						if (!b.DoNotClipDynamics || !ignoreIntangibleKinematics)
						{
							KinematicBody potential = b as KinematicBody;
							if (potential != null)
							{
								Rectangle intersectionRect = Rectangle.Intersect(rect, potential.KinematicObstructionRect);
								if ((intersectionRect.Width > 0) || (intersectionRect.Height > 0))
								{
									if (!ignoreIntangibleKinematics)
									{
										return potential;
									}
									if (!potential.DoNotClipDynamics)
									{
										return potential;
									}
								}
							}
						}
					}
				}
			}
			return null;
		}

		public KinematicBody GetAdjacentKinematic(KinematicBody body, Directions direction)
		{
			return GetAdjacentKinematic(body, direction, false);
		}

		/// <summary>
		/// Counts every body in the adjacent sectors. The body itself is included when its own
		/// sector is in that set.
		/// </summary>
		public int GetBodyCountNearMe(Body body)
		{
			int count = 0;
			ScreenSector sector = _bodyTable[body];
			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Decides whether a wall may stop a mover, based only on the wall's clipping mode and the
		/// mover's gravity flag. Null, which is what non-kinematic bodies become after the cast,
		/// and expired walls never block. For example, a ClipsNonWeightedBodiesOnly wall stops only
		/// movers with AffectedByGravity false.
		/// </summary>
		public static bool CanBlock(KinematicBody movingBody, KinematicBody potentialWall)
		{
			if (potentialWall == null) 
			{
				return false;
			}

			if (potentialWall.IsExpired)
			{
				return false;
			}

			if (potentialWall.KinematicClippingMode == ClippingModes.DoesNotClip)
			{
				return false;
			}

			if (potentialWall.KinematicClippingMode == ClippingModes.ClipsNonWeightedBodiesOnly)
			{
				if (movingBody.AffectedByGravity)
				{
					return false;
				}
			}
			else if (potentialWall.KinematicClippingMode == ClippingModes.ClipsWeightedBodiesOnly)
			{
				if (!movingBody.AffectedByGravity)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Finds what stops movingBody from stepping in direction d with the given force. For each
		/// colliding blocker it calls OnBump and returns the body at once if the force is too weak,
		/// recording it in _blockingBody. A pushable body that is still travelling on d's axis also
		/// counts as blocking. A settled one is checked recursively with force - 1, so each body
		/// further down the chain gets one less unit of force. When nothing blocks, movingBody is
		/// added once to pushableKinematicsList, so every free body in the chain ends up collected
		/// there.
		/// </summary>
		public KinematicBody GetBlockingKinematic(KinematicBody movingBody, Directions d, int force, List<KinematicBody> pushableKinematicsList)
		{
			if (movingBody.IsExpired)
			{
				return null;
			}

			ScreenSector sector = _bodyTable[movingBody];

			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if (b != movingBody)
					{
						KinematicBody other = b as KinematicBody;

						if (CanBlock(movingBody, other))
						{
							if (other.CollidesWithKinematic(movingBody, d))
							{
								other.OnBump(movingBody, d);

								if (other.CannotBePushedBy(d, force))
								{
									// _blockingBody is set only when the blocker cannot be pushed,
									// and is cleared when a collider turns out to be pushable.
									movingBody._blockingBody = other;
									return other;
								}
								else
								{
									movingBody._blockingBody = null;
								}

								if (d.GetAxis() == MovementAxis.X)
								{
									if (other.ReachedTargetX)
									{
										// if we're at the target, we'll check to see
										// if this one is blocked. If so, then this one is 
										// effectively blocked.

										// if it is not blocked, then we can still push it if we
										// have enough force.
										KinematicBody blockingBody = GetBlockingKinematic(other, d, force - 1, pushableKinematicsList);
										if (blockingBody != null)
										{
											return other;
										}
									}
									else
									{
										return other;
									}
								}
								else
								{
									if (other.ReachedTargetY)
									{
										// if we're at the target, we'll check to see
										// if this one is blocked. If so, then this one is 
										// effectively blocked.

										// if it is not blocked, then we can still push it if we
										// have enough force.
										KinematicBody blockingBody = GetBlockingKinematic(other, d, force - 1, pushableKinematicsList);
										if (blockingBody != null)
										{
											return other;
										}
									}
									else
									{
										return other;
									}
								}
							}
						}
					}
				}
			}

			// Reached only when nothing blocked. A null list, as passed by the push helpers, just
			// means "test only, collect nothing".
			if (pushableKinematicsList != null)
			{
				if (!pushableKinematicsList.Contains(movingBody))
				{
					if (!movingBody.IsExpired)
					{
						pushableKinematicsList.Add(movingBody);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first nearby body that the given body reports as FullySupported by.
		/// Non-kinematic bodies are passed as null after the cast.
		/// </summary>
		public KinematicBody FindSupportingFloor(Body body)
		{
			ScreenSector sector = _bodyTable[body];
			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if (body.GetSupportedStatus(b as KinematicBody) == BodySupportStates.FullySupported)
					{
						return b as KinematicBody;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Treats the obstruction rect's left X and its Right as the two feet. The left foot counts
		/// within [Left, Right) of a supporting kinematic, and the right foot within (Left, Right].
		/// For example, with rect X = 10 and width 16, Right is 26. Against a platform spanning
		/// 0–20, the left foot at 10 is supported but the right foot at 26 is not, giving
		/// LeftFootOnly. Only downward gravity is handled, and any other direction throws.
		/// </summary>
		public FeetSupportedStatuses GetFeetSupportedStatus(DynamicBody body)
		{
			if (body.IsExpired)
			{
				return FeetSupportedStatuses.NeitherFoot;
			}

			if (body.GravityDirection != Directions.Down)
			{
				throw new System.NotImplementedException();
			}
			Rectangle rect = body.DynamicObstructionRect;
			int layerXLeftFoot = rect.X;
			int layerXRightFoot = rect.Right;
			bool leftIsSupported = false;
			bool rightIsSupported = false;

			ScreenSector sector = _bodyTable[body];
			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if (b != body)
					{
						KinematicBody other = b as KinematicBody;
						if (other != null)
						{
							if (body.GetSupportedStatus(other) != BodySupportStates.Unsupported)
							{
								int layerXLeftOfOther = other.DynamicObstructionRect.Left;
								int layerXRightOfOther = other.DynamicObstructionRect.Right;

								if ((layerXLeftFoot >= layerXLeftOfOther) && (layerXLeftFoot < layerXRightOfOther))
								{
									leftIsSupported = true;
								}
								if ((layerXRightFoot <= layerXRightOfOther) && (layerXRightFoot > layerXLeftOfOther))
								{
									rightIsSupported = true;
								}
							}
						}
					}
				}
			}

			// Combines the two flags into BothFeet, LeftFootOnly, RightFootOnly or NeitherFoot, in
			// that priority order.
			if (leftIsSupported)
			{
				if (rightIsSupported)
				{
					return FeetSupportedStatuses.BothFeet;
				}
			}

			if (leftIsSupported)
			{
				return FeetSupportedStatuses.LeftFootOnly;
			}

			if (rightIsSupported)
			{
				return FeetSupportedStatuses.RightFootOnly;
			}

			return FeetSupportedStatuses.NeitherFoot;
		}

		/// <summary>
		/// Samples steps + 1 points from looker to target. steps is the larger of the X and Y
		/// distances, at least 1, so every pixel along the dominant axis is tested. From (0,0) to
		/// (10,4), steps is 10 and i = 5 gives (5,2), with truncating division. The scan covers all
		/// bodies rather than nearby sectors, so the cost grows with body count × distance.
		/// </summary>
		public bool LineOfSightBetweenBodies(Body lookingBody, Body targetBody)
		{
			Point from = lookingBody.PositionPixel;
			Point to = targetBody.PositionPixel;
			int steps = Math.Max(1, Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y)));
			foreach (Body body in _allBodies)
			{
				if (body != lookingBody && body != targetBody && ClipsDynamics(body))
				{
					for (int i = 0; i <= steps; i++)
					{
						Point p = new Point(from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps);
						if (body.DynamicObstructionRect.Contains(p))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// A body obstructs dynamics only if it is not itself dynamic, has clipping enabled and has
		/// not expired. Both the sight test and the safe-area test use this rule.
		/// </summary>
		static bool ClipsDynamics(Body body)
		{
			return body.BodyType != BodyTypes.Dynamic && !body.DoNotClipDynamics && !body.IsExpired;
		}

		/// <summary>
		/// An area is safe when no obstructing body other than checkBody reports a dynamic
		/// collision with it. Every body is scanned, not just nearby sectors.
		/// </summary>
		bool IsSafeArea(Rectangle area, Body checkBody)
		{
			foreach (Body body in _allBodies)
			{
				if (body != checkBody && ClipsDynamics(body) && body.CollidesWithDynamic(area))
				{
					return false;
				}
			}
			return true;
		}

		public void AddBody(Body bodyToAdd)
		{
			_bodiesToAdd.Add(bodyToAdd);
		}

		public void RemoveBody(Body bodyToRemove)
		{
			_bodiesToRemove.Add(bodyToRemove);
		}

		/// <summary>
		/// Empties the sectors and registries at once but leaves both pending queues. Bodies queued
		/// with AddBody still get registered by the next AddNewBodies.
		/// </summary>
		public void ClearBodies()
		{
			_bodyTable.Clear();
			_allBodies.Clear();
			foreach (ScreenSector sector in _screenSectorList)
			{
				sector.ClearBodies();
			}
		}

		/// <summary>
		/// Fires OnIntersection on each eligible body for every nearby eligible body it overlaps,
		/// so one overlapping pair can produce a call on each side. Pairs of two NonMoving bodies
		/// are never tested, and expired or intersection-ignoring bodies are skipped on both sides.
		/// </summary>
		void CheckAllBodiesForIntersections()
		{
			ScreenSector sector;
			bool thisBodyIsNotMoving;
			foreach (Body body in _allBodies)
			{
				if (!(body.IgnoreIntersections || body.IsExpired))
				{
					thisBodyIsNotMoving = body.BodyType == BodyTypes.NonMoving;
					sector = _bodyTable[body];

					foreach (ScreenSector adjacent in sector.AdjacentSectors)
					{
						foreach (Body otherBody in adjacent.Bodies)
						{
							if (otherBody != body)
							{
								if (!(thisBodyIsNotMoving && (otherBody.BodyType == BodyTypes.NonMoving)))
								{
									if (!(otherBody.IsExpired || otherBody.IgnoreIntersections))
									{
										if (Body.CollidesWithDynamic(body, otherBody))
										{
											body.OnIntersection(otherBody);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves one dynamic body in sub-steps, X then Y. After each axis, the first clipping
		/// kinematic that ResolveClipping handles ends every remaining iteration. The sector is
		/// taken once per iteration, before moving. Intersections run only after both axes, and the
		/// loop stops as soon as a callback expires the body.
		/// </summary>
		public void IterateForIntersections(DynamicBody body, int iterations)
		{
			for (int i = iterations; i > 0; i--)
			{
				if (body.IsExpired)
				{
					return;
				}

				ScreenSector sector = GetSectorForPosition(body.XScreenPixels, body.YScreenPixels);

				body.MoveWithVelocity(MovementAxis.X);

				// THIS IS THE BIG GUTS OF THE CLIPPING!!!!!!!!!!!!!!!!!

				foreach (ScreenSector adjacent in sector.AdjacentSectors)
				{
					foreach (Body b in adjacent.Bodies)
					{
						if (!b.DoNotClipDynamics)
						{
							if (Body.CollidesWithDynamic(body, b))
							{
								KinematicBody other = b as KinematicBody;
								if (other != null)
								{
									if (ResolveClipping(body, other, MovementAxis.X))
									{
										return;
									}
								}
							}
						}
					}
				}

				body.MoveWithVelocity(MovementAxis.Y);

				foreach (ScreenSector adjacent in sector.AdjacentSectors)
				{
					foreach (Body b in adjacent.Bodies)
					{
						if (!b.DoNotClipDynamics)
						{
							if (Body.CollidesWithDynamic(body, b))
							{
								KinematicBody other = b as KinematicBody;
								if (other != null)
								{
									if (ResolveClipping(body, other, MovementAxis.Y))
									{
										return;
									}
								}
							}
						}
					}
				}

				foreach (ScreenSector adjacent in sector.AdjacentSectors)
				{
					foreach (Body otherBody in adjacent.Bodies)
					{
						if (otherBody != body)
						{
							if (!otherBody.IgnoreIntersections)
							{
								if (Body.CollidesWithDynamic(body, otherBody))
								{
									body.OnIntersection(otherBody);
									if (body.IsExpired)
									{
										return;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Refreshes support for edge-crawling dynamics and for supportable gravity bodies. It
		/// looks for a new support only when the current one was lost this frame. Update is then
		/// called on every body, whether or not it qualified.
		/// </summary>
		void FindSupportingBodiesAndApplyGravity()
		{
			bool wallCrawlingBody;
			DynamicBody dBody;
			foreach (Body body in _allBodies)
			{
				wallCrawlingBody = false;
				if (body is DynamicBody)
				{
					if ((body as DynamicBody).CrawlAroundEdges)
					{
						wallCrawlingBody = true;
					}
				}

				if (wallCrawlingBody || (body.AffectedByGravity && !body.CannotBeSupported))
				{
					dBody = body as DynamicBody;
					if (dBody != null)
					{
						dBody.CheckSupportingBodyStatus();
						if (!dBody.IsSupportedThisFrame)
						{
							dBody.TryFindNewSupportingBody(true);
						}
					}
				}
				body.Update();
			}
		}

		/// <summary>
		/// Registers the shockwave directly instead of through AddBody, so it is usable at once but
		/// gets no event subscriptions. Each TryMove starts from the exploder's position, since the
		/// wave is warped back before each of the four directions. It is then destroyed, and
		/// RemoveUnusedBodies drops it once it reports IsExpired.
		/// </summary>
		public void Blast(Body exploder)
		{
			Shockwave wave = new Shockwave();
			wave.CollisionProvider = this;
			_allBodies.Add(wave);
			wave.WarpTo(exploder.PositionPixel.X, exploder.PositionPixel.Y);
			SetProperSectorFor(wave);

			wave.TryMove(Directions.Right, Constants.ShockwaveVelocity);
			wave.WarpTo(exploder.PositionPixel.X, exploder.PositionPixel.Y);
			wave.TryMove(Directions.Up, Constants.ShockwaveVelocity);
			wave.WarpTo(exploder.PositionPixel.X, exploder.PositionPixel.Y);
			wave.TryMove(Directions.Left, Constants.ShockwaveVelocity);
			wave.WarpTo(exploder.PositionPixel.X, exploder.PositionPixel.Y);
			wave.TryMove(Directions.Down, Constants.ShockwaveVelocity);
			wave.Destroy();
		}

		/// <summary>
		/// Stops both axes of every gravity-affected body that rests on this one to any degree.
		/// </summary>
		public void HaltBodiesRestingOnMe(KinematicBody body)
		{
			ScreenSector sector = _bodyTable[body];
			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if ((b != body) && b.AffectedByGravity && b.GetSupportedStatus(body) != BodySupportStates.Unsupported)
					{
						b.Halt(MovementAxis.X);
						b.Halt(MovementAxis.Y);
					}
				}
			}
		}

		/// <summary>
		/// Carries riders along when the carrier moves a grid step. A gravity-affected carrier that
		/// is itself unsupported carries nothing. Moving kinematic riders take a matching grid step
		/// only if they are settled on d's axis and a zero-force, list-free blocking test finds
		/// nothing in the way. Other riders are nudged only when alsoPushDynamics is true.
		/// </summary>
		public void PushBodiesRestingOnMe(KinematicBody body, Directions d, int velocity, int acceleration, bool alsoPushDynamics)
		{
			if (body.AffectedByGravity)
			{
				if (!body.IsSupported)
				{
					return;
				}
			}

			ScreenSector sector = _bodyTable[body];
			BodySupportStates status;
			KinematicBody kBody;
			Directions correctedDirection;
			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if ((b != body) && b.AffectedByGravity)
					{
						status = b.GetSupportedStatus(body);
						if (status != BodySupportStates.Unsupported)
						{
							if (b.BodyType == BodyTypes.MovingKinematic)
							{
								kBody = b as KinematicBody;
								// Vertical pushes need ReachedTargetY and horizontal pushes need
								// ReachedTargetX, so a rider already partway through a step on
								// that axis is not redirected.
								if ((d != Directions.Up && d != Directions.Down) || kBody.ReachedTargetY)
								{
									if ((d != Directions.Left && d != Directions.Right) || kBody.ReachedTargetX)
									{
										if (GetBlockingKinematic(kBody, d, 0, null) == null)
										{
											kBody.MoveToAdjacentGridPosition(d, velocity, acceleration, false);
										}
									}
								}
							}
							else if (alsoPushDynamics)
							{
								correctedDirection = d;
								Directions feetDirection = b.FeetDirection;
								// A rider whose feet point Right has the push rotated 90°
								// counterclockwise before nudging.
								if (feetDirection == Directions.Right)
								{
									// stand up
									correctedDirection = d.Rotate90Counterclockwise();
								}
								b.Nudge(correctedDirection, velocity);
							}
						}
					}
				}
			}
		}

		public void PushAndRotateBodiesOnMe(KinematicBody body, RotationDirections rotation, int velocity, int acceleration)
		{
			PushAndRotateBodiesOnMe(body, rotation, velocity, acceleration, false);
		}

		/// <summary>
		/// Like PushBodiesRestingOnMe, but each rider's direction comes from the rotation applied
		/// to its own FeetDirection. Wall zoomers qualify even without gravity. Kinematic riders
		/// move only when they are gravity-affected, settled on the move's axis and unblocked, and
		/// never when ignoreKinematics is true. All other riders are nudged.
		/// </summary>
		public void PushAndRotateBodiesOnMe(KinematicBody body, RotationDirections rotation, int velocity, int acceleration, bool ignoreKinematics)
		{
			if (body.IsExpired)
			{
				return;
			}

			KinematicBody kBody;
			Directions directionToMove = Directions.None;
			ScreenSector sector = _bodyTable[body];
			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if (b != body)
					{
						if (b.AffectedByGravity || (b is DynamicBody && (b as DynamicBody).IsWallZoomer))
						{
							if (b.GetSupportedStatus(body) != BodySupportStates.Unsupported)
							{
								if (b.BodyType == BodyTypes.MovingKinematic)
								{
									if (!ignoreKinematics)
									{
										if (b.AffectedByGravity)
										{
											directionToMove = rotation.GetDirectionFromFeetOrientation(b.FeetDirection);
											kBody = b as KinematicBody;
											if ((directionToMove != Directions.Up && directionToMove != Directions.Down) || kBody.ReachedTargetY)
											{
												if ((directionToMove != Directions.Left && directionToMove != Directions.Right) || kBody.ReachedTargetX)
												{
													if (GetBlockingKinematic(kBody, directionToMove, 0, null) == null)
													{
														kBody.MoveToAdjacentGridPosition(directionToMove, velocity, acceleration, true);
													}
												}
											}
										}
									}
								}
								else
								{
									directionToMove = rotation.GetDirectionFromFeetOrientation(b.FeetDirection);
									b.Nudge(directionToMove, velocity);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The order matters. Start positions are stored before any movement, and each axis is
		/// moved and clipped on its own. Sectors are only refreshed after both axes, so clipping
		/// uses the sectors from the previous frame. Queued bodies are applied last, so a body
		/// added this frame first moves on the next frame.
		/// </summary>
		public void Update()
		{
			foreach (Body body in _allBodies)
			{
				body.StorePositionAtStartOfFrame();
			}

			foreach (Body body in _allBodies)
			{
				body.MoveWithVelocity(MovementAxis.X);
				body.CheckWithinRoomBounds(MovementAxis.X, ScreenXMax);
			}
			ResolveAllClipping(MovementAxis.X);

			foreach (Body body in _allBodies)
			{
				body.MoveWithVelocity(MovementAxis.Y);
				body.CheckWithinRoomBounds(MovementAxis.Y, ScreenYMax);
			}
			ResolveAllClipping(MovementAxis.Y);

			ReassignBodiesToProperSectors();

			CheckAllBodiesForIntersections();

			FindSupportingBodiesAndApplyGravity();

			AddNewBodies();
			RemoveUnusedBodies();
		}

		/// <summary>
		/// After clipping each live dynamic body, its obstruction rect is cached for the next pass.
		/// </summary>
		void ResolveAllClipping(MovementAxis axis)
		{
			DynamicBody dBody;
			foreach (Body body in _allBodies)
			{
				if (!body.IsExpired)
				{
					dBody = body as DynamicBody;
					if (dBody != null)
					{
						CheckBodyForClipping(dBody, axis);
						dBody.CacheDynamicObstructionRect();
					}
				}
			}
		}

		/// <summary>
		/// Clips one dynamic body against nearby solid non-dynamic bodies, skipping a wall zoomer's
		/// own support. Edges that are exactly flush are not clipping, because every comparison is
		/// strict. In orientation mode, the edge comes from GetOrientationWith and is applied only
		/// when the largest overlap is under 16. Otherwise the edge suggested by the axis test
		/// below is used.
		/// </summary>
		bool CheckBodyForClipping(DynamicBody dynamicBody, MovementAxis axis)
		{
			if (dynamicBody == null)
			{
				return false;
			}
			if (dynamicBody.DoNotClipDynamics)
			{
				return false;
			}

			ScreenSector sector = _bodyTable[dynamicBody];

			foreach (ScreenSector adjacent in sector.AdjacentSectors)
			{
				foreach (Body b in adjacent.Bodies)
				{
					if ((b != dynamicBody) && (b.BodyType != BodyTypes.Dynamic))
					{
						if (!b.DoNotClipDynamics)
						{
							if (!dynamicBody.IsWallZoomer || (dynamicBody.SupportingBody != b))
							{
								Rectangle dynamicRect = dynamicBody.DynamicObstructionRect;
								Rectangle otherRect = b.DynamicObstructionRect;

								Vector2 relativeMovement = dynamicBody.MovementSinceLastFrame - b.MovementSinceLastFrame;
								Directions recommendedOrientation = Directions.None;
								bool isClipping = false;

								// On Y, a bottom edge inside the other body suggests Down, and a
								// top edge inside it suggests Up. Either applies only if the
								// bodies also overlapped horizontally before this frame's relative
								// X movement. With Left = 10, other Right = 12 and relative X =
								// -4, the earlier Left of 14 did not overlap, so no edge is
								// suggested.
								if (axis == MovementAxis.Y)
								{
									// we're moving up and they should be clipping each other,
									// or we've already clipped (the tops should be flush)
									if ((dynamicRect.Left < otherRect.Right) && (dynamicRect.Right > otherRect.Left))
									{
										if ((dynamicRect.Bottom > otherRect.Top) && (dynamicRect.Bottom < otherRect.Bottom))
										{
											isClipping = true;
											if (relativeMovement.X < 0)
											{
												if (dynamicRect.Left - relativeMovement.X < otherRect.Right)
												{
													recommendedOrientation = Directions.Down;
												}
											}
											else
											{
												if (dynamicRect.Right + relativeMovement.X > otherRect.Left)
												{
													recommendedOrientation = Directions.Down;
												}
											}
										}
										else if ((dynamicRect.Top < otherRect.Bottom) && (dynamicRect.Top > otherRect.Top))
										{
											isClipping = true;
											if (relativeMovement.X < 0)
											{
												if (dynamicRect.Left - relativeMovement.X < otherRect.Right)
												{
													recommendedOrientation = Directions.Up;
												}
											}
											else
											{
												if (dynamicRect.Right + relativeMovement.X > otherRect.Left)
												{
													recommendedOrientation = Directions.Up;
												}
											}
										}
									}
								}
									// are we currently clipping??
								else
								{
									// On X, a right edge inside the other body suggests Right and
									// a left edge inside it suggests Left, given vertical overlap.
									if ((dynamicRect.Top < otherRect.Bottom) && (dynamicRect.Bottom > otherRect.Top))
									{
										if ((dynamicRect.Right > otherRect.Left) && (dynamicRect.Right < otherRect.Right))
										{
											// not relevant. we are clipping the left.
											// because we are not moving in y, it doesn't matter
											// that relativeMovment is negative
											isClipping = true;
											recommendedOrientation = Directions.Right;
										}
										else if ((dynamicRect.Left < otherRect.Right) && (dynamicRect.Left > otherRect.Left))
										{
											isClipping = true;
											recommendedOrientation = Directions.Left;
										}
									}
								}

								if (isClipping)
								{
									if (dynamicBody.OrientationCollisionMode)
									{
										// here, we will decide whether or not we need to
										// resolve the clipping.
										int largestOverlap;
										Directions edge = Body.GetOrientationWith(dynamicBody, b, out largestOverlap, axis);
										if (largestOverlap < 16)
										{
											if (edge != Directions.None)
											{
												dynamicBody.ClipToEdge(b as KinematicBody, edge);
											}
										}
									}
									else
									{
										if (recommendedOrientation != Directions.None)
										{
											dynamicBody.ClipToEdge(b as KinematicBody, recommendedOrientation);
										}
									}
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the position itself if a box of the body's size centred there is safe. Otherwise
		/// it searches grid points that keep the position's offset within the grid and returns the
		/// closest safe one that fits in the room. Ties keep the first one found. If no point is
		/// safe, the original position is returned.
		/// </summary>
		public Point GetNearestSafePoint(Point position, Body checkBody)
		{
			int halfWidth = checkBody.HalfWidthSubpixel / 256;
			int halfHeight = checkBody.HalfHeightSubpixel / 256;
			if (IsSafeArea(new Rectangle(position.X - halfWidth, position.Y - halfHeight, halfWidth * 2, halfHeight * 2), checkBody))
			{
				return position;
			}

			// Search the room in grid steps around the position, keeping the nearest safe point.
			const int step = Constants.KinematicObstructionGridSize;
			Point nearest = position;
			long nearestDistance = long.MaxValue;
			// The start offset keeps candidates aligned with the position. With step 16 and
			// position (37,50), x runs 5, 21, 37… and y runs 2, 18, 34, 50…. Squared distances are
			// computed in long so that large rooms cannot overflow.
			for (int x = position.X % step; x + halfWidth <= ScreenXMax; x += step)
			{
				for (int y = position.Y % step; y + halfHeight <= ScreenYMax; y += step)
				{
					long distance = (long)(x - position.X) * (x - position.X) + (long)(y - position.Y) * (y - position.Y);
					if (x >= halfWidth && y >= halfHeight && distance < nearestDistance
						&& IsSafeArea(new Rectangle(x - halfWidth, y - halfHeight, halfWidth * 2, halfHeight * 2), checkBody))
					{
						nearest = new Point(x, y);
						nearestDistance = distance;
					}
				}
			}
			return nearest;
		}

		/// <summary>
		/// Returns true only when it clipped the body to an edge, which lets
		/// IterateForIntersections stop. The overlap-based edge wins whenever it exists. The
		/// relative-movement edge is used only when the overlap test gives None.
		/// </summary>
		public static bool ResolveClipping(DynamicBody dynamicBody, KinematicBody kinematicBody, MovementAxis axis)
		{
			// break this sucker down.

			// if trying to move up and opposing segment is clipping the top.
			// move down.

			// if trying to move down and opposing segment is clipping the bottom,
			// move up
			
			// if trying to move left and opposing segment is clipping the left
			// move right.

			// if trying to move right and opposing segment is clipping the right
			// move left.

			if (dynamicBody.DoNotClipDynamics || kinematicBody.DoNotClipDynamics)
			{
				return false;
			}

			Directions orientation, bestOrientation;

			int largestOverlap;
			bestOrientation = Body.GetOrientationWith(dynamicBody, kinematicBody, out largestOverlap, axis);
			orientation = Body.GetClippingEdgeByRelativeMovement(dynamicBody, kinematicBody, axis);

			Directions edge = Directions.None;
			if (orientation == bestOrientation)
			{
				edge = orientation;
			}
			else if (bestOrientation != Directions.None)
			{
				edge = bestOrientation;
			}
			else
			{
				edge = orientation;
			}

			if (edge != Directions.None)
			{
				dynamicBody.ClipToEdge(kinematicBody, edge);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hooks each queued body up to this service and registers it in a sector. Queuing the same
		/// body twice adds it twice to _allBodies and subscribes its handlers twice.
		/// </summary>
		public void AddNewBodies()
		{
			foreach (Body bodyToAdd in _bodiesToAdd)
			{
				bodyToAdd.CollisionProvider = this;
				if (bodyToAdd is KinematicBody)
				{
					(bodyToAdd as KinematicBody).GridPositionChanged += kinematicBody_GridPositionChanged;
				}

				if (bodyToAdd is DynamicBody)
				{
					(bodyToAdd as DynamicBody).AfterClip += DynamicBody_AfterClip;
				}

				_allBodies.Add(bodyToAdd);
				SetProperSectorFor(bodyToAdd);
			}
			_bodiesToAdd.Clear();
		}

		/// <summary>
		/// A zero velocity throws. Otherwise riders are carried along, but dynamic riders are not
		/// pushed on this path.
		/// </summary>
		void kinematicBody_GridPositionChanged(KinematicBody movedBody, Directions moveDirection, int velocity, int acceleration, bool wasPushed)
		{
			if (velocity == 0)
			{
				throw new System.InvalidOperationException();
			}
			PushBodiesRestingOnMe(movedBody, moveDirection, velocity, acceleration, false);
		}

		void DynamicBody_AfterClip(DynamicBody body, KinematicBody wall, Directions bumpDirection)
		{
			body.OnClip(wall, bumpDirection);
		}

		/// <summary>
		/// Adds expired bodies to the removal queue, then unregisters everything queued. Bodies
		/// with no recorded sector, such as ones removed twice or cleared by ClearBodies, come back
		/// with a null sector and are skipped. List.Remove ignores bodies that are already gone.
		/// </summary>
		public void RemoveUnusedBodies()
		{
			foreach (Body body in _allBodies)
			{
				if (body.IsExpired)
				{
					_bodiesToRemove.Add(body);
				}
			}

			ScreenSector sector;
			foreach (Body body in _bodiesToRemove)
			{
				_bodyTable.Remove(body, out sector);
				_allBodies.Remove(body);
				if (sector != null)
				{
					sector.RemoveBody(body);
				}
			}
			_bodiesToRemove.Clear();
		}

		public override string ToString()
		{
			return "Bodies: " + _allBodies.Count;
		}
	}
}
