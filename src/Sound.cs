using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;



namespace dortadex
{
    /// <summary>
    /// Wraps a SoundEffect. Range is only stored and returned here; it is not used when playing.
    /// </summary>
    class Sound
    {
        SoundEffect sound;
        /// <summary>
        /// Delay is in milliseconds, matched against TotalMilliseconds. A delay of zero or less
        /// lets every timed call play.
        /// </summary>
        float delay;
        /// <summary>
        /// This starts at 0, so a timed play happens only once real time reaches the delay. For
        /// example, a delay of 500 allows the first play at 500 ms.
        /// </summary>
        float lastUse;
        float range;

        /// <summary>
        /// 3D sound class
        /// </summary>
        /// <param name="newSound">the sound effect to play</param>
        /// <param name="newDelay">time interval between the sounds (only for repetitive sounds)</param>
        /// <param name="newRange">range in which the player can hear the sound</param>
        public Sound(SoundEffect newSound, float newDelay, float newRange)
        {
            sound = newSound;
            delay = newDelay;
            lastUse = 0;
            range = newRange;
        }

        /// <summary>
        /// returns the sound effect object
        /// </summary>
        /// <returns>returns the sound effect object</returns>
        public SoundEffect getSound()
        {
            return sound;
        }
        /// <summary>
        /// sets the sound effect object
        /// </summary>
        /// <param name="newSound">sets the sound effect object</param>
        public void setSound(SoundEffect newSound)
        {
            sound = newSound;
        }

        /// <summary>
        /// sets the sound delay
        /// </summary>
        /// <param name="newDelay">delay in which 2 sounds will be played</param>
        public void setDelay(float newDelay)
        {
            delay = newDelay;
        }

        /// <returns>returns the hear range of the sound effect object</returns>
        public float getRange()
        {
            return range;
        }

        /// <summary>
        /// plays the sound.
        /// in order to use the sound you need to load it ex: mySound.playSound();
        /// </summary>
        public void playSound()
        {
            // Untimed plays do not touch lastUse, so they never hold back a timed play.
            sound.Play();
        }

        /// <summary>
        /// plays the sound.
        /// in order to use the sound you need to load it ex: mySound.playSound(gameTime);
        /// </summary>
        /// <param name="time">game time</param>
        public void playSound(GameTime time)
        {
            // This is game time, not wall-clock time, so the delay counts only frames the game ran.
            TimeSpan timeStamp = time.TotalGameTime;
            //if the current time is bigger then the last sound played time + the sound delay.
            if (timeStamp.TotalMilliseconds - lastUse >= delay)
            {
                sound.Play();
                // A float holds whole milliseconds exactly only up to 16,777,216 (about 4.7
                // hours); later stamps are rounded.
                lastUse = (float)time.TotalGameTime.TotalMilliseconds;
            }
        }
        /// <summary>
        /// same as the regular play sound finction, but you can adjust the volume, pitch, and pan.
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="pitch"></param>
        /// <param name="pan"></param>
        public void playSound(float volume, float pitch, float pan)
        {
            // XNA expects volume from 0 to 1 and pitch and pan from -1 to 1.
            sound.Play(volume, pitch, pan);
        }

        /// <summary>
        /// same as the regular play sound finction, but you can adjust the volume, pitch, and pan.
        /// in order to use the sound you need to load it ex: mySound.playSound(volume, pitch, pan, gameTime);
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="pitch"></param>
        /// <param name="pan"></param>
        /// <param name="time">game time</param>
        public void playSound(float volume, float pitch, float pan, GameTime time)
        {
            // This shares lastUse with the other timed overload, so a play through either one
            // delays both.
            TimeSpan timeStamp = time.TotalGameTime;
            //if the current time is bigger then the last sound played time + the sound delay.
            if (timeStamp.TotalMilliseconds - lastUse >= delay)
            {
                
                sound.Play(volume, pitch, pan);
                lastUse = (float)time.TotalGameTime.TotalMilliseconds;
            }
        }
       
    }
}
