/*
 * A non-intersecting, gravity-free actor that shows one particle tile and destroys itself when its
 * frame countdown runs out. Life starts at the tile's animation length and can be replaced through
 * SetLife.
 */
namespace TelraNix.Engine
{
    public class Particle : DynamicActor
    {
        public Particle(TileIndex index)
        {
            Sprite = GraphicsProvider.CreateParticle(index);
            Life = index.AnimationTimeInFrames;
            Body.IgnoreIntersections = true;
            Body.AffectedByGravity = false;
            Body.Name = "Particle";
        }

        public void SetLife(int life)
        {
            Life = life;
        }

        public bool DoubleSize = false;

        public override void SetIntention()
        {
            Sprite.Scale = DoubleSize ? 2 : 1;
            // Destroyed on the call that takes Life to zero, so a Life of N gives N frames; a Life
            // of 0 still gets one frame.
            if ((--Life) <= 0)
                Destroy();
        }

    }
}
