/*
 * Plain data classes hold a game save: character name and appearance, money and materials, map
 * position, weapon and cosmetic unlock lists, perks, story progress, inventory, saved bases and
 * lifetime counters. Progress, Inventory, SurvivorInfo and Perks each have a Pack and Unpack pair
 * that write and read a fixed subset of their fields to a Lidgren NetBuffer. Each Unpack must read
 * the same fields in the same order and width as its Pack writes them. Index-based accessors map
 * small integers to named fields (bosses 0-4, items 0-4, perks 0-29, stats 0-5), and an unknown
 * index falls through to a default. Difficulty records use -5 to mean "not yet achieved".
 */
using System.Collections.Generic;

namespace TALBETRA {
    /// <summary>
    /// Every list and sub-object field is created inline, so a new instance has empty lists and
    /// default sub-objects rather than nulls; FileName and CharacterName start null.
    /// </summary>
    public class SaveData {
        public string FileName;
        public byte ID = 0;
        public string CharacterName;

        public int Money;
        public int Materials;

        public bool Female;
        public int Hat;
        public int Facewear;
        public int HatBuff;
        public int FacewearBuff;
        public int Head;
        public int Hair;
        public int Body;
        /// <summary>
        /// Body colour is kept as three separate 0-255 channels; the hat and facewear colours below
        /// use the same layout.
        /// </summary>
        public byte BodyR;
        public byte BodyG;
        public byte BodyB;
        public int Hearts;
        public int CurrentHealth;
        public bool CustomHatColour;
        public byte HatR;
        public byte HatG;
        public byte HatB;
        public bool CustomFacewearColour;
        public byte FacewearR;
        public byte FacewearG;
        public byte FacewearB;

        public int Difficulty;
        public int DifficultyLowestSet;
        public int CharacterNameFont = -1;

        /// <summary>
        /// Adds Perks.PerkCount() (owned perk flags plus every stat level) to
        /// BuildUpgrades.Count(). For example, 3 perk flags with stat levels summing to 3 give 6,
        /// and 4 build upgrades make the rank 10. It throws NullReferenceException if either public
        /// field has been set to null.
        /// </summary>
        public int Rank() {
            return Perks.PerkCount() + BuildUpgrades.Count();
        }

        public int MapPosX;
        public int MapPosY;
        public int MapOrien;
        public int EncDist;

        /// <summary>
        /// Starts empty; entries are appended by other code.
        /// </summary>
        public List<MiniGamePlacement> MiniGamePlacements = new List<MiniGamePlacement>();
        public TravelingMerchantInfo TravelingMerchantInfo = new TravelingMerchantInfo();

        public int LastLevel;
        public int Weapon_SidearmID;
        public int Weapon_SpecialID;
        public int Weapon_MeleeID;
        public int DynamiteAmmo;

        public Perks Perks = new Perks();
        public Progress Progress = new Progress();
        public Inventory Inventory = new Inventory();

        /// <summary>
        /// These unlock lists start empty, so reading an index before the list has been filled
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public List<bool> WeaponUnlocks_Primary = new List<bool>();
        public List<bool> WeaponUnlocks_Melee = new List<bool>();
        public List<bool> WeaponUnlocks_Sidearm = new List<bool>();

        public List<bool> HatUnlocks = new List<bool>();
        public List<bool> FacewearUnlocks = new List<bool>();
        public List<bool> BodyUnlocks = new List<bool>();
        public List<bool> SpecialUnlocks = new List<bool>();

        public byte HeartColour = 0;

        public BuildUpgrades BuildUpgrades = new BuildUpgrades();
        /// <summary>
        /// Each BaseSave keeps its own wave number, timer and placed objects.
        /// </summary>
        public List<BaseSave> Bases = new List<BaseSave>();

        public Stats Stats = new Stats();

        /// <summary>
        /// Defaults to true, unlike the other flags in this class, which default to false or 0.
        /// </summary>
        public bool Owned = true;
        public int SeenLatestNews = 0;
        public int LastDailyAwardDateYear = 0;
        public int LastDailyAwardDate = 0;
    }

    /// <summary>
    /// Stores a type code and an X/Y position; no behaviour lives here.
    /// </summary>
    public class MiniGamePlacement {
        public int Type;
        public int X;
        public int Y;
    }
    /// <summary>
    /// Holds the merchant's state, position, path progress and step count, with two shop lists.
    /// </summary>
    public class TravelingMerchantInfo {
        public int State;
        public int X;
        public int Y;
        public int CurrentPath;
        public int CurrentPathProgress;
        public bool CurrentPathReverse;
        public int StepsUntilSpawn;

        /// <summary>
        /// ShopItemTypes and ShopItemIDs are separate byte lists, and nothing here ties their
        /// lengths together.
        /// </summary>
        public List<byte> ShopItemTypes = new List<byte>();
        public List<byte> ShopItemIDs = new List<byte>();
    }

