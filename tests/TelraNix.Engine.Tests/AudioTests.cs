/*
 * Judges sound by what OpenAL writes into the wave file sound-out.wav, taking the loudest 16-bit
 * samples appended while an action runs. Peaks notes the file's length, runs the action on the
 * game thread through TestGame.Do, waits half a second and scans only the bytes added since. The
 * effect test installs a SoundPlayer as Sfx.SoundPlayer and calls player.Update before each Play
 * to begin a new frame. The music tests drive MusicPlayer and read MediaPlayer's state, volume and
 * active song.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using TelraNix.Engine.Audio;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class AudioTests
    {
        static Song Tone(string name)
        {
            // Each call builds a new Song from Data/tone.ogg in the test output folder, so two
            // songs made from it are distinct objects that Assert.Same can tell apart.
            return Song.FromUri(name, new Uri(Path.Combine(AppContext.BaseDirectory, "Data", "tone.ogg")));
        }

        /// <summary>The loudest sample OpenAL writes (Data/alsoft.conf: a wave file) while and after play runs.</summary>
        static int Peak(Action play)
        {
            var peaks = Peaks(play);
            return Math.Max(peaks[0], peaks[1]);
        }

        /// <summary>The loudest sample on the left and on the right (the wave file is 16-bit stereo).</summary>
        static int[] Peaks(Action play)
        {
            const string output = "sound-out.wav";
            // The first sleep lets earlier output reach the file before its length becomes the
            // starting point. The second lets this action's sound be written.
            Thread.Sleep(500);
            long start = new FileInfo(output).Length;
            TestGame.Do(g => play());
            Thread.Sleep(500);
            // FileShare.ReadWrite allows reading the file while the writer still holds it open.
            using (var file = new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Rounding down to a multiple of 4 lands on a stereo frame boundary (two 2-byte
                // samples), so left and right keep their order: a start of 1003 reads from 1000.
                file.Seek(start - start % 4, SeekOrigin.Begin);
                var bytes = new byte[file.Length - file.Position];
                file.ReadExactly(bytes);
                var peaks = new int[2];
                // Sample n = i / 2 goes to channel n % 2, with 0 for left and 1 for right. A lone
                // trailing byte is skipped.
                for (int i = 0; i + 1 < bytes.Length; i += 2)
                    peaks[i / 2 % 2] = Math.Max(peaks[i / 2 % 2], Math.Abs((int)BitConverter.ToInt16(bytes, i)));
                return peaks;
            }
        }

        [Fact]
        public void SoundAskedTwiceInOneFramePlaysOnceLoopsLoopAndNothingPlaysWhenDisabled()
        {
            // A fifth of a second of a square wave.
            var pcm = new byte[22050 / 5 * 2];
            for (int i = 0; i < pcm.Length / 2; i++)
                BitConverter.GetBytes((short)((i / 25) % 2 == 0 ? 6000 : -6000)).CopyTo(pcm, i * 2);
            var tone = TestGame.Get(g => new SoundEffect(pcm, 22050, AudioChannels.Mono));
            var sfx = new Sfx(tone, 1f);
            var player = new SoundPlayer { SfxEnabled = true };
            Sfx.SoundPlayer = player;

            // The player forgets what it played at the start of each frame (its Update).
            int once = Peak(() => { player.Update(new GameTime()); sfx.Play(); sfx.Play(); });
            int twice = Peak(() => { player.Update(new GameTime()); sfx.Play(); player.Update(new GameTime()); sfx.Play(); });
            Assert.True(once > 1000);
            Assert.True(twice > once * 3 / 2);

            // The engine's pan runs 0 (left) to 1 (right): Play() is centred, Play(0f) is on the left.
            var centred = Peaks(() => { player.Update(new GameTime()); sfx.Play(); });
            // When centred, the left and right peaks agree to within a quarter.
            Assert.InRange(centred[0], centred[1] * 4 / 5, centred[1] * 5 / 4);
            var left = Peaks(() => { player.Update(new GameTime()); sfx.Play(0f); });
            Assert.True(left[0] > left[1] * 2);

            player.SfxEnabled = false;
            // With SfxEnabled false, the peak stays at 100 or below, which is silence.
            Assert.InRange(Peak(() => { player.Update(new GameTime()); sfx.Play(); }), 0, 100);

            var looping = new Sfx(tone, 1f, true);
            // Play on a looping Sfx returns its SoundEffectInstance. The finally block stops it so
            // that the loop does not leak into later captures.
            SoundEffectInstance instance = TestGame.Get(g => looping.Play());
            try
            {
                Assert.True(instance.IsLooped);
                Assert.Equal(SoundState.Playing, instance.State);
                Thread.Sleep(300);
                // An empty action still captures the loop, 300 ms after it started.
                Assert.True(Peak(() => { }) > 1000);
            }
            finally
            {
                TestGame.Do(g => instance.Stop());
            }
        }

        [Fact]
        public void MusicPlaysPausesResumesAndFadesIntoTheNextSong()
        {
            TestGame.Do(g =>
            {
                var music = new MusicPlayer();
                music.Initialize();
                var first = Tone("first");
                var second = Tone("second");
                try
                {
                    music.PlaySong(first, false);
                    music.Update(new GameTime());
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                    Assert.Same(first, MediaPlayer.Queue.ActiveSong);

                    music.Pause();
                    Assert.Equal(MediaState.Paused, MediaPlayer.State);
                    music.Unpause();
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);

                    // With fade on, the first song keeps playing through 90 updates while the
                    // volume falls into 0.1..0.3. By 182 updates the second song is active at 0.4.
                    music.PlaySong(second, true);
                    for (int i = 0; i < 90; i++)
                        music.Update(new GameTime());
                    Assert.InRange(MediaPlayer.Volume, 0.1f, 0.3f);
                    Assert.Same(first, MediaPlayer.Queue.ActiveSong);
                    for (int i = 0; i < 92; i++)
                        music.Update(new GameTime());
                    Assert.Same(second, MediaPlayer.Queue.ActiveSong);
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                    Assert.Equal(0.4f, MediaPlayer.Volume);
                    Assert.Same(second, music.CurrentSong);

                    // No song is silence: the music stops.
                    music.PlaySong(null, true);
                    music.Update(new GameTime());
                    Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                    Assert.Null(music.CurrentSong);
                }
                finally
                {
                    // MediaPlayer is shared by every test, so it is stopped even when an assert
                    // fails.
                    MediaPlayer.Stop();
                }
            });
        }

        [Fact]
        public void SongThatStartsWhileMusicIsPausedStaysPaused()
        {
            TestGame.Do(g =>
            {
                var music = new MusicPlayer();
                music.Initialize();
                try
                {
                    // Pausing before any song and then starting one leaves the new song Paused
                    // until Unpause.
                    music.Pause();
                    music.PlaySong(Tone("paused"), false);
                    music.Update(new GameTime());
                    Assert.Equal(MediaState.Paused, MediaPlayer.State);

                    music.Unpause();
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                }
                finally
                {
                    MediaPlayer.Stop();
                }
            });
        }
    }
}
