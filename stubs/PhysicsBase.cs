// Stand-in for the engine's BEPU physics space, which held the level's collision for ragdolls.
// It only notes what was loaded.
namespace IxdaTra
{
    public sealed class PhysicsBase
    {
        public bool ContentLoaded;
        public bool RagdollsLoaded;
        public bool SpaceLoaded;

        public void LoadContent()
        {
            ContentLoaded = true;
        }

        public void LoadRagDolls()
        {
            RagdollsLoaded = true;
        }

        public void LoadBEPUSpace()
        {
            SpaceLoaded = true;
        }
    }
}
