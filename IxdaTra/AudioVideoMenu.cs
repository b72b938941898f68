using Microsoft.Xna.Framework.Audio;

namespace IxdaTra
{
    /// <summary>
    /// A list of music tracks played from the sound bank; one track plays at a time.
    /// </summary>
    public abstract class AudioVideoMenu
    {
        public MusicEntry[] MusicList = new MusicEntry[0];
        private int playing = -1;

        public abstract void LoadMusic();

        /// <summary>
        /// Keeps the track playing, starting it again with a fresh cue when it has ended; any
        /// other track is stopped first.
        /// </summary>
        public void PlayMusic(int index)
        {
            if (playing >= 0 && playing != index && MusicList[playing].Instance.IsPlaying)
            {
                MusicList[playing].Instance.Stop(AudioStopOptions.Immediate);
            }
            playing = index;
            MusicEntry track = MusicList[index];
            if (track.Instance.IsPlaying)
            {
                return;
            }
            if (track.Instance.IsStopped)
            {
                track.Instance.Dispose();
                track.Instance = EndGameEngine.SoundBnk.GetCue(track.Name);
            }
            track.Instance.Play();
        }
    }
}
