// Stand-in for the engine's BEPU ragdoll physics. A ragdoll is valid while a body lies limp; the
// stand-in keeps that state and simulates no bodies.
namespace IxdaTra
{
    public sealed class Ragdoll
    {
        /// <summary>
        /// Set by each game update, cleared by the physics thread when it steps the ragdolls.
        /// </summary>
        public static volatile bool UpdateToggle = false;

        public bool IsValid;
        public bool SetRagdoll;

        /// <summary>
        /// A ragdoll asked for (SetRagdoll) goes limp on the next physics step.
        /// </summary>
        public void Step()
        {
            if (SetRagdoll)
            {
                SetRagdoll = false;
                IsValid = true;
            }
        }
    }
}