    /// <summary>
    /// Holds cumulative counters that all start at 0; this class has no serialization of its own.
    /// </summary>
    public class Stats {
        public int Kills = 0;
        public int MoneyEarned = 0;
        public int MaterialsEarned = 0;
        public int BossKills = 0;
        public int Deaths = 0;
        public int MiniGamesPlayed = 0;
        public int DodgeRolls = 0;
        public int BossesKilledWithLeverActionRifle = 0;
        public int HeadshotsWithRifles = 0;
        public int HeadshotsWithSidearms = 0;
        public int KillsWithFire = 0;
        public int BossRevives = 0;
        public int ProjsHit = 0;
        public int SpittersKilledWithMelee = 0;
        public int DynamitePingPongRecord = 0;
        public int FishCutInARowRecord = 0;
        public int RabbitsCaught = 0;
        public int WavesCleared = 0;
    }
    /// <summary>
    /// Holds story flags, per-boss difficulty records, heart and sighting flags, and tutorial
    /// state. The boolean kill flags and the AtDiff records are separate fields, and different
    /// methods consult different ones.
    /// </summary>
    public class Progress {
        public bool CutVines = false;
        public bool RepairedBridge = false;
        public int WoodWorkerLocation = 0;
        public bool ClearedTowerBridge = false;
        public bool KilledMacheteSlinger = false;
        public bool KilledFatBoss = false;
        public bool KilledFisherman = false;
        public bool KilledGoliath = false;
        public bool KilledSurgeon = false;
        public bool KilledSkeleton = false;

        /// <summary>
        /// -5 is the "never" sentinel for each AtDiff record. Pack adds 5, so the sentinel travels
        /// as byte 0; values must stay in -5..250 to round-trip.
        /// </summary>
        public int KilledMacheteSlingerAtDiff = -5;
        public int KilledFatBossAtDiff = -5;
        public int KilledFishermanAtDiff = -5;
        public int KilledGoliathAtDiff = -5;
        public int KilledSurgeonAtDiff = -5;
        public int KillSkeletonAtDiff = -5;
        public int ClearedTowerBridgeAtDiff = -5;
        public int DefeatedWizardAtDiff = -5;
        public bool WonFinalBattle = false;
        public bool WonFinalBattleAsBoss = false;

        public bool SpentMoney = false;
        public bool GotHardcoreAchiev = false;

        public bool GotHeartMacheteSlinger = false;
        public bool GotHeartFatBoss = false;
        public bool GotHeartFisherman = false;
        public bool GotHeartGoliath = false;
        public bool GotHeartSurgeon = false;

        public bool GotWeaponSkeleton = false;
        public bool UnlockedPubBed = false;

        public bool SeenAllSpecialEnemies = false;
        public bool SeenHugger = false;
        public bool SeenCrusher = false;
        public bool SeenShroom = false;
        public bool SeenSpitter = false;

        /// <summary>
        /// The fields are written in this order: eight bools with WoodWorkerLocation as a byte in
        /// third place, then eight difficulty bytes, then SpentMoney and ClearedInitBase. A field
        /// added here must be added at the same position in Unpack, or every later read is
        /// misaligned.
        /// </summary>
        public void Pack(Lidgren.Network.NetBuffer msg) {
            msg.Write(CutVines);
            msg.Write(RepairedBridge);
            // Truncated to a byte, so values outside 0-255 wrap; for example, 260 is sent as 4.
            msg.Write((byte)WoodWorkerLocation);
            msg.Write(ClearedTowerBridge);
            msg.Write(KilledMacheteSlinger);
            msg.Write(KilledFatBoss);
            msg.Write(KilledFisherman);
            msg.Write(KilledGoliath);
            msg.Write(KilledSurgeon);

            // The offset maps the -5 sentinel to 0 so it fits in an unsigned byte; for example, 2
            // is sent as 7. A value of -6 would become (byte)-1 = 255 and read back as 250.
            msg.Write((byte)(KilledMacheteSlingerAtDiff + 5));
            msg.Write((byte)(KilledFatBossAtDiff + 5));
            msg.Write((byte)(KilledFishermanAtDiff + 5));
            msg.Write((byte)(KilledGoliathAtDiff + 5));
            msg.Write((byte)(KilledSurgeonAtDiff + 5));
            msg.Write((byte)(KillSkeletonAtDiff + 5));
            msg.Write((byte)(ClearedTowerBridgeAtDiff + 5));
            msg.Write((byte)(DefeatedWizardAtDiff + 5));

            msg.Write(SpentMoney);
            // ClearedInitBase is declared further down among the tutorial fields.
            msg.Write(ClearedInitBase);
        }
        /// <summary>
        /// Reads the fields in exactly the order Pack writes them. The byte reads are widened back
        /// to int.
        /// </summary>
        public void Unpack(Lidgren.Network.NetBuffer msg) {
            CutVines = msg.ReadBoolean();
            RepairedBridge = msg.ReadBoolean();
            WoodWorkerLocation = msg.ReadByte();
            ClearedTowerBridge = msg.ReadBoolean();
            KilledMacheteSlinger = msg.ReadBoolean();
            KilledFatBoss = msg.ReadBoolean();
            KilledFisherman = msg.ReadBoolean();
            KilledGoliath = msg.ReadBoolean();
            KilledSurgeon = msg.ReadBoolean();

            // Subtracting 5 undoes Pack's offset: byte 0 becomes -5 (the sentinel), and byte 7
            // becomes 2.
            KilledMacheteSlingerAtDiff = msg.ReadByte() - 5;
            KilledFatBossAtDiff = msg.ReadByte() - 5;
            KilledFishermanAtDiff = msg.ReadByte() - 5;
            KilledGoliathAtDiff = msg.ReadByte() - 5;
            KilledSurgeonAtDiff = msg.ReadByte() - 5;
            KillSkeletonAtDiff = msg.ReadByte() - 5;
            ClearedTowerBridgeAtDiff = msg.ReadByte() - 5;
            DefeatedWizardAtDiff = msg.ReadByte() - 5;

            SpentMoney = msg.ReadBoolean();
            ClearedInitBase = msg.ReadBoolean();
        }

