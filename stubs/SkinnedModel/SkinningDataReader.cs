// Stand-in for the SkinnedModel library's content reader, written from the game's calls: reads
// a model's SkinningData Tag from its content file.
//
// Layout: clip count, then each clip's name, duration in ticks, keyframe count and keyframes
// (bone, ticks, matrix); bone count, then each bone's bind pose, inverse bind pose, parent
// index and name.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = new TimeSpan(input.ReadInt64());
                List<Keyframe> keyframes = new List<Keyframe>();
                int keyframeCount = input.ReadInt32();
                for (int j = 0; j < keyframeCount; j++)
                    keyframes.Add(new Keyframe(input.ReadInt32(), new TimeSpan(input.ReadInt64()), input.ReadMatrix()));
                clips.Add(name, new AnimationClip(duration, keyframes));
            }

            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> hierarchy = new List<int>();
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            int boneCount = input.ReadInt32();
            for (int i = 0; i < boneCount; i++)
            {
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
                hierarchy.Add(input.ReadInt32());
                boneIndices.Add(input.ReadString(), i);
            }
            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy, boneIndices);
        }
    }
}
