// Stand-in for the engine's deferred point lights, which the graphics card accumulates into the
// lit scene. It lights nothing.
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public sealed class PointLightManager
    {
        public void AddDynamicPointLight(ref Vector3 position, ref Color color, float radius, float falloff, int queue)
        {
        }

        public void Update(PlayerBase player, int queue)
        {
        }

        public void ProcessDefferedLights(PlayerBase player, int queue, int maxLights, int slices, int passes)
        {
        }
    }
}
