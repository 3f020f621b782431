/*
 * Tests two models for contact with bounding spheres in two stages. First, the whole-model sphere
 * stored in each Model.Tag is moved by its world matrix, and if those two don't overlap the test
 * stops. Otherwise each mesh's sphere is placed by its absolute bone transform and the world
 * matrix, and every pair across the two models is compared. detect returns true when any pair
 * overlaps.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace dortadex
{
    class collision
    {
        private static bool first_check(Model model1, Matrix world1, 
                                        Model model2, Matrix world2)
        {
            // Tag must hold a boxed BoundingSphere; any other object throws InvalidCastException
            // and a null Tag throws NullReferenceException.
            BoundingSphere originalBoundingSphere1 = (BoundingSphere)model1.Tag;
            BoundingSphere originalBoundingSphere2 = (BoundingSphere)model2.Tag; 

            BoundingSphere transformedBoundingSphere1 = XNAUtils.TransformBoundingSphere(originalBoundingSphere1, world1);
            BoundingSphere transformedBoundingSphere2 = XNAUtils.TransformBoundingSphere(originalBoundingSphere2, world2);
            //has been transformed into the same word coordinate system, so they can be tested for intersection

            return transformedBoundingSphere1.Intersects(transformedBoundingSphere2); //Performs the intersection test
        }

        //relatively quick
        public static bool detect(Model model1, Matrix world1,
                                        Model model2, Matrix world2)
        {
            //First check
            // This cheap whole-model reject skips the per-mesh work.
            if (! first_check(model1, world1, model2, world2))
            {
                return false;
            }

            //Setting arrays up
            Matrix[] bone_matrix1 = new Matrix[model1.Bones.Count];
            // Absolute transforms fold each bone's parents into it, so indexing by ParentBone
            // places the mesh correctly in model space.
            model1.CopyAbsoluteBoneTransformsTo(bone_matrix1);

            BoundingSphere[] bounding_sphere1 = new BoundingSphere[model1.Meshes.Count];
            for (int i = 0; i < model1.Meshes.Count; i++) {
                ModelMesh mesh = model1.Meshes[i];
                BoundingSphere boundingSphere = mesh.BoundingSphere;
                // XNA multiplies row vectors, so bone before world takes the sphere from mesh
                // space to model space and then to world space.
                Matrix transform = bone_matrix1[mesh.ParentBone.Index] * world1;
                BoundingSphere finalSphere = XNAUtils.TransformBoundingSphere(boundingSphere, transform);
                bounding_sphere1[i] = finalSphere;
            }

            Matrix[] bone_matrix2 = new Matrix[model2.Bones.Count];
            model2.CopyAbsoluteBoneTransformsTo(bone_matrix2);

            BoundingSphere[] bounding_sphere2 = new BoundingSphere[model2.Meshes.Count];
            for (int i = 0; i < model2.Meshes.Count; i++)
            {
                ModelMesh mesh = model2.Meshes[i];
                BoundingSphere boundingSphere = mesh.BoundingSphere;
                Matrix transform = bone_matrix2[mesh.ParentBone.Index] * world2;
                BoundingSphere finalSphere = XNAUtils.TransformBoundingSphere(boundingSphere, transform);
                bounding_sphere2[i] = finalSphere;
            }

            //Testing
            bool collision = false;

            // Every pair is tested even after a hit, so the cost is always meshes1 times meshes2
            // checks, e.g. 3 × 4 = 12.
            for (int i = 0; i < bounding_sphere1.Length; i++)
            {
                for (int j = 0; j < bounding_sphere2.Length; j++)
                {
                    if (bounding_sphere1[i].Intersects(bounding_sphere2[j]))
                        collision = true;
                }
            }

            return collision;
        }
    }
}
