using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace dortadex
{
    /// <summary>
    /// One class serves three effects. debriType picks the update path and stays -1 until a load
    /// method runs, so update does nothing before that.
    /// </summary>
    class Debris
    {
        public const int DEBRI_DEBRI = 0;
        public const int DEBRI_CONFETTI = 1;
        public const int DEBRI_ITEMPICKUP = 2;

        protected int debriType = -1;

        protected List<WorldEntity> bits = new List<WorldEntity>();
        private float s = 40;
        private float startX = 21; // start location for debris behind the player
        private float startZ = 21; // start location for debris behind the player
        private float moveX, moveZ;

        private bool[] stoppedDebris;
        private int counter;

        private Random rand = new Random();

        private Vector3 PositionConfetti;
        private float groundY;
        private int radius;

        private Vector3 currentPos;
        private Vector3 lastPos;

        protected bool stop;

        public int getDebriType()
        {
            return debriType;
        }

        /// <summary>
        /// get the position of the effect
        /// </summary>
        /// <returns>position</returns>
        public Vector3 getPos()
        {
            return PositionConfetti;
        }

        /// <summary>
        /// check if the effect has stopped
        /// </summary>
        /// <returns>true once the pick up effect has finished</returns>
        public bool hasStopped()
        {
            return stop;
        }

        /// <summary>
        /// update the debri by its type
        /// </summary>
        /// <param name="playerPos">position of the player</param>
        public void update(Vector3 playerPos)
        {

            switch (debriType)
            {
                case DEBRI_DEBRI:
                    debrisUpdate(playerPos);
                    break;

                case DEBRI_CONFETTI:
                    confettiUpdate();
                    break;

                // Only PickUpEffect sets this type, so the cast holds; a plain Debris never takes
                // this branch.
                case DEBRI_ITEMPICKUP:
                    ((PickUpEffect)this).updatePickUpEffect();
                    break;

            }

        }

        /// <summary>
        /// load the debris
        /// </summary>
        /// <param name="model">model of the boxes</param>
        /// <param name="playerPos">position of the player</param>
        public void loadDebris(Model model, Vector3 playerPos, Effect effect)
        {
            debriType = DEBRI_DEBRI;

            // set the boxes in the correct to be behind the cart
            for (int j = 0; j < 6; j++)
            {
                // 6 columns by 2 layers by 6 rows gives 72 boxes.
                for (int i = 0; i < 2; i++)
                {
                    for (int k = 0; k < 6; k++)
                    {
                        bits.Add(new WorldEntity(model, effect));
                        bits[bits.Count - 1].scale(0.06f, 0.06f, 0.06f);
                        // Boxes sit 7 apart on X and Z and 2 apart on Y. X runs from player X + 21
                        // down to player X - 14, and the layers are at Y + 5.2 and Y + 3.2.
                        bits[bits.Count - 1].translate(playerPos.X + startX - 7 * j, playerPos.Y + 5.2f - 2 * i, playerPos.Z + startZ - 7 * k);
                        bits[bits.Count - 1].setDiffuse(new Vector3(0.7f, 0.7f, 0.0f));
                    }
                }
            }

            // randomize the boxes position and rotation
            for (int i = 0; i < 25; i++)
            {
                for (int j = 0; j < bits.Count; j++)
                {

                    // Each offset is -3 to 3 over 40, at most 0.075 per pass, so 25 passes shift a
                    // box by at most 1.875 on each axis.
                    bits[j].translate((rand.Next(4) - rand.Next(4)) / s, (rand.Next(4) - rand.Next(4)) / s, (rand.Next(4) - rand.Next(4)) / s);
                    bits[j].rotate(rand.Next(16), rand.Next(16), rand.Next(16));
                }
            }
            // Both start at the player so the first update sees a zero delta and the boxes do not
            // jump.
            currentPos = playerPos;
            lastPos = playerPos;

        }

        /// <summary>
        /// update of the boxes
        /// </summary>
        /// <param name="playerPos">position of the player</param>
        public void debrisUpdate(Vector3 playerPos)
        {

            currentPos = playerPos;
            // Delta is the player's movement since the previous update; every box is moved by it
            // so the field rides along with the cart.
            Vector3 delta = currentPos - lastPos;
            // update the position of the boxes while the cart is moving
            for (int i = 0; i < bits.Count; i++)
            {

                // moving the boxes to the start place to make them endeless
                if (bits[i].GetPosition().X > playerPos.X + startX)
                {

                    // Boxes drift +X by 0 to 0.15 each update because rand.Next(1) is always 0.
                    // One that passes the front edge is sent back to player X - 21, keeping Y and
                    // Z, so the field loops without adding boxes.
                    bits[i].SetPosition(playerPos.X - startX, bits[i].GetPosition().Y, bits[i].GetPosition().Z);

                }

                // to move the boxes with the cart
                bits[i].translate(delta.X, delta.Y, delta.Z);

                // to move all the boxes forward
                bits[i].translate((rand.Next(7) - rand.Next(1)) / s, (rand.Next(4) - rand.Next(4)) / s, (rand.Next(4) - rand.Next(4)) / s);
                bits[i].rotate(rand.Next(7), rand.Next(7), rand.Next(7));
            }


            // This must run after the loop so the next delta covers only one update.
            lastPos = currentPos;


        }

        // x and z are the moving speed of the cart
        public void moveUpdate(float moveX, float moveZ)
        {

            this.moveX = moveX;
            this.moveZ = moveZ;

        }

        // this is a function to check the FPS of the game
        private float deltaFPSTime = 0.0f;
        public void FPS(float deltaTime)
        {
            // This uses only the current frame's time, so the printed value is not averaged. A
            // zero time gives float Infinity, not an exception.
            float framesPerSecond = 1 / deltaTime;

            deltaFPSTime += deltaTime;

            if (deltaFPSTime > 1f)
            {
                Console.WriteLine("fps " + framesPerSecond);
                // Subtracting keeps the leftover so prints stay about one second apart.
                deltaFPSTime -= 1f;
            }
        }

        /// <summary>
        /// load the confetti effect when reaching to the end flag
        /// </summary>
        /// <param name="model">model of the confetti</param>
        /// <param name="PositionConfetti">start place for the effect</param>
        /// <param name="radius">size of the effect</param>
        public void loadConfetti(Model model, Vector3 PositionConfetti, int radius, Effect effect)
        {
            debriType = DEBRI_CONFETTI;

            // Ground is taken before the start height is raised, so pieces begin 15 above the
            // level where they stop.
            groundY = PositionConfetti.Y;

            PositionConfetti.Y += 15;

            this.radius = radius;

            // load all the confettis
            for (int i = 0; i < 45 * radius; i++)
            {
                // There are 45 pieces per unit of radius, e.g. radius 2 gives 90. A radius of 0 or
                // less gives none.
                bits.Add(new WorldEntity(model, effect));
                bits[bits.Count - 1].scale(0.14f, 0.14f, 0.14f);
                // X and Z offsets run from -(radius - 1) to radius - 1, and Y adds 0 to 9.
                bits[bits.Count - 1].SetPosition(PositionConfetti.X + (rand.Next(radius) - rand.Next(radius)), PositionConfetti.Y + rand.Next(10), PositionConfetti.Z + (rand.Next(radius) - rand.Next(radius)));

                // Each channel is 0 or 1, giving one of eight flat colours, black included.
                bits[bits.Count - 1].setDiffuse(new Vector3(rand.Next(2), rand.Next(2), rand.Next(2)));
            }

            // set the effect in place
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < bits.Count; j++)
                {
                    // rand.Next(1) is always 0, so a reset piece returns exactly to the raised
                    // centre.
                    if (bits[j].GetPosition().Y < -4)
                        bits[j].SetPosition(PositionConfetti.X + (rand.Next(1) - rand.Next(1)), PositionConfetti.Y, PositionConfetti.Z + (rand.Next(1) - rand.Next(1)));

                    // The Y step is 0 minus 0 to 49, over 40, so pieces only fall during these 10
                    // warm-up passes, up to 1.225 each. X and Z spread by up to the same amount.
                    bits[j].translate((rand.Next(50) - rand.Next(50)) / s, (rand.Next(1) - rand.Next(50)) / s, (rand.Next(50) - rand.Next(50)) / s);
                    bits[j].rotate(rand.Next(30), rand.Next(30), rand.Next(30));
                }
            }

            // This stores the raised position, so getPos and later resets use the point 15 above
            // the ground.
            this.PositionConfetti = PositionConfetti;

            // The array is sized after all pieces are added so its indices match bits.
            stoppedDebris = new bool[bits.Count];
        }

        /// <summary>
        /// confetti effect update
        /// </summary>
        public void confettiUpdate()
        {

            for (int i = 0; i < bits.Count; i++)
            {
                // if an object on the effect ere are going out of the ground level than reset position
                if (bits[i].GetPosition().Y <= groundY)
                {
                    stoppedDebris[i] = true;

                    // check how many object are in the ground
                    for (int j = 0; j < stoppedDebris.Length; j++)
                    {
                        if (stoppedDebris[j])
                        {
                            counter++;
                        }
                    }

                    // reset the position of the object in the ground
                    if (counter > stoppedDebris.Length / 8)
                    {
                        // counter lives across calls and is cleared only here. A grounded piece
                        // goes back to the top only on the call where counter passes an eighth of
                        // the piece count (90 pieces: above 11); otherwise it stays put this
                        // frame.
                        stoppedDebris[i] = false;
                        counter = 0;
                    }

                    if (!stoppedDebris[i])
                        bits[i].SetPosition(PositionConfetti.X + (rand.Next(1) - rand.Next(1)), PositionConfetti.Y, PositionConfetti.Z + (rand.Next(1) - rand.Next(1)));

                }

               

                // Moving pieces step Y by 0 to -0.075 and X and Z by up to 0.1 either way per
                // update.
                if (!stoppedDebris[i])
                {
                    // update the position of all the object which are over the min ground point
                    bits[i].translate((rand.Next(5) - rand.Next(5)) / s, (rand.Next(1) - rand.Next(4)) / s, (rand.Next(5) - rand.Next(5)) / s);
                    bits[i].rotate(rand.Next(7), rand.Next(7), rand.Next(7));

                }

                // reset the bool array
                stoppedDebris[i] = false;
            }
        }

        /// <summary>
        /// draw the effect
        /// </summary>
        /// <param name="view">view of the camera</param>
        /// <param name="projection">projection of the camera</param>
        /// <param name="time">total time in the game</param>
        public void draw(Matrix view, Matrix projection, TimeSpan time)
        {

            // Once a pick-up effect has cleared its list, this draws nothing.
            foreach (WorldEntity bit in bits)
            {
                bit.DrawModel(view, projection, time);

            }

        }
    }
}
