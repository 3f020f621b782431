namespace dortadex
{
    /// <summary>
    /// The menu's results as Game1.ProcessMenuOutput reads them; each member takes the Menu
    /// RETURN_ code that leads to its case.
    /// </summary>
    enum MenuState
    {
        VICTORY_MENU = Menu.RETURN_NOTHING,
        EXIT = Menu.RETURN_QUIT,
        LEVEL_REPLAY = Menu.RETURN_START_GAME_EASY,
        PAUSE_GO = Menu.RETURN_RESUME_GAME,
        DEFEATED_RETRY = Menu.RETURN_RESPAWN,
        PAUSE_REPLAY = Menu.RETURN_NEXT_LEVEL,
        DEFEATED_MENU = Menu.RETURN_MAIN_MENU
    };
}
