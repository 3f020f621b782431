// Stand-in for the SkinnedModel library's SkinningData, written from the game's calls: the
// skeleton and clips that a skinned model carries in its Tag.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy, Dictionary<string, int> boneIndices)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            BoneIndices = boneIndices;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Each bone's transform relative to its parent, at rest.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Each bone's model-space rest transform, inverted.
        /// </summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Each bone's parent index; -1 for the root. A parent comes before its children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }

        public Dictionary<string, int> BoneIndices { get; private set; }
    }
}
