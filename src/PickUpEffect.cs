/*
 * Spawns a burst of 20 small randomly coloured pieces at a pick-up point and animates them each
 * frame. Setting the type to DEBRI_ITEMPICKUP makes the base class update route calls here. Each
 * piece rises, then falls, and the effect ends once the last piece drops below -6.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace dortadex
{
    class PickUpEffect : Debris
    {
        Vector3 position;

        bool[] falling;

        Random rand = new Random();
        /// <summary>
        /// Shared divisor that scales the random integer steps into small per-frame moves.
        /// </summary>
        float s=40;

        public PickUpEffect()
        {
        }

        public PickUpEffect(Model model, Vector3 position, Effect effect)
        {
            startPickUpEffect(model, position, effect);
        }

        public void startPickUpEffect(Model model, Vector3 position, Effect effect)
        {
            debriType = DEBRI_ITEMPICKUP;
            this.position = position;

            for (int i = 0; i < 20; i++)
            {
                bits.Add(new WorldEntity(model, effect));
                bits[bits.Count - 1].scale(0.04f, 0.04f, 0.04f);
                // rand.Next(1) is always 0, so pieces start straight above position, raised by a
                // random amount in [0,1).
                bits[bits.Count - 1].SetPosition(position.X + (rand.Next(1) - rand.Next(1)), position.Y+(float)rand.NextDouble(), position.Z + (rand.Next(1) - rand.Next(1)));

                bits[bits.Count - 1].setDiffuse(new Vector3(rand.Next(2), rand.Next(2), rand.Next(2)));
            }

            // Holds one flag per piece, indexed alongside bits.
            falling = new bool[bits.Count];
            stop = false;

        }


        public void updatePickUpEffect()
        {
            if(!stop)
            for (int i = 0; i < bits.Count; i++)
            {
                // Once set, a piece's flag is never cleared, so it keeps falling.
                if (bits[i].GetPosition().Y >-3.5f )
                    falling[i] = true;

                // Only the last piece is checked, and clearing bits leaves draw with nothing to
                // render.
                if (bits[bits.Count-1].GetPosition().Y <-6)
                {
                    stop=true;
                    bits.Clear();
                    return;
                }
                if (!falling[i])
                {
                    
                    // Rising step: Y grows by 0, 0.075 or 0.15 per call.
                    bits[i].translate((rand.Next(5) - rand.Next(5)) / s, (rand.Next(3) - rand.Next(1))/s*3, (rand.Next(5) - rand.Next(5)) / s);
                    bits[i].rotate(rand.Next(7), rand.Next(7), rand.Next(7));

                }
                if (falling[i])
                {
                    // Falling step: Y drops by 0 or 0.075 per call.
                    bits[i].translate((rand.Next(5) - rand.Next(5)) / s, (rand.Next(1) - rand.Next(2))/s*3, (rand.Next(5) - rand.Next(5)) / s);
                    bits[i].rotate(rand.Next(7), rand.Next(7), rand.Next(7));

                }
            }  


        }
    }
}
