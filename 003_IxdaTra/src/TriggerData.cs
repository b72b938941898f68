using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// A trigger zone of the level. Target zones count only while TargetsActive is set.
    /// </summary>
    public sealed class TriggerData
    {
        public static bool TargetsActive = false;

        public TriggerObjectType Type;
        public Vector3 Position;
        public float Radius;
        /// <summary>
        /// Whether a player stands in the zone.
        /// </summary>
        public bool IsTriggered;
    }
}
