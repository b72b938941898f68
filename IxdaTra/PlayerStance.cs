/*
 * The two player postures, standing or kneeling.
 */
namespace IxdaTra
{
    public enum PlayerStance
    {
        Standing,
        Kneeling
    }
}
