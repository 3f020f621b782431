using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace dortadex
{
    /// <summary>
    /// One menu page: a title, a background and a list of items, each linking to the window that
    /// choosing it leads to. It fades in when woken and fades out when an item is chosen.
    /// </summary>
    class MenuWindow
    {
        /// <summary>
        /// How long the fade in or out takes, in milliseconds.
        /// </summary>
        private const double TRANSITION_TIME = 300;

        private struct MenuItem
        {
            public string text;
            public MenuWindow link;

            public MenuItem(string text, MenuWindow link)
            {
                this.text = text;
                this.link = link;
            }
        }

        private SpriteFont font;
        private string title;
        private Texture2D background;
        private Texture2D pointer;
        private List<MenuItem> items = new List<MenuItem>();
        private int selectedItem;
        private WindowState windowState = WindowState.Inactive;
        private double transitionTime;

        public MenuWindow(SpriteFont font, string title, Texture2D background, Texture2D pointer)
        {
            this.font = font;
            this.title = title;
            this.background = background;
            this.pointer = pointer;
        }

        public void AddMenuItem(string text, MenuWindow link)
        {
            items.Add(new MenuItem(text, link));
        }

        public void setSelectedItem(int index)
        {
            selectedItem = index;
        }

        public void setWindowState(WindowState newState)
        {
            windowState = newState;
            transitionTime = 0;
        }

        public void WakeUp()
        {
            setWindowState(WindowState.Starting);
        }

        /// <summary>
        /// Moves a running transition on; Starting ends in Active and Ending in Inactive.
        /// </summary>
        public void Update(double elapsedMs)
        {
            if (windowState != WindowState.Starting && windowState != WindowState.Ending)
                return;
            transitionTime += elapsedMs;
            if (transitionTime >= TRANSITION_TIME)
                setWindowState(windowState == WindowState.Starting ? WindowState.Active : WindowState.Inactive);
        }

        /// <summary>
        /// Up and Down (or the pad's DPad) move the selection, Enter (or A) chooses it: this window
        /// starts to end and the chosen item's link is returned. Otherwise the window itself is
        /// returned.
        /// </summary>
        public MenuWindow ProcessInput(KeyboardState lastKeys, KeyboardState keys, GamePadState lastPad, GamePadState pad)
        {
            if ((lastKeys.IsKeyUp(Keys.Down) && keys.IsKeyDown(Keys.Down)) || (lastPad.IsButtonUp(Buttons.DPadDown) && pad.IsButtonDown(Buttons.DPadDown)))
                selectedItem = Math.Min(selectedItem + 1, items.Count - 1);
            if ((lastKeys.IsKeyUp(Keys.Up) && keys.IsKeyDown(Keys.Up)) || (lastPad.IsButtonUp(Buttons.DPadUp) && pad.IsButtonDown(Buttons.DPadUp)))
                selectedItem = Math.Max(selectedItem - 1, 0);
            if (((lastKeys.IsKeyUp(Keys.Enter) && keys.IsKeyDown(Keys.Enter)) || (lastPad.IsButtonUp(Buttons.A) && pad.IsButtonDown(Buttons.A))) && items.Count > 0)
            {
                setWindowState(WindowState.Ending);
                return items[selectedItem].link;
            }
            return this;
        }

        /// <summary>
        /// The about screen shows its whole text, scaled to fit the screen, in place of the item
        /// list. The background takes the deepest layer of the BackToFront batch.
        /// </summary>
        public void Draw(SpriteBatch batch, float x, float y, bool showTitle, bool showBackground, Vector2 screenRes, bool aboutScreen)
        {
            if (windowState == WindowState.Inactive)
                return;
            float fade = 1;
            if (windowState == WindowState.Starting)
                fade = (float)(transitionTime / TRANSITION_TIME);
            else if (windowState == WindowState.Ending)
                fade = 1 - (float)(transitionTime / TRANSITION_TIME);

            if (showBackground)
                batch.Draw(background, new Rectangle(0, 0, (int)screenRes.X, (int)screenRes.Y), null, Color.White * fade, 0, Vector2.Zero, SpriteEffects.None, 1);

            if (aboutScreen)
            {
                if (showTitle)
                {
                    Vector2 size = font.MeasureString(title);
                    float scale = Math.Min(1, Math.Min(screenRes.X * 0.9f / size.X, screenRes.Y * 0.9f / size.Y));
                    batch.DrawString(font, title, screenRes * 0.05f, Color.White * fade, 0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                }
                return;
            }

            if (showTitle)
                batch.DrawString(font, title, new Vector2(x, y - font.LineSpacing * 2), Color.Yellow * fade, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            for (int i = 0; i < items.Count; i++)
            {
                Vector2 position = new Vector2(x + font.LineSpacing * 1.5f, y + i * font.LineSpacing);
                batch.DrawString(font, items[i].text, position, (i == selectedItem ? Color.Yellow : Color.White) * fade, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                if (i == selectedItem)
                    batch.Draw(pointer, new Rectangle((int)x, (int)position.Y, font.LineSpacing, font.LineSpacing), null, Color.White * fade, 0, Vector2.Zero, SpriteEffects.None, 0.4f);
            }
        }
    }
}
