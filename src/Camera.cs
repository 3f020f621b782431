/*
 * Keeps a first-person camera's position, look-at point, up and right vectors, and builds view and
 * projection matrices from them with XNA's CreateLookAt and CreatePerspectiveFieldOfView. Each
 * frame upDate reads the keyboard: W/S move along the facing direction through walk, and D/A slide
 * along the stored right vector through strafe. Movement changes only _pos, so the cached view
 * matrix is rebuilt only when updateViewMatrix is called or replaced through setViewMatrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace dortadex
{
    public class Camera
    {
        private Vector3 _pos;
        private Vector3 _right;
        private Vector3 _up;
        private Vector3 _look;

        /// <summary>
        /// Base speed used by upDate, which doubles it and scales by timeDelta: with 1 and a
        /// timeDelta of 0.016, each held key passes 0.032 to walk or strafe.
        /// </summary>
        private double moveStep;

        private float _fov;
        private float _aspRatio;
        private float _nearPlane;
        private float _farPlane;

        private Matrix view;
        private Matrix projection;

        //Constructor
        public Camera()
        {
            // All vectors start at zero, so _look and _right must be set before walk or strafe
            // give a usable direction.
            _pos = new Vector3();
            _right = new Vector3();
            _up = new Vector3();
            _look = new Vector3();

            moveStep = 1;
        }

        //Getters & Setters
        public Vector3 getPosition()
        {
            return _pos;
        }
        public void setPosition(Vector3 pos)
        {
            _pos = pos;
        }

        public Vector3 getLook()
        {
            return _look;
        }
        public void setLook(Vector3 look)
        {
            _look = look;
        }

        public Vector3 getRight()
        {
            return _right;
        }
        public void setRight(Vector3 right)
        {
            _right = right;
        }

        public Vector3 getUp()
        {
            return _up;
        }
        public void setUp(Vector3 up)
        {
            _up = up;
        }

        /// <summary>
        /// newLookAt is a target point, not a direction, as CreateLookAt expects, and walk reads
        /// _look the same way.
        /// </summary>
        public Matrix updateViewMatrix(Vector3 newPosition, Vector3 newLookAt, Vector3 newUp)
        {
            _pos = newPosition;
            _look = newLookAt;
            _up = newUp;

            view = Matrix.CreateLookAt(_pos, _look, _up);

            return view;
        }

        /// <summary>
        /// Replaces view without touching _pos, _look or _up, so the stored vectors can stop
        /// matching the matrix.
        /// </summary>
        public void setViewMatrix(Matrix newView)
        {
            view = newView;
        }

        public Matrix getViewMatrix()
        {
            return view;
        }

        /// <summary>
        /// fov is in radians. XNA throws ArgumentOutOfRangeException unless fov is in (0, π),
        /// nearPlane is positive and nearPlane is less than farPlane.
        /// </summary>
        public Matrix updateProjectionMatrix(float fov, float aspRatio, float nearPlane, float farPlane)
        {
            _fov = fov;
            _aspRatio = aspRatio;
            _nearPlane = nearPlane;
            _farPlane = farPlane;

            projection = Matrix.CreatePerspectiveFieldOfView(_fov, _aspRatio, _nearPlane, _farPlane);

            return projection;
        }

        public void setProjectionMatrix(Matrix newProj)
        {
            projection = newProj;
        }

        public Matrix getProjectionMatrix()
        {
            return projection;
        }

        public void walk(double units)
        {
            // _look is the target point, so the facing is the unit direction towards it. Movement
            // uses only its XZ part, so height never changes. The distance is units times that
            // part's length, since it is not normalized again.
            Vector3 facing = Vector3.Normalize(_look - _pos);
            _pos += new Vector3(facing.X, 0, facing.Z) * (float)units;
        }

        public void strafe(double units)
        {
            // _right is not normalized, so the distance is units times its XZ length. A negative
            // units value moves the other way, and height never changes.
            _pos += new Vector3(_right.X, 0, _right.Z) * (float)units;
        }

        public bool upDate(float timeDelta)
        {
            // Keys are checked independently, so W and S held together cancel out in position but
            // still return true.
            bool update = false;

            KeyboardState kbdState = Keyboard.GetState();

            if (kbdState.IsKeyDown(Keys.W))
            {
                update = true;
                walk(2 * moveStep * timeDelta);
            }
            if (kbdState.IsKeyDown(Keys.S))
            {
                update = true;
                walk(2 * -moveStep * timeDelta);
            }

            if (kbdState.IsKeyDown(Keys.D))
            {
                update = true;
                strafe(2 * moveStep * timeDelta);
            }
            if (kbdState.IsKeyDown(Keys.A))
            {
                update = true;
                strafe(2 * -moveStep * timeDelta);
            }

            return update;
        }
    }
}
