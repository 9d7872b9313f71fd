using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    /// <summary>
    /// Fades the scene out and in over a number of frames.
    /// FadeLevel is 1 when the scene is fully shown and 0 when it is fully covered.
    /// </summary>
    public abstract class Fader : Control
    {
        private int _fadeTime;
        private int _fadeTimer;

        public float FadeLevel { get; private set; }
        public FaderStages Stage { get; private set; }

        protected Fader()
        {
            FadeLevel = 1f;
            Stage = FaderStages.FullyFadedIn;
        }

        public void FadeOut(int frames)
        {
            Stage = FaderStages.FadingOut;
            _fadeTime = frames;
            _fadeTimer = frames;
        }

        public void FadeIn(int frames)
        {
            Stage = FaderStages.FadingIn;
            _fadeTime = frames;
            _fadeTimer = frames;
        }

        public override void Update(GameTime gameTime)
        {
            if (Stage == FaderStages.FadingOut || Stage == FaderStages.FadingIn)
            {
                // The timer is decremented before the ratio, so frames = 4 gives 0.75, 0.5, 0.25,
                // then 0. A zero or negative frame count skips the division and finishes on the
                // next update.
                float remaining = --_fadeTimer <= 0 ? 0f : (float)_fadeTimer / _fadeTime;
                // Fading in mirrors the same ratio and rises through 0.25, 0.5, 0.75 and 1.
                FadeLevel = Stage == FaderStages.FadingOut ? remaining : 1f - remaining;
                if (_fadeTimer <= 0)
                    Stage = Stage == FaderStages.FadingOut ? FaderStages.FullyFadedOut : FaderStages.FullyFadedIn;
            }
            base.Update(gameTime);
        }
    }
}
