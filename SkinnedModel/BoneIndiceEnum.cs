/*
 * Gives named bones consecutive integer indices, the Fps-prefixed bones first and then the
 * CoOp-prefixed bones, ending with a count entry.
 */
namespace SkinnedModel {
    public enum BoneIndiceEnum {
        FpsRoot = 0,
        FpsHead,
        FpsSpine,
        FpsRightArm,
        FpsRightElbow,
        FpsRightHand,
        FpsRightMag,
        FpsRightBullet,
        FpsRightBolt,
        FpsLeftArm,
        FpsLeftElbow,
        FpsLeftHand,

        /// <summary>
        /// Numbering carries on from the Fps bones (0 to 11), so CoOpPelvis is 12.
        /// </summary>
        CoOpPelvis,
        CoOpSpine0,
        CoOpSpine1,
        CoOpSpine2,
        CoOpNeck,
        CoOpHead,

        CoOpRightArm,
        CoOpRightElbow,
        CoOpRightHand,
        CoOpLeftArm,
        CoOpLeftElbow,
        CoOpLeftHand,

        CoOpRightThigh,
        CoOpRightKnee,
        CoOpRightFoot,
        CoOpRightToe,
        CoOpLeftThigh,
        CoOpLeftKnee,
        CoOpLeftFoot,
        CoOpLeftToe,
        /// <summary>
        /// Takes the value 32, which equals the number of bone entries above as long as no member
        /// gets an explicit value.
        /// </summary>
        NumberOf
    }
}
