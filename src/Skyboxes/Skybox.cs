/*
 * Draws a cubemap sky around the camera. The constructor loads a shared cube model and effect plus
 * the given cube texture. Draw binds the effect and the camera matrices to the cube, then renders
 * it for each pass of the effect's current technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Skyboxes
{
    public class Skybox
    {
        Microsoft.Xna.Framework.Graphics.Model skyBox;
        TextureCube skyBoxTexture;
        Effect skyBoxEffect;
        float size = 50000.0F;
        public Skybox(string skyboxTexture, ContentManager Content)
        {
            skyBox = Content.Load<Microsoft.Xna.Framework.Graphics.Model>("Skyboxes/cube");
            skyBoxTexture = Content.Load<TextureCube>(skyboxTexture);
            skyBoxEffect = Content.Load<Effect>("Skyboxes/Skybox");
        }
        public void Draw(Matrix view, Matrix projection,Vector3 cameraPosition)
        {
            foreach (EffectPass pass in skyBoxEffect.CurrentTechnique.Passes)
            {
                foreach (ModelMesh mesh in skyBox.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // Every mesh part is switched to the skybox effect, replacing the effect
                        // it was loaded with.
                        part.Effect = skyBoxEffect;
                        // The cube is scaled to 50000 units and centred on the camera, so moving
                        // the camera never brings the viewer closer to any side of the sky.
                        part.Effect.Parameters["World"].SetValue(Matrix.CreateScale(size) * Matrix.CreateTranslation(cameraPosition));
                        part.Effect.Parameters["View"].SetValue(view);
                        part.Effect.Parameters["Projection"].SetValue(projection);
                        part.Effect.Parameters["SkyBoxTexture"].SetValue(skyBoxTexture);
                        part.Effect.Parameters["CameraPosition"].SetValue(cameraPosition);
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