        /// <summary>
        /// Counts the six boolean kill flags, including KilledSkeleton, so the result is 0-6.
        /// </summary>
        public int BossKillCount() {
            int killCount = 0;
            if (KilledMacheteSlinger) killCount++;
            if (KilledFatBoss) killCount++;
            if (KilledFisherman) killCount++;
            if (KilledGoliath) killCount++;
            if (KilledSurgeon) killCount++;
            if (KilledSkeleton) killCount++;
            return killCount;
        }
        /// <summary>
        /// Boss indices 0-4 map to the five named bosses in this order; any other index, including
        /// 5, returns false. GotHeart and GiveHeart use the same numbering.
        /// </summary>
        public bool KilledBoss(int boss) {
            switch (boss) {
                case 0: return KilledMacheteSlinger;
                case 1: return KilledFatBoss;
                case 2: return KilledFisherman;
                case 3: return KilledGoliath;
                case 4: return KilledSurgeon;
            }

            return false;
        }
        /// <summary>
        /// Uses the AtDiff records rather than the boolean kill flags: any of the five records
        /// still at the -5 sentinel (or below) gives false. The skeleton and wizard records are not
        /// part of this check.
        /// </summary>
        public bool KilledAllBosses() {
            if (KilledMacheteSlingerAtDiff <= -5) return false;
            else if (KilledFatBossAtDiff <= -5) return false;
            else if (KilledFishermanAtDiff <= -5) return false;
            else if (KilledGoliathAtDiff <= -5) return false;
            else if (KilledSurgeonAtDiff <= -5) return false;
            return true;
        }
        /// <summary>
        /// Returns the lowest of the five boss records and DefeatedWizardAtDiff. For example,
        /// records 2, 3, 1, 2, 4 with the wizard at 3 give 1. If any record is still -5, the result
        /// is -5.
        /// </summary>
        public int KilledAllBossesAtDiff() {
            int diff = KilledMacheteSlingerAtDiff;
            if (KilledFatBossAtDiff < diff) diff = KilledFatBossAtDiff;
            if (KilledFishermanAtDiff < diff) diff = KilledFishermanAtDiff;
            if (KilledGoliathAtDiff < diff) diff = KilledGoliathAtDiff;
            if (KilledSurgeonAtDiff < diff) diff = KilledSurgeonAtDiff;
            if (DefeatedWizardAtDiff < diff) diff = DefeatedWizardAtDiff;
            return diff;
        }

        /// <summary>
        /// Uses the same 0-4 boss numbering as KilledBoss; unknown indices return false.
        /// </summary>
        public bool GotHeart(int fromBoss) {
            switch (fromBoss) {
                case 0: return GotHeartMacheteSlinger;
                case 1: return GotHeartFatBoss;
                case 2: return GotHeartFisherman;
                case 3: return GotHeartGoliath;
                case 4: return GotHeartSurgeon;
            }

            return false;
        }
        /// <summary>
        /// Sets a heart flag and never clears one, so repeated calls are harmless; an unknown index
        /// changes nothing.
        /// </summary>
        public void GiveHeart(int fromBoss) {
            switch (fromBoss) {
                case 0: GotHeartMacheteSlinger = true; break;
                case 1: GotHeartFatBoss = true; break;
                case 2: GotHeartFisherman = true; break;
                case 3: GotHeartGoliath = true; break;
                case 4: GotHeartSurgeon = true; break;
            }
        }

        /// <summary>
        /// Once SeenAllSpecialEnemies is true it stays true. Setting the four Seen flags does not
        /// update it by itself; this method has to be called afterwards.
        /// </summary>
        public void CheckSeenAllSpecialEnemies() {
            if (SeenAllSpecialEnemies) return;
            if (SeenHugger && SeenCrusher && SeenShroom && SeenSpitter)
                SeenAllSpecialEnemies = true;
        }

