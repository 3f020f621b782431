/*
 * Steers one 2D point toward another in fixed steps, and keeps a delayed trail of a player's
 * positions. Bresenham is a stateless step function. Breadcrumb owns a 20-slot queue that shifts
 * once per call, so its output lags the player by twenty calls.
 */
using System;
using Microsoft.Xna.Framework;

namespace dortadex
{
    class AI
    {
        Vector3[] player_pos;

        public AI()
        {
            player_pos = new Vector3[20]; 
        }

        /// <summary>
        /// Moves A by Speed along X, Y or both, chosen by the slope k; a diagonal step adds Speed
        /// to each axis. Example: A=(0,0) and B=(10,3) give k=0.3, so only X moves, giving
        /// (Speed,0); B=(10,6) gives k=0.6, so the result is (Speed,Speed).
        /// </summary>
        public static Vector2 Bresenham(Vector2 A, Vector2 B, float Speed)
        {
            Vector2 temp = A;
            // The vertical case avoids dividing by zero; when A equals B the sign is 0 and A comes
            // back unchanged.
            if (A.X == B.X)
            {
                temp.Y += Math.Sign(B.Y - A.Y) * Speed;
                return temp;
            }
            float k = Math.Abs((B.Y - A.Y) / (B.X - A.X));
            if (k <= 1)
            {
                if (k >= 0.5)
                {
                    temp.X += Math.Sign(B.X - A.X) * Speed;
                    temp.Y += Math.Sign(B.Y - A.Y) * Speed;
                }
                else
                {
                    temp.X += Math.Sign(B.X - A.X) * Speed;
                }
            }
            else
            {
                if ((1 / k) >= 0.5)
                {
                    temp.X += Math.Sign(B.X - A.X) * Speed;
                    temp.Y += Math.Sign(B.Y - A.Y) * Speed;
                }
                else
                {
                    temp.Y += Math.Sign(B.Y - A.Y) * Speed;
                }
            }
            return temp;
        }

        /// <summary>
        /// Returns X and Z of the oldest stored position, then shifts the queue and appends the
        /// current position; slots start as zero vectors, so the first twenty calls return (0,0).
        /// </summary>
        public Vector2 Breadcrumb(Player OB)
        {
            Vector2 return_pos;
            return_pos.X = player_pos[0].X;
            return_pos.Y = player_pos[0].Z;
            for (int i = 0; i < 19; i++)
            {
                player_pos[i] = player_pos[i + 1];
            }
            player_pos[19] = OB.GetPosition();
            return return_pos;
        }
    }
}
