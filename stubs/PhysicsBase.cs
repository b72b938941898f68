// Stand-in for the engine's BEPU physics space, which held the level's collision for ragdolls.
// It loads nothing.
namespace IxdaTra
{
    public sealed class PhysicsBase
    {
        public void LoadContent()
        {
        }

        public void LoadRagDolls()
        {
        }

        public void LoadBEPUSpace()
        {
        }
    }
}
