/*
 * A massless, gravity-free actor that applies one damage type to the actors it touches. Each
 * contact goes through a faction check and then a material check before the victim's Damage method
 * is called. A zone that is not persistent then destroys itself. When a lifetime has been set,
 * SetIntention counts Life down once per frame and destroys the zone once Life drops below zero.
 */
using System.Collections.Generic;

namespace TelraNix.Engine
{
    public abstract class DamageZone : DynamicActor
    {
        /// <summary>
        /// False while the lifetime is zero, which turns off the per-frame countdown in
        /// SetIntention.
        /// </summary>
        private bool _limitedLife = false;
        public readonly DamageTypes DamageType;
        public readonly Actor Attacker;
        public bool PersistentDamage;
        public bool DestroyedOnClip;
        private List<Actor> _damagedActors = new List<Actor>();

        protected void SetLifeTime(int frames)
        {
            Life = frames;
            _limitedLife = (frames != 0);
        }

        /// <summary>
        /// Harm is blocked only between two creatures of the same non-neutral faction. A
        /// non-creature on either side, including a null attacker, can always harm.
        /// </summary>
        public static bool CanHarm(Actor attacker, Actor victim)
        {
            var attackingCreature = attacker as Creature;
            if (attackingCreature != null)
            {
                var victimCreature = victim as Creature;
                if (victimCreature != null)
                {
                    if (attackingCreature.Faction != CreatureFactions.Neutral 
                        && attackingCreature.Faction == victimCreature.Faction)
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Material table: TNT is hurt only by fire, wood by everything except electricity, flesh
        /// by every non-harmless type, metal only by blasts, and any other material by nothing.
        /// Example: Electricity against Wood returns false.
        /// </summary>
        public static bool IsDamagedBy(DamageTypes dmgType, Actor victim)
        {
            if (dmgType == DamageTypes.Harmless)
                return false;
            switch (victim.Material)
            {
                case Materials.TNT : 
                    return (dmgType == DamageTypes.Fire);
                case Materials.Wood :
                    return dmgType != DamageTypes.Electricity;
                case Materials.Flesh :
                    return true;
                case Materials.Metal :
                    return (dmgType == DamageTypes.Blast);
                default :
                    return false;
            }
        }

        /// <summary>
        /// Default zone: blast damage that does not clip against dynamic bodies.
        /// </summary>
        protected DamageZone(Actor attacker) : this(attacker, DamageTypes.Blast, true )
        {
        }

        protected DamageZone(Actor attacker, DamageTypes damageType, bool ignoreClipping)
        {
            // When dynamics are allowed to clip the zone, the clip event is also routed into
            // OnIntersection through Body_Clipped.
            if (ignoreClipping)
                Body.DoNotClipDynamics = true;
            else
            {
                Body.DoNotClipDynamics = false;
                Body.Clipped += new CollisionEventHandler(Body_Clipped);
            }
            DamageType = damageType;
            Attacker = attacker;
            // A zero lifetime leaves the countdown off until a subclass calls SetLifeTime with a
            // nonzero value.
            SetLifeTime(0);
            Body.SetDimensions(6, 6);
            Body.HasZeroMass = true;
            Body.Name = "DamageZone";
            Body.AffectedByGravity = false;
        }

        /// <summary>
        /// Bodies flagged to ignore intersections are skipped. Otherwise the collided body's Tag is
        /// used as the victim, and DestroyedOnClip removes the zone even when the material check
        /// dealt no damage.
        /// </summary>
        void Body_Clipped(Body movingBody, Body collidedBody, Directions direction)
        {
            if (collidedBody.IgnoreIntersections)
                return;
            OnIntersection(collidedBody.Tag as Actor);
            if (DestroyedOnClip)
                Destroy();
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            // Non-creature actors skip the faction test and go straight to the material check.
            var mayDamage = false;
            var creature = collidedActor as Creature;
            if (creature != null)
            {
                if (CanHarm(Attacker, creature))
                    mayDamage = true;
            }
            else mayDamage = true;
            if (mayDamage && IsDamagedBy(DamageType, collidedActor))
            {                    
                collidedActor.Damage(this);
                // A persistent zone keeps damaging every actor it meets; any other zone is used up
                // by its first successful hit.
                if (!PersistentDamage)
                    Destroy();
            }
        }

        public override void SetIntention()
        {
            if (_limitedLife)
            {
                --Life;
                // The test is < 0, so a lifetime of N allows N+1 calls. Example: SetLifeTime(2)
                // steps Life to 1, then 0, then -1, and the zone is destroyed on the third call.
                if (Life < 0)
                    Destroy();
            }
        }
    }
}
