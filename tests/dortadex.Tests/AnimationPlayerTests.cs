using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

namespace dortadex.Tests
{
    public class AnimationPlayerTests
    {
        private static readonly Matrix elbow = Matrix.CreateTranslation(0, 2, 0);

        /// <summary>
        /// Two bones, the second two units above the first, bent by the clip at 1 s and 2 s.
        /// </summary>
        private static AnimationPlayer Player(out AnimationClip clip)
        {
            List<Keyframe> keyframes = new List<Keyframe>
            {
                new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
                new Keyframe(1, TimeSpan.Zero, elbow),
                new Keyframe(1, TimeSpan.FromSeconds(1), Matrix.CreateRotationZ(1) * elbow),
                new Keyframe(1, TimeSpan.FromSeconds(2), Matrix.CreateRotationZ(2) * elbow),
            };
            clip = new AnimationClip(TimeSpan.FromSeconds(3), keyframes);
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip> { { "bend", clip } };
            SkinningData data = new SkinningData(clips, new List<Matrix> { Matrix.Identity, elbow }, new List<Matrix> { Matrix.Identity, Matrix.Invert(elbow) }, new List<int> { -1, 0 }, new Dictionary<string, int> { { "root", 0 }, { "arm", 1 } });
            AnimationPlayer player = new AnimationPlayer(data);
            player.StartClip(clip);
            return player;
        }

        [Fact]
        public void SkinTransformBetweenKeyframesFollowsTheLastKeyframe()
        {
            AnimationClip clip;
            AnimationPlayer player = Player(out clip);
            Matrix root = Matrix.CreateTranslation(10, 0, 0);
            player.Update(TimeSpan.FromSeconds(1.5), false, root);

            Matrix world = Matrix.CreateRotationZ(1) * elbow * root;
            Assert.Equal(world, player.GetWorldTransforms()[1]);
            Assert.Equal(Matrix.Invert(elbow) * world, player.GetSkinTransforms()[1]);
            // A vertex at the elbow stays at the elbow, moved by the root.
            Vector3 atElbow = Vector3.Transform(new Vector3(0, 2, 0), player.GetSkinTransforms()[1]);
            Assert.Equal(2f, atElbow.Y, 3);
            Assert.Equal(10f, atElbow.X, 3);
        }

        [Fact]
        public void RelativeTimeLoopsAndGoingBackReplaysFromTheStart()
        {
            AnimationClip clip;
            AnimationPlayer player = Player(out clip);
            player.Update(TimeSpan.FromSeconds(2.5), true, Matrix.Identity);
            Assert.Equal(Matrix.CreateRotationZ(2) * elbow, player.GetBoneTransforms()[1]);
            player.Update(TimeSpan.FromSeconds(1), true, Matrix.Identity);
            Assert.Equal(elbow, player.GetBoneTransforms()[1]);
            player.Update(TimeSpan.FromSeconds(1.2), false, Matrix.Identity);
            Assert.Equal(Matrix.CreateRotationZ(1) * elbow, player.GetBoneTransforms()[1]);
        }
    }
}
