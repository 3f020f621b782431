using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace dortadex
{
    /// <summary>
    /// The victory and defeat screens: a background, a panel and the text over it. Its sound
    /// plays once, the first time the screen is drawn.
    /// </summary>
    class InfoScreen
    {
        private Texture2D background;
        private Texture2D box;
        private SpriteFont titleFont;
        private SpriteFont font;
        private SoundEffect sound;
        private bool soundPlayed = false;

        public InfoScreen(Texture2D background, Texture2D box, SpriteFont titleFont, SpriteFont font, SoundEffect sound)
        {
            this.background = background;
            this.box = box;
            this.titleFont = titleFont;
            this.font = font;
            this.sound = sound;
        }

        /// <summary>
        /// The menu is drawn at SCREEN_H - 100 under this screen, so the panel ends above it.
        /// </summary>
        public void DrawVictoryScreen(SpriteBatch batch, int screenW, int screenH, float energy, int score, float seconds)
        {
            string[] lines = { "Energy: " + energy, "Score: " + score, "Time: " + seconds.ToString("0.00") + " s" };
            DrawScreen(batch, screenW, screenH, screenH - 120, "Level complete!", lines);
        }

        /// <summary>
        /// The menu is drawn at SCREEN_H * 2 / 3 under this screen, so the panel ends above it.
        /// </summary>
        public void DrawDefeatScreen(SpriteBatch batch, int screenW, int screenH)
        {
            DrawScreen(batch, screenW, screenH, screenH * 2 / 3 - 20, "Game over", new string[0]);
        }

        private void DrawScreen(SpriteBatch batch, int screenW, int screenH, int panelBottom, string title, string[] lines)
        {
            if (!soundPlayed)
            {
                sound.Play();
                soundPlayed = true;
            }
            Rectangle panel = new Rectangle(screenW / 4, screenH / 8, screenW / 2, panelBottom - screenH / 8);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            batch.Draw(background, new Rectangle(0, 0, screenW, screenH), Color.White);
            batch.Draw(box, panel, Color.White);
            Vector2 titleSize = titleFont.MeasureString(title);
            float y = panel.Y + titleFont.LineSpacing / 2;
            batch.DrawString(titleFont, title, new Vector2(panel.Center.X - titleSize.X / 2, y), Color.DarkBlue);
            y += titleFont.LineSpacing * 1.5f;
            foreach (string line in lines)
            {
                batch.DrawString(font, line, new Vector2(panel.Center.X - font.MeasureString(line).X / 2, y), Color.DarkBlue);
                y += font.LineSpacing * 1.5f;
            }
            batch.End();
        }
    }
}