        // Tutorial
        public int Tutorial_Encounters = 0;
        public bool Tutorial_Start = false;
        public bool Tutorial_Weapon = false;
        public bool Tutorial_Items = false;
        public int Tutorial_Evade = 0;
        public bool Tutorial_EvadeFire = false;
        public bool Tutorial_EvadeMaggot = false;
        public bool Tutorial_ProjRepel = false;
        public bool Tutorial_HealDance = false;
        public bool Tutorial_Dynamite = false;
        public bool Tutorial_Wizard = false;
        public bool Tutorial_SurfJump = false;
        public bool Tutorial_GatlingRotate = false;

        /// <summary>
        /// Defaults to true, while FightOutOfPub defaults to false.
        /// </summary>
        public bool FightOutOfChurch = true;
        public bool FightOutOfPub = false;
        /// <summary>
        /// ClearedInitBase is the last field written by Pack and read by Unpack.
        /// </summary>
        public bool ClearedInitBase = false;
        public bool SeenBaseDefenceUnlockedMsg = false;

        public bool UnlockedDynamiteExpander = false;
    }
    /// <summary>
    /// Five item amounts are stored as raw ints. The index order used by Get, Set and Pack
    /// (Repellent, Surfing, Gatling, Treasure, Mayhem) differs from the field declaration order, so
    /// indices 1 and 2 are easy to swap by mistake.
    /// </summary>
    public class Inventory {
        public int Zombie_Repellent = 0;
        public int Gatling_Defence_Finder = 0;
        public int Zombie_Surfing_Finder = 0;
        public int Treasure_Hunt_Finder = 0;
        public int Mayhem_Finder = 0;

        /// <summary>
        /// Returns the raw stored amount, or 0 for an index outside 0-4.
        /// </summary>
        public int GetItemAmount(int i) {
            switch (i) {
                case 0: return Zombie_Repellent;
                case 1: return Zombie_Surfing_Finder;
                case 2: return Gatling_Defence_Finder;
                case 3: return Treasure_Hunt_Finder;
                case 4: return Mayhem_Finder;
            }
            return 0;
        }
        /// <summary>
        /// Rounds the float up before storing it: 2.1 becomes 3, and -0.5 becomes 0. An index
        /// outside 0-4 is ignored.
        /// </summary>
        public void SetItemAmount(int i, float amount) {
            switch (i) {
                case 0: Zombie_Repellent = (int)System.Math.Ceiling(amount); break;
                case 1: Zombie_Surfing_Finder = (int)System.Math.Ceiling(amount); break;
                case 2: Gatling_Defence_Finder = (int)System.Math.Ceiling(amount); break;
                case 3: Treasure_Hunt_Finder = (int)System.Math.Ceiling(amount); break;
                case 4: Mayhem_Finder = (int)System.Math.Ceiling(amount); break;
            }
        }
        /// <summary>
        /// Turns a raw amount into a displayed count by dividing by 1000 and rounding up. For
        /// example, 0 gives 0, 1 gives 1, 1000 gives 1 and 1001 gives 2. An index outside 0-4 gives
        /// 0.
        /// </summary>
        public int GetItemCount(int i) {
            switch (i) {
                case 0: return System.Convert.ToInt32(System.Math.Ceiling(Zombie_Repellent / 1000f));
                case 1: return System.Convert.ToInt32(System.Math.Ceiling(Zombie_Surfing_Finder / 1000f));
                case 2: return System.Convert.ToInt32(System.Math.Ceiling(Gatling_Defence_Finder / 1000f));
                case 3: return System.Convert.ToInt32(System.Math.Ceiling(Treasure_Hunt_Finder / 1000f));
                case 4: return System.Convert.ToInt32(System.Math.Ceiling(Mayhem_Finder / 1000f));
            }
            return 0;
        }

        /// <summary>
        /// Counts how many of the five item kinds have a positive amount, giving 0-5; zero and
        /// negative amounts are not counted.
        /// </summary>
        public int Count {
            get {
                int a = 0;
                if (Zombie_Repellent > 0) a++;
                if (Zombie_Surfing_Finder > 0) a++;
                if (Gatling_Defence_Finder > 0) a++;
                if (Treasure_Hunt_Finder > 0) a++;
                if (Mayhem_Finder > 0) a++;
                return a;
            }
        }

        /// <summary>
        /// Writes five full Int32 values in the index order, not the declaration order; Unpack
        /// reads them back in the same order.
        /// </summary>
        public void Pack(Lidgren.Network.NetBuffer msg) {
            msg.Write(Zombie_Repellent);
            msg.Write(Zombie_Surfing_Finder);
            msg.Write(Gatling_Defence_Finder);
            msg.Write(Treasure_Hunt_Finder);
            msg.Write(Mayhem_Finder);
        }
        public void Unpack(Lidgren.Network.NetBuffer msg) {
            Zombie_Repellent = msg.ReadInt32();
            Zombie_Surfing_Finder = msg.ReadInt32();
            Gatling_Defence_Finder = msg.ReadInt32();
            Treasure_Hunt_Finder = msg.ReadInt32();
            Mayhem_Finder = msg.ReadInt32();
        }
    }
    /// <summary>
    /// Wave is unsigned and Time is a float. The Objects and WaveInfo lists start empty.
    /// </summary>
    public class BaseSave {
        public uint Wave = 0;
        public float Time = 0;
        public List<BaseSaveObject> Objects = new List<BaseSaveObject>();
        public List<int> WaveInfo = new List<int>();
    }
    /// <summary>
    /// Health defaults to -1 and SurvivorInfo stays null unless it is assigned, so code reading a
    /// survivor must handle null.
    /// </summary>
    public class BaseSaveObject {
        public ObjectSpawnType Type;
        public int X;
        public int Y;
        public int Health = -1;
        public byte Frame;
        public int Value;
        public SurvivorInfo SurvivorInfo;

