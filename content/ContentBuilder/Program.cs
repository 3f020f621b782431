/*
 * Fills the content folder named by the first argument with every asset, one XNB file each. Main
 * sets root first because PathOf builds every output path from it. It then writes flat textures, a
 * cube map, three fonts, tones, effects and models, and finally the animated clown. Each helper
 * creates a fresh Xnb, writes a type reader's object into it and saves it under the asset name
 * plus .xnb. Model hands Mesh.WriteModel a lambda that writes a BasicEffect, while effect assets
 * wrap the bytes built by Effects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
    /// <summary>
    /// Writes every asset the game loads into the Content folder given as the argument. All of it
    /// is placeholder content: plain colours, boxes, tones and one system font.
    /// </summary>
    static class Program
    {
        static string root;

        static void Main(string[] args)
        {
            // root must be set before any helper calls PathOf.
            root = args[0];

            Texture("box", 8, 8, (x, y) => new Color(220, 225, 255));
            Texture("grass", 8, 8, (x, y) => new Color(70, 140, 50));
            Texture("white", 8, 8, (x, y) => Color.White);
            Texture("UI/background1", 8, 8, (x, y) => new Color(40, 60, 110));
            Texture("UI/background2", 8, 8, (x, y) => new Color(30, 80, 60));
            Texture("UI/banana", 16, 16, (x, y) => new Color(250, 220, 40));
            // The dust puff: one colour, its alpha falling off from the centre.
            Texture("smoke", 32, 32, (x, y) => new Color(190, 170, 140) * (0.4f * Math.Max(0, 1 - Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, 15.5f)) / 16)));
            Texture("Colors/brown", 1, 1, (x, y) => new Color(110, 70, 40));
            Texture("Colors/red", 1, 1, (x, y) => new Color(200, 40, 40));
            Texture("Colors/yellow", 1, 1, (x, y) => new Color(240, 210, 40));
            Texture("Colors/grey", 1, 1, (x, y) => new Color(90, 90, 100));
            Texture("Colors/stone", 1, 1, (x, y) => new Color(200, 190, 160));
            // Six face colours, each written as one 4 by 4 face.
            SkyCube("Skyboxes/Sunset", new[] { new Color(240, 150, 80), new Color(120, 90, 140), new Color(90, 140, 220), new Color(60, 50, 60), new Color(250, 120, 60), new Color(150, 110, 150) });

            // The numbers are glyph pixel heights.
            Fonts.Write(root, "UI/ourFont", 22);
            Fonts.Write(root, "UI/titleFont", 44);
            Fonts.Write(root, "UI/countDownFont", 120);

            // Pitch in hertz and length in seconds.
            Sound("Sounds/cheer", 880, 0.6f);
            Sound("Sounds/gameover", 196, 0.8f);
            Sound("Sounds/swoosh", 660, 0.2f);
            Sound("Sounds/player_die", 147, 0.5f);
            Sound("Sounds/jumps", 523, 0.15f);
            Sound("Sounds/player_hit", 330, 0.15f);
            Sound("Sounds/pickup", 1175, 0.15f);

            Effect("Texture_Effect", Effects.Textured());
            Effect("PostProcessing", Effects.PostProcessing());
            Effect("Skyboxes/Skybox", Effects.Skybox());

            // Sizes are in model units; the comment gives the scale the game draws each at.
            Model("monkey", "../Colors/brown", Mesh.Box(new Vector3(-6, 0, -5), new Vector3(6, 40, 5)));        // 0.05
            Model("clown2", "../Colors/red", Mesh.Box(new Vector3(-4, 0, -3), new Vector3(4, 13, 3)));           // 0.15
            Model("Banana", "../Colors/yellow", Mesh.Box(new Vector3(-5, -16.5f, -5), new Vector3(5, 16.5f, 5))); // 0.03
            Model("Ball", "../Colors/red", Mesh.Box(new Vector3(-50, -50, -50), new Vector3(50, 50, 50)));      // 0.003
            Model("Confetti", "../white", Mesh.Box(new Vector3(-1, -0.2f, -1), new Vector3(1, 0.2f, 1)));      // 0.04 to 0.14
            Model("skateboard", "../Colors/grey", Mesh.Box(new Vector3(-5, 0, -1.5f), new Vector3(5, 0.5f, 1.5f))); // 0.2
            Model("temple", "../Colors/stone", Mesh.Box(new Vector3(-5, 0, -5), new Vector3(5, 8, 5)));         // 2
            // Two posts and a bar, 5 wide along +X from the origin.
            Mesh gate = Mesh.Box(new Vector3(0.5f, 0, -0.25f), new Vector3(1, 3, 0.25f));
            gate.AddBox(new Vector3(4, 0, -0.25f), new Vector3(4.5f, 3, 0.25f));
            gate.AddBox(new Vector3(0, 3, -0.25f), new Vector3(5, 3.5f, 0.25f));
            Model("gate", "../Colors/stone", gate);                                                              // 4
            // The sky models get an empty texture name.
            Model("Skyboxes/cube", "", Mesh.Box(new Vector3(-0.1f), new Vector3(0.1f)));                        // 50000
            // A null mesh gives a model with no meshes.
            Model("Skyboxes/skyglobe", "", null);
            // The drawn and the colliding landscape are the same ground.
            Mesh ground = Level.Ground();
            // The same Mesh instance is written twice; its vertex bytes are read without being
            // consumed.
            Model("landscape", "../grass", ground);
            Model("landscapecollision", "../grass", ground);
            Clown.Write(root);
        }

        public static string PathOf(string asset)
        {
            // Asset names may include subfolders, as in UI/banana; the .xnb extension is added
            // here.
            return Path.Combine(root, asset + ".xnb");
        }

        static void Texture(string name, int width, int height, Func<int, int, Color> colour)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = colour(x, y);
                    // Bytes are stored R, G, B, A at (y * width + x) * 4, row by row.
                    new[] { c.R, c.G, c.B, c.A }.CopyTo(pixels, (y * width + x) * 4);
                }
            Xnb xnb = new Xnb();
            WriteTexture(xnb, width, height, pixels);
            xnb.Save(PathOf(name));
        }

        /// <summary>
        /// A colour texture of one mip level, its pixels given as RGBA bytes row by row.
        /// </summary>
        public static void WriteTexture(Xnb xnb, int width, int height, byte[] pixels)
        {
            xnb.Object("Microsoft.Xna.Framework.Content.Texture2DReader");
            // A zero, then width, height, a level count of 1, and the pixel data preceded by its
            // byte count.
            xnb.W.Write(0);
            xnb.W.Write(width);
            xnb.W.Write(height);
            xnb.W.Write(1);
            xnb.W.Write(pixels.Length);
            xnb.W.Write(pixels);
        }

        static void SkyCube(string name, Color[] faces)
        {
            Xnb xnb = new Xnb();
            xnb.Object("Microsoft.Xna.Framework.Content.TextureCubeReader");
            xnb.W.Write(0);
            // Cube faces 4 pixels on a side with one level; each face then writes its byte count 4
            // * 4 * 4 = 64 and 16 RGBA pixels of its colour.
            xnb.W.Write(4);
            xnb.W.Write(1);
            foreach (Color c in faces)
            {
                xnb.W.Write(4 * 4 * 4);
                for (int i = 0; i < 16; i++)
                    xnb.W.Write(new[] { c.R, c.G, c.B, c.A });
            }
            xnb.Save(PathOf(name));
        }

        /// <summary>
        /// A fading tone in 16-bit mono PCM.
        /// </summary>
        static void Sound(string name, float pitch, float seconds)
        {
            const int rate = 22050;
            int samples = (int)(rate * seconds);
            Xnb xnb = new Xnb();
            xnb.Object("Microsoft.Xna.Framework.Content.SoundEffectReader");
            // An 18-byte WAVEFORMATEX header: PCM, one channel, 22050 samples per second, 44100
            // bytes per second, 2-byte blocks, 16 bits, no extra bytes.
            xnb.W.Write(18);
            xnb.W.Write((short)1);
            xnb.W.Write((short)1);
            xnb.W.Write(rate);
            xnb.W.Write(rate * 2);
            xnb.W.Write((short)2);
            xnb.W.Write((short)16);
            xnb.W.Write((short)0);
            // Data length is two bytes per sample; cheer at 0.6 s has 13230 samples and 26460
            // bytes.
            xnb.W.Write(samples * 2);
            for (int i = 0; i < samples; i++)
                xnb.W.Write((short)(Math.Sin(2 * Math.PI * pitch * i / rate) * 12000 * (1 - (float)i / samples)));
            // Loop start and loop length are zero, followed by the duration in milliseconds.
            xnb.W.Write(0);
            xnb.W.Write(0);
            xnb.W.Write((int)(seconds * 1000));
            xnb.Save(PathOf(name));
        }

        static void Effect(string name, byte[] mgfx)
        {
            Xnb xnb = new Xnb();
            WriteEffect(xnb, mgfx);
            xnb.Save(PathOf(name));
        }

        public static void WriteEffect(Xnb xnb, byte[] mgfx)
        {
            xnb.Object("Microsoft.Xna.Framework.Content.EffectReader");
            // The effect bytes are prefixed by their length.
            xnb.W.Write(mgfx.Length);
            xnb.W.Write(mgfx);
        }

        /// <summary>
        /// A model of one bone and one mesh with BasicEffect, its texture named relative to the
        /// model; a null mesh gives a model with no meshes.
        /// </summary>
        static void Model(string name, string texture, Mesh mesh)
        {
            Xnb xnb = new Xnb();
            Mesh.WriteModel(xnb, mesh, () =>
            {
                // Texture name, white diffuse colour, black emissive and specular colours,
                // specular power 16, alpha 1, and vertex colours off.
                xnb.Object("Microsoft.Xna.Framework.Content.BasicEffectReader");
                xnb.W.Write(texture);
                Mesh.Write(xnb.W, Vector3.One);
                Mesh.Write(xnb.W, Vector3.Zero);
                Mesh.Write(xnb.W, Vector3.Zero);
                xnb.W.Write(16f);
                xnb.W.Write(1f);
                xnb.W.Write(false);
            });
            // The model's Tag is written as null.
            xnb.Null();
            xnb.Save(PathOf(name));
        }
    }
}
