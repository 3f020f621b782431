/*
 * Loads every asset the tests list through the shared game's content manager and checks that each
 * one is usable. Fonts must measure text, sounds must have a length, models must have meshes, and
 * effect parameters must accept values of the kind the game sets on them. The last test probes the
 * level's collision entity, read from the running game by field name, with boxes around the spawn
 * point and at the finish.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Xunit;

namespace dortadex.Tests
{
    [Collection("game")]
    public class ContentTests
    {
        private readonly GameDriver game;

        public ContentTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void EveryAssetTheCodeNamesLoads()
        {
            foreach (string name in new[] { "box", "grass", "white", "UI/background1", "UI/background2", "UI/banana", "smoke" })
                Assert.NotNull(game.Content.Load<Texture2D>(name));
            Assert.NotNull(game.Content.Load<TextureCube>("Skyboxes/Sunset"));
            // A width above zero shows the font has glyphs for the sample text's letters, digits
            // and point.
            foreach (string name in new[] { "UI/ourFont", "UI/titleFont", "UI/countDownFont" })
                Assert.True(game.Content.Load<SpriteFont>(name).MeasureString("Energy 0.00").X > 0);
            foreach (string name in new[] { "cheer", "gameover", "swoosh", "player_die", "jumps", "player_hit", "pickup" })
                Assert.True(game.Content.Load<SoundEffect>("Sounds/" + name).Duration.TotalMilliseconds > 0);
            foreach (string name in new[] { "monkey", "clown2", "Banana", "Ball", "Confetti", "skateboard", "temple", "gate", "Skyboxes/cube", "landscape", "landscapecollision", "clown_animated" })
                Assert.NotEmpty(game.Content.Load<Model>(name).Meshes);
            // The skyglobe model is expected to load with no meshes at all, unlike every other
            // model listed.
            Assert.Empty(game.Content.Load<Model>("Skyboxes/skyglobe").Meshes);
            Assert.IsType<SkinningData>(game.Content.Load<Model>("clown_animated").Tag);
        }

        [Fact]
        public void EveryEffectHasTheParametersTheCodeSets()
        {
            Assert.NotNull(game.Content.Load<Effect>("Texture_Effect").Parameters["World"]);
            // A missing parameter makes the indexer return null, so SetValue throws and fails the
            // test without an assertion.
            game.Content.Load<Effect>("PostProcessing").Parameters["fTimer"].SetValue(0.5f);

            EffectParameterCollection sky = game.Content.Load<Effect>("Skyboxes/Skybox").Parameters;
            sky["World"].SetValue(Matrix.Identity);
            sky["View"].SetValue(Matrix.Identity);
            sky["Projection"].SetValue(Matrix.Identity);
            sky["SkyBoxTexture"].SetValue(game.Content.Load<TextureCube>("Skyboxes/Sunset"));
            sky["CameraPosition"].SetValue(Vector3.One);

            Model clown = game.Content.Load<Model>("clown_animated");
            EffectParameterCollection skinned = clown.Meshes[0].Effects[0].Parameters;
            // The array holds one matrix per bone, counted from the bind pose list that
            // SkinningDataReader fills from the model's content file.
            skinned["Bones"].SetValue(new Matrix[((SkinningData)clown.Tag).BindPose.Count]);
            skinned["View"].SetValue(Matrix.Identity);
            skinned["Projection"].SetValue(Matrix.Identity);
            skinned["Alpha"].SetValue(1f);
            skinned["Material"].SetValue(Vector3.One);
        }

        [Fact]
        public void LevelGroundCollidesUnderSpawnAndFinishLine()
        {
            WorldEntity level = game.Get<WorldEntity>("levelCollision");
            Vector3 spawn = game.Get<Vector3>("playerSpawn");
            // A 0.6 wide box reaching from one unit below the spawn point up to it must meet the
            // ground triangles.
            Assert.True(level.checkTriangleCollision(new BoundingBox(spawn - new Vector3(0.3f, 1, 0.3f), spawn + new Vector3(0.3f, 0, 0.3f))));
            // The same footprint lifted to between one and three units above spawn must meet
            // nothing.
            Assert.False(level.checkTriangleCollision(new BoundingBox(spawn + new Vector3(-0.3f, 1, -0.3f), spawn + new Vector3(0.3f, 3, 0.3f))));
            // This box spans x 350 to 354, y 40 to 70 and z 495 to 505, around the point (352, 55,
            // 502) that PlayTests uses as the finish, and it must hit the level there.
            Assert.True(level.checkTriangleCollision(new BoundingBox(new Vector3(350, 40, 495), new Vector3(354, 70, 505))));
        }
    }
}
