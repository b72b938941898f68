/*
 * Animation identifiers; NumOfAnimations, valued 8, counts the entries before it.
 */
namespace IxdaTra
{
    public enum Anim : int
    {
        Idle,
        Walk,
        Run,
        RunA,
        AttackA,
        RagdollPose,
        AttackB,
        RagdollPoseA,

        NumOfAnimations
    }
}
