/*
 * Builds and drives the menu windows, and turns a menu choice into an integer code for the caller.
 * loadMainMenu must run first: it loads textures and the font, creates each window with its items
 * and makes the main menu active. Each frame, update advances every window's timing and passes
 * keyboard and first-gamepad input to the active window. processInput then maps the window it
 * returns to a RETURN_ code and may switch the active window. Content-free windows serve only as
 * markers that a window can return for start, quit, resume, retry and next level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;


namespace dortadex
{
    class Menu
    {

        /// <summary>
        /// These codes are returned by update and processInput for the caller to act on.
        /// </summary>
        public const int RETURN_NOTHING = 0;
        public const int RETURN_QUIT = 1;

        public const int RETURN_START_GAME_EASY = 2;
        public const int RETURN_START_GAME_MEDIUM = 3;
        public const int RETURN_START_GAME_HARD = 4;

        public const int RETURN_RESUME_GAME = 5;
        public const int RETURN_RESPAWN = 6;
        public const int RETURN_NEXT_LEVEL = 7;
        public const int RETURN_MAIN_MENU = 8;

        private Texture2D pointer;
        private List<MenuWindow> menuList = new List<MenuWindow>();
        private SpriteBatch spriteBatch;
        private MenuWindow activeMenu;
        private MenuWindow menuMain;
        private MenuWindow pauseMenu;
        private MenuWindow victoryMenu;
        private MenuWindow defeatMenu;
        private MenuWindow menuNewGame;
        private MenuWindow menuOptions;
        private MenuWindow menuHowTo;
        private bool menuRunning;

        /// <summary>
        /// Never drawn or added to menuList; processInput compares a returned window against these
        /// by reference.
        /// </summary>
        private MenuWindow startGameEasy = new MenuWindow(null, null, null, null);
        private MenuWindow startGameNormal = new MenuWindow(null, null, null, null);
        private MenuWindow startGameHard = new MenuWindow(null, null, null, null);
        private MenuWindow quitApp = new MenuWindow(null, null, null, null);

        private MenuWindow resumeGame = new MenuWindow(null, null, null, null);
        private MenuWindow respawn = new MenuWindow(null, null, null, null);
        private MenuWindow nextLevel = new MenuWindow(null, null, null, null);

        /// <summary>
        /// Previous-frame input used to detect presses: the keyboard copy is overwritten from the
        /// caller on each update, while the gamepad copy is kept here.
        /// </summary>
        KeyboardState lastKeybState;
        GamePadState lastGamePadState; 

        public bool isActive()
        {
            return this.menuRunning;
        }

        public void setActive(bool isActive)
        {
            menuRunning = isActive;
        }

        /// <summary>
        /// Calling this again builds fresh windows and drops the earlier ones from drawing and
        /// updating.
        /// </summary>
        public void loadMainMenu(SpriteBatch newSpriteBatch, ContentManager Content)
        {
            pointer = Content.Load<Texture2D>("UI/banana");
            SpriteFont theFont = Content.Load<SpriteFont>("UI/ourFont");
            Texture2D aBackground = Content.Load<Texture2D>("UI/background1");
            Texture2D bgBackground = Content.Load<Texture2D>("UI/background2");

            spriteBatch = newSpriteBatch;

            string intro;
            intro = "\n \n";
            intro = intro + "Objective: Follow the road and find the exit.\n";
            intro = intro +"The clowns will try to hurt you with their balls.\n";
            intro = intro + "If you lose all your energy, it's game over!\n\n";
            intro = intro + "Controls:\n";
            intro = intro + " - Arrow keys: steer the gorilla.\n";
            intro = intro + " - Space: Jump\n";
            intro = intro + " - Escape: Pause menu.\n";
            intro = intro + "\n\n\nPress ENTER to return to main menu.";       

            menuList.Clear();
            this.menuMain = new MenuWindow(theFont, "Skateboarding Gorilla!", aBackground, pointer);
            this.menuNewGame = new MenuWindow(theFont, "New Game", bgBackground, pointer);
            this.menuHowTo = new MenuWindow(theFont, "How to play" + intro, bgBackground, pointer);
            this.menuOptions = new MenuWindow(theFont, "Options", bgBackground, pointer);
            this.pauseMenu = new MenuWindow(theFont, "Pause", bgBackground, pointer);
            this.victoryMenu = new MenuWindow(theFont, "You win", aBackground, pointer);
            this.defeatMenu = new MenuWindow(theFont, "You lose", aBackground, pointer);

            menuList.Add(menuMain);
            menuList.Add(menuNewGame);
            menuList.Add(menuOptions);
            menuList.Add(pauseMenu);
            menuList.Add(victoryMenu);
            menuList.Add(defeatMenu);
            menuList.Add(menuHowTo);

            menuMain.AddMenuItem("Start Demo", this.startGameNormal);
            menuMain.AddMenuItem("How To Play", this.menuHowTo);
            menuMain.AddMenuItem("Exit", this.quitApp);

            menuNewGame.AddMenuItem("Easy", this.startGameEasy);
            menuNewGame.AddMenuItem("Normal", this.startGameNormal);
            menuNewGame.AddMenuItem("Hard", this.startGameHard);
            menuNewGame.AddMenuItem("Return to Main Menu", this.menuMain);

            // The how-to page has a single unlabeled item, so confirming it returns to the main
            // menu.
            this.menuHowTo.AddMenuItem("", this.menuMain);

            this.pauseMenu.AddMenuItem("Resume", this.resumeGame);
            this.pauseMenu.AddMenuItem("Return to Main Menu", this.menuMain);

            this.victoryMenu.AddMenuItem("Return to Main Menu", this.menuMain);

            this.defeatMenu.AddMenuItem("Retry", this.respawn);
            this.defeatMenu.AddMenuItem("Return to Main Menu", this.menuMain);

            this.activeMenu = this.menuMain;

            // Seeding the last input states keeps a key already held at load time from counting as
            // a fresh press.
            this.lastKeybState = Keyboard.GetState();
            this.lastGamePadState = GamePad.GetState(PlayerIndex.One);
        }

        /// <summary>
        /// Puts the selection back on the first item of six windows; the how-to window is not
        /// touched.
        /// </summary>
        public void resetAllMenus()
        {
            menuMain.setSelectedItem(0);
            pauseMenu.setSelectedItem(0);
            victoryMenu.setSelectedItem(0);
            defeatMenu.setSelectedItem(0);
            menuNewGame.setSelectedItem(0);
            menuOptions.setSelectedItem(0);
        }

        public void setActive(MenuWindow newActive)
        {
            this.activeMenu = newActive;
            foreach (MenuWindow currentMenu in menuList)
            {
                // Every registered window gets one 5000 ms update at once; then the new window is
                // woken, its first item selected and the menu switched on.
                currentMenu.Update(5000);
            }
            this.activeMenu.WakeUp();
            this.activeMenu.setSelectedItem(0);
            this.setActive(true);
        }

        public void start()
        {
            this.setActive(this.menuMain);
        }

        public void pause()
        {
            this.setActive(pauseMenu);
        }

        public void setVictoryMenu()
        {
            this.setActive(victoryMenu);
        }

        public void setDefeatMenu()
        {
            this.setActive(defeatMenu);
        }

        public int update(GameTime gameTime, KeyboardState keys, KeyboardState lastKeys)
        {
            this.lastKeybState = lastKeys;
            int returnValue = RETURN_NOTHING;
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            // While the menu is off, no window is updated and RETURN_NOTHING comes back.
            if (this.menuRunning)
            {
                foreach (MenuWindow currentMenu in menuList)
                {
                    currentMenu.Update(gameTime.ElapsedGameTime.TotalMilliseconds);
                }

                returnValue = this.processInput(keys, pad);
            }
            // Kept for the next frame, as the caller keeps the keys.
            this.lastGamePadState = pad;
            return returnValue;
        }

        public int processInput(KeyboardState keys, GamePadState pad)
        {
            MenuWindow returnValue = activeMenu.ProcessInput(lastKeybState, keys, lastGamePadState, pad);
            // A null result means no choice this frame, so the Escape test below is reached only
            // when a window was returned.
            if (returnValue == null)
            {
                return RETURN_NOTHING;
            }
            else if (returnValue == startGameEasy || returnValue == startGameNormal || returnValue == startGameHard)
            {
                // All three difficulty markers give RETURN_START_GAME_EASY here, and the menu
                // switches off.
                this.setActive(false);
                return RETURN_START_GAME_EASY;
            }
            else if (returnValue == this.quitApp)
            {
                // Quit leaves the menu running and the active window unchanged.
                return RETURN_QUIT;
            }
            else if (returnValue == this.resumeGame || (activeMenu == pauseMenu && lastKeybState.IsKeyUp(Keys.Escape) && keys.IsKeyDown(Keys.Escape)))
            {
                // Escape counts only on the frame it goes from up to down on the pause menu; the
                // pause window is set to Ending before the menu turns off.
                activeMenu.setWindowState(WindowState.Ending);
                this.setActive(false);
                return RETURN_RESUME_GAME;
            }
            else if (returnValue == respawn)
            {
                // Retry and next level return without changing the active window or switching the
                // menu off.
                return RETURN_RESPAWN;
            }
            else if (returnValue == nextLevel)
            {
                return RETURN_NEXT_LEVEL;
            }
            else if (returnValue != this.activeMenu && this.menuRunning)
            {
                // A new window is woken only while the menu runs; if the active window itself
                // comes back, nothing changes.
                returnValue.WakeUp();
            }
            // Computed before activeMenu is replaced, since afterwards the two would always match.
            bool ResetAllMenus = returnValue == menuMain && !(activeMenu == menuMain);
            this.activeMenu = returnValue;
            if (ResetAllMenus)
            {
                // Moving to the main menu from another window resets selections and reports
                // RETURN_MAIN_MENU.
                this.resetAllMenus();
                return RETURN_MAIN_MENU;
            }
            return RETURN_NOTHING;
        }

        public void draw(Vector2 screenRes)
        {
            // Both shorter overloads draw at (300, 300).
            this.draw(300, 300, true, true, screenRes);
        }

        public void draw(bool showTitle, bool showBackground, Vector2 screenRes)
        {
            this.draw(300, 300, showTitle, showBackground, screenRes);
        }

        public void draw(float xPos, float yPos, bool showTitle, bool showBackground, Vector2 screenRes)
        {
            if (this.menuRunning)
            {
                // BackToFront sorts the sprites in this batch by layer depth.
                this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                bool aboutScreen;
                // Every registered window is drawn, not only the active one; the last flag is true
                // only for the how-to window.
                foreach (MenuWindow currentMenu in menuList)
                {
                    aboutScreen = false;
                    if (currentMenu == menuHowTo)
                    {
                        aboutScreen = true;
                    }
                    currentMenu.Draw(this.spriteBatch, xPos, yPos, showTitle, showBackground, screenRes, aboutScreen);
                }
                this.spriteBatch.End();
            }
        }
    }
}
