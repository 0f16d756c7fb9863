/*
 * Holds one participant's session state: who controls it, the character it drives, money,
 * materials, cosmetics, weapons and item use, backed by a SaveData object. LoadSave copies save
 * fields into the player's own fields and UpdateSave writes them back. SaveData must be set before
 * the Perks, Progress, Stats and Inventory properties, UpdateInventory or SetItemInUse are used.
 * The increase and decrease methods change money or materials, can broadcast the new total through
 * a network event on Character, and feed Stats and Steam user stats when the character is a
 * player. PackInitInfo and UnpackInitInfo serialise the level and in-use flags in matching order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Entities.Characters;
using Lidgren.Network;
using TALBETRA.Network;
using SFML.Graphics;
using TALBETRA.Entities.Objects;
using TALBETRA.UI;

namespace TALBETRA.Entities
{
    class Player
    {
        public string Name = "";
        public int NameFont = -1;

        /// <summary>
        /// The client currently controlling the player.
        /// </summary>
        public Client Client;

        /// <summary>
        /// The entity (character or otherwise) currently being controlled by the player.
        /// </summary>
        public Characters.Character Character;
        /// <summary>
        /// Cached copy of Character.NetworkID, set by the constructors and SetCharacter; stays -1
        /// when constructed without a character.
        /// </summary>
        public int CharacterNetworkID = -1;

        /// <summary>
        /// UpdateSave casts this to MapRupert, so anything assigned here must be a MapRupert or the
        /// member access on the null cast result throws.
        /// </summary>
        public Characters.Character OverMapCharacter;

        public ControlType ControlType = ControlType.None;
        public int JoystickId = 0;

        public PlayerHUD PlayerHUD;

        /// <summary>
        /// These starting values only last until LoadSave overwrites them from the save.
        /// </summary>
        protected int _Money = 1000, _Materials = 1000;
        public int Money
        {
            get { return _Money; }
            set { _Money = value; }
        }
        public int Materials
        {
            get { return _Materials; }
            set { _Materials = value; }
        }

        public int Hat = 0, Facewear = 0;
        public int HatBuff = 0, FacewearBuff = 0;
        public int Hair = 1, Head = 0;

        public int Weapon_SpecialID = 0;
        public int Weapon_SidearmID = 0;
        public int Weapon_MeleeID = 0;

        /// <summary>
        /// Only MoneyInc adds to this; MoneyDec leaves it unchanged.
        /// </summary>
        public int MoneyThisRound = 0;
        /// <summary>
        /// Snapshot of item 0's amount, taken in SetItemInUse while facewear unlock 10 is still
        /// locked; UpdateInventory unlocks it once the amount falls 6000 or more below this.
        /// </summary>
        int ZombieRepellentAmountLast = 0;
        public bool BeenWizardThisSession = false;

        public int SaveID = -1;
        public SaveData SaveData;
        public Perks Perks
        {
            get { return SaveData.Perks; }
            set { SaveData.Perks = value; }
        }
        public Progress Progress
        {
            get { return SaveData.Progress; }
            set { SaveData.Progress = value; }
        }
        public Stats Stats
        {
            get { return SaveData.Stats; }
            set { SaveData.Stats = value; }
        }
        public Inventory Inventory
        {
            get { return SaveData.Inventory; }
            set { SaveData.Inventory = value; }
        }
        /// <summary>
        /// One flag per item number. Its count drives the PackInitInfo and UnpackInitInfo loops, so
        /// both ends must hold lists of the same length.
        /// </summary>
        public List<bool> ItemsInUse = new List<bool>() { false, false, false, false, false }; // is wearing zombie nose, is using zombie repellent
        /// <summary>
        /// Last whole value sent over the network per item, used by UpdateInventory to throttle
        /// inventory events.
        /// </summary>
        List<int> ItemValuLastSync = new List<int>()  { 0, 0, 0, 0, 0 }; // is wearing zombie nose, is using zombie repellent

        public int LevelID = 0;

        public int DistanceTillNextEncounter = -1;
        public float DistanceTillNextMiniGame = -1;

        public int LoadingIntoLevelID = -1;

        public BattleZone BattleZone;

        /// <summary>
        /// Leaves SaveData null, so the save-backed properties throw a NullReferenceException until
        /// LoadSave is called.
        /// </summary>
        public Player(Characters.Character character, string name = "")
        {
            Character = character;
            if (Character != null)
                CharacterNetworkID = Character.NetworkID;
            Name = name;
        }
        /// <summary>
        /// Delegates to LoadSave, so SaveID stays -1.
        /// </summary>
        public Player(Characters.Character character, SaveData saveData)
        {
            Character = character;
            if (Character != null)
                CharacterNetworkID = Character.NetworkID;

            LoadSave(saveData);
        }
        /// <summary>
        /// Copies save fields into the player's fields. A saved EncDist below 50 is raised to 50
        /// unless it is 0. For example, 30 becomes 50, while 0 and 80 are kept.
        /// </summary>
        public void LoadSave(SaveData saveData, int saveID = -1)
        {
            SaveData = saveData;
            SaveID = saveID;

            Name = SaveData.CharacterName;
            NameFont = SaveData.CharacterNameFont;
            Money = SaveData.Money;
            Materials = SaveData.Materials;
            Hat = SaveData.Hat;
            Facewear = SaveData.Facewear;
            Hair = SaveData.Hair;
            Head = SaveData.Head;
            Weapon_SpecialID = SaveData.Weapon_SpecialID;
            Weapon_SidearmID = SaveData.Weapon_SidearmID;
            Weapon_MeleeID = SaveData.Weapon_MeleeID;

            // Fix too small values
            DistanceTillNextEncounter = SaveData.EncDist < 50 && SaveData.EncDist != 0 ? 50 : SaveData.EncDist;

            // A buff of zero or less falls back to the item itself. For example, HatBuff 0 with
            // Hat 3 gives HatBuff 3.
            HatBuff = SaveData.HatBuff <= 0 ? Hat : SaveData.HatBuff;
            FacewearBuff = SaveData.FacewearBuff <= 0 ? Facewear : SaveData.FacewearBuff;
        }

        /// <summary>
        /// Does nothing without SaveData. The colourable flags are recomputed from the current hat
        /// and facewear on every call.
        /// </summary>
        public void UpdateSave(bool updateHealth)
        {
            if (SaveData == null)
                return;

            SaveData.Money = Money;
            SaveData.Materials = Materials;
            SaveData.Hat = Hat;
            SaveData.Facewear = Facewear;
            SaveData.HatBuff = HatBuff;
            SaveData.FacewearBuff = FacewearBuff;
            SaveData.CustomHatColour = Rupert.HatIsColourable(Hat);
            SaveData.CustomFacewearColour = Rupert.FacewearIsColourable(Facewear);
            SaveData.Weapon_SpecialID = Weapon_SpecialID;
            SaveData.Weapon_SidearmID = Weapon_SidearmID;
            SaveData.Weapon_MeleeID = Weapon_MeleeID;
            // Dynamite ammo is saved only when the controlled character is a Rupert.
            if (Character is Characters.Rupert)
                SaveData.DynamiteAmmo = (Character as Characters.Rupert).Weapon_Dynamite.Ammo;

            // A health of 0 is saved as HealthMax, so a character that died loads back at full
            // health.
            if (Character != null && updateHealth)
                SaveData.CurrentHealth = (int)(Character.Health == 0 ? Character.HealthMax : Character.Health);

            if (OverMapCharacter != null)
            {
                // The map character keeps the way it faces; only its looks follow the save
                SaveData.MapOrien = (OverMapCharacter as Characters.MapRupert).Orientation;
                (OverMapCharacter as Characters.MapRupert).ReadSave(SaveData);
            }
        }

        /// <summary>
        /// Unlike the constructors, this does not check for null; a null character throws when its
        /// NetworkID is read.
        /// </summary>
        public void SetCharacter(Characters.Character character)
        {
            Character = character;
            CharacterNetworkID = Character.NetworkID;
        }

        /// <summary>
        /// Player numbers 1 to 4 get distinct colours; any other number, including 0, gets white.
        /// Alpha is applied in every case.
        /// </summary>
        public static Color GetColor(int playerNo, byte alpha = 255)
        {
            switch (playerNo)
            {
                case 1:
                    return new Color(76, 198, 255, alpha);
                case 2:
                    return new Color(255, 30, 45, alpha);
                case 3:
                    return new Color(64, 255, 43, alpha);
                case 4:
                    return new Color(255, 199, 17, alpha);
            }
            return new Color(255, 255, 255, alpha);
        }

        /// <summary>
        /// Has no sign check, so a negative amount lowers Money and MoneyThisRound. Steam
        /// milestones compare the stat before and after the call. For example, a stat of 9000 plus
        /// 2000 crosses 10000 and reports 10000 of 50000.
        /// </summary>
        public void MoneyInc(int amount = 1, bool sendNetworkEvent = true)
        {
            Money += amount;
            MoneyThisRound += amount;

            if (sendNetworkEvent)
                Character.NetworkObjectEvent((int)NetworkCharacterEvent.Money, Money);
            if (Character.IsPlayer())
            {
                Stats.MoneyEarned += amount;
                if (Game.SteamworksEnabled)
                {
                    if (Steamworks.SteamUserStats.GetStat("money", out int stat))
                    {
                        int newMoney = stat + amount;
                        Steamworks.SteamUserStats.SetStat("money", newMoney);
                        // Only the first matching branch runs. For example, 9000 plus 20000
                        // crosses both 10000 and 25000 but reports only 10000. Reaching 50000 sets
                        // the achievement and stores stats at once.
                        if (newMoney >= 50000 && stat < 50000)
                        {
                            Steamworks.SteamUserStats.SetAchievement("MONEY_50K");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                        else
                        {
                            if (newMoney >= 10000 && stat < 10000)
                                Steamworks.SteamUserStats.IndicateAchievementProgress("MONEY_50K", 10000, 50000);
                            else if (newMoney >= 25000 && stat < 25000)
                                Steamworks.SteamUserStats.IndicateAchievementProgress("MONEY_50K", 25000, 50000);
                            else if (newMoney >= 40000 && stat < 40000)
                                Steamworks.SteamUserStats.IndicateAchievementProgress("MONEY_50K", 40000, 50000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores amounts of zero or less and clamps Money at 0. With Money 300 and amount 500,
        /// Money becomes 0, yet the Steam stat still grows by the full 500.
        /// </summary>
        public void MoneyDec(int amount = 1, bool sendNetworkEvent = true, bool death = false)
        {
            if (amount <= 0)
                return;

            Money = Math.Max(Money - amount, 0);

            if (sendNetworkEvent)
                Character.NetworkObjectEvent((int)NetworkCharacterEvent.Money, Money);
            // The first spend that is not a death sets SpentMoney once and, if events are enabled,
            // also sends the Unslept event.
            if (!death && SaveData?.Progress != null && !SaveData.Progress.SpentMoney)
            {
                SaveData.Progress.SpentMoney = true;
                if (sendNetworkEvent)
                    Character.NetworkObjectEvent((int)NetworkCharacterEvent.Unslept);
            }

            if (Character.IsPlayer())
            {
                if (death)
                {
                    if (Game.SteamworksEnabled && Steamworks.SteamUserStats.GetStat("money_lost", out int money_lost))
                        Steamworks.SteamUserStats.SetStat("money_lost", money_lost + amount);
                }
                else
                {
                    if (Game.SteamworksEnabled && Steamworks.SteamUserStats.GetStat("money_spent", out int stat))
                        Steamworks.SteamUserStats.SetStat("money_spent", stat + amount);
                }
            }
        }

        /// <summary>
        /// Unlike MoneyInc, this has no achievement milestones and no per-round total.
        /// </summary>
        public void MaterialsInc(int amount = 1, bool sendNetworkEvent = true)
        {
            Materials += amount;

            if (sendNetworkEvent)
                Character.NetworkObjectEvent((int)NetworkCharacterEvent.Materials, Materials);
            if (Character.IsPlayer())
            {
                Stats.MaterialsEarned += amount;
                if (Game.SteamworksEnabled)
                {
                    if (Steamworks.SteamUserStats.GetStat("materials", out int stat))
                    {
                        int newMaterials = stat + amount;
                        Steamworks.SteamUserStats.SetStat("materials", newMaterials);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike MoneyDec, this has no clamp or amount check, so an amount larger than Materials
        /// leaves it negative.
        /// </summary>
        public void MaterialsDec(int amount = 1, bool sendNetworkEvent = true)
        {
            Materials -= amount;

            if (sendNetworkEvent)
                Character.NetworkObjectEvent((int)NetworkCharacterEvent.Materials, Materials);
            if (Character.IsPlayer())
            {
                if (Game.SteamworksEnabled && Steamworks.SteamUserStats.GetStat("materials_spent", out int stat))
                    Steamworks.SteamUserStats.SetStat("materials_spent", stat + amount);
            }
        }

        /// <summary>
        /// Negative amounts become 0 before they are stored.
        /// </summary>
        public void UpdateInventory(int itemNo, float amount, bool sendNetworkEvent = true)
        {
            if (amount < 0)
                amount = 0;

            Inventory.SetItemAmount(itemNo, amount);
            // Example: with a snapshot of 10000, an amount of 4000 or lower unlocks facewear 10.
            if (SaveData.FacewearUnlocks.Count > 0 && !SaveData.FacewearUnlocks[10] && amount <= ZombieRepellentAmountLast - 6000) // Plague mask
            {
                SaveData.FacewearUnlocks[10] = true;
                if (Game.SteamworksEnabled)
                {
                    Steamworks.SteamUserStats.SetAchievement("UNLOCK_PLAGUEMASK");
                    Steamworks.SteamUserStats.StoreStats();
                }
            }

            // Only items 0 to 4 are synced. A value is sent when its ceiling differs from the last
            // one sent by at least 20, or when it reaches 0. For example, with 100 last sent, 85.3
            // gives 86 and is skipped, while 79.2 gives 80 and is sent.
            if (sendNetworkEvent && itemNo <= 4)
            {
                int newValue = (int)Math.Ceiling(amount);
                if (newValue != ItemValuLastSync[itemNo] && (newValue == 0 || Math.Abs(newValue - ItemValuLastSync[itemNo]) >= 20))
                {
                    Character.NetworkObjectEvent((int)NetworkCharacterEvent.Inventory, (byte)itemNo, newValue);
                    ItemValuLastSync[itemNo] = newValue;
                }
            }
        }
        /// <summary>
        /// Re-applies the item's current amount, which runs the unlock check and sync throttle
        /// again.
        /// </summary>
        public void UpdateInventory(int itemNo, bool sendNetworkEvent = true)
        {
            UpdateInventory(itemNo, Inventory.GetItemAmount(itemNo), sendNetworkEvent);
        }

        /// <summary>
        /// Returns early if the flag already matches. A request to use an item with no amount is
        /// turned into false, and that false is still stored and sent.
        /// </summary>
        public void SetItemInUse(int itemNo, bool inUse, bool sendNetworkEvent = true)
        {
            if (ItemsInUse[itemNo] == inUse)
                return;

            // No item to use
            if (inUse && Inventory.GetItemAmount(itemNo) <= 0)
                inUse = false;

            ItemsInUse[itemNo] = inUse;

            if (itemNo == 0 && SaveData.FacewearUnlocks.Count > 10 && !SaveData.FacewearUnlocks[10])
                ZombieRepellentAmountLast = Inventory.GetItemAmount(itemNo);

            if (sendNetworkEvent)
                Character.NetworkObjectEvent((int)NetworkCharacterEvent.ItemInUse, (byte)itemNo, inUse);
        }
        /// <summary>
        /// Sends no network events, so callers must sync the flags themselves.
        /// </summary>
        public void StopUsingAllItems()
        {
            for (int i = 0; i < ItemsInUse.Count; i++)
                SetItemInUse(i, false, false);
        }
        /// <summary>
        /// Writes LevelID as one byte, so values above 255 wrap. The flags follow with no count,
        /// and UnpackInitInfo must read them in this exact order.
        /// </summary>
        public virtual void PackInitInfo(NetBuffer buffer)
        {
            buffer.Write((byte)LevelID);

            for (int i = 0; i < ItemsInUse.Count; i++)
                buffer.Write(ItemsInUse[i]);
        }

        public virtual void UnpackInitInfo(NetBuffer buffer)
        {
            LevelID = buffer.ReadByte();
            
            for (int i = 0; i < ItemsInUse.Count; i++)
                ItemsInUse[i] = buffer.ReadBoolean();
        }

        /// <summary>
        /// The "^" placeholder becomes the one-based joystick number; for example, JoystickId 0
        /// gives "1". Any other control type, including None, returns an empty string.
        /// </summary>
        public string GetControlTypeString()
        {
            if (ControlType >= ControlType.Joypad1 && ControlType <= ControlType.Joypad4)
                return Language.UI_GAMEPAD.Replace("^", (JoystickId + 1).ToString());
            else if (ControlType == ControlType.Keyboard)
                return Language.UI_KEYBOARD;
            else if (ControlType == ControlType.Joypad1_Keyboard)
                return Language.UI_KEYBOARD_GAMEPAD.Replace("^", (JoystickId + 1).ToString());
            return "";
        }
    }
}
