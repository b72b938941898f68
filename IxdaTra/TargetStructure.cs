using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// Something bots may shoot at: where it is, how much it matters and the player it is.
    /// </summary>
    public struct TargetStructure
    {
        public TargetTypes TargetPriority;
        public Vector3 Position;
        public PlayerBase Player;
    }
}
