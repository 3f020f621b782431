/*
 * Drives a creature controlled by the computer. Each frame updateEnemy advances the throw cooldown
 * and animation, measures the distance to the player, picks idle or attack, and sets the rotation
 * and wantToMove. A clown inside throw range raises wantToThrow instead of moving; the caller
 * reads wantThrow and getThrowTarget, then must call hasThrown to restart the cooldown and play
 * the throw animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace dortadex
{
    class Enemy : Creature, ICloneable
    {
        public const int ENEMY_TRAINER = 0;
        public const int ENEMY_CLOWN = 1;

        private const int STATE_IDLE = 0;
        private const int STATE_ATTACK = 1;

        /// <summary>
        /// Widened to 1.7 times the default while the player is seen: an enemy catching a player at
        /// 50 keeps chasing until the player is beyond 102.
        /// </summary>
        private float viewRange = default_viewRange;
        private float throwRange = default_throwRange;
        private float throwDelay = default_throwDelay;

        private const float default_viewRange = 60f;
        private const float default_throwRange = 30f;
        private const float default_throwDelay = 1000f; //ms

        private AI ai;

        private int state;
        private int enemy_type;

        private bool wantToThrow;
        private Vector3 target;

        private float timeToNextThrow;

        private int currentAnimation;
        private int animationTime;
        private const int ANIME_THROW = 1; //+1 idle on 0
        private const int ANIME_THROW_TIME = 800; //0.8 seconds
        private const int ANIME_THROW_SPEED_MULTIPLIER = 2; //twice as fast

        private int sound_throw;

        public Enemy(Model newModel, float newHP, Effect effect, int enemyType) : base()
        {
            initCreature(newHP);
            initWorldEntity(newModel, effect);

            entityType = WorldEntity.entity_enemy;

            enemy_type = enemyType;

            ai = new AI();
        }

        public int getEnemyType()
        {
            return enemy_type;
        }

        /// <summary>
        /// MemberwiseClone is shallow: value fields are copied, but reference fields such as ai are
        /// shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public Enemy getClone()
        {
            return (Enemy) this.Clone();
        }

        //AI
        public void updateEnemy(Vector3 player, TimeSpan time, Player pl)
        {
            // TimeSpan.Milliseconds is only the 0–999 millisecond component, not
            // TotalMilliseconds.
            timeToNextThrow -= time.Milliseconds;

            //Check for animations
            animationTime += time.Milliseconds * ANIME_THROW_SPEED_MULTIPLIER;

            if (currentAnimation == ANIME_THROW && animationTime >= ANIME_THROW_TIME)
            {
                currentAnimation = 0;
            }

            if (currentAnimation == ANIME_THROW)
            {
                //update twice as fast
                for (int i = 0; i < ANIME_THROW_SPEED_MULTIPLIER; i++)
                {
                    this.UpdateAnimation(time, true);
                }
            }
            else
            {
                // Outside a throw the animation is held with zero elapsed time.
                this.UpdateAnimation(TimeSpan.Zero, false);
            }
            

            Vector3 distance = player - GetPosition();
            // Squared distance includes height and is compared with squared ranges, so no square
            // root is needed.
            float d_squared = (float) ( Math.Pow(distance.X, 2) + Math.Pow(distance.Y, 2) + Math.Pow(distance.Z, 2) );

            //increase range if caught
            if (d_squared <= viewRange*viewRange)
            {
                state = STATE_ATTACK;
                viewRange = default_viewRange * 1.7f;
            }
            else
            {
                state = STATE_IDLE;
                viewRange = default_viewRange;
            }

            // nextStep starts at the current XZ position, so idle or throwing enemies end with a
            // zero wantToMove.
            Vector2 nextStep = new Vector2(GetPosition().X, GetPosition().Z);
            
            Vector2 position = new Vector2(GetPosition().X, GetPosition().Z);
            // Points from the enemy to the player in the XZ plane, so an idle enemy still turns to
            // face the player.
            Vector2 direction = new Vector2(0, 0);

            Vector3 dir3 = player - GetPosition();
            direction.X = dir3.X;
            direction.Y = dir3.Z;

            switch (state)
            {
                case STATE_ATTACK:
                    //offensive: throw if possible, otherwise chase
                    if (enemy_type == Enemy.ENEMY_CLOWN && d_squared < throwRange * throwRange)
                    {
                        if (timeToNextThrow <= 0)
                        {
                            wantToThrow = true;
                            target = player;
                        }
                    }
                    else
                    {
                        nextStep = AI.Bresenham(new Vector2(GetPosition().X, GetPosition().Z), ai.Breadcrumb(pl), 0.05f);
                        // Direction becomes this step's offset, so a chasing enemy faces the way
                        // it moves rather than straight at the player.
                        direction = nextStep - position;
                    }
                    break;
                case STATE_IDLE:
                    //idle
                    break;
                default:
                    break;
            }
            this.SetRotation(direction);
            // Keeps the current height, so only X and Z of wantToMove can be nonzero.
            this.wantToMove = new Vector3(nextStep.X, this.GetPosition().Y, nextStep.Y) - this.GetPosition();
        }

        //Telling Player if the Enemy wants to throw an object and how
        public bool wantThrow()
        {
            return wantToThrow;
        }

        public Vector3 getThrowTarget()
        {
            return target;
        }

        public void hasThrown()
        {
            wantToThrow = false;
            // Restarts the 1000 ms cooldown and the throw animation from its start.
            timeToNextThrow = throwDelay;
            currentAnimation = ANIME_THROW;
            animationTime = 0;
        }

        public void setupSoundsEnemy(ContentManager content)
        {
            this.addSound(new Sound(content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/swoosh"), 0, 100));
            // Stores the index that playSoundEnemyThrow later passes to playSound.
            sound_throw = sounds.Count - 1;
        }

        public void playSoundEnemyThrow(Vector3 camPos, Vector3 camLookAt, GameTime time)
        {
            this.playSound(sound_throw, camPos, camLookAt, time);
        }

    }
}
