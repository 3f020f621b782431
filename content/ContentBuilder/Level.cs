using System;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
    /// <summary>
    /// The ground, as a height field in world units: a plateau by the temple, a slope down to the
    /// finish line and a raised rim all round. The game draws it at scale 2, moved by
    /// (-15, 15, 15), so the model holds (world - offset) / 2.
    /// </summary>
    static class Level
    {
        static readonly Vector3 offset = new Vector3(-15, 15, 15);
        static readonly Vector2 temple = new Vector2(84, 250), finish = new Vector2(352, 502);
        const float minX = 0, maxX = 440, minZ = 20, maxZ = 540, spacing = 10;
        const float templeHeight = 102.7f, finishHeight = 55, rim = 40;

        /// <summary>
        /// The ground's height in world units; the rim is not included.
        /// </summary>
        public static float Height(float x, float z)
        {
            Vector2 path = finish - temple;
            float along = MathHelper.Clamp(Vector2.Dot(new Vector2(x, z) - temple, path) / path.LengthSquared(), 0, 1);
            return MathHelper.Lerp(templeHeight, finishHeight, along);
        }

        public static Mesh Ground()
        {
            int columns = (int)((maxX - minX) / spacing) + 1, rows = (int)((maxZ - minZ) / spacing) + 1;
            Mesh mesh = new Mesh(false);
            for (int i = 0; i < columns; i++)
                for (int j = 0; j < rows; j++)
                {
                    float x = minX + i * spacing, z = minZ + j * spacing;
                    bool edge = i == 0 || j == 0 || i == columns - 1 || j == rows - 1;
                    Vector3 world = new Vector3(x, Height(x, z) + (edge ? rim : 0), z);
                    Vector3 normal = Vector3.Normalize(new Vector3(Height(x - 1, z) - Height(x + 1, z), 2, Height(x, z - 1) - Height(x, z + 1)));
                    mesh.AddVertex((world - offset) / 2, normal, new Vector2(x, z) / 20, 0);
                }
            // Clockwise seen from above.
            for (int i = 0; i < columns - 1; i++)
                for (int j = 0; j < rows - 1; j++)
                {
                    int corner = i * rows + j;
                    mesh.AddQuad(corner, corner + rows, corner + rows + 1, corner + 1);
                }
            return mesh;
        }
    }
}
