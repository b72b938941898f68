/*
 * Emitter kinds; NumOf, valued 3, counts the entries before it.
 */
namespace IxdaTra
{
    public enum EmitterType : int
    {
        Undeclared,
        SmokeParticle,
        GroundSmokePart,

        NumOf
    }
}
