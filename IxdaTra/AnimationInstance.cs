using System;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// Plays a bot's animation clips. FrameIndex holds the frame for each of the two update
    /// queues; PlayAnimation changes the clip but keeps the frame, so a caller may place it first.
    /// </summary>
    public sealed class AnimationInstance
    {
        /// <summary>
        /// Frames, frames a second and ground speed for every clip, in WeaponAnim order.
        /// </summary>
        private static readonly float[,] clips = new float[,]
        {
            { 32, 30, 0.0f },
            { 32, 30, 0.75f },
            { 32, 30, 0.75f },
            { (float)Constants.IMPACT_FRAMES_PER_ANIMATION, 30, 0.0f },
            { 32, 30, 0.0f },
            { 32, 30, 0.0f },
            { 24, 30, 0.5f },
            { 24, 30, 0.5f },
            { 24, 30, 0.75f },
            { 24, 30, 0.75f },
            { 32, 30, 0.75f },
            { 32, 30, 1.0f },
            { 48, 30, 0.0f },
            { 20, 30, 0.0f },
            { 20, 30, 0.0f },
            { 32, 30, 0.0f },
            { 24, 30, 0.0f },
            { 40, 30, 0.0f }
        };

        public static AnimationState[] States = CreateStates();

        public AnimationState CurrentAnimationState = States[(int)WeaponAnim.MA5D_Idle];
        public float[] FrameIndex = new float[2];
        public bool Looping = true;
        public bool Finished = false;

        private static AnimationState[] CreateStates()
        {
            AnimationState[] states = new AnimationState[(int)WeaponAnim.NumOf];
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = new AnimationState();
                states[i].FrameCount = (int)clips[i, 0];
                states[i].FramesPerSecond = clips[i, 1];
                states[i].Speed = clips[i, 2];
            }
            return states;
        }

        public void PlayAnimation(WeaponAnim clip, bool loop)
        {
            CurrentAnimationState = States[(int)clip];
            Looping = loop;
            Finished = false;
        }

        /// <summary>
        /// Moves the frame on from the other queue's frame by the elapsed time times the speed
        /// scale, for both queues, as a bot updates on one queue only. A looping clip wraps to its
        /// start; any other stops on its last frame and is Finished. The root transform is the
        /// clip's root, which these clips leave in place.
        /// </summary>
        public void Update(TimeSpan elapsed, ref Matrix root, int id, float speedScale)
        {
            int other = (id == 1) ? 0 : 1;
            float last = CurrentAnimationState.FrameCount - 1;
            float frame = FrameIndex[other] + (float)elapsed.TotalSeconds * CurrentAnimationState.FramesPerSecond * speedScale;
            if (Looping)
            {
                frame = frame % CurrentAnimationState.FrameCount;
            }
            else if (frame >= last)
            {
                frame = last;
                Finished = true;
            }
            FrameIndex[id] = FrameIndex[other] = frame;
        }
    }
}
