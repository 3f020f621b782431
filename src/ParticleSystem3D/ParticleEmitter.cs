using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystem3D
{
    /// <summary>
    /// Emits particles at a fixed rate, spread evenly along the path moved since the last update.
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;

        float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, 
                               float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;

            // A rate of zero gives infinity here, so no particle is ever emitted.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A zero dt skips emission and the velocity division, but the position is still
            // recorded.
            if (dt > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / dt;
                float timeToSpend = timeLeftOver + dt; //Total amount of time we need to consume to create complete frame

                float currentTime = -timeLeftOver; //Time in which current particle should be

                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    // Example: spacing 0.01, leftover 0.005, dt 0.025 gives 0.03 to spend.
                    // Particles go at mu 0.2 and 0.6, and 0.01 carries over because the test is
                    // strict.
                    float mu = currentTime / dt; //Amount of previous and new position taken when calculating starting position
                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu); //We add particle with interpolated position

                    particleSystem.AddParticle(position, velocity);
                }

                timeLeftOver = timeToSpend; //Unprocessed time to next update
            }

            previousPosition = newPosition;
        }
    }
}
