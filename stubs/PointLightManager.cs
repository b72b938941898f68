// Stand-in for the engine's deferred point lights, which the graphics card accumulates into the
// lit scene. It keeps the lights added for each update queue until the queue's next update, and
// lights nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public sealed class PointLightManager
    {
        public List<Vector3>[] Lights = new List<Vector3>[] { new List<Vector3>(), new List<Vector3>() };

        public void AddDynamicPointLight(ref Vector3 position, ref Color color, float radius, float falloff, int queue)
        {
            Lights[queue >= 0 ? queue : 0].Add(position);
        }

        /// <summary>
        /// A queue's lights are added afresh on each of its updates.
        /// </summary>
        public void Update(PlayerBase player, int queue)
        {
            Lights[queue].Clear();
        }

        public void ProcessDefferedLights(PlayerBase player, int queue, int maxLights, int slices, int passes)
        {
        }
    }
}
