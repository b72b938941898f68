namespace IxdaTra
{
    /// <summary>
    /// Identifies every menu the menu manager can make active. PressStart is the "Press Start"
    /// screen, START_MENU the main menu, and the level's own menu is also called LevelBase.
    /// </summary>
    public enum GameMenus
    {
        START_MENU,
        MAIN_MENU,
        OTHER_GAMES_MENU,
        LEVEL_BASE_LOAD,
        MULTIPLAYER_MENU,
        CHECK_GAME_STATS_MENU,
        PROFILE_MENU,
        CREATE_MENU,
        GamerCardMenu,
        TitleMenu,
        NAMEENTRY,
        SINGLEORSPLIT,
        FPSSubMenuOne,
        ControllerMenu,
        PostQuickMatch,
        PostMatch,
        PressStart,

        LevelBase = LEVEL_BASE_LOAD
    }
}
