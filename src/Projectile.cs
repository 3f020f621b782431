/*
 * Moves a world entity in a straight line toward a target, at a fixed step per update, until it
 * hits a given point or covers its range. initialize computes the step vector, optionally
 * scattering the target at random first. update applies one step, tests for a collision and
 * deactivates the projectile. setTarget re-aims from the current position but keeps the distance
 * already travelled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace dortadex
{
    class Projectile : WorldEntity, ICloneable
    {
        private Vector3 moveDistance;
        private Vector3 distanceTravelled;
        private Vector3 target;
        private bool active;
        private float range;
        private float speed;
        /// <summary>
        /// Each projectile creates its own generator, and clones share it.
        /// </summary>
        Random rand = new Random();
        int random;

        public Projectile()
            : base()
        {
        }

        public Projectile(Model newModel, Vector3 startPos, Vector3 target, float speed, int random, float range, Effect effect)
            : base()
        {
            this.initWorldEntity(newModel, effect);
            this.initialize(startPos, target, speed, random, range);
        }

        public object Clone()
        {
            // MemberwiseClone copies the value fields and shares reference fields such as the
            // generator and model.
            return this.MemberwiseClone();
        }

        public Projectile getClone()
        {
            return (Projectile)this.Clone();
        }

        private Vector3 accuracy(Vector3 target, int r)
        {
            // Each axis shifts by the difference of two draws from 0..r-1, so with r=3 the offset
            // lies in -2..2 and is most often 0.
            target.X += (rand.Next(r) - rand.Next(r));
            target.Y += (rand.Next(r) - rand.Next(r));
            target.Z += (rand.Next(r) - rand.Next(r));
            return target;
        }

        private void initialize(Vector3 startPos, Vector3 newTarget, float speed, int random, float range)
        {
            this.active = true;
            this.range = range;
            this.speed = speed;
            this.random = random;
            this.SetPosition(startPos);
            this.target = newTarget;
            if (random != 0)
            {
                this.target = this.accuracy(this.target, random);
            }
            // The step is the unit direction to the target scaled by speed, so speed is the
            // distance covered per update.
            this.moveDistance = new Vector3(this.target.X - startPos.X, this.target.Y - startPos.Y, this.target.Z - startPos.Z);
            this.moveDistance.Normalize();
            this.moveDistance = this.moveDistance * this.speed;
        }

        /// <summary>
        /// Returns true only on the update that hits. Example: speed 2 and range 10 reach 10 on the
        /// fifth update, which deactivates the projectile; later calls return false without moving
        /// it.
        /// </summary>
        public bool update(Vector3 playerPos)
        {
            if (!isActive())
            {
                return false;
            }
            this.translate(this.moveDistance);
            // initialize never resets distanceTravelled, so distance covered before re-aiming
            // still counts toward the range.
            this.distanceTravelled += this.moveDistance;
            bool retval = this.getCollision(playerPos);
            // The squared length is compared with range squared, which avoids a square root.
            float distance = (float)(Math.Pow(this.distanceTravelled.X, 2) + Math.Pow(this.distanceTravelled.Y, 2) + Math.Pow(this.distanceTravelled.Z, 2));
            if ((distance >= this.range * this.range) || retval)
            {
                this.deactivate();
            }
            if (retval)
            {
                return true;
            }
            return false;
        }

        public bool getCollision(Vector3 pos)
        {
            float distance = (float)(Math.Pow(pos.X - this.GetPosition().X, 2) + Math.Pow(pos.Y - this.GetPosition().Y, 2) + Math.Pow(pos.Z - this.GetPosition().Z, 2));
            // With d the squared distance, d*d < d holds only for 0 < d < 1, so a hit needs the
            // point within one unit but not exactly on it.
            if ((distance * distance) < (1.0f * distance))
            {
                return true;
            }
            return false;
        }

        public void draw(Matrix view, Matrix projection, TimeSpan time)
        {
            this.DrawModel(view, projection, time);
        }

        public bool isActive()
        {
            return this.active;
        }

        public void deactivate()
        {
            this.active = false;
        }

        /// <summary>
        /// Re-aims from the current position with the stored speed, spread and range; when spread
        /// is nonzero, the new target is scattered again.
        /// </summary>
        public void setTarget(Vector3 newTarget)
        {
            this.target = newTarget;
            this.initialize(this.GetPosition(), this.target, this.speed, this.random, this.range);
        }
    }
}
