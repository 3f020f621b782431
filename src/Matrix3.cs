/*
 * Holds a 3x3 float matrix in a row-major array. It is filled from the upper-left block of an XNA
 * Matrix or copied from another Matrix3, and read by element, row or column. Because it is a
 * struct with an array field, plain assignment gives copies that share one array; the copy
 * constructor makes a separate one.
 */
using System;
using Microsoft.Xna.Framework;

namespace dortadex
{
    public struct Matrix3
    {
        private float[,] Elements;

        /// <summary>
        /// The argument is not read, and the result is an all-zero matrix; a default Matrix3 has no
        /// array at all.
        /// </summary>
        public Matrix3(float f)
        {
            this.Elements = new float[3, 3];
        }

        /// <summary>
        /// Takes M11 through M33 only, dropping the fourth row and column.
        /// </summary>
        public Matrix3(Matrix m)
        {
            this.Elements = new float[3, 3];
            this.Elements[0, 0] = m.M11;
            this.Elements[0, 1] = m.M12;
            this.Elements[0, 2] = m.M13;
            this.Elements[1, 0] = m.M21;
            this.Elements[1, 1] = m.M22;
            this.Elements[1, 2] = m.M23;
            this.Elements[2, 0] = m.M31;
            this.Elements[2, 1] = m.M32;
            this.Elements[2, 2] = m.M33;
        }

        public Matrix3(Matrix3 m)
        {
            this.Elements = new float[3, 3];
            this.Elements[0, 0] = m[0, 0];
            this.Elements[0, 1] = m[0, 1];
            this.Elements[0, 2] = m[0, 2];
            this.Elements[1, 0] = m[1, 0];
            this.Elements[1, 1] = m[1, 1];
            this.Elements[1, 2] = m[1, 2];
            this.Elements[2, 0] = m[2, 0];
            this.Elements[2, 1] = m[2, 1];
            this.Elements[2, 2] = m[2, 2];
        }

        public float this[int row, int column]
        {
            get
            {
                // Only the upper bound is tested here; a negative index still throws
                // IndexOutOfRangeException from the array itself.
                if (row > 2 || column > 2)
                {
                    throw new IndexOutOfRangeException();
                }
                return this.Elements[row, column];
            }
            set
            {
                if (row > 2 || column > 2)
                {
                    throw new IndexOutOfRangeException();
                }
                this.Elements[row, column] = value;
            }
        }

        /// <summary>
        /// No bounds check here; an index outside 0..2 throws from the array.
        /// </summary>
        public Vector3 Row(int row)
        {
            return new Vector3(this.Elements[row, 0], this.Elements[row, 1], this.Elements[row, 2]);
        }

        public Vector3 Column(int column)
        {
            return new Vector3(this.Elements[0, column], this.Elements[1, column], this.Elements[2, column]);
        }
    }
}
