using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace dortadex.Tests
{
    [Collection("game")]
    public class CollisionTests
    {
        private readonly GameDriver game;

        public CollisionTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void TriangleMeetsOnlyTheBoxesItsPlaneCuts()
        {
            Vector3[] triangle = { new Vector3(3, 0, 0), new Vector3(0, 3, 0), new Vector3(0, 0, 3) };
            WorldEntity entity = new WorldEntity();
            // Within the triangle's bounds but wholly below its plane, x + y + z = 3.
            Assert.Equal(0, entity.triBoxOverlap(new Vector3(0.4f), new Vector3(0.5f), triangle));
            // Cut by the plane, with its centre beyond it.
            Assert.Equal(1, entity.triBoxOverlap(new Vector3(1.4f), new Vector3(0.5f), triangle));
        }

        [Fact]
        public void TrianglesCollideInEveryCellTheyCross()
        {
            // The temple is a 20 by 16 by 20 box: its roof is two triangles over all 400 cells.
            Assert.True(Temple(0).checkTriangleCollision(Around(new Vector3(0.5f, 16, 0.5f))));
            // Turned 45 degrees, an edge stands beyond the unturned box.
            Assert.True(Temple(45).checkTriangleCollision(Around(new Vector3(14.1f, 8, 0))));
        }

        private WorldEntity Temple(float turn)
        {
            WorldEntity temple = new WorldEntity(game.Content.Load<Model>("temple"), null);
            temple.scale(2, 2, 2);
            temple.rotate(0, turn, 0);
            temple.initTriangles();
            return temple;
        }

        private static BoundingBox Around(Vector3 centre)
        {
            return new BoundingBox(centre - new Vector3(0.25f), centre + new Vector3(0.25f));
        }
    }
}
