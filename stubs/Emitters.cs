// Stand-in for the engine's particle emitters (missile thrusters, smoke). It keeps the emitters
// while their timers run and spawns through the particle stand-in; the GPU draws nothing here.
using System.Collections.Generic;

namespace IxdaTra
{
    public static class Emitters
    {
        public static List<EmitterTypeStruct> Active = new List<EmitterTypeStruct>();

        public static void Update(float elapsed)
        {
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                Active[i].Timer -= elapsed;
                if (Active[i].Timer <= 0)
                {
                    Active.RemoveAt(i);
                }
                else
                {
                    EndGameEngine.particles.SpawnShipEhaust(ref Active[i].Position, ref Active[i].Direction);
                }
            }
        }
    }
}