        /// <summary>
        /// Keeps the field defaults: Health -1, Frame 0 and Value 0. This differs from the other
        /// constructor, whose frame default is 1.
        /// </summary>
        public BaseSaveObject() {

        }
        /// <summary>
        /// Value and SurvivorInfo are left at 0 and null.
        /// </summary>
        public BaseSaveObject(ObjectSpawnType type, int x, int y, int health, byte frame = 1) {
            Type = type;
            X = x;
            Y = y;
            Health = health;
            Frame = frame;
        }
    }
    /// <summary>
    /// Copies the appearance, weapon and three stat fields of a character so they can be packed as
    /// one record.
    /// </summary>
    public class SurvivorInfo {
        public float ScaleX;
        public string CharacterName;

        public bool Female;
        public int Hat;
        public int Facewear;
        public int HatBuff;
        public int FacewearBuff;
        public int Head;
        public int Hair;
        public int Body;
        public byte BodyR;
        public byte BodyG;
        public byte BodyB;
        public int Hearts;
        public int CurrentHealth;
        public bool CustomHatColour;
        public byte HatR;
        public byte HatG;
        public byte HatB;
        public bool CustomFacewearColour;
        public byte FacewearR;
        public byte FacewearG;
        public byte FacewearB;

        public int Weapon_SidearmID;
        public int Weapon_SpecialID;
        public int Weapon_MeleeID;

        public byte Stat_DamageResistance;
        public byte Stat_MeleeDamage;
        public byte Stat_ProjectileDamage;

        /// <summary>
        /// Most ints are narrowed to one byte each, while CurrentHealth is written as a full Int32.
        /// ScaleX is reduced to a single bool.
        /// </summary>
        public void Pack(Lidgren.Network.NetBuffer msg) {
            // Only an exact 1 writes true. Any other value, such as -1 or 0.5, writes false and
            // comes back as -1.
            msg.Write(ScaleX == 1);
            msg.Write(CharacterName);
            msg.Write(Female);
            // The byte casts wrap any value outside 0-255; for example, a Hat of 300 is sent as
            // 44.
            msg.Write((byte)Hat);
            msg.Write((byte)Facewear);
            msg.Write((byte)HatBuff);
            msg.Write((byte)FacewearBuff);
            msg.Write((byte)Head);
            msg.Write((byte)Hair);
            msg.Write((byte)Body);
            msg.Write(BodyR);
            msg.Write(BodyG);
            msg.Write(BodyB);
            msg.Write((byte)Hearts);
            msg.Write(CurrentHealth);
            msg.Write(CustomHatColour);
            msg.Write(HatR);
            msg.Write(HatG);
            msg.Write(HatB);
            msg.Write(CustomFacewearColour);
            msg.Write(FacewearR);
            msg.Write(FacewearG);
            msg.Write(FacewearB);

            msg.Write((byte)Weapon_SidearmID);
            msg.Write((byte)Weapon_SpecialID);
            msg.Write((byte)Weapon_MeleeID);

            msg.Write(Stat_DamageResistance);
            msg.Write(Stat_MeleeDamage);
            msg.Write(Stat_ProjectileDamage);
        }
        /// <summary>
        /// Reads in the same order as Pack. After a round trip, every byte-cast field is in 0-255.
        /// </summary>
        public void Unpack(Lidgren.Network.NetBuffer msg) {
            // Turns the flag back into exactly 1 or -1.
            ScaleX = msg.ReadBoolean() ? 1 : -1;
            CharacterName = msg.ReadString();
            Female = msg.ReadBoolean();
            Hat = msg.ReadByte();
            Facewear = msg.ReadByte();
            HatBuff = msg.ReadByte();
            FacewearBuff = msg.ReadByte();
            Head = msg.ReadByte();
            Hair = msg.ReadByte();
            Body = msg.ReadByte();
            BodyR = msg.ReadByte();
            BodyG = msg.ReadByte();
            BodyB = msg.ReadByte();
            Hearts = msg.ReadByte();
            CurrentHealth = msg.ReadInt32();
            CustomHatColour = msg.ReadBoolean();
            HatR = msg.ReadByte();
            HatG = msg.ReadByte();
            HatB = msg.ReadByte();
            CustomFacewearColour = msg.ReadBoolean();
            FacewearR = msg.ReadByte();
            FacewearG = msg.ReadByte();
            FacewearB = msg.ReadByte();

            Weapon_SidearmID = msg.ReadByte();
            Weapon_SpecialID = msg.ReadByte();
            Weapon_MeleeID = msg.ReadByte();

            Stat_DamageResistance = msg.ReadByte();
            Stat_MeleeDamage = msg.ReadByte();
            Stat_ProjectileDamage = msg.ReadByte();
        }
    }

