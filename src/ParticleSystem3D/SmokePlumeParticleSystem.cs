using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ParticleSystem3D
{
    /// <summary>
    /// Dust puffs that rise slowly, grow and fade over a few seconds, sized for a player about
    /// two units tall.
    /// </summary>
    public class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
            textureName = "smoke";
            maxParticles = 300;
            duration = TimeSpan.FromSeconds(3);
            gravity = new Vector3(0, 0.3f, 0);
            velocitySpread = 0.2f;
            minStartSize = 0.3f;
            maxStartSize = 0.6f;
            minEndSize = 1.5f;
            maxEndSize = 2.5f;
        }
    }
}
