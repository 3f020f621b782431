/*
 * Walking 2 from (10, 0, 10) towards a look-at point at (10, 0, 20) must move the camera to (10,
 * 0, 12).
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace dortadex.Tests
{
    public class CameraTests
    {
        [Fact]
        public void WalkGoesTowardsTheLookAtPoint()
        {
            Camera camera = new Camera();
            camera.updateViewMatrix(new Vector3(10, 0, 10), new Vector3(10, 0, 20), Vector3.UnitY);
            camera.walk(2);
            Assert.Equal(new Vector3(10, 0, 12), camera.getPosition());
        }
    }
}
