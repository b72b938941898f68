namespace DataContent
{
    /// <summary>
    /// One wave of the waves file: its title (a "COVOR" title is a take-cover wave, a "MISSION"
    /// title a boss wave), seconds before it starts, how many bots it brings and how many at once.
    /// </summary>
    public class WaveMechanics
    {
        public string WaveTitle;
        public float TimerWaveStart;
        public int MaxBotThisWave;
        public int MaxSpawnedAtOnce;
    }
}