    /// <summary>
    /// Holds 30 perk flags, numbered 0-29 in declaration order (p1 at 0, p2 at 10, p3 at 20, p4_1
    /// at 26), plus six stat levels numbered 0-5. SetPerk, OwnPerk, OwnPerkRequirements and Pack
    /// all use this numbering.
    /// </summary>
    public class Perks {
        public bool p1 = false;
        public bool p1_1_1 = false;
        public bool p1_1_2 = false;
        public bool p1_1_3 = false;
        public bool p1_2_1 = false;
        public bool p1_2_2 = false;
        public bool p1_2_3 = false;
        public bool p1_3_1 = false;
        public bool p1_3_2 = false;
        public bool p1_3_3 = false;
        public bool p2 = false;
        public bool p2_1_1 = false;
        public bool p2_1_2 = false;
        public bool p2_1_3 = false;
        public bool p2_2_1 = false;
        public bool p2_2_2 = false;
        public bool p2_2_3 = false;
        public bool p2_3_1 = false;
        public bool p2_3_2 = false;
        public bool p2_3_3 = false;
        public bool p3 = false;
        public bool p3_1_1 = false;
        public bool p3_1_2 = false;
        public bool p3_2_1 = false;
        public bool p3_2_2 = false;
        public bool p3_3 = false;
        public bool p4_1 = false;
        public bool p4_2 = false;
        public bool p4_3 = false;
        public bool p4_4 = false;
        /// <summary>
        /// The stat levels are bytes, and MaxedOutStats treats 20 as the full level.
        /// </summary>
        public byte Stat_DamageResistance = 0;
        public byte Stat_MoveSpeed = 0;
        public byte Stat_LeapDistance = 0;
        public byte Stat_MeleeDamage = 0;
        public byte Stat_ProjectileDamage = 0;
        public byte Stat_MoneyMagnet = 0;

