/*
 * Plays the demo level through the shared GameDriver, and each test starts afresh because the
 * constructor calls StartLevel. The tests check that riding to the finish wins, that losing all
 * energy brings defeat and retry restores it, that items and clowns act only on contact, and that
 * dust trails the board only on the ground. They also cover the debug keys and quitting. Private
 * game state is read and set by field name through GameDriver, so a renamed field breaks these
 * tests when they run, not when they compile.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace dortadex.Tests
{
    [Collection("game")]
    public class PlayTests
    {
        private readonly GameDriver game;

        public PlayTests(GameFixture fixture)
        {
            game = fixture.Game;
            game.StartLevel();
        }

        /// <summary>
        /// This is the finish point, and the ride must end within 30 units of it.
        /// </summary>
        private Vector3 finish = new Vector3(352, 55, 502);

        [Fact]
        public void RideFromSpawnToFinishLineWinsAndShowsTheVictoryScreen()
        {
            Vector3 spawn = game.Player.GetPosition();
            // Turn right from 115 degrees to face the finish, 16 / 7 degrees a 16 ms frame, then
            // ride.
            for (int i = 0; i < 30; i++)
                game.Frame(Keys.Right);
            // The loop allows at most 2000 frames, about 32 seconds of game time, and stops as
            // soon as the state leaves play.
            for (int i = 0; i < 2000 && game.State == GameDriver.STATE_GAME; i++)
            {
                game.Frame(Keys.Up);
                // The player's height must stay above 50 on every frame, which catches a fall
                // through the ground.
                Assert.True(game.Player.GetPosition().Y > 50, "fell through the ground at " + game.Player.GetPosition());
            }
            Assert.Equal(GameDriver.STATE_LEVEL_COMPLETE, game.State);
            Assert.True(Vector3.Distance(game.Player.GetPosition(), finish) < 30);

            InfoScreen screen = game.Get<InfoScreen>("victoryScreen");
            // The victory screen's private flag shows that it played its sound.
            Assert.True(GetSoundPlayed(screen));
            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_MAIN_MENU, game.State);
        }

        [Fact]
        public void LosingAllEnergyShowsDefeatAndRetryRestartsAtFullEnergy()
        {
            // Damage equal to the maximum empties the energy, and the next frame switches to the
            // defeat screen.
            game.Player.hurt(game.Player.getMaxHP());
            game.Frame();
            Assert.Equal(GameDriver.STATE_DEFEATED, game.State);
            Assert.True(GetSoundPlayed(game.Get<InfoScreen>("defeatScreen")));
            // Only the defeat screen's sound flag is set, and the victory screen's must stay
            // clear.
            Assert.False(GetSoundPlayed(game.Get<InfoScreen>("victoryScreen")));

            game.Press(Keys.Enter);
            Assert.Equal(GameDriver.STATE_GAME, game.State);
            Assert.Equal(game.Player.getMaxHP(), game.Player.getCurrentHP());
            // Retrying clears the defeat screen's flag again.
            Assert.False(GetSoundPlayed(game.Get<InfoScreen>("defeatScreen")));
        }

        [Fact]
        public void RidingIntoABananaPicksItUpOnce()
        {
            // The first score item in the entity list serves as the banana.
            Item banana = game.Entities.OfType<Item>().First(item => item.getItemType() == Item.ITEM_SCORE);
            int items = game.Entities.OfType<Item>().Count();
            int score = game.Player.getScore();

            // Three units short of it, facing it.
            Vector3 facing = new Vector3((float)Math.Sin(MathHelper.ToRadians(game.Player.GetRotation().Y)), 0, (float)Math.Cos(MathHelper.ToRadians(game.Player.GetRotation().Y)));
            // The player is set three units back along the facing direction, taken from the sine
            // and cosine of the Y rotation in degrees, and half a unit lower.
            game.Player.SetPosition(banana.GetPosition() - facing * 3 - new Vector3(0, 0.5f, 0));
            // Thirty frames of Up, about half a second, must carry the player onto the banana.
            for (int i = 0; i < 30; i++)
                game.Frame(Keys.Up);
            // The banana must be picked up exactly once, leaving one fewer item and a score raised
            // by its value alone.
            Assert.Equal(items - 1, game.Entities.OfType<Item>().Count());
            Assert.Equal(score + banana.getValue(), game.Player.getScore());
        }

        [Fact]
        public void RetryStartsWithOneDustSystem()
        {
            game.Player.hurt(game.Player.getMaxHP());
            game.Frame();
            game.Press(Keys.Enter);
            // After a retry, exactly one particle system may remain among the game components.
            Assert.Single(game.Components.OfType<ParticleSystem3D.ParticleSystem>());
        }

        [Fact]
        public void FramesReleaseWhatTheyDrawWith()
        {
            // One frame, then a full collection with finalizers, so the baseline counts only the
            // resources still in use.
            game.Frame();
            // Resources left over from earlier levels are finalized first.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            int resources = GraphicsResources();
            for (int i = 0; i < 5; i++)
                game.Frame();
            // Five more frames must not grow the device's resource list.
            Assert.True(GraphicsResources() <= resources);
            // The red flash draws through its own render target.
            game.Set("flashTimer", 1000);
            for (int i = 0; i < 5; i++)
                game.Frame();
            // The same limit holds while the flash is drawn.
            Assert.True(GraphicsResources() <= resources);
        }

        [Fact]
        public void ItemsAndClownsDoNothingFromADistance()
        {
            // With the player left where the level starts, thirty idle frames must pick up no
            // item, cost no energy and keep play going.
            int items = game.Entities.OfType<Item>().Count();
            for (int i = 0; i < 30; i++)
                game.Frame();
            Assert.Equal(items, game.Entities.OfType<Item>().Count());
            Assert.Equal(game.Player.getMaxHP(), game.Player.getCurrentHP());
            Assert.Equal(GameDriver.STATE_GAME, game.State);
        }

        [Fact]
        public void StandingAgainstAClownCostsEnergyEachFrame()
        {
            Enemy clown = game.Entities.OfType<Enemy>().First();
            // With speed zeroed, each frame on the clown's position must cost energy, and the
            // second frame must cost more than the first.
            game.Set("speed", 0f);
            game.Player.SetPosition(clown.GetPosition());
            game.Frame();
            float energy = game.Player.getCurrentHP();
            Assert.True(energy < game.Player.getMaxHP());
            game.Player.SetPosition(clown.GetPosition());
            game.Frame();
            Assert.True(game.Player.getCurrentHP() < energy);
        }

        [Fact]
        public void ClownsAnimateAfterAThrow()
        {
            Enemy clown = game.Entities.OfType<Enemy>().First();
            game.Frame();
            // Before a throw, bones 1 and 2 have equal skin transforms, and ten frames after
            // hasThrown they must differ.
            Matrix[] idle = clown.getAnimationPlayer().GetSkinTransforms();
            Assert.Equal(idle[1], idle[2]);
            clown.hasThrown();
            for (int i = 0; i < 10; i++)
                game.Frame();
            Matrix[] thrown = clown.getAnimationPlayer().GetSkinTransforms();
            Assert.NotEqual(thrown[1], thrown[2]);
        }

        [Fact]
        public void DustTrailsTheBoardButNotInTheAir()
        {
            // The dust system's private particle list is reached through two field lookups.
            System.Collections.IList particles = GameDriver.Field<System.Collections.IList>(game.Get<ParticleSystem3D.ParticleSystem>("particles"), "particles");
            int before = particles.Count;
            // One frame riding forward adds exactly one particle.
            game.Frame(Keys.Up);
            Assert.Equal(before + 1, particles.Count);

            // Space starts a jump, and a frame spent in the air must then add none.
            game.Frame(Keys.Space);
            Assert.True(game.Player.isJumping());
            int inAir = particles.Count;
            game.Frame();
            Assert.Equal(inAir, particles.Count);
        }

        [Fact]
        public void DebugKeysAddAClownAndInsertSavesTheLevel()
        {
            // A new temporary folder receives the saved level, and the finally block restores the
            // working directory and deletes the folder.
            string folder = Path.Combine(Path.GetTempPath(), "dortadex-save-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string start = Directory.GetCurrentDirectory();
            try
            {
                int clowns = game.Entities.OfType<Enemy>().Count();
                game.Frame(Keys.D1);
                Assert.Equal(clowns + 1, game.Entities.OfType<Enemy>().Count());

                // Insert writes level.txt into the current directory, so the directory is switched
                // to the temporary folder first.
                Directory.SetCurrentDirectory(folder);
                game.Frame(Keys.Insert);
                string[] lines = File.ReadAllLines("level.txt");
                // The saved file begins with a p line and holds one e line per clown and a single
                // g line.
                Assert.StartsWith("p,", lines[0]);
                Assert.Equal(clowns + 1, lines.Count(line => line.StartsWith("e,")));
                Assert.Equal(1, lines.Count(line => line.StartsWith("g,")));

                // The saved file loads back with the same clowns.
                game.ToMainMenu();
                game.Press(Keys.Enter);
                // Enter on the main menu loads level.txt from the current directory, which is
                // still the temporary folder.
                Assert.Equal(clowns + 1, game.Entities.OfType<Enemy>().Count());
            }
            finally
            {
                Directory.SetCurrentDirectory(start);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void F1Quits()
        {
            // F1 sets the exit flag, which is then cleared for the remaining tests.
            game.Frame(Keys.F1);
            Assert.True(game.ShouldExit);
            game.ShouldExit = false;
        }

        private int GraphicsResources()
        {
            // The count of the graphics device's private _resources collection is what the
            // resource test compares.
            return GameDriver.Field<System.Collections.ICollection>(game.GraphicsDevice, "_resources").Count;
        }

        private static bool GetSoundPlayed(InfoScreen screen)
        {
            return GameDriver.Field<bool>(screen, "soundPlayed");
        }
    }
}
