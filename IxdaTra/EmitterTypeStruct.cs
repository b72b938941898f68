/*
 * Holds one emitter's type, position, direction and a timer value, with every field left at its
 * default.
 */
namespace IxdaTra
{
    public class EmitterTypeStruct
    {
        public EmitterType eType;
        public Microsoft.Xna.Framework.Vector3 Position;
        public Microsoft.Xna.Framework.Vector3 Direction;
        public float Timer;
        public EmitterTypeStruct()
        {
        }
    }
}