        /// <summary>
        /// The value is cast to a byte, so 256 becomes 0 and -1 becomes 255. A stat index outside
        /// 0-5 is ignored.
        /// </summary>
        public void SetStat(int stat, int value) {
            switch (stat) {
                case 0: Stat_DamageResistance = (byte)value; break;
                case 1: Stat_MoveSpeed = (byte)value; break;
                case 2: Stat_LeapDistance = (byte)value; break;
                case 3: Stat_MeleeDamage = (byte)value; break;
                case 4: Stat_ProjectileDamage = (byte)value; break;
                case 5: Stat_MoneyMagnet = (byte)value; break;
            }
        }
        /// <summary>
        /// Sets the flag without consulting OwnPerkRequirements. An index outside 0-29 is ignored.
        /// </summary>
        public void SetPerk(int perk, bool value) {
            switch (perk) {
                case 0: p1 = value; break;
                case 1: p1_1_1 = value; break;
                case 2: p1_1_2 = value; break;
                case 3: p1_1_3 = value; break;
                case 4: p1_2_1 = value; break;
                case 5: p1_2_2 = value; break;
                case 6: p1_2_3 = value; break;
                case 7: p1_3_1 = value; break;
                case 8: p1_3_2 = value; break;
                case 9: p1_3_3 = value; break;
                case 10: p2 = value; break;
                case 11: p2_1_1 = value; break;
                case 12: p2_1_2 = value; break;
                case 13: p2_1_3 = value; break;
                case 14: p2_2_1 = value; break;
                case 15: p2_2_2 = value; break;
                case 16: p2_2_3 = value; break;
                case 17: p2_3_1 = value; break;
                case 18: p2_3_2 = value; break;
                case 19: p2_3_3 = value; break;
                case 20: p3 = value; break;
                case 21: p3_1_1 = value; break;
                case 22: p3_1_2 = value; break;
                case 23: p3_2_1 = value; break;
                case 24: p3_2_2 = value; break;
                case 25: p3_3 = value; break;
                case 26: p4_1 = value; break;
                case 27: p4_2 = value; break;
                case 28: p4_3 = value; break;
                case 29: p4_4 = value; break;
            }
        }
        /// <summary>
        /// Returns false for any index outside 0-29.
        /// </summary>
        public bool OwnPerk(int perk) {
            switch (perk) {
                case 0: return p1;
                case 1: return p1_1_1;
                case 2: return p1_1_2;
                case 3: return p1_1_3;
                case 4: return p1_2_1;
                case 5: return p1_2_2;
                case 6: return p1_2_3;
                case 7: return p1_3_1;
                case 8: return p1_3_2;
                case 9: return p1_3_3;
                case 10: return p2;
                case 11: return p2_1_1;
                case 12: return p2_1_2;
                case 13: return p2_1_3;
                case 14: return p2_2_1;
                case 15: return p2_2_2;
                case 16: return p2_2_3;
                case 17: return p2_3_1;
                case 18: return p2_3_2;
                case 19: return p2_3_3;
                case 20: return p3;
                case 21: return p3_1_1;
                case 22: return p3_1_2;
                case 23: return p3_2_1;
                case 24: return p3_2_2;
                case 25: return p3_3;
                case 26: return p4_1;
                case 27: return p4_2;
                case 28: return p4_3;
                case 29: return p4_4;
            }
            return false;
        }
        /// <summary>
        /// Each chain's first perk needs its group root, and each later perk needs the one before
        /// it. For example, 3 needs p1_1_2, and 4 needs p1. Index 25 needs both p3_1_2 and p3_2_2.
        /// Indices 0, 10, 20 and 26, and any index not listed, return true.
        /// </summary>
        public bool OwnPerkRequirements(int perk) {
            switch (perk) {
                case 1: return p1;
                case 2: return p1_1_1;
                case 3: return p1_1_2;
                case 4: return p1;
                case 5: return p1_2_1;
                case 6: return p1_2_2;
                case 7: return p1;
                case 8: return p1_3_1;
                case 9: return p1_3_2;
                case 11: return p2;
                case 12: return p2_1_1;
                case 13: return p2_1_2;
                case 14: return p2;
                case 15: return p2_2_1;
                case 16: return p2_2_2;
                case 17: return p2;
                case 18: return p2_3_1;
                case 19: return p2_3_2;
                case 21: return p3;
                case 22: return p3_1_1;
                case 23: return p3;
                case 24: return p3_2_1;
                case 25: return p3_1_2 && p3_2_2;
                case 27: return p4_1;
                case 28: return p4_2;
                case 29: return p4_3;
            }
            return true;
        }
        /// <summary>
        /// Counts the true flags (0-30) and adds every stat level. For example, p1 and p1_1_1 set
        /// with stats at 5 and 3 give 2 + 8 = 10.
        /// </summary>
        public int PerkCount() {
            int i = 0;

            if (p1) i++;
            if (p1_1_1) i++;
            if (p1_1_2) i++;
            if (p1_1_3) i++;
            if (p1_2_1) i++;
            if (p1_2_2) i++;
            if (p1_2_3) i++;
            if (p1_3_1) i++;
            if (p1_3_2) i++;
            if (p1_3_3) i++;
            if (p2) i++;
            if (p2_1_1) i++;
            if (p2_1_2) i++;
            if (p2_1_3) i++;
            if (p2_2_1) i++;
            if (p2_2_2) i++;
            if (p2_2_3) i++;
            if (p2_3_1) i++;
            if (p2_3_2) i++;
            if (p2_3_3) i++;
            if (p3) i++;
            if (p3_1_1) i++;
            if (p3_1_2) i++;
            if (p3_2_1) i++;
            if (p3_2_2) i++;
            if (p3_3) i++;
            if (p4_1) i++;
            if (p4_2) i++;
            if (p4_3) i++;
            if (p4_4) i++;
            i += Stat_DamageResistance;
            i += Stat_MoveSpeed;
            i += Stat_LeapDistance;
            i += Stat_MeleeDamage;
            i += Stat_ProjectileDamage;
            i += Stat_MoneyMagnet;

            return i;
        }
        /// <summary>
        /// Same as PerkCount but without p1 and the four p4 flags; p2 and p3 are included. For
        /// example, p1, p2 and p2_1_1 set with one stat at 4 give 6 here and 7 from PerkCount.
        /// </summary>
        public int SpentPerkCount() {
            int i = 0;

            if (p1_1_1) i++;
            if (p1_1_2) i++;
            if (p1_1_3) i++;
            if (p1_2_1) i++;
            if (p1_2_2) i++;
            if (p1_2_3) i++;
            if (p1_3_1) i++;
            if (p1_3_2) i++;
            if (p1_3_3) i++;
            if (p2) i++;
            if (p2_1_1) i++;
            if (p2_1_2) i++;
            if (p2_1_3) i++;
            if (p2_2_1) i++;
            if (p2_2_2) i++;
            if (p2_2_3) i++;
            if (p2_3_1) i++;
            if (p2_3_2) i++;
            if (p2_3_3) i++;
            if (p3) i++;
            if (p3_1_1) i++;
            if (p3_1_2) i++;
            if (p3_2_1) i++;
            if (p3_2_2) i++;
            if (p3_3) i++;

            i += Stat_DamageResistance;
            i += Stat_MoveSpeed;
            i += Stat_LeapDistance;
            i += Stat_MeleeDamage;
            i += Stat_ProjectileDamage;
            i += Stat_MoneyMagnet;

            return i;
        }
        /// <summary>
        /// True only when all 30 flags are set; stat levels are not considered.
        /// </summary>
        public bool OwnAllPerks() {
            if (!p1) return false;
            else if (!p1_1_1) return false;
            else if (!p1_1_2) return false;
            else if (!p1_1_3) return false;
            else if (!p1_2_1) return false;
            else if (!p1_2_2) return false;
            else if (!p1_2_3) return false;
            else if (!p1_3_1) return false;
            else if (!p1_3_2) return false;
            else if (!p1_3_3) return false;
            else if (!p2) return false;
            else if (!p2_1_1) return false;
            else if (!p2_1_2) return false;
            else if (!p2_1_3) return false;
            else if (!p2_2_1) return false;
            else if (!p2_2_2) return false;
            else if (!p2_2_3) return false;
            else if (!p2_3_1) return false;
            else if (!p2_3_2) return false;
            else if (!p2_3_3) return false;
            else if (!p3) return false;
            else if (!p3_1_1) return false;
            else if (!p3_1_2) return false;
            else if (!p3_2_1) return false;
            else if (!p3_2_2) return false;
            else if (!p3_3) return false;
            else if (!p4_1) return false;
            else if (!p4_2) return false;
            else if (!p4_3) return false;
            else if (!p4_4) return false;
            return true;
        }
        /// <summary>
        /// True when every one of the six stats is at 20 or above; a single stat below 20 gives
        /// false.
        /// </summary>
        public bool MaxedOutStats() {
            if (Stat_DamageResistance < 20) return false;
            else if (Stat_MoveSpeed < 20) return false;
            else if (Stat_LeapDistance < 20) return false;
            else if (Stat_MeleeDamage < 20) return false;
            else if (Stat_ProjectileDamage < 20) return false;
            else if (Stat_MoneyMagnet < 20) return false;
            return true;
        }

