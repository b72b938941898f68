/*
 * Four values used as table indexes in declared order: QUICK_PLAY 0 through PLAYER_PROFILE 3.
 */
namespace IxdaTra
{
    /// <summary>
    /// Indexes EndGameEngine.strLocalize.
    /// </summary>
    public enum StringHandleIndex
    {
        QUICK_PLAY,
        FIND_GAME,
        CREATE_GAME,
        PLAYER_PROFILE
    }
}
