// Stand-in for the engine's screen-space "red ball" media effect, drawn on the graphics card. It
// does nothing.
namespace IxdaTra
{
    public static class MediaEmitterClass
    {
        public static void Update(float elapsed, int queue)
        {
        }
    }
}
