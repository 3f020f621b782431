using System;
using Microsoft.Xna.Framework;

namespace dortadex
{
    class XNAUtils
    {
        /// <summary>
        /// Moves the centre by the matrix and grows the radius by its largest axis scale, so the
        /// sphere still holds everything it held before the transform.
        /// </summary>
        public static BoundingSphere TransformBoundingSphere(BoundingSphere sphere, Matrix transform)
        {
            Matrix3 axes = new Matrix3(transform);
            float maxScale = Math.Max(axes.Row(0).Length(), Math.Max(axes.Row(1).Length(), axes.Row(2).Length()));
            return new BoundingSphere(Vector3.Transform(sphere.Center, transform), sphere.Radius * maxScale);
        }
    }
}
