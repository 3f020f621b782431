/*
 * A pool of particles that ages, accelerates and moves each particle every frame, drops those
 * older than duration, and at draw time builds one camera-facing textured quad per particle.
 * Subclasses set the protected settings in their constructors; LoadContent then reads textureName
 * to load the texture for the BasicEffect. Draw takes its quad orientation and matrices from
 * whatever SetCamera last stored, so the camera should be set each frame before drawing.
 * AddParticle appends to the particles list and Update removes from it, so the list stays ordered
 * oldest first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystem3D
{
    /// <summary>
    /// Keeps up to maxParticles live particles. Each drifts by its velocity and gravity, grows
    /// from its start size to its end size and fades out over its lifetime, then is dropped; the
    /// oldest makes way when the pool is full. Drawn as camera-facing quads.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// Age counts seconds since AddParticle; StartSize and EndSize are full quad widths, which
        /// Draw halves.
        /// </summary>
        protected class Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
            public float StartSize;
            public float EndSize;
        }

        // Settings that each kind of particle system sets in its constructor.
        protected string textureName;
        /// <summary>
        /// Once the count reaches this, AddParticle removes index 0, the oldest particle, because
        /// all particles share one duration.
        /// </summary>
        protected int maxParticles = 100;
        protected TimeSpan duration = TimeSpan.FromSeconds(1);
        protected Vector3 gravity = Vector3.Zero;
        protected float velocitySpread = 0;
        protected float minStartSize = 1, maxStartSize = 1;
        protected float minEndSize = 1, maxEndSize = 1;

        protected List<Particle> particles = new List<Particle>();

        /// <summary>
        /// Two triangles, 0-1-2 and 0-2-3, over corners in the order top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        private static readonly short[] quad = { 0, 1, 2, 0, 2, 3 };

        private ContentManager content;
        private Random random = new Random();
        private Texture2D texture;
        private BasicEffect effect;
        private Matrix view = Matrix.Identity;
        private Matrix projection = Matrix.Identity;

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        protected override void LoadContent()
        {
            texture = content.Load<Texture2D>(textureName);
            effect = new BasicEffect(GraphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.Texture = texture;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (particles.Count >= maxParticles)
                particles.RemoveAt(0);
            Particle particle = new Particle();
            particle.Position = position;
            // Each axis gets an offset in [-velocitySpread, velocitySpread); with a spread of 0.2
            // a particle launched at rest moves at most 0.2 units per second along any axis.
            particle.Velocity = velocity + new Vector3(randomBetween(-1, 1), randomBetween(-1, 1), randomBetween(-1, 1)) * velocitySpread;
            particle.StartSize = randomBetween(minStartSize, maxStartSize);
            particle.EndSize = randomBetween(minEndSize, maxEndSize);
            particles.Add(particle);
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < particles.Count; i++)
            {
                Particle particle = particles[i];
                particle.Age += elapsed;
                if (particle.Age >= duration.TotalSeconds)
                {
                    // Stepping i back keeps the particle that slid into slot i from being skipped.
                    particles.RemoveAt(i);
                    i--;
                    continue;
                }
                // Velocity is updated before position, so gravity already affects this frame's
                // movement.
                particle.Velocity += gravity * elapsed;
                particle.Position += particle.Velocity * elapsed;
            }
        }

        /// <summary>
        /// Alpha blended with depth tests but no depth writes; the device states are put back
        /// afterwards.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (particles.Count == 0)
                return;
            VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[particles.Count * 4];
            // Indices are shorts, so vertex numbers must stay within 32767, which holds up to 8192
            // particles.
            short[] indices = new short[particles.Count * 6];
            // The view matrix's first two columns give the camera's right and up in world space,
            // so every quad faces the camera.
            Vector3 right = new Vector3(view.M11, view.M21, view.M31);
            Vector3 up = new Vector3(view.M12, view.M22, view.M32);
            for (int i = 0; i < particles.Count; i++)
            {
                Particle particle = particles[i];
                // Life runs from 0 toward 1; with a 3 second duration, an age of 1.5 s gives half
                // the size change and half the opacity.
                float life = particle.Age / (float)duration.TotalSeconds;
                float size = MathHelper.Lerp(particle.StartSize, particle.EndSize, life) / 2;
                // Scaling all four channels fades the quad under the premultiplied AlphaBlend
                // state.
                Color color = Color.White * (1 - life);
                vertices[i * 4 + 0] = new VertexPositionColorTexture(particle.Position + (-right + up) * size, color, new Vector2(0, 0));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(particle.Position + (right + up) * size, color, new Vector2(1, 0));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(particle.Position + (right - up) * size, color, new Vector2(1, 1));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(particle.Position + (-right - up) * size, color, new Vector2(0, 1));
                for (int j = 0; j < 6; j++)
                    indices[i * 6 + j] = (short)(i * 4 + quad[j]);
            }

            // The caller's states are saved so they can be restored once the particles are drawn.
            BlendState blendState = GraphicsDevice.BlendState;
            DepthStencilState depthStencilState = GraphicsDevice.DepthStencilState;
            RasterizerState rasterizerState = GraphicsDevice.RasterizerState;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            // Solid geometry still hides particles, but particles don't hide each other.
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            effect.View = view;
            effect.Projection = projection;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Each particle adds two triangles.
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, particles.Count * 2);
            }

            GraphicsDevice.BlendState = blendState;
            GraphicsDevice.DepthStencilState = depthStencilState;
            GraphicsDevice.RasterizerState = rasterizerState;
        }

        private float randomBetween(float min, float max)
        {
            // NextDouble is below 1, so the result lies in [min, max).
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}
