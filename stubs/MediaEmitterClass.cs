// Stand-in for the engine's screen-space "red ball" media effect, drawn on the graphics card. It
// keeps only its running time.
namespace IxdaTra
{
    public static class MediaEmitterClass
    {
        public static float[] Time = new float[2];

        public static void Update(float elapsed, int queue)
        {
            Time[queue] += elapsed;
        }
    }
}
