using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
    /// <summary>
    /// clown_animated: a body and head on bone 1 and an arm on bone 2, 10 units tall (2 at the
    /// game's 0.2 scale), with SkinningData as its Tag and one clip, "Take 001", that swings the
    /// arm over its shoulder and back.
    /// </summary>
    static class Clown
    {
        public static void Write(string root)
        {
            Mesh mesh = new Mesh(true);
            mesh.AddBox(new Vector3(-2, 0, -1.5f), new Vector3(2, 8, 1.5f), 1);
            mesh.AddBox(new Vector3(-1.5f, 8, -1.5f), new Vector3(1.5f, 10, 1.5f), 1);
            mesh.AddBox(new Vector3(2, 3, -0.5f), new Vector3(3, 7, 0.5f), 2);

            // Bone-local bind poses and parents; the arm turns about its shoulder.
            Matrix shoulder = Matrix.CreateTranslation(2.5f, 7, 0);
            Matrix[] bindPose = { Matrix.Identity, Matrix.Identity, shoulder };
            Matrix[] inverseBindPose = { Matrix.Identity, Matrix.Identity, Matrix.Invert(shoulder) };
            int[] parents = { -1, 0, 1 };
            string[] names = { "Root", "Body", "Arm" };

            Xnb xnb = new Xnb();
            Mesh.WriteModel(xnb, mesh, () => Program.WriteEffect(xnb, Effects.Skinned(bindPose.Length)));
            BinaryWriter w = xnb.W;
            xnb.Object("SkinnedModel.SkinningDataReader, SkinnedModel");
            w.Write(1);
            w.Write("Take 001");
            w.Write(TimeSpan.FromSeconds(0.8).Ticks);
            w.Write(2 + 8);
            for (int bone = 0; bone < 2; bone++)
            {
                w.Write(bone);
                w.Write(0L);
                Mesh.Write(w, bindPose[bone]);
            }
            for (int i = 0; i < 8; i++)
            {
                w.Write(2);
                w.Write(TimeSpan.FromSeconds(0.1 * i).Ticks);
                Mesh.Write(w, Matrix.CreateRotationX(-2.4f * (float)Math.Sin(Math.PI * i / 8)) * shoulder);
            }
            w.Write(bindPose.Length);
            for (int bone = 0; bone < bindPose.Length; bone++)
            {
                Mesh.Write(w, bindPose[bone]);
                Mesh.Write(w, inverseBindPose[bone]);
                w.Write(parents[bone]);
                w.Write(names[bone]);
            }
            xnb.Save(Program.PathOf("clown_animated"));
        }
    }
}
