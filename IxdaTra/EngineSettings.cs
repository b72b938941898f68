namespace IxdaTra
{
    /// <summary>
    /// The engine's settings: where the audio banks are, the render target and G-buffer sizes, the
    /// game and level names and the time step.
    /// </summary>
    public sealed class EngineSettings
    {
        public string GameName = "EndGame";
        public string LevelOutsideName = "outside";
        public string AudioSettingsPath = "/audio/game.xgs";
        public string WaveBnkPath = "/audio/waves.xwb";
        public string WaveBnkStreamingPath = "/audio/streaming.xwb";
        public string SoundBnkPath = "/audio/sounds.xsb";
        public int RenderTargetSizeX = 1280;
        public int RenderTargetSizeY = 720;
        public int GBufferSizeX = 1280;
        public int GBufferSizeY = 720;
        public bool FixedTimeStep = true;
    }
}
