// Stand-in for the engine's particle emitters (missile thrusters, smoke). Nothing starts an
// emitter, so it keeps none; the GPU draws nothing here.
namespace IxdaTra
{
    public static class Emitters
    {
        public static void Update(float elapsed)
        {
        }
    }
}
