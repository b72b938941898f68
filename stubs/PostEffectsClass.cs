// Stand-in for the engine's GPU post-processing (bloom, heat distortion and the screen-space
// particle pass). Bloom hands the lit scene on to the back buffer unbloomed; nothing else is drawn.
namespace IxdaTra
{
    public static class PostEffectsClass
    {
        public static void Initialize(int passes)
        {
        }

        public static void Bloom(int queue)
        {
            EndGameEngine.LevelMgr.PresentRenderTarget();
        }

        public static void Particles(PlayerBase player, int queue)
        {
        }
    }
}
