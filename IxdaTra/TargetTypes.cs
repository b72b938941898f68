/*
 * A single target kind, which the tests give each player target.
 */
namespace IxdaTra
{
    public enum TargetTypes
    {
        PlayerTarget
    }
}
