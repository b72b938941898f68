using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace IxdaTra
{
    /// <summary>
    /// One enemy rocket of the shared pool: where it flies, how long it has left (Life) and the
    /// sound it makes.
    /// </summary>
    public sealed class RPG
    {
        public const int MaxNumberRPGs = 16;
        public static RPG[] allRPGs = CreatePool();

        public bool InUse;
        public float Life = -1.0f;
        public Vector3 Position;
        public Vector3 Direction;
        public Vector3 Target;
        public bool Homing;
        public float Speed;
        public float Damage;
        public Cue RPGSound;

        private static RPG[] CreatePool()
        {
            RPG[] pool = new RPG[MaxNumberRPGs];
            for (int i = 0; i < pool.Length; i++)
            {
                pool[i] = new RPG();
            }
            return pool;
        }

        /// <summary>
        /// Takes the rocket out of the air and silences it.
        /// </summary>
        public void Kill()
        {
            InUse = false;
            Life = -1.0f;
            if (RPGSound != null && !RPGSound.IsDisposed)
            {
                RPGSound.Stop(AudioStopOptions.Immediate);
                RPGSound.Dispose();
            }
        }
    }
}
