using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
    //an item which the player can pickup and put into his inventory (for good or for bad). The definition of this class is for an item in the game like
    //hearts, score multiplier, time, sword, or anything really which would hamper or help the player.
    // this is not meant for like a money loot type of item, which is meant for Level object
	public abstract class PickupItem : KinematicActor
	{
        /// <summary>
        /// This id is passed to the obtainer when the item is picked up.
        /// </summary>
        public readonly int TypeID;
		protected PickupItem(int typeID) : base (BodyTypes.MovingKinematic)
		{
			this.Material = Materials.Plasma;
			this.Body.Name = "Pickup item";
			this.TypeID = typeID;

			this.Sprite = GraphicsProvider.CreateParticle(new TileIndex(0, 14));

			this.Body.IntersectionDetected += this.Body_CollisionDetected;
			this.Body.AffectedByGravity = false;
			// Intersections stay enabled so IntersectionDetected, hooked above, can fire.
			this.Body.IgnoreIntersections = false;
			this.KinematicBody.DoNotClipDynamics = true;
			this.KinematicBody.AffectedByGravity = true;
		}

		/// <summary>
		///     Adds the pickup item to the hero's inventory or uses it immediately (if the method
		///     is overridden).
		/// </summary>
		/// <param name="player">The target-player who picked up the item.</param>
		protected virtual void ObtainItem(IItemObtainer player)
		{
			// An expired item grants nothing. Overrides that call base keep this rule.
			if (IsExpired)
				return;

			player.ObtainItem(this.TypeID);
		}

		#region Collision Code
		private void Body_CollisionDetected(Body movingBody, Body collidedBody, Directions direction)
		{
			IItemObtainer player = collidedBody.Tag as IItemObtainer;

			// Only bodies whose Tag is an IItemObtainer collect the item, and other contacts are
			// ignored. The item is destroyed after every such contact, even when ObtainItem
			// returned early.
			if (player != null)
			{
				ObtainItem(player);
				Destroy();
			}
		} 
		#endregion

		/// <summary>
		/// A pickup has no per-frame intent of its own.
		/// </summary>
		public override void SetIntention()
		{
		}
	}
}
