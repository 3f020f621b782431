/*
 * Tests OrientedBoundingBox.Intersects on cubes that are placed, turned and scaled by their
 * Transforms matrix. It covers overlapping and separated translations, turned slabs whose
 * world-aligned bounds overlap although the slabs do not, and a scaled box whose extents must
 * scale with it.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace dortadex.Tests
{
    public class OrientedBoundingBoxTests
    {
        private static OrientedBoundingBox Box(Matrix transforms)
        {
            // With corners at -1 and 1, the box is a cube two units wide centred on the origin.
            OrientedBoundingBox box = new OrientedBoundingBox(new Vector3(-1), new Vector3(1));
            box.Transforms = transforms;
            return box;
        }

        [Fact]
        public void OverlappingBoxesIntersect()
        {
            // Moved 1.5 along x, the second cube spans 0.5 to 2.5, so it overlaps the first by
            // half a unit.
            Assert.True(Box(Matrix.Identity).Intersects(Box(Matrix.CreateTranslation(1.5f, 0.5f, 0))));
        }

        [Fact]
        public void BoxesApartDoNotIntersect()
        {
            // At 2.5 the second cube spans 1.5 to 3.5, which leaves a half-unit gap.
            Assert.False(Box(Matrix.Identity).Intersects(Box(Matrix.CreateTranslation(2.5f, 0, 0))));
        }

        [Fact]
        public void RotatedBoxesWhoseWorldBoundsOverlapDoNotIntersect()
        {
            // Two thin diagonal slabs side by side: their world-aligned bounds overlap widely.
            Matrix slab = Matrix.CreateScale(3, 0.2f, 1) * Matrix.CreateRotationZ(MathHelper.PiOver4);
            OrientedBoundingBox a = Box(slab);
            // Each slab is 0.4 thick across its long axis, and this offset lies along that thin
            // direction with a length of about 0.85, so the slabs are apart.
            OrientedBoundingBox b = Box(slab * Matrix.CreateTranslation(-0.6f, 0.6f, 0));
            Assert.False(a.Intersects(b));
            // An offset of (-0.2, 0.2) is about 0.28 long, which is under the 0.4 thickness, so
            // the slabs overlap.
            Assert.True(a.Intersects(Box(slab * Matrix.CreateTranslation(-0.2f, 0.2f, 0))));
        }

        [Fact]
        public void ScaledBoxesUseTheirScaledExtents()
        {
            // The player's model is 40 units tall at scale 0.05: 2 units in the world.
            OrientedBoundingBox player = new OrientedBoundingBox(Vector3.Zero, new Vector3(10, 40, 10));
            player.Transforms = Matrix.CreateScale(0.05f);
            // The player spans 0 to 2 in y after scaling. The 0.2 wide box reaches 1.8 to 2.0 at y
            // 1.9 and touches it, while at y 2.2 it spans 2.1 to 2.3 and misses.
            Assert.True(player.Intersects(Box(Matrix.CreateScale(0.1f) * Matrix.CreateTranslation(0.25f, 1.9f, 0.25f))));
            Assert.False(player.Intersects(Box(Matrix.CreateScale(0.1f) * Matrix.CreateTranslation(0.25f, 2.2f, 0.25f))));
        }
    }
}
