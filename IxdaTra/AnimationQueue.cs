/*
 * Holds one animation request: a use flag, requested animation and its owner.
 */
namespace IxdaTra
{
    public struct AnimationQueue
    {
        public bool InUse;
        public Anim RequestedAnim;
        public AnimationInstance Owner;
    }
}
