namespace TALBETRA
{
    // The kinds of damage passed to PhysicalEntity.Damage as a uint, with the groups the
    // characters react to. A weapon holds its kind in a field also named DamageType
    // (DamageType = DamageType.SHARP), so this is a struct that converts to and from uint:
    // then both names mean what they say.
    public struct DamageType
    {
        readonly uint Value;

        DamageType(uint value)
        {
            Value = value;
        }

        public static implicit operator uint(DamageType damageType)
        {
            return damageType.Value;
        }

        public static implicit operator DamageType(uint value)
        {
            return new DamageType(value);
        }

        // The default of Damage/OnDeath (0) when the caller names no kind.
        public const uint UNKNOWN = 0;
        public const uint DEFAULT = UNKNOWN;
        public const uint NONE = 1;
        public const uint NORMAL = 2;

        // Melee
        public const uint SHARP = 3;
        public const uint BLUNT = 4;
        public const uint STAB = 5;
        public const uint SAW = 6;

        // Thrown and projectiles
        public const uint THROWN = 7;
        public const uint PROJECTILE = 8;

        // Guns
        public const uint PISTOL = 9;
        public const uint REVOLVER = 10;
        public const uint HAND_CROSSBOW = 11;
        public const uint RIFLE = 12;
        public const uint AUTORIFLE = 13;
        public const uint SHOTGUN = 14;
        public const uint CROSSBOW = 15;
        public const uint GATLING = 16;

        // Special weapons
        public const uint SUPA_MG = 17;
        public const uint SUPA_SHOTGUN = 18;
        public const uint SUPA_SNIPER = 19;

        // Impacts and explosions
        public const uint HEAVY_IMPACT = 20;
        public const uint EXPLOSIVE = 21;
        public const uint EXPLODE = 22;

        // Damage over time
        public const uint FIRE = 23;
        public const uint ACID = 24;
        public const uint MAGGOT = 25;

        // Other
        public const uint HEAL = 26;
        public const uint NO_BLOOD = 27;
        public const uint INSTANT_DEATH = 28;
        public const uint SELF_INFLICTED = 29;

        // Damage dealt continuously while standing in it (fire, acid): no blood, no hit reaction.
        public static bool CONSTANT(uint damageType)
        {
            return damageType == FIRE || damageType == ACID;
        }

        // Damage from a melee weapon.
        public static bool MELEE(uint damageType)
        {
            return damageType == SHARP || damageType == BLUNT || damageType == STAB || damageType == SAW;
        }

        // Damage from the special (SUPA) weapons.
        public static bool SUPA(uint damageType)
        {
            return damageType == SUPA_MG || damageType == SUPA_SHOTGUN || damageType == SUPA_SNIPER;
        }

        // Small calibre and rapid fire: the least blood per hit.
        public static bool SMALL(uint damageType)
        {
            return damageType == PISTOL || damageType == AUTORIFLE || damageType == GATLING || damageType == SUPA_MG;
        }
    }
}
