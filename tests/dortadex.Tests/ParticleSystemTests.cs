/*
 * Tests the smoke plume particle system through Probe, a subclass that exposes the protected
 * particle list and calls Update with a chosen elapsed time. A single particle must rise, stay
 * alive after one second and be gone after three and a half. Adding 301 particles must leave 300,
 * with the oldest dropped.
 */
using System;
using Microsoft.Xna.Framework;
using ParticleSystem3D;
using Xunit;

namespace dortadex.Tests
{
    [Collection("game")]
    public class ParticleSystemTests
    {
        private class Probe : SmokePlumeParticleSystem
        {
            public Probe(Game game)
                : base(game, game.Content)
            {
            }

            public int Count
            {
                get { return particles.Count; }
            }

            public Vector3 FirstPosition
            {
                get { return particles[0].Position; }
            }

            public void Run(double seconds)
            {
                Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
            }
        }

        private readonly GameDriver game;

        public ParticleSystemTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void ParticlesRiseAndAreDroppedWhenTheirLifeEnds()
        {
            Probe dust = new Probe(game);
            dust.AddParticle(Vector3.Zero, Vector3.Zero);
            dust.Run(1);
            Assert.Equal(1, dust.Count);
            Assert.True(dust.FirstPosition.Y > 0);
            // With 3.5 seconds elapsed in all, the particle's life has ended and it is removed.
            dust.Run(2.5);
            Assert.Equal(0, dust.Count);
        }

        [Fact]
        public void TheOldestMakesWayWhenThePoolIsFull()
        {
            Probe dust = new Probe(game);
            // Each particle's x position equals its index, which makes the order of the pool
            // visible.
            for (int i = 0; i < 301; i++)
                dust.AddParticle(new Vector3(i, 0, 0), Vector3.Zero);
            Assert.Equal(300, dust.Count);
            // The particle at x 0 gave way to the 301st, so the list now starts with the one at x
            // 1.
            Assert.InRange(dust.FirstPosition.X, 0.5f, 1.5f);
        }
    }
}
