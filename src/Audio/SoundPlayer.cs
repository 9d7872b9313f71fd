/*
 * Plays sound effects and drops repeats within one frame. An Sfx starts only when SfxEnabled is
 * set and that same Sfx has not been started since the last Update. Update empties the started
 * list, so it must run every frame or an effect stays blocked.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TelraNix.Engine.Audio
{
    /* This sound player tries not to play duplicate sounds: */
    public class SoundPlayer : IGameComponent, IUpdateable
    {
        private List<IPlayable> _sfxStartedThisFrame = new List<IPlayable>();
        public bool SfxEnabled;

        internal void PlaySoundEffect(Sfx sound, float pan)
        {
            if (!SfxEnabled)
                return;

            if (_sfxStartedThisFrame.Contains(sound))
                return;

            // A pan of 0 becomes -1 (full left), 0.5 becomes 0 and 1 becomes 1. Pitch stays 0.
            sound.Sound.Play(sound.Volume * Constants.SfxVolume, 0, pan * 2 - 1);
            _sfxStartedThisFrame.Add(sound);
        }

        #region IUpdateable Members

        public bool Enabled
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> EnabledChanged;

        #endregion

        #region IUpdateable Members

        public void Update(GameTime gameTime)
        {
            _sfxStartedThisFrame.Clear();
        }

        #endregion

        #region IUpdateable Members


        public int UpdateOrder
        {
            get { return 1; }
        }

        public event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region IGameComponent Members

        public void Initialize()
        {
        }

        #endregion
    }
}
