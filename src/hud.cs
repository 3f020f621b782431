/*
 * Draws the heads-up display: an energy bar, a timer and a score, each on its own textured box.
 * The constructor fixes every box and text position from the screen width and the font's
 * measurements. DrawHUD fills them each frame, building the bar textures with CreateRectangle on
 * the device and releasing them once the batch has ended.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace dortadex
{
    class hud
    {
        GraphicsDevice device;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D hpTex, timeTex; 
        private Rectangle hpBox, timeBox, hpBarBox, scoreBox;
        private Vector2 hpTextPos, timeTextPos, timerPos, scorePos, scoreTextPos;
        private float textY; 
        private int hpBoxBorder;

        public hud(GraphicsDevice device, int screenW, int screenH, SpriteBatch spriteBatch, SpriteFont font, Texture2D hpTex, Texture2D timeTex)
        {
            this.device = device;
            this.spriteBatch = spriteBatch;
            this.font = font;
            this.hpTex = hpTex;
            this.timeTex = timeTex;

            // Layout example for a 1280-wide screen: the energy box sits at (20,10) at 200x80, the
            // timer box is centred at X=540, and the score box at X=1060 ends 20 px from the right
            // edge.
            this.hpBox.X = 20;
            this.hpBox.Y = 10;
            this.hpBox.Width = 200;
            this.hpBox.Height = 80;

            this.timeBox.Y = hpBox.Y;
            this.timeBox.Width = 200;
            this.timeBox.Height = 40;
            this.timeBox.X = (screenW - timeBox.Width) / 2;

            this.scoreBox.Y = hpBox.Y;
            this.scoreBox.Width = 200;
            this.scoreBox.Height = 80;
            // The score box is placed using timeBox.Width, which is also 200.
            this.scoreBox.X = screenW - hpBox.X - timeBox.Width;

            this.hpBarBox.Width = 140;
            this.hpBarBox.Height = 30;
            // The bar is centred across the energy box and starts at its vertical middle:
            // X=20+100-70=50, Y=10+40=50.
            this.hpBarBox.X = hpBox.X + hpBox.Width / 2 - this.hpBarBox.Width / 2;
            this.hpBarBox.Y = hpBox.Y + hpBox.Height / 2;

            hpBoxBorder = 5;
            // Centres the label in the space between the box top and the bar, then moves it down 3
            // px; the time and score labels share this Y.
            textY = (hpBarBox.Y - hpBox.Y - font.MeasureString("Energy").Y) / 2 + hpBox.Y + 3;
            hpTextPos = new Vector2(hpBox.X + (hpBox.Width - font.MeasureString("Energy").X) / 2, textY);

            timeTextPos = new Vector2(timeBox.X + (timeBox.Width - font.MeasureString("Time").X) / 2, textY);
            timerPos = new Vector2(timeBox.X + (timeBox.Width - font.MeasureString("0.00").X) / 2, timeBox.Y + (timeBox.Height - font.MeasureString("0.00").Y) / 2);

            scoreTextPos = new Vector2(scoreBox.X + (scoreBox.Width - font.MeasureString("Score").X) / 2, textY);
            // Centred on the width of "100", and the score text is drawn from that same left edge
            // whatever its length.
            scorePos = new Vector2(scoreBox.X + (scoreBox.Width - font.MeasureString("100").X) / 2, hpBarBox.Y + (hpBarBox.Height - font.MeasureString("0.00").Y) / 2);
        }

        /// <summary>
        /// hpPercentage is read on a 0..100 scale.
        /// </summary>
        public void DrawHUD(float hpPercentage, float time, int score) {

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            
            spriteBatch.Draw(this.hpTex, this.hpBox, Color.White);
            spriteBatch.Draw(this.timeTex, this.timeBox, Color.White);
            
            //Health bar background
            Texture2D barBackground = CreateRectangle(hpBarBox.Width, hpBarBox.Height);
            // The full-width background texture is tinted blue here, since CreateRectangle always
            // fills with white.
            spriteBatch.Draw(barBackground, new Vector2(hpBarBox.X, hpBarBox.Y), new Color(63, 72, 204));

            //Health bar
            Texture2D bar = CreateRectangle((int) ((hpBarBox.Width - hpBoxBorder * 2) * hpPercentage / 100), hpBarBox.Height - hpBoxBorder * 2);
            // The inner bar is (140-10)*pct/100 wide and inset 5 px on each side, so at 50 percent
            // it is 65x20.
            spriteBatch.Draw(bar, new Vector2(hpBarBox.X + hpBoxBorder, hpBarBox.Y + hpBoxBorder), Color.SpringGreen);

            //Health text
            spriteBatch.DrawString(this.font, "Energy", hpTextPos, Color.DarkBlue);

            //Time
            string s;
            // The template grows with the integer digits of time so the timer stays centred;
            // values below ten, negatives included, use the one-digit template.
            if (time >= 10) {
                s = "00.00";
            } else {
                s = "0.00";
            }
            if (time >= 100) {
                s = "000.00";
            }
            timerPos.X = timeBox.X + (timeBox.Width - font.MeasureString(s).X) / 2;
            spriteBatch.DrawString(this.font, time.ToString("0.00"), timerPos, Color.DarkBlue);

            //Score
            spriteBatch.Draw(this.timeTex, this.scoreBox, Color.White);
            spriteBatch.DrawString(this.font, "Score", this.scoreTextPos, Color.DarkBlue);
            spriteBatch.DrawString(this.font, "" + score, this.scorePos, Color.DarkBlue);

            spriteBatch.End();
            // The bar textures are made anew each frame, so they are released once drawn.
            barBackground.Dispose();
            bar.Dispose();
        }

        /// <summary>
        /// Makes a solid white texture to be tinted at draw time; a width below 1 becomes 1, so an
        /// empty bar still gets a texture.
        /// </summary>
        public Texture2D CreateRectangle(int width, int height) {
            if (width < 1)
                width = 1;
            Texture2D rectangleTexture = new Texture2D(device, width, height, false, SurfaceFormat.Color);
            Color[] colorData = new Color[width * height];
            for (int i = 0; i < colorData.Length; i++) {
                colorData[i] = Color.White;
            }
            rectangleTexture.SetData(colorData);
            return rectangleTexture;
        }
    }

}
