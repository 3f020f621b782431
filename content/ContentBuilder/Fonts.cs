/*
 * Rasterizes the characters from space to tilde with stb_truetype at the requested pixel height.
 * It packs them left to right into rows of a 1024-pixel-wide atlas, with one pixel between glyphs.
 * It then writes a SpriteFont asset: the atlas texture, glyph and cropping rectangles, the
 * character list, line spacing, spacing, per-glyph kerning and a default character. Every list
 * stays in character order, so index g refers to the same character in each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    /// <summary>
    /// SpriteFonts of printable ASCII, rasterized from DejaVu Sans (Debian's fonts-dejavu-core)
    /// into one white texture with premultiplied alpha.
    /// </summary>
    static unsafe class Fonts
    {
        const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public static void Write(string root, string name, int pixelHeight)
        {
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(File.ReadAllBytes(FontFile), 0);
            // The scale turns font units into pixels; the vertical metrics stay in font units and
            // are scaled where they are used.
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);

            const int width = 1024;
            List<Rectangle> glyphs = new List<Rectangle>(), cropping = new List<Rectangle>();
            List<Vector3> kerning = new List<Vector3>();
            List<byte[]> bitmaps = new List<byte[]>();
            int x = 0, y = 0, rowHeight = 0;
            for (char c = ' '; c <= '~'; c++)
            {
                int w, h, xOffset, yOffset, advance, bearing;
                // Pixels are copied out before the native bitmap is freed, and a null bitmap is
                // never freed.
                byte* bitmap = StbTrueType.stbtt_GetCodepointBitmap(font, scale, scale, c, &w, &h, &xOffset, &yOffset);
                byte[] pixels = new byte[w * h];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = bitmap[i];
                if (bitmap != null)
                    StbTrueType.stbtt_FreeBitmap(bitmap, null);
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &bearing);
                // Starts a new row when the glyph plus its one-pixel gap would pass the right
                // edge; the row advances by the tallest glyph so far plus one.
                if (x + w + 1 > width)
                {
                    x = 0;
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                glyphs.Add(new Rectangle(x, y, w, h));
                // Places the glyph in its cell. yOffset is measured from the baseline, so adding
                // the scaled ascent measures it from the top of the line. With a scaled ascent of
                // 17 and a yOffset of -16, the glyph starts at row 1.
                cropping.Add(new Rectangle(xOffset, (int)(ascent * scale) + yOffset, w, h));
                // Zero left and right bearing, with the scaled advance as the glyph's width.
                kerning.Add(new Vector3(0, advance * scale, 0));
                bitmaps.Add(pixels);
                x += w + 1;
                rowHeight = Math.Max(rowHeight, h);
            }
            // The atlas height covers the last row plus a one-pixel margin.
            int height = y + rowHeight + 1;
            byte[] atlas = new byte[width * height * 4];
            for (int g = 0; g < glyphs.Count; g++)
                for (int row = 0; row < glyphs[g].Height; row++)
                    for (int column = 0; column < glyphs[g].Width; column++)
                    {
                        byte alpha = bitmaps[g][row * glyphs[g].Width + column];
                        int at = ((glyphs[g].Y + row) * width + glyphs[g].X + column) * 4;
                        // White with premultiplied alpha: every channel takes the glyph's coverage
                        // value.
                        atlas[at] = atlas[at + 1] = atlas[at + 2] = atlas[at + 3] = alpha;
                    }

            Xnb xnb = new Xnb();
            BinaryWriter o = xnb.W;
            xnb.Object("Microsoft.Xna.Framework.Content.SpriteFontReader");
            Program.WriteTexture(xnb, width, height, atlas);
            xnb.Reader("Microsoft.Xna.Framework.Content.RectangleReader");
            xnb.Reader("Microsoft.Xna.Framework.Content.CharReader");
            xnb.Reader("Microsoft.Xna.Framework.Content.Vector3Reader");
            foreach (List<Rectangle> list in new[] { glyphs, cropping })
            {
                xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]");
                o.Write(list.Count);
                foreach (Rectangle r in list)
                {
                    o.Write(r.X);
                    o.Write(r.Y);
                    o.Write(r.Width);
                    o.Write(r.Height);
                }
            }
            xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib]]");
            o.Write(glyphs.Count);
            for (char c = ' '; c <= '~'; c++)
                o.Write(c);
            // Line spacing in pixels. Descent is negative, so subtracting it adds the depth below
            // the baseline.
            o.Write((int)((ascent - descent + lineGap) * scale));
            o.Write(0f);
            xnb.Object("Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]");
            o.Write(kerning.Count);
            foreach (Vector3 k in kerning)
                Mesh.Write(o, k);
            // Marks that a default character exists and sets it to '?', for characters outside the
            // list.
            o.Write(true);
            o.Write('?');
            xnb.Save(Program.PathOf(name));
        }
    }
}
