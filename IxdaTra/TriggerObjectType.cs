/*
 * Trigger object kinds; NumOf, valued 3, counts the entries before it.
 */
namespace IxdaTra
{
    public enum TriggerObjectType : int
    {
        Undeclared,
        Building,
        Target,
        NumOf
    }
}
