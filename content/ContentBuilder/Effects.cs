/*
 * Builds effect byte streams. Each public builder lists its parameters, describes a vertex shader
 * (unless it is pixel-only) and a pixel shader in hand-written GLSL, and passes them to Write.
 * Write serializes the header, key, constant buffers, shaders, parameters and a single technique
 * with one pass. A shader's Uniforms are indexes into the parameter array, and Write packs those
 * parameters into its buffer in that order, so the register numbers hard-coded in the GLSL must
 * match that packing. A shader's Sampler is likewise the index of its texture parameter, which is
 * bound to the GLSL sampler ps_s0.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// Effects in MonoGame's MGFX form for OpenGL (version 10, profile 0), with GLSL written by
    /// hand the way MonoGame's own built-in effects are stored. A matrix parameter fills four
    /// registers of the shader's uniform array, register i holding the matrix's column i.
    /// </summary>
    static class Effects
    {
        /// <summary>
        /// Codes written into the stream for a parameter's class and type and for a vertex
        /// attribute's usage; only the values these effects need are named.
        /// </summary>
        const byte Scalar = 0, Vector = 1, Matrix = 2, Object = 3;
        const byte Single = 3, Texture2D = 7, TextureCube = 9;
        const byte Position = 0, TextureCoordinate = 2, Normal = 3, BlendIndices = 6, BlendWeight = 7;

        /// <summary>
        /// One effect parameter; Rows and Columns size its zeroed default data, and Elements above
        /// zero makes it an array of that many.
        /// </summary>
        class Param
        {
            public byte Class, Type, Rows, Columns;
            public string Name;
            public int Elements;

            /// <summary>
            /// Number of vec4 registers the parameter fills: four per matrix, one otherwise, times
            /// the element count for an array. Bones with 3 elements gives 4 * 3 = 12.
            /// </summary>
            public int Registers
            {
                get { return (Class == Matrix ? 4 : 1) * (Elements > 0 ? Elements : 1); }
            }
        }

        /// <summary>
        /// One shader's description. Uniforms lists parameter indexes for its constant buffer,
        /// Sampler is the texture parameter's index or -1 for none, and Cube picks a cube sampler.
        /// Attributes pairs each GLSL attribute name with the usage at the same position in Usages.
        /// </summary>
        class Shader
        {
            public bool Vertex;
            public string Glsl;
            public int[] Uniforms = new int[0];
            public int Sampler = -1;
            public bool Cube;
            public string[] Attributes = new string[0];
            public byte[] Usages = new byte[0];
        }

        static Param P(string name, byte class_, int rows, int columns, int elements = 0)
        {
            return new Param { Name = name, Class = class_, Type = Single, Rows = (byte)rows, Columns = (byte)columns, Elements = elements };
        }

        static Param T(string name, byte type)
        {
            return new Param { Name = name, Class = Object, Type = type };
        }

        /// <summary>
        /// mulReg(v, r) dots v with registers r to r + 3, each holding one matrix column, which
        /// yields v times the matrix as a row vector. posFixup is declared apart from the constant
        /// buffers, so no parameter describes it.
        /// </summary>
        const string VertexHead = "uniform vec4 posFixup;\nvec4 mulReg(vec4 v, int r) { return vec4(dot(v, vs_uniforms_vec4[r]), dot(v, vs_uniforms_vec4[r + 1]), dot(v, vs_uniforms_vec4[r + 2]), dot(v, vs_uniforms_vec4[r + 3])); }\n";
        /// <summary>
        /// Closes every vertex shader's main: scales y by posFixup.y, shifts xy by posFixup.zw
        /// times w, and maps depth from 0..w to -w..w through z * 2 - w.
        /// </summary>
        const string VertexTail = "\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n";

        /// <summary>
        /// The prefix must be vs or ps, because Write names the buffers vs_uniforms_vec4 and
        /// ps_uniforms_vec4 and the names have to match.
        /// </summary>
        static string Uniforms(string prefix, int registers)
        {
            return "uniform vec4 " + prefix + "_uniforms_vec4[" + registers + "];\n";
        }

        /// <summary>
        /// World, View, Projection and a texture.
        /// </summary>
        public static byte[] Textured()
        {
            // Parameter order fixes the indexes used below: World 0, View 1, Projection 2, Texture
            // 3.
            Param[] parameters = { P("World", Matrix, 4, 4), P("View", Matrix, 4, 4), P("Projection", Matrix, 4, 4), T("Texture", Texture2D) };
            // Twelve registers: World at 0, View at 4 and Projection at 8, matching the three
            // nested mulReg calls. vs_v1 carries the texture coordinate through to the pixel
            // shader.
            Shader vs = new Shader
            {
                Vertex = true,
                Uniforms = new[] { 0, 1, 2 },
                Attributes = new[] { "vs_v0", "vs_v1" },
                Usages = new[] { Position, TextureCoordinate },
                Glsl = Uniforms("vs", 12) + VertexHead + "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n"
                    + "\tgl_Position = mulReg(mulReg(mulReg(vec4(vs_v0.xyz, 1.0), 0), 4), 8);\n\tvTexCoord0 = vs_v1;\n" + VertexTail,
            };
            Shader ps = new Shader
            {
                Sampler = 3,
                Glsl = "uniform sampler2D ps_s0;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy);\n}\n",
            };
            return Write(parameters, vs, ps);
        }

        /// <summary>
        /// Pixel shader only, for a sprite batch: tints the scene red, with fTimer moving a
        /// ripple across it.
        /// </summary>
        public static byte[] PostProcessing()
        {
            // fTimer is parameter 0, packed into register 0 of the pixel buffer; ScreenTexture is
            // parameter 1, the Sampler index.
            Param[] parameters = { P("fTimer", Scalar, 1, 1), T("ScreenTexture", Texture2D) };
            // The ripple shifts u by at most 0.004 with a sine of v and time. The scene colour is
            // then mixed 45% toward red with alpha 1, and the result is multiplied by the vertex
            // colour.
            Shader ps = new Shader
            {
                Uniforms = new[] { 0 },
                Sampler = 1,
                Glsl = Uniforms("ps", 1) + "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n"
                    + "\tvec2 uv = vTexCoord0.xy;\n\tuv.x += sin(uv.y * 40.0 + ps_uniforms_vec4[0].x * 600.0) * 0.004;\n"
                    + "\tvec4 scene = texture2D(ps_s0, uv);\n\tgl_FragColor = vec4(mix(scene.rgb, vec3(1.0, 0.0, 0.0), 0.45), 1.0) * vFrontColor;\n}\n",
            };
            // With no vertex shader, the pass records -1 in place of a vertex shader index.
            return Write(parameters, null, ps);
        }

        /// <summary>
        /// Draws the cube around the camera, sampling the cube texture along the direction from
        /// the camera.
        /// </summary>
        public static byte[] Skybox()
        {
            // CameraPosition is a three-component vector taking one register after the three
            // matrices, so the vertex buffer needs 13 registers.
            Param[] parameters = { P("World", Matrix, 4, 4), P("View", Matrix, 4, 4), P("Projection", Matrix, 4, 4), P("CameraPosition", Vector, 1, 3), T("SkyBoxTexture", TextureCube) };
            // The cube is sampled along the world position minus the camera position in register
            // 12, passed with w set to 0.
            Shader vs = new Shader
            {
                Vertex = true,
                Uniforms = new[] { 0, 1, 2, 3 },
                Attributes = new[] { "vs_v0" },
                Usages = new[] { Position },
                Glsl = Uniforms("vs", 13) + VertexHead + "attribute vec4 vs_v0;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n"
                    + "\tvec4 world = mulReg(vec4(vs_v0.xyz, 1.0), 0);\n\tgl_Position = mulReg(mulReg(world, 4), 8);\n"
                    + "\tvTexCoord0 = vec4(world.xyz - vs_uniforms_vec4[12].xyz, 0.0);\n" + VertexTail,
            };
            // Sampler 4 is SkyBoxTexture; Cube makes Write mark the sampler as a cube sampler.
            Shader ps = new Shader
            {
                Sampler = 4,
                Cube = true,
                Glsl = "uniform samplerCube ps_s0;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n\tgl_FragColor = textureCube(ps_s0, vTexCoord0.xyz);\n}\n",
            };
            return Write(parameters, vs, ps);
        }

        /// <summary>
        /// Skins each vertex by up to four of the bones, lights it from one fixed direction,
        /// colours it by Material and fades it by Alpha.
        /// </summary>
        public static byte[] Skinned(int bones)
        {
            // Bones comes first, so bone b's matrix starts at register b * 4; the skin function
            // relies on that layout.
            Param[] parameters = { P("Bones", Matrix, 4, 4, bones), P("View", Matrix, 4, 4), P("Projection", Matrix, 4, 4), P("Alpha", Scalar, 1, 1), P("Material", Vector, 1, 3) };
            // Register numbers of the later parameters. With bones = 3, View is at 12, Projection
            // at 16, Alpha at 20 and Material at 21, and the uniform array holds material + 1 = 22
            // registers.
            int view = bones * 4, projection = view + 4, alpha = projection + 4, material = alpha + 1;
            // skin blends the four bone transforms by their weights. The normal is skinned with w
            // 0 so translation drops out, and light is 0.4 ambient plus 0.6 times the clamped dot
            // product with one fixed direction.
            Shader vs = new Shader
            {
                Vertex = true,
                Uniforms = new[] { 0, 1, 2, 3, 4 },
                Attributes = new[] { "vs_v0", "vs_v1", "vs_v2", "vs_v3" },
                Usages = new[] { Position, Normal, BlendIndices, BlendWeight },
                Glsl = Uniforms("vs", material + 1) + VertexHead
                    + "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\nattribute vec4 vs_v3;\nvarying vec4 vFrontColor;\n"
                    + "vec4 skin(vec4 v) { return mulReg(v, int(vs_v2.x) * 4) * vs_v3.x + mulReg(v, int(vs_v2.y) * 4) * vs_v3.y + mulReg(v, int(vs_v2.z) * 4) * vs_v3.z + mulReg(v, int(vs_v2.w) * 4) * vs_v3.w; }\n"
                    + "void main()\n{\n\tvec4 world = skin(vec4(vs_v0.xyz, 1.0));\n\tvec3 normal = normalize(skin(vec4(vs_v1.xyz, 0.0)).xyz);\n"
                    + "\tgl_Position = mulReg(mulReg(world, " + view + "), " + projection + ");\n"
                    + "\tfloat light = 0.4 + 0.6 * max(dot(normal, normalize(vec3(0.3, 1.0, 0.5))), 0.0);\n"
                    + "\tvFrontColor = vec4(vs_uniforms_vec4[" + material + "].xyz * light, vs_uniforms_vec4[" + alpha + "].x);\n" + VertexTail,
            };
            // Passes on only the interpolated colour, so this shader has no uniforms and no
            // sampler.
            Shader ps = new Shader
            {
                Glsl = "varying vec4 vFrontColor;\nvoid main()\n{\n\tgl_FragColor = vFrontColor;\n}\n",
            };
            return Write(parameters, vs, ps);
        }

        /// <summary>
        /// Serializes one effect. The vertex shader, when present, is added first, so it is shader
        /// 0 and the pixel shader follows it.
        /// </summary>
        static byte[] Write(Param[] parameters, Shader vs, Shader ps)
        {
            List<Shader> shaders = new List<Shader>();
            if (vs != null)
                shaders.Add(vs);
            shaders.Add(ps);

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // The same 32-bit value opens and closes the stream; the version and profile bytes
            // come after it.
            w.Write(0x5846474D);
            w.Write((byte)10);
            w.Write((byte)0);
            // The effect key names the effect in the device's cache, so each effect needs its own.
            int key = 17;
            // Hashes the GLSL of every shader in order: start at 17, then multiply by 31 and add
            // each character, in int arithmetic. Two effects with identical source therefore get
            // the same key.
            foreach (Shader shader in shaders)
                foreach (char c in shader.Glsl)
                    key = key * 31 + c;
            w.Write(key);

            // One constant buffer for each shader that reads uniforms, its parameters packed in order.
            List<Shader> buffered = shaders.FindAll(s => s.Uniforms.Length > 0);
            w.Write(buffered.Count);
            foreach (Shader shader in buffered)
            {
                // The buffer name must equal the uniform array name declared in the GLSL.
                w.Write(shader.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                int registers = 0;
                foreach (int p in shader.Uniforms)
                    registers += parameters[p].Registers;
                // Buffer size in bytes, 16 per register; Textured's three matrices give 12
                // registers and 192 bytes.
                w.Write((short)(registers * 16));
                w.Write(shader.Uniforms.Length);
                int offset = 0;
                foreach (int p in shader.Uniforms)
                {
                    // Each entry holds a parameter index and its byte offset; for Textured the
                    // offsets run 0, 64, 128.
                    w.Write(p);
                    w.Write((ushort)offset);
                    offset += parameters[p].Registers * 16;
                }
            }

            w.Write(shaders.Count);
            foreach (Shader shader in shaders)
            {
                w.Write(shader.Vertex);
                // The GLSL is stored as ASCII, with its byte length first.
                byte[] glsl = Encoding.ASCII.GetBytes(shader.Glsl);
                w.Write(glsl.Length);
                w.Write(glsl);
                // Writes a flag for one sampler, then its cube flag, fixed fields, the GLSL name
                // ps_s0 and the texture parameter's index. A shader can carry at most one sampler.
                w.Write((byte)(shader.Sampler < 0 ? 0 : 1));
                if (shader.Sampler >= 0)
                {
                    w.Write((byte)(shader.Cube ? 1 : 0));
                    w.Write((byte)0);
                    w.Write((byte)0);
                    w.Write(false);
                    w.Write("ps_s0");
                    w.Write((byte)shader.Sampler);
                }
                // A shader with uniforms records its position in the buffered list, and that
                // position selects the buffer it reads.
                w.Write((byte)(shader.Uniforms.Length > 0 ? 1 : 0));
                if (shader.Uniforms.Length > 0)
                    w.Write((byte)buffered.IndexOf(shader));
                // Each attribute writes its name and usage, followed by zero fields.
                w.Write((byte)shader.Attributes.Length);
                for (int a = 0; a < shader.Attributes.Length; a++)
                {
                    w.Write(shader.Attributes[a]);
                    w.Write(shader.Usages[a]);
                    w.Write((byte)0);
                    w.Write((short)0);
                }
            }

            // Parameters are written in array order, which is the order the Uniforms and Sampler
            // indexes refer to.
            w.Write(parameters.Length);
            foreach (Param p in parameters)
            {
                WriteParam(w, p, p.Name);
                // An array writes its element count, then each element as an unnamed copy with its
                // own zeroed data. A plain parameter writes a zero count instead, and its data
                // comes after the following zero.
                if (p.Elements > 0)
                {
                    w.Write(p.Elements);
                    for (int e = 0; e < p.Elements; e++)
                    {
                        WriteParam(w, p, "");
                        w.Write(0);
                        w.Write(0);
                        WriteData(w, p);
                    }
                }
                else
                    w.Write(0);
                w.Write(0);
                if (p.Elements == 0)
                    WriteData(w, p);
            }

            // Writes one technique, Technique1, holding one pass, Pass1, with the shader indexes
            // for the vertex and pixel stages.
            w.Write(1);
            w.Write("Technique1");
            w.Write(0);
            w.Write(1);
            w.Write("Pass1");
            w.Write(0);
            w.Write(vs != null ? 0 : -1);
            w.Write(shaders.IndexOf(ps));
            w.Write(false);
            w.Write(false);
            w.Write(false);

            w.Write(0x5846474D);
            return stream.ToArray();
        }

        /// <summary>
        /// Header of a parameter or array element: class, type, name, an empty string, a zero, then
        /// rows and columns.
        /// </summary>
        static void WriteParam(BinaryWriter w, Param p, string name)
        {
            w.Write(p.Class);
            w.Write(p.Type);
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write(p.Rows);
            w.Write(p.Columns);
        }

        /// <summary>
        /// Zeroed default data, written only for float parameters: 16 floats for a matrix, 3 for
        /// Material, 1 for Alpha. Texture parameters write none.
        /// </summary>
        static void WriteData(BinaryWriter w, Param p)
        {
            if (p.Type == Single)
                for (int i = 0; i < p.Rows * p.Columns; i++)
                    w.Write(0f);
        }
    }
}
