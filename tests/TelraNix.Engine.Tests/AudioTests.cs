using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using TelraNix.Engine.Audio;
using Xunit;

namespace TelraNix.Engine.Tests
{
    public class AudioTests
    {
        static Song Tone(string name)
        {
            return Song.FromUri(name, new Uri(Path.Combine(AppContext.BaseDirectory, "Data", "tone.ogg")));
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
