using Microsoft.Xna.Framework.Audio;

namespace IxdaTra
{
    /// <summary>
    /// A music track: its cue name and the cue fetched for it.
    /// </summary>
    public sealed class MusicEntry
    {
        public string Name;
        public Cue Instance;
    }
}
