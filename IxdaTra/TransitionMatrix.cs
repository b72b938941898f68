/*
 * Pairs a use flag with a jagged array of transform matrices.
 */
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public struct TransitionMatrix
    {
        public bool inUse;
        public Matrix[][] transforms;
    }
}
