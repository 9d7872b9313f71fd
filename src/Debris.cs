/*
 * A short-lived bouncing fragment with gravity, zero mass and 160 frames of life that ignores
 * intersections and cannot be stood on. At creation a coin toss gives it either 60 frames or none
 * of passing through dynamic bodies. Each wall clip can restart a 30 frame spell, slows its spin
 * and damps X speed. SetIntention ends that spell when its timer runs out, blinks the sprite near
 * the end and destroys it when life reaches zero.
 */
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
    public class Debris : DynamicActor
    {
        private int _framesSinceLastClip;
        private int _intangibleTimer;
        public Debris(TileIndex index)
        {
            this.Sprite = GraphicsProvider.CreateSprite(index);
            this.Sprite.Layer = SpriteLayers.Debris;
            
            this.Life = 160;
            this.Body.SetDimensions(2, 2);
            this.Body.IgnoreIntersections = true;
            this.Body.HasZeroMass = true;
            if (Extensions.RandomCoinToss())
                _intangibleTimer = 60;
            else
                _intangibleTimer = 0;
            this.Body.AffectedByGravity = true;
            this.Body.Name = "Debris";
            this.Body.CannotBeSupported = true;
            this.DynamicBody.Bounces = true;

            this.DynamicBody.AfterClip += new BodyEventHandler(DynamicBody_AfterClip);
        }

        /// <summary>
        /// _framesSinceLastClip is zeroed on every clip and incremented once per SetIntention, so
        /// only the first clip since the last SetIntention restarts intangibility; further clips in
        /// the same frame just add spin slowdown and friction.
        /// </summary>
        void DynamicBody_AfterClip(DynamicBody body, KinematicBody wall, Directions bumpDirection)
        {
            // when we clip it means we hit a wall.
            // let's reset our invulnerability movement pattern so that we can pop up above a position of conflict
            if (_framesSinceLastClip == 0)
            {
                this.Body.DoNotClipDynamics = true;
                _intangibleTimer = 30;
            }
            _framesSinceLastClip = 0;

            this.Sprite.AutoRotateFrameDelay += 1; // slower
            this.DynamicBody.ApplyFriction(MovementAxis.X, 0.90f);
        }

        public override void SetIntention()
        {
            if (--_intangibleTimer < 0)
            {
                _intangibleTimer = 0;
                this.Body.DoNotClipDynamics = false;
            }
            _framesSinceLastClip++;
            // Blinks over the last 44 frames of life: hidden when the remainder of Life divided by
            // 8 is 0 to 3, shown when it is 4 to 7.
            if (this.Life < 45)
            {
                this.Sprite.Invisible = (this.Life % 8) < 4;
            }

            if (--this.Life <= 0)
            {
                this.Destroy();
            }
        }
    }
}
