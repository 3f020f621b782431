/*
 * Accumulates one mesh's vertices directly into an in-memory byte stream while tracking their
 * bounding box, and keeps its triangle indices in a list. AddBox builds six faces, each of four
 * vertices and two triangles, through AddVertex and AddQuad. WriteModel writes a model with one
 * bone and, given a mesh, one mesh part whose bounding sphere comes from that box, followed by the
 * vertex buffer, index buffer and effect as shared resources. The bytes AddVertex writes must
 * agree with the declaration in WriteVertexBuffer: 32 bytes per vertex, or 52 when skinned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
    /// <summary>
    /// Vertices and 16-bit indices of one mesh part: position, normal and texture coordinate,
    /// and for a skinned mesh four bone indices and weights after them.
    /// </summary>
    class Mesh
    {
        public readonly bool Skinned;
        public int VertexCount;
        public readonly List<ushort> Indices = new List<ushort>();
        readonly BinaryWriter vertices = new BinaryWriter(new MemoryStream());
        /// <summary>
        /// Start at the extremes so that the first vertex sets both corners.
        /// </summary>
        Vector3 min = new Vector3(float.MaxValue), max = new Vector3(float.MinValue);

        public Mesh(bool skinned)
        {
            Skinned = skinned;
        }

        public static Mesh Box(Vector3 min, Vector3 max)
        {
            Mesh mesh = new Mesh(false);
            mesh.AddBox(min, max);
            return mesh;
        }

        /// <summary>
        /// A skinned vertex takes its bone as the first blend index with weight 1, and zero for the
        /// other three weights.
        /// </summary>
        public void AddVertex(Vector3 position, Vector3 normal, Vector2 uv, int bone)
        {
            Write(vertices, position);
            Write(vertices, normal);
            vertices.Write(uv.X);
            vertices.Write(uv.Y);
            if (Skinned)
            {
                vertices.Write(new byte[] { (byte)bone, 0, 0, 0 });
                Write(vertices, Vector3.UnitX);
                vertices.Write(0f);
            }
            min = Vector3.Min(min, position);
            max = Vector3.Max(max, position);
            VertexCount++;
        }

        /// <summary>
        /// Faces wound clockwise seen from outside, XNA's front faces.
        /// </summary>
        public void AddBox(Vector3 min, Vector3 max, int bone = 0)
        {
            Vector3 centre = (min + max) / 2, half = (max - min) / 2;
            Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            for (int a = 0; a < 3; a++)
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    // u to the right and v up, seen from outside the face.
                    Vector3 normal = axes[a] * sign;
                    // For the +X face, u is Y and v is Z; for -X the two swap, so the winding
                    // follows the normal's side.
                    Vector3 u = axes[sign > 0 ? (a + 1) % 3 : (a + 2) % 3];
                    Vector3 v = axes[sign > 0 ? (a + 2) % 3 : (a + 1) % 3];
                    Vector3 face = centre + normal * half;
                    int first = VertexCount;
                    // Corners go bottom-left, top-left, top-right, bottom-right in (u, v), and
                    // (corner + 1) / 2 maps them to texture coordinates from 0 to 1.
                    foreach (Vector2 corner in new[] { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1) })
                        AddVertex(face + u * half * corner.X + v * half * corner.Y, normal, (corner + Vector2.One) / 2, bone);
                    AddQuad(first, first + 1, first + 2, first + 3);
                }
        }

        /// <summary>
        /// Splits quad a-b-c-d into triangles a-b-c and a-c-d. Indices are stored as ushort, so
        /// vertex numbers must stay below 65536.
        /// </summary>
        public void AddQuad(int a, int b, int c, int d)
        {
            foreach (int i in new[] { a, b, c, a, c, d })
                Indices.Add((ushort)i);
        }

        public static void Write(BinaryWriter w, Vector3 v)
        {
            w.Write(v.X);
            w.Write(v.Y);
            w.Write(v.Z);
        }

        public static void Write(BinaryWriter w, Matrix m)
        {
            // Sixteen floats in row order, starting with M11.
            foreach (float f in new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 })
                w.Write(f);
        }

        /// <summary>
        /// A model of one root bone holding the mesh, if any, in one part; writeEffect writes the
        /// part's effect. The model's Tag follows and is the caller's to write.
        /// </summary>
        public static void WriteModel(Xnb xnb, Mesh mesh, Action writeEffect)
        {
            BinaryWriter w = xnb.W;
            xnb.Object("Microsoft.Xna.Framework.Content.ModelReader");
            w.Write(1u);
            xnb.Null();
            Write(w, Matrix.Identity);
            w.Write((byte)0);
            w.Write(0u);

            w.Write(mesh == null ? 0 : 1);
            if (mesh != null)
            {
                xnb.Null();
                w.Write((byte)1);
                // Bounding sphere centred on the box's centre, with half its diagonal as radius.
                // The monkey box from (-6, 0, -5) to (6, 40, 5) gives centre (0, 20, 0) and a
                // radius of about 21.5.
                Write(w, (mesh.min + mesh.max) / 2);
                w.Write((mesh.max - mesh.min).Length() / 2);
                xnb.Null();
                w.Write(1);
                w.Write(0);
                w.Write(mesh.VertexCount);
                w.Write(0);
                // Primitive count is the triangle count, three indices per triangle.
                w.Write(mesh.Indices.Count / 3);
                xnb.Null();
                // The vertex buffer, index buffer and effect are handed to Shared in this order,
                // and writeEffect runs inside Shared.
                xnb.Shared(() => mesh.WriteVertexBuffer(xnb));
                xnb.Shared(() =>
                {
                    xnb.Object("Microsoft.Xna.Framework.Content.IndexBufferReader");
                    w.Write(true);
                    // Byte length of the 16-bit indices, two bytes each.
                    w.Write(mesh.Indices.Count * 2);
                    foreach (ushort i in mesh.Indices)
                        w.Write(i);
                });
                xnb.Shared(writeEffect);
            }
            w.Write((byte)1);
        }

        void WriteVertexBuffer(Xnb xnb)
        {
            BinaryWriter w = xnb.W;
            xnb.Object("Microsoft.Xna.Framework.Content.VertexBufferReader");
            xnb.Reader("Microsoft.Xna.Framework.Content.VertexDeclarationReader");
            // offset, format, usage: Vector3 position, Vector3 normal, Vector2 texture
            // coordinate, then Byte4 blend indices and Vector4 blend weights.
            List<int[]> elements = new List<int[]> { new[] { 0, 2, 0 }, new[] { 12, 2, 3 }, new[] { 24, 1, 2 } };
            if (Skinned)
            {
                elements.Add(new[] { 32, 5, 6 });
                elements.Add(new[] { 36, 3, 7 });
            }
            // Stride: 12 + 12 + 8 = 32 bytes, plus 4 bytes of blend indices and 16 of weights for
            // 52 when skinned.
            w.Write(Skinned ? 52 : 32);
            w.Write(elements.Count);
            foreach (int[] element in elements)
            {
                w.Write(element[0]);
                w.Write(element[1]);
                w.Write(element[2]);
                w.Write(0);
            }
            w.Write((uint)VertexCount);
            // ToArray copies the whole stream without moving its position, so one mesh can be
            // written into several models.
            w.Write(((MemoryStream)vertices.BaseStream).ToArray());
        }
    }
}
