/*
 * Defines a collectible world entity that either adds score or heals the player when picked up,
 * and bobs vertically while it sits in the world. After construction, initBobbing gives it a
 * random starting offset and direction, updateItem moves it each frame, and pickup applies its
 * effect to a Player. Clone makes a shallow copy, so reference fields are shared with the
 * original.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SkinnedModel;
namespace dortadex
{
    class Item : WorldEntity, ICloneable
    {
        /// <summary>
        /// Type codes checked by pickup; any other type value makes pickup do nothing.
        /// </summary>
        public const int ITEM_SCORE = 0, ITEM_HEAL = 1;
        const float bob_max = .4f;
        
        int type;
        int value;
        float bob;
        bool bobUp = true;
        
        public Item(Model newModel, int itemType, int itemValue, Effect effect)
        {
            type = itemType;
            value = itemValue;

            initWorldEntity(newModel, effect);
            entityType = WorldEntity.entity_item;
        }
        public Object Clone() {

            return this.MemberwiseClone();
        }

        public Item getClone() {
            return (Item)this.Clone();
        }

        public void pickup(Player player) {
            switch (type) {
                case (ITEM_SCORE):
                    player.addScore(value);
                    break;
                case (ITEM_HEAL):
                    // Healing reuses hurt with a negated amount.
                    player.hurt(-value);
                    break;
            }
        }

        public void updateItem(TimeSpan gameTime) {
            // Only the millisecond component of the TimeSpan (0–999) is used, so a 16 ms frame
            // moves the item about 0.0107 units.
            float time = gameTime.Milliseconds / 1500f;
            translate(0, bobUp ? time : -time, 0);
            bob += bobUp ? time : -time;

            // The direction flips once the offset reaches ±0.4, so the item may pass the limit by
            // up to one step.
            if (bob >= bob_max || bob <= -bob_max) {
                bobUp = !bobUp;
            }
        }

        public void initBobbing(Random rand) {
            // Next(-4, 5) yields -4 to 4, giving a start offset from -0.4 to 0.4 in steps of 0.1.
            bob = rand.Next(-4, 5) / 10f;

            translate(0, bob, 0);
            if (rand.Next(2) == 0) {
                bobUp = false;
            }
        }

        public int getItemType() {
            return this.type;
        }
        public void setType(int newType) {
            this.type = newType;
        }
        public int getValue() {
            return this.value;
        }
        public void setValue(int newVal) {
            this.value = newVal;
        }
    }
}
