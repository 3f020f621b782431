using System;
using Microsoft.Xna.Framework;

namespace dortadex
{
    /// <summary>
    /// A box given in its own space by Min and Max and placed in the world by Transforms, which
    /// may rotate and scale it.
    /// </summary>
    class OrientedBoundingBox
    {
        private Vector3 min;
        private Vector3 max;
        private Matrix transforms = Matrix.Identity;

        public OrientedBoundingBox(Vector3 min, Vector3 max)
        {
            this.min = min;
            this.max = max;
        }

        public Vector3 Min
        {
            get { return min; }
        }

        public Vector3 Max
        {
            get { return max; }
        }

        public Matrix Transforms
        {
            get { return transforms; }
            set { transforms = value; }
        }

        /// <summary>
        /// Separating axis test on the fifteen axes: each box's three axes and their nine cross
        /// products. The axes keep the matrix's scale, so the half sizes stay in box space.
        /// </summary>
        public bool Intersects(OrientedBoundingBox other)
        {
            Matrix3 axesA = new Matrix3(transforms);
            Matrix3 axesB = new Matrix3(other.transforms);
            Vector3 halfA = (max - min) / 2;
            Vector3 halfB = (other.max - other.min) / 2;
            Vector3 centreA = Vector3.Transform((max + min) / 2, transforms);
            Vector3 centreB = Vector3.Transform((other.max + other.min) / 2, other.transforms);
            Vector3 between = centreB - centreA;

            for (int i = 0; i < 3; i++)
            {
                if (separates(axesA.Row(i), between, axesA, halfA, axesB, halfB))
                    return false;
                if (separates(axesB.Row(i), between, axesA, halfA, axesB, halfB))
                    return false;
                for (int j = 0; j < 3; j++)
                {
                    Vector3 axis = Vector3.Cross(axesA.Row(i), axesB.Row(j));
                    // Parallel edges give no axis of their own; the face axes cover that case.
                    if (axis.LengthSquared() < 1e-10f)
                        continue;
                    if (separates(axis, between, axesA, halfA, axesB, halfB))
                        return false;
                }
            }
            return true;
        }

        private static bool separates(Vector3 axis, Vector3 between, Matrix3 axesA, Vector3 halfA, Matrix3 axesB, Vector3 halfB)
        {
            float radiusA = halfA.X * Math.Abs(Vector3.Dot(axesA.Row(0), axis)) + halfA.Y * Math.Abs(Vector3.Dot(axesA.Row(1), axis)) + halfA.Z * Math.Abs(Vector3.Dot(axesA.Row(2), axis));
            float radiusB = halfB.X * Math.Abs(Vector3.Dot(axesB.Row(0), axis)) + halfB.Y * Math.Abs(Vector3.Dot(axesB.Row(1), axis)) + halfB.Z * Math.Abs(Vector3.Dot(axesB.Row(2), axis));
            return Math.Abs(Vector3.Dot(between, axis)) > radiusA + radiusB;
        }
    }
}
