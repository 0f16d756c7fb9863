using System;
using TALBETRA.Entities;

namespace TALBETRA.Weapons
{
    /// <summary>
    /// What every weapon has: the entity holding it, its damage and kind of damage, how many
    /// targets one hit may strike, knockback, and the frame that shows it in the holder's hand.
    /// ProjectileWeapon and MeleeWeapon build on it.
    /// </summary>
    class Weapon
    {
        public Game Game;

        // The entity holding the weapon (owner of its projectiles and hits).
        public Entity SourceObject;

        public string DisplayName = "";

        // Frame of the weapon sprite in the holder's hand and on the HUD.
        public int Frame = 0;

        public uint Damage = 0;
        public DamageType DamageType = DamageType.DEFAULT;

        // How many targets one attack or projectile may strike.
        public MinMax HitMax = new MinMax(1);

        public float KnockBack = 0;
        // Whether a hit may play the target's knock-back animation, with a chance out of 10.
        public bool KnockBackAnim = false;
        public int KnockBackAnimChance = 0;

        // Sum of the damage buffs applied, on top of 1.
        float DamageBuff = 1;

        public Weapon(Game game, Entity sourceObject)
        {
            Game = game;
            SourceObject = sourceObject;
        }

        /// <summary>
        /// Applies upgrade no of this weapon (a perk). Each weapon sets its own.
        /// </summary>
        public virtual void ApplyPerk(int no)
        {
        }

        /// <summary>
        /// Adds amount to the damage multiplier (0.1 = +10%). Buffs add up rather than compound,
        /// so a buff and the same negative buff leave the damage as it was.
        /// </summary>
        public void ApplyDamageBuff(float amount)
        {
            float buff = DamageBuff + amount;
            Damage = (uint)Math.Round(Damage / DamageBuff * buff);
            DamageBuff = buff;
        }

        // The weapon is done with: it lets go of its holder and the game.
        public virtual void Deinit()
        {
            SourceObject = null;
            Game = null;
        }

        // Keeps an entity the weapon shows (e.g. a projectile model's sparks) animating.
        protected void AddToUpdateList(Entity obj)
        {
            Game.AddToUpdateList(obj);
        }
    }
}
