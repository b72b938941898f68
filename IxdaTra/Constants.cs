/*
 * Holds a single numeric setting, written as an enum member.
 */
namespace IxdaTra
{
    public enum Constants
    {
        IMPACT_FRAMES_PER_ANIMATION = 16
    }
}
