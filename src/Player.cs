/*
 * Adds a score and four sound effects to a creature tagged as the player. setupSoundsPlayer must
 * run before any play method, including the hit sound that Creature.hurt plays for positive
 * damage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace dortadex
{
    class Player : Creature
    {
        private int score;

        int sound_die, sound_jump, sound_hit, sound_pickup;


        public Player(Model newModel, int newHP, Effect effect)
            : base()
        {
            // The integer health is widened to float for initCreature.
            this.initCreature(newHP);
            this.initWorldEntity(newModel, effect);
            this.entityType = WorldEntity.entity_player;
        }

        public int getScore()
        {
            return this.score;
        }

        /// <summary>
        /// Points are added without bounds, so negative values lower the score.
        /// </summary>
        public void addScore(int points)
        {
            this.score += points;
        }

        /// <summary>
        /// Each index is read as Count-1 right after its addSound, so it points at the sound just
        /// added even if others came earlier. Calling this twice adds four more sounds and moves
        /// the indices to the new copies.
        /// </summary>
        public void setupSoundsPlayer(ContentManager content)
        {
            this.addSound(new Sound(content.Load<SoundEffect>("Sounds/player_die"), 0, 0));
            this.sound_die = this.sounds.Count - 1;

            this.addSound(new Sound(content.Load<SoundEffect>("Sounds/jumps"), 0, 0));
            this.sound_jump = this.sounds.Count - 1;

            this.addSound(new Sound(content.Load<SoundEffect>("Sounds/player_hit"), 0, 0));
            this.sound_hit = this.sounds.Count - 1;

            this.addSound(new Sound(content.Load<SoundEffect>("Sounds/pickup"), 0, 0));
            this.sound_pickup = this.sounds.Count - 1;
        }

        public void playSoundPlayerDie()
        {
            this.sounds[this.sound_die].playSound();
        }

        public void playSoundPlayerJump()
        {
            this.sounds[this.sound_jump].playSound();
        }

        public void playSoundPlayerHit()
        {
            this.sounds[this.sound_hit].playSound();
        }

        public void playSoundPickup()
        {
            this.sounds[this.sound_pickup].playSound();
        }
    }
}
