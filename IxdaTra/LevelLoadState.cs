namespace IxdaTra
{
    /// <summary>
    /// A level waits to be loaded (LevelLoading), shows the loading screen while its load thread
    /// runs (LOAD_STATE__SHOW_LOADING, also called LevelUpdate) and is ready once the load is done
    /// (LOAD_DONE, also called LevelReady, Done and Loaded).
    /// </summary>
    public enum LevelLoadState
    {
        LevelLoading,
        LOAD_STATE__SHOW_LOADING,
        LOAD_DONE,

        LevelUpdate = LOAD_STATE__SHOW_LOADING,
        LevelReady = LOAD_DONE,
        Done = LOAD_DONE,
        Loaded = LOAD_DONE
    }
}
