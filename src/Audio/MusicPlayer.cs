/*
 * Drives background music through the XNA MediaPlayer from a per-frame Update. PlaySong and
 * FadeMusicOut only record a request in _nextSong, _playSilence and _fadeTimer; Update then runs
 * any fade to its end and afterwards starts the queued song or silence. Pause and Unpause,
 * together with the MediaStateChanged handler hooked in Initialize, keep music paused even if
 * playback restarts while a pause is wanted. Update also stands aside while the game lacks control
 * of the media player and requeues the interrupted song when control returns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using System;

namespace TelraNix.Engine.Audio
{
    public class MusicPlayer : IUpdateable, IGameComponent
    {
        public Song CurrentSong
        {
            get
            {
                // Reports the queued song ahead of the playing one, so callers see what will be
                // heard once any fade ends.
                if (_nextSong != null)
                {
                    return _nextSong;
                }
                else
                {
                    return _currentSong;
                }
            }
        }
        
        private int _fadeTimer;
        private Song _nextSong;
        private Song _currentSong;

        public void Pause()
        {
            _musicWantsToBePaused = true;
            // Remembers whether music was actually playing, so Unpause resumes only in that case.
            if (MediaPlayer.State == MediaState.Playing)
            {
                _mediaPlayerWasPlayingMusic = true;
                MediaPlayer.Pause();
            }
            else
            {
                _mediaPlayerWasPlayingMusic = false;
            }
        }
        public void Unpause()
        {
            _musicWantsToBePaused = false;
            if (_mediaPlayerWasPlayingMusic)
            {
                MediaPlayer.Resume();
            }
        }

        bool _mediaPlayerWasPlayingMusic;
        bool _musicWantsToBePaused = false;
        bool _musicSuspendedByCustomSoundtrack;
        int _checkMediaPlayerTimer = 0;

        bool _playSilence = false;

        public void Update(GameTime gameTime)
        {
            // The timer is reset to 30 after dropping below zero, so control is polled once every
            // 31 Update calls.
            if (--_checkMediaPlayerTimer < 0)
            {
                _checkMediaPlayerTimer = 30;
                if (MediaPlayer.GameHasControl == false)
                {
                    _musicSuspendedByCustomSoundtrack = true;
                    return;
                }
            }


            if (_musicSuspendedByCustomSoundtrack && MediaPlayer.GameHasControl)
            {
                _musicSuspendedByCustomSoundtrack = false;
                // Requeues the interrupted song so it restarts through Update, unless another song
                // was already queued; the rest of this frame is skipped.
                if (_nextSong == null)
                {
                    _nextSong = _currentSong;
                    _currentSong = null;
                }
                return;
            }

            if (_musicSuspendedByCustomSoundtrack)
            {
                return;
            }

            if (_fadeTimer > 0)
            {
                _fadeTimer--;
                // Volume steps every 5 ticks in proportion to the time left; with a fade time of
                // 60, tick 30 sets half of MusicVolume.
                if (_fadeTimer % 5 == 0)
                {
                    MediaPlayer.Volume = Constants.MusicVolume * ((float)_fadeTimer / Constants.MusicFadeTime);
                }
                if (_fadeTimer <= 0)
                {
                    _fadeTimer = 0;

                    // Clearing the current song lets a later PlaySong of the same song start it
                    // again instead of treating it as already playing.
                    _currentSong = null;
                    MediaPlayer.Stop();
                }
            }
            else if (_nextSong != null || _playSilence)
            {
                StartPlayingNextSong();
            }

        }

        private void StartPlayingNextSong()
        {
            // After a fade started by PlaySong, _playSilence is set, so this first call only stops
            // playback; the song stays in _nextSong and starts on the following Update.
            if (_playSilence || _nextSong == null)
            {
                MediaPlayer.Stop();
                _currentSong = _nextSong;
                _fadeTimer = 0;
                _playSilence = false;
                return;
            }

            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = Constants.MusicVolume;

            _currentSong = _nextSong;

            if (_currentSong != null)
            {
                try
                {
                    // A KeyNotFoundException from Play stops playback instead of propagating;
                    // _nextSong is still cleared below.
                    MediaPlayer.Play(_currentSong);
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    MediaPlayer.Stop();
                }
            }
            _fadeTimer = 0;
            _nextSong = null;
        }

        void MediaPlayer_MediaStateChanged(object sender, System.EventArgs e)
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                // Playback that starts while a pause is wanted is paused again and noted, so
                // Unpause resumes it.
                if (_musicWantsToBePaused)
                {
                    _mediaPlayerWasPlayingMusic = true;
                    MediaPlayer.Pause();
                }
            }
        }

        public void PlaySong(Song song, bool fadeOutLastSong)
        {
            _playSilence = false;

            // Requesting the song already playing cancels any pending fade or switch and restores
            // full volume.
            if (song == _currentSong)
            {
                MediaPlayer.Volume = Constants.MusicVolume;
                _nextSong = null;
                _fadeTimer = 0;
                return;
            }
            else if (song == null)
            {
                // Null queues silence; with no fade running, the next Update stops playback.
                _playSilence = true;
                return;
            }


            _nextSong = song;

            // Fades only when something is playing; a fade already running is left to finish,
            // while an instant switch resets it below.
            if (fadeOutLastSong && MediaPlayer.State == MediaState.Playing)
            {
                FadeMusicOut();
            }
            if (!fadeOutLastSong)
            {
                _fadeTimer = 0;
            }
        }
        public void FadeMusicOut()
        {
            if (_fadeTimer <= 0)
            {
                // A fade already in progress keeps its remaining time instead of restarting.
                _fadeTimer = Constants.MusicFadeTime;
            }
            _playSilence = true;
        }

        public bool Enabled
        {
            get { return true; }
        }
        public int UpdateOrder
        {
            get { return 10; }
        }

        public event System.EventHandler<EventArgs> EnabledChanged;
        public event System.EventHandler<EventArgs> UpdateOrderChanged;


        /// <summary>
        /// Must run for the pause guard in MediaPlayer_MediaStateChanged to take effect.
        /// </summary>
        public void Initialize()
        {
            MediaPlayer.MediaStateChanged += MediaPlayer_MediaStateChanged;
        }

       
    }
}
