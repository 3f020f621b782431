/*
 * Drives the shared game's main and pause menus with key presses and checks the state each
 * sequence ends in. The last two tests exercise a lone MenuWindow directly, covering its
 * transitions and its gamepad input. Every test in the collection shares one game, so the
 * constructor calls ToMainMenu to start each test from the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace dortadex.Tests
{
    [Collection("game")]
    public class MenuTests
    {
        private readonly GameDriver game;

        public MenuTests(GameFixture fixture)
        {
            game = fixture.Game;
            game.ToMainMenu();
        }

        [Fact]
        public void DownStopsAtExitAndEnterExits()
        {
            // Presses beyond the last item must stay on Exit rather than wrap, so Enter there asks
            // the game to quit.
            for (int i = 0; i < 4; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.True(game.ShouldExit);
            // The flag is cleared so the shared game is not left marked to exit for later tests.
            game.ShouldExit = false;
        }

        [Fact]
        public void UpStopsAtStartDemoAndEnterStartsTheLevel()
        {
            // Up past the first item must stay on it, so Enter starts the demo.
            game.Press(Keys.Down);
            game.Press(Keys.Up);
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_GAME, game.State);
            Assert.Equal(game.Player.getMaxHP(), game.Player.getCurrentHP());
        }

        [Fact]
        public void HowToPlayShowsItsPageAndEnterGoesBack()
        {
            Menu menu = game.Get<Menu>("mainMenu");
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            // The active window must be the How To Play window by reference, with both read from
            // the menu's private fields.
            Assert.Same(GameDriver.Field<MenuWindow>(menu, "menuHowTo"), GameDriver.Field<MenuWindow>(menu, "activeMenu"));
            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_MAIN_MENU, game.State);
            // Back on the main menu, Enter starts the demo again.
            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_GAME, game.State);
        }

        [Fact]
        public void EscapePausesAndResumes()
        {
            game.StartLevel();
            game.Press(Keys.Escape);
            Assert.Equal(GameDriver.STATE_PAUSED, game.State);
            // While paused, a frame with Up held must leave the elapsed level time unchanged.
            float time = game.Get<float>("timeTaken");
            game.Frame(Keys.Up);
            Assert.Equal(time, game.Get<float>("timeTaken"));
            game.Press(Keys.Escape);
            Assert.Equal(GameDriver.STATE_GAME, game.State);

            // Pausing again and pressing Enter straight away must resume play.
            game.Press(Keys.Escape);
            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_GAME, game.State);
        }

        [Fact]
        public void PauseMenuReturnsToMainMenu()
        {
            game.StartLevel();
            game.Press(Keys.Escape);
            // Down then Enter on the pause menu leads back to the main menu.
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_MAIN_MENU, game.State);
        }

        [Fact]
        public void WindowFinishesItsTransitions()
        {
            // A window with null arguments and a single item that leads back to itself is enough
            // to run its state machine.
            MenuWindow window = new MenuWindow(null, "", null, null);
            window.AddMenuItem("only", window);
            window.WakeUp();
            // After a step of 100 the window is still Starting, and a further step of 5000 brings
            // it to Active.
            window.Update(100);
            Assert.Equal(WindowState.Starting, GetState(window));
            window.Update(5000);
            Assert.Equal(WindowState.Active, GetState(window));
            KeyboardState none = new KeyboardState();
            // With Enter held only in the second keyboard state, the chosen item's target is
            // returned (here the window itself), and the window moves to Ending.
            Assert.Same(window, window.ProcessInput(none, new KeyboardState(Keys.Enter), new Microsoft.Xna.Framework.Input.GamePadState(), new Microsoft.Xna.Framework.Input.GamePadState()));
            Assert.Equal(WindowState.Ending, GetState(window));
            window.Update(5000);
            Assert.Equal(WindowState.Inactive, GetState(window));
        }

        [Fact]
        public void PadMovesAndChoosesLikeTheKeys()
        {
            MenuWindow window = new MenuWindow(null, "", null, null);
            MenuWindow second = new MenuWindow(null, "", null, null);
            window.AddMenuItem("first", window);
            window.AddMenuItem("second", second);
            KeyboardState none = new KeyboardState();
            // DPad Down, held only in the second pad state, moves the selection to the second
            // item, and A then returns that item's window.
            window.ProcessInput(none, none, new GamePadState(), Pad(Buttons.DPadDown));
            Assert.Same(second, window.ProcessInput(none, none, new GamePadState(), Pad(Buttons.A)));
        }

        private static GamePadState Pad(Buttons button)
        {
            // Both sticks are centred and both triggers released, with only the given button down.
            return new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
        }

        private static WindowState GetState(MenuWindow window)
        {
            return GameDriver.Field<WindowState>(window, "windowState");
        }
    }
}
