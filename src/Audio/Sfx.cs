/*
 * Wraps a loaded sound effect with a volume and a loop flag, and plays it. A looped sound gets its
 * own instance, which is started here and returned so the caller can stop it later. A one-shot is
 * handed to the static SoundPlayer, which must be set before the first one-shot plays.
 */
using Microsoft.Xna.Framework.Audio;
using TelraNix;
namespace TelraNix.Engine.Audio
{
    /// <summary>
    /// A sound effect that can play multiple times, or a loop.
    /// </summary>
    public class Sfx : IPlayable
    {
        public static SoundPlayer SoundPlayer;

        public readonly SoundEffect Sound;
        public readonly float Volume = 1f;
        public readonly bool Loop;
        public readonly int ID;

        public Sfx(SoundEffect sound, float volume, bool loop)
        {
            this.Sound = sound;
            this.Volume = volume;
            this.Loop = loop;
        }

        public Sfx(SoundEffect sound, float volume)
        {
            this.Sound = sound;
            this.Volume = volume;
            this.Loop = false;
        }

        public SoundEffectInstance Play()
        {
            // Plays centered, since 0.5 is the middle of the 0-to-1 pan range.
            return Play(.5f);
        }

        public SoundEffectInstance Play(float pan)
        {
            SoundEffectInstance instance = null;
            if (this.Loop)
            {
                instance = Sound.CreateInstance();
                instance.Volume = this.Volume;
                instance.IsLooped = true;
                instance.Play();
            }
            else
            {
                // One-shots return null, and the pan is used only on this path.
                SoundPlayer.PlaySoundEffect(this, pan);
            }
            return instance;
        }

        public override string ToString()
        {
            return Sound.ToString() + ", Vol:" + Volume;
        }
    }
}
