/*
 * Tracks a world entity's hit points along with dead and jumping flags. Damage goes through hurt,
 * which clamps health into 0..maxHP and sets dead at zero; revive restores full health. When the
 * entity is tagged as the player, positive damage can play the player's hit sound through a
 * downcast to Player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace dortadex
{
    class Creature : WorldEntity
    {
        private float currentHP;
        private float maxHP;
        private bool dead;
        private bool jumping;

        public Creature()
            : base()
        {
        }

        public Creature(Model newModel, float newHP, Effect effect)
            : base()
        {
            // Health is set before the entity base is initialised, and the type tag is assigned
            // last.
            this.initCreature(newHP);
            this.initWorldEntity(newModel, effect);
            this.entityType = WorldEntity.entity_creature;
        }

        public void initCreature(float newMaxHP)
        {
            this.maxHP = this.currentHP = newMaxHP;
            this.dead = false;
        }

        public void hurt(float damage)
        {
            this.hurt(damage, true);
        }

        /// <summary>
        /// Negative damage heals, capped at maxHP. Example: max 100, current 90 and damage -20 give
        /// 110, which is clamped to 100. Only kill also sets dead, and only revive clears it.
        /// </summary>
        public void hurt(float damage, bool doSound)
        {
            this.currentHP = this.currentHP - damage;
            if (this.currentHP <= 0)
            {
                this.dead = true;
                this.currentHP = 0;
            }
            if (this.currentHP > this.maxHP)
            {
                this.currentHP = this.maxHP;
            }
            //if creature is the player
            if (this.entityType == WorldEntity.entity_player && damage > 0)
            {
                // The cast to Player needs the object to be a Player, where this tag is set;
                // doSound false lets callers apply damage silently.
                if (doSound)
                {
                    ((Player)this).playSoundPlayerHit();
                }
            }
        }

        public float getCurrentHP()
        {
            return this.currentHP;
        }

        /// <summary>
        /// Sets health directly, with no clamping and no change to dead.
        /// </summary>
        public void setCurrentHP(float newHP)
        {
            currentHP = newHP;
        }

        public float getCurrentHPPercentage()
        {
            // Example: 25 of 50 gives 50; a zero maxHP makes this float division non-finite.
            return (100f * this.currentHP) / this.maxHP;
        }

        public float getMaxHP()
        {
            return this.maxHP;
        }

        public void setMaxHP(float newHP)
        {
            this.maxHP = newHP;
        }

        public bool isDead()
        {
            return this.dead;
        }

        public void kill()
        {
            this.dead = true;
        }

        public bool isJumping()
        {
            return this.jumping;
        }

        public void setJumping(bool isJump)
        {
            this.jumping = isJump;
        }

        public void revive()
        {
            this.currentHP = this.maxHP;
            this.dead = false;
        }
    }
}