        /// <summary>
        /// Writes the 30 flags in index order, then the six stats in SetStat order; Unpack must
        /// stay aligned with this layout.
        /// </summary>
        public void Pack(Lidgren.Network.NetBuffer msg) {
            msg.Write(p1);
            msg.Write(p1_1_1);
            msg.Write(p1_1_2);
            msg.Write(p1_1_3);
            msg.Write(p1_2_1);
            msg.Write(p1_2_2);
            msg.Write(p1_2_3);
            msg.Write(p1_3_1);
            msg.Write(p1_3_2);
            msg.Write(p1_3_3);
            msg.Write(p2);
            msg.Write(p2_1_1);
            msg.Write(p2_1_2);
            msg.Write(p2_1_3);
            msg.Write(p2_2_1);
            msg.Write(p2_2_2);
            msg.Write(p2_2_3);
            msg.Write(p2_3_1);
            msg.Write(p2_3_2);
            msg.Write(p2_3_3);
            msg.Write(p3);
            msg.Write(p3_1_1);
            msg.Write(p3_1_2);
            msg.Write(p3_2_1);
            msg.Write(p3_2_2);
            msg.Write(p3_3);
            msg.Write(p4_1);
            msg.Write(p4_2);
            msg.Write(p4_3);
            msg.Write(p4_4);
            msg.Write(Stat_DamageResistance);
            msg.Write(Stat_MoveSpeed);
            msg.Write(Stat_LeapDistance);
            msg.Write(Stat_MeleeDamage);
            msg.Write(Stat_ProjectileDamage);
            msg.Write(Stat_MoneyMagnet);
        }
        /// <summary>
        /// Reads the 30 flags and then the six stat bytes, in the same order as Pack.
        /// </summary>
        public void Unpack(Lidgren.Network.NetBuffer msg) {
            p1 = msg.ReadBoolean();
            p1_1_1 = msg.ReadBoolean();
            p1_1_2 = msg.ReadBoolean();
            p1_1_3 = msg.ReadBoolean();
            p1_2_1 = msg.ReadBoolean();
            p1_2_2 = msg.ReadBoolean();
            p1_2_3 = msg.ReadBoolean();
            p1_3_1 = msg.ReadBoolean();
            p1_3_2 = msg.ReadBoolean();
            p1_3_3 = msg.ReadBoolean();
            p2 = msg.ReadBoolean();
            p2_1_1 = msg.ReadBoolean();
            p2_1_2 = msg.ReadBoolean();
            p2_1_3 = msg.ReadBoolean();
            p2_2_1 = msg.ReadBoolean();
            p2_2_2 = msg.ReadBoolean();
            p2_2_3 = msg.ReadBoolean();
            p2_3_1 = msg.ReadBoolean();
            p2_3_2 = msg.ReadBoolean();
            p2_3_3 = msg.ReadBoolean();
            p3 = msg.ReadBoolean();
            p3_1_1 = msg.ReadBoolean();
            p3_1_2 = msg.ReadBoolean();
            p3_2_1 = msg.ReadBoolean();
            p3_2_2 = msg.ReadBoolean();
            p3_3 = msg.ReadBoolean();
            p4_1 = msg.ReadBoolean();
            p4_2 = msg.ReadBoolean();
            p4_3 = msg.ReadBoolean();
            p4_4 = msg.ReadBoolean();
            Stat_DamageResistance = msg.ReadByte();
            Stat_MoveSpeed = msg.ReadByte();
            Stat_LeapDistance = msg.ReadByte();
            Stat_MeleeDamage = msg.ReadByte();
            Stat_ProjectileDamage = msg.ReadByte();
            Stat_MoneyMagnet = msg.ReadByte();
        }
    }
}
