/*
 * Handles what Rupert does after killing a character and builds the sidearm, special and melee
 * weapon objects he uses. OnKilledCharacter updates per-player stats and save-data unlocks, copies
 * kill counts into Steamworks stats, leaderboards and achievements when Steamworks is enabled, and
 * feeds a kill-streak tracker that swaps the special weapon once it reaches 16 entries. Each
 * GetWeapon method maps an integer id to a new weapon, then stacks perks, the damage stat, the hat
 * buff, the facewear buff and the near-death buff on it in that order. ChangeMeleeWeaponBackup
 * calls GetWeaponMelee only to read the chosen weapon's frame, then records melee unlocks in save
 * data.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.Weapons;
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// The base kill handling runs first. Killing a Maggot then returns at once, so it adds to
        /// no stat, Steamworks value or kill streak.
        /// </summary>
        public override void OnKilledCharacter(Character character, uint damageType = 0)
        {
            base.OnKilledCharacter(character, damageType);
            if (character is Maggot)
                return;
            // A boss kill adds one BossKills to every entry in Game.Players, not only to the
            // player who made the kill.
            if (character.MainBoss)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Stats == null)
                        return;
                    Game.Players[i].Stats.BossKills++;
                }
                // The boss-kill stat is read, increased by one and written back, and the new total
                // goes to the boss-kill leaderboard with keep-best, so the board holds the highest
                // total uploaded. If GetStat fails, nothing is written or uploaded.
                if (Game.SteamworksEnabled)
                {
                    if (Steamworks.SteamUserStats.GetStat("boss_kills", out int value))
                    {
                        value += 1;
                        Steamworks.SteamUserStats.SetStat("boss_kills", value);
                        Steamworks.SteamUserStats.UploadLeaderboardScore(Game.SteamLeaderboard_BossKills, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, value, new int[0], 0);
                    }
                }
            }

            // Per-killer stats need this character to be a player and PlayerNo to be a valid index
            // into Game.Players.
            if (Player && Game.Players.Count > PlayerNo)
            {
                Game.Players[PlayerNo].Stats.Kills++;

                // A boss kill counts here only with RIFLE damage while id 9 (built by
                // GetWeaponSpecial as LeverActionRifle) is in the special or primary slot. The
                // count stops rising at 10.
                if (character.MainBoss && damageType == DamageType.RIFLE && Game.Players[PlayerNo].Stats.BossesKilledWithLeverActionRifle < 10 && (Weapon_SpecialID == 9 || Weapon_PrimaryID == 9))
                {
                    Game.Players[PlayerNo].Stats.BossesKilledWithLeverActionRifle++;
                    // From the second such boss kill on, hat unlock 9 is set and the achievement
                    // is stored. For counts 2 through 10 this runs again on each qualifying kill
                    // and sets the same flag again.
                    if (IsPlayer() && Game.Players[PlayerNo].Stats.BossesKilledWithLeverActionRifle >= 2)
                    {
                        Game.Players[PlayerNo].SaveData.HatUnlocks[9] = true;
                        if (Game.SteamworksEnabled)
                        {
                            Steamworks.SteamUserStats.SetAchievement("UNLOCK_BLACKCOWBOYHAT");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                }

                // A fire kill raises the local KillsWithFire counter and, with Steamworks, the
                // kills_fire stat.
                if (damageType == DamageType.FIRE)
                {
                    Game.Players[PlayerNo].Stats.KillsWithFire++;
                    // Checking the unlock flag makes the 600-kill unlock and its achievement
                    // happen once. Later fire kills past 600 skip this block.
                    if (Game.Players[PlayerNo].Stats.KillsWithFire >= 600 && !Game.Players[PlayerNo].SaveData.FacewearUnlocks[(int)FacewearUnlocks.BlackGasMask])
                    {
                        Game.Players[PlayerNo].SaveData.FacewearUnlocks[(int)FacewearUnlocks.BlackGasMask] = true;
                        if (Game.SteamworksEnabled)
                        {
                            Steamworks.SteamUserStats.SetAchievement("UNLOCK_BLACKGASMASK");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                    if (Game.SteamworksEnabled)
                    {
                        if (Steamworks.SteamUserStats.GetStat("kills_fire", out int value))
                            Steamworks.SteamUserStats.SetStat("kills_fire", value + 1);
                    }
                }

                // This is the global kill total in Steamworks. StoreStats runs only when the 25000
                // achievement is set, so the other SetStat calls in this branch are not stored
                // here.
                if (Game.SteamworksEnabled)
                {
                    if (Steamworks.SteamUserStats.GetStat("kills", out int value))
                    {
                        value++;
                        Steamworks.SteamUserStats.SetStat("kills", value);
                        // Because of >=, the achievement is set again on every kill from 25000 on.
                        // Progress is shown only at exactly 10000, 15000 and 20000: a total going
                        // from 14999 to 15000 shows 15000 of 25000.
                        if (value >= 25000)
                        {
                            Steamworks.SteamUserStats.SetAchievement("KILLS_25K");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                        else if (value == 10000)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("KILLS_25K", (uint)value, 25000);
                        else if (value == 15000)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("KILLS_25K", (uint)value, 25000);
                        else if (value == 20000)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("KILLS_25K", (uint)value, 25000);
                    }

                    // The else-if chain puts each kill into at most one weapon-family stat. A SUPA
                    // variant raises both the family stat and its own stat: a SUPA_SHOTGUN kill
                    // adds one to kills_shotgun and one to kills_supa_shotgun.
                    if ((damageType == DamageType.SHOTGUN || damageType == DamageType.SUPA_SHOTGUN) && Steamworks.SteamUserStats.GetStat("kills_shotgun", out int shotgunKills))
                    {
                        Steamworks.SteamUserStats.SetStat("kills_shotgun", shotgunKills + 1);
                        if (damageType == DamageType.SUPA_SHOTGUN && Steamworks.SteamUserStats.GetStat("kills_supa_shotgun", out int supaShotgunKills))
                            Steamworks.SteamUserStats.SetStat("kills_supa_shotgun", supaShotgunKills + 1);
                    }
                    else if ((damageType == DamageType.RIFLE || damageType == DamageType.SUPA_SNIPER) && Steamworks.SteamUserStats.GetStat("kills_rifle", out int rifleKills))
                    {
                        Steamworks.SteamUserStats.SetStat("kills_rifle", rifleKills + 1);
                        if (damageType == DamageType.SUPA_SNIPER && Steamworks.SteamUserStats.GetStat("kills_supa_sniper", out int supaSniperKills))
                            Steamworks.SteamUserStats.SetStat("kills_supa_sniper", supaSniperKills + 1);
                    }
                    else if ((damageType == DamageType.AUTORIFLE || damageType == DamageType.SUPA_MG) && Steamworks.SteamUserStats.GetStat("kills_autorifle", out int autorifleKills))
                    {
                        Steamworks.SteamUserStats.SetStat("kills_autorifle", autorifleKills + 1);
                        if (damageType == DamageType.SUPA_MG && Steamworks.SteamUserStats.GetStat("kills_supa_mg", out int supaMgKills))
                            Steamworks.SteamUserStats.SetStat("kills_supa_mg", supaMgKills + 1);
                    }
                    else if ((damageType == DamageType.PISTOL || damageType == DamageType.REVOLVER || damageType == DamageType.HAND_CROSSBOW) && Steamworks.SteamUserStats.GetStat("kills_sidearm", out int sidearmKills))
                        Steamworks.SteamUserStats.SetStat("kills_sidearm", sidearmKills + 1);
                    else if (DamageType.MELEE(damageType) && Steamworks.SteamUserStats.GetStat("kills_melee", out int meleeKills))
                        Steamworks.SteamUserStats.SetStat("kills_melee", meleeKills + 1);
                    else if (damageType == DamageType.SAW && Steamworks.SteamUserStats.GetStat("kills_saw", out int sawKills))
                        Steamworks.SteamUserStats.SetStat("kills_saw", sawKills + 1);
                    else if (damageType == DamageType.EXPLOSIVE && Steamworks.SteamUserStats.GetStat("kills_explosives", out int explosiveKills))
                    {
                        // At 1000 or more explosive kills, the mining helmet is unlocked once,
                        // together with the EXPLOSIVE achievement. The total comes from the
                        // Steamworks stat, so this unlock happens only while Steamworks is
                        // enabled.
                        explosiveKills++;
                        Steamworks.SteamUserStats.SetStat("kills_explosives", explosiveKills);
                        if (explosiveKills >= 1000 && !Game.Players[PlayerNo].SaveData.HatUnlocks[(int)HatUnlocks.MiningHelmet])
                        {
                            Game.Players[PlayerNo].SaveData.HatUnlocks[(int)HatUnlocks.MiningHelmet] = true;
                            Steamworks.SteamUserStats.SetAchievement("EXPLOSIVE");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                }
            }

            // A streak entry is added only when Weapon_SpecialID is above 3 and no mounted gun is
            // in use. The victim must not be a Maggot, Bat or ZombieChicken, and melee, fire,
            // acid, explosive, thrown and SUPA damage don't count. The Count < 16 check stops
            // adding once the tracker is full.
            if (KillStreakEnabled && Weapon_SpecialID > 3 && !UsingMountedGun && !(character is Maggot) && !(character is Bat) && !(character is ZombieChicken) && !DamageType.MELEE(damageType) && damageType != DamageType.FIRE && damageType != DamageType.ACID && damageType != DamageType.EXPLOSIVE && damageType != DamageType.THROWN && !DamageType.SUPA(damageType) && KillStreakTracker.Count < 16)
            {
                // Each qualifying kill adds an entry of 5. The number of entries, not the stored
                // values, decides when the streak is complete.
                KillStreakTracker.Add(5);

                // The 16th entry swaps in a weapon by group: ids 8, 11 and 14 go to 2, ids 9, 12
                // and 15 go to 3, and ids 10, 13 and 16 go to 1. Other ids above 3, such as 4 or
                // 17, are not swapped. Example: with 15 entries and id 12, the next kill makes 16
                // and calls ChangeSpecialWeapon(3).
                if (KillStreakTracker.Count >= 16)
                {
                    if (Weapon_SpecialID == 8 || Weapon_SpecialID == 11 || Weapon_SpecialID == 14)
                        ChangeSpecialWeapon(2);
                    else if (Weapon_SpecialID == 9 || Weapon_SpecialID == 12 || Weapon_SpecialID == 15)
                        ChangeSpecialWeapon(3);
                    else if (Weapon_SpecialID == 10 || Weapon_SpecialID == 13 || Weapon_SpecialID == 16)
                        ChangeSpecialWeapon(1);
                    // Every entry is reset to 5 but the count stays at 16, so the Count < 16 check
                    // blocks new entries while the tracker stays full.
                    for (int i = 0; i < KillStreakTracker.Count; i++)
                        KillStreakTracker[i] = 5;
                    string animFile = "";
                    // The overlay is chosen from Weapon_SpecialID as read after the change call.
                    // Ids 1, 2 and 3 select the machine gun, shotgun and sniper overlays.
                    switch (Weapon_SpecialID)
                    {
                        case 1:
                            animFile = "gui/overlay/powerup/supaMG.xml";
                            break;
                        case 2:
                            animFile = "gui/overlay/powerup/supaShotgun.xml";
                            break;
                        case 3:
                            animFile = "gui/overlay/powerup/supaSniper.xml";
                            break;
                    }
                    // The overlay removes itself when its animation ends. It is placed 200 units
                    // above the character on Layer_OtherAbove.
                    AnimatedSprite sprite = Graphics.GetAnimatedSprite(Game, animFile);
                    sprite.RemoveOnAnimationFinish = true;
                    sprite.Position = new Vector2f(X, Y - 200);
                    Game.Layer_OtherAbove.AddChild(sprite);
                }
                // The HUD receives the tracker count after every qualifying kill, including the
                // one that completes the streak.
                Game.HUD.UpdateKillStreakTracker(PlayerNo, KillStreakTracker.Count);
            }
        }
        /// <summary>
        /// Sets the backup melee weapon. For a type below 10 it also marks melee unlock type - 1 in
        /// save data, so type 1 writes index 0.
        /// </summary>
        public void ChangeMeleeWeaponBackup(int type, bool sendNetworkEvent = true)
        {
            // The swap sound's volume is scaled by X relative to Game.Camera.
            Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera));

            BackupWeaponID = type;
            // A full melee weapon is built through GetWeaponMelee only to copy its Frame. The
            // instance itself is not kept.
            BackupWeaponFrame = GetWeaponMelee(type).Frame;

            // Event 31 sends type as a byte. Passing false for sendNetworkEvent applies the change
            // locally without sending the event.
            if (Game.Multiplayer && sendNetworkEvent)
                NetworkObjectEvent(31, (byte)type, true);

            // Only types 1 through 9 are recorded as unlocks. Type 10 and above only change the
            // backup weapon.
            if (type < 10)
            {
                if (Game.LocalMultiplayer)
                {
                    // In local multiplayer, every player gets the new backup melee unlock, not
                    // just this one.
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        // An empty unlock list, or a type past the end of the list, skips the
                        // write. Type 4, for example, needs at least 4 entries.
                        if (Game.Players[i].SaveData.WeaponUnlocks_Melee.Count != 0 && type - 1 < Game.Players[i].SaveData.WeaponUnlocks_Melee.Count)
                            Game.Players[i].SaveData.WeaponUnlocks_Melee[type - 1] = true;
                    }
                }
                else
                    if (Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee.Count != 0 && type - 1 < Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee.Count)
                    Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[type - 1] = true;
            }
        }

        /// <summary>
        /// Builds the sidearm for id, stores the final id in Weapon_SidearmID, then applies the
        /// stat, hat, facewear and near-death buffs in order.
        /// </summary>
        public ProjectileWeapon GetWeaponSidearm(int id)
        {
            ProjectileWeapon weap = null;
            // Facewear 20 and 30 override the requested id. With 20, every request yields
            // HandBlast (6); with 30, every request yields AcidSpit (7).
            if (FacewearBuff == 20)
                id = 6;
            else if (FacewearBuff == 30)
                id = 7;

            Weapon_SidearmID = id;

            switch (id)
            {
                case 1:
                    {
                        weap = new Weapons.Sidearms.Revolver1(Game, this);
                        break;
                    }
                case 2:
                    {
                        weap = new Weapons.Sidearms.Revolver2(Game, this);
                        break;
                    }
                case 3:
                    {
                        weap = new Weapons.Sidearms.Pistol1(Game, this);
                        break;
                    }
                case 4:
                    {
                        weap = new Weapons.Sidearms.Pistol2(Game, this);
                        break;
                    }
                case 5:
                    {
                        weap = new Weapons.Sidearms.HandCrossbow(Game, this);
                        break;
                    }
                case 6:
                    {
                        weap = new Weapons.Sidearms.HandBlast(Game, this);
                        break;
                    }
                case 7:
                    {
                        weap = new Weapons.Sidearms.AcidSpit(Game, this);
                        break;
                    }
            }

            // The projectile damage stat adds 0.005 per point: a stat of 20 gives
            // ApplyDamageBuff(0.1).
            if (Perks.Stat_ProjectileDamage != 0)
                weap.ApplyDamageBuff(0.005f * Perks.Stat_ProjectileDamage);

            // Hat and facewear buffs stack. If both are 23, the sidearm gets 0.04 from the hat and
            // then 0.02 from the facewear.
            switch (HatBuff)
            {
                case 15:
                    weap.ApplyDamageBuff(0.1f);
                    break;
                case 23:
                    weap.ApplyDamageBuff(0.04f);
                    break;
                case 29:
                    weap.ApplyDamageBuff(0.08f);
                    break;
            }

            switch (FacewearBuff)
            {
                case 7:
                    weap.ApplyDamageBuff(0.1f);
                    break;
                case 8:
                    weap.ApplyDamageBuff(0.3f);
                    break;
                case 21:
                    // Facewear 21 changes only the HandCrossbow (id 5). It halves FireGap (0.8
                    // would become 0.4) and sets the reload delay and reload time to fixed values
                    // of 0.1 and 0.4.
                    if (id == 5)
                    {
                        weap.FireGap /= 2;
                        (weap as Weapons.Sidearms.HandCrossbow).ReloadDelay = 0.1f;
                        (weap as Weapons.Sidearms.HandCrossbow).ReloadTime = 0.4f;
                    }
                    break;
                case 23:
                    weap.ApplyDamageBuff(0.02f);
                    break;
            }

            // The near-death buff is added last, after all the other buffs.
            if (NearDeathDamageBuff)
                weap.ApplyDamageBuff(0.5f);

            // Hat 35 lets the hand crossbow heal allies.
            if (HatBuff == 35 && id == 5)
                (weap as Weapons.Sidearms.HandCrossbow).SetHealAllies(true);

            return weap;
        }

        /// <summary>
        /// Builds a special or primary weapon from id. Ids 5, 6 and 7, and any id outside 1–4 and
        /// 8–17, return null before any perk or buff is applied.
        /// </summary>
        public ProjectileWeapon GetWeaponSpecial(int id)
        {
            ProjectileWeapon weap = null;
            switch (id)
            {
                case 1:
                    {
                        weap = new Weapons.Special.MachineGun(Game, this);
                        break;
                    }
                case 2:
                    {
                        weap = new Weapons.Special.Shotgun(Game, this);
                        break;
                    }
                case 3:
                    {
                        weap = new Weapons.Special.SniperRifle(Game, this);
                        break;
                    }
                case 4:
                    {
                        weap = new Weapons.Special.Flamethrower(Game, this);
                        break;
                    }
                case 8:
                    {
                        weap = new Weapons.Primary.DoubleBarrelShotgun(Game, this);
                        break;
                    }
                case 9:
                    {
                        weap = new Weapons.Primary.LeverActionRifle(Game, this);
                        break;
                    }
                case 10:
                    {
                        weap = new Weapons.Primary.AutomaticRifle(Game, this);
                        break;
                    }
                case 11:
                    {
                        weap = new Weapons.Primary.PumpShotgun(Game, this);
                        break;
                    }
                case 12:
                    {
                        weap = new Weapons.Primary.BoltActionRifle(Game, this);
                        break;
                    }
                case 13:
                    {
                        weap = new Weapons.Primary.MondragonRifle(Game, this);
                        break;
                    }
                case 14:
                    {
                        weap = new Weapons.Primary.Blunderbuss(Game, this);
                        break;
                    }
                case 16:
                    {
                        weap = new Weapons.Primary.TommyGun(Game, this);
                        break;
                    }
                case 15:
                    {
                        weap = new Weapons.Primary.ScopedRifle(Game, this);
                        break;
                    }
                case 17:
                    {
                        weap = new Weapons.Primary.DynamiteLauncher(Game, this);
                        break;
                    }
            }
            if (weap == null)
                return weap;

            // Each group uses its own perk pair. Shotgun ids 2, 8, 11 and 14 use p1_1_*, rifle ids
            // 3, 9, 12 and 15 use p1_2_*, and machine gun group ids 1, 10, 13 and 16 use p1_3_*.
            // Ids 4 and 17 get no group perk.
            switch (id)
            {
                case 2:
                case 8:
                case 11:
                case 14:
                    if (Perks.p1_1_1)
                        weap.ApplyPerk(1);
                    if (Perks.p1_1_2)
                        weap.ApplyPerk(2);
                    break;
                case 3:
                case 9:
                case 12:
                case 15:
                    if (Perks.p1_2_1)
                        weap.ApplyPerk(1);
                    if (Perks.p1_2_2)
                        weap.ApplyPerk(2);
                    break;
                case 1:
                case 10:
                case 13:
                case 16:
                    if (Perks.p1_3_1)
                        weap.ApplyPerk(1);
                    if (Perks.p1_3_2)
                        weap.ApplyPerk(2);
                    break;
            }

            if (Perks.Stat_ProjectileDamage != 0)
                weap.ApplyDamageBuff(0.005f * Perks.Stat_ProjectileDamage);

            // Hats 1 and 2 buff only the shotgun group and the machine gun group, and hat 9 buffs
            // only id 9. Hats 14, 16, 23 and 29 buff every special weapon.
            switch (HatBuff)
            {
                case 1:
                    if (id == 2 || id == 8 || id == 11 || id == 14)
                        weap.ApplyDamageBuff(0.06f);
                    break;
                case 2:
                    if (id == 1 || id == 10 || id == 13 || id == 16)
                        weap.ApplyDamageBuff(0.06f);
                    break;
                case 9:
                    if (id == 9)
                        weap.ApplyDamageBuff(0.06f);
                    break;
                case 10:
                    if (id == 9)
                    {
                        // Hat 10 on id 9 replaces Damage, KnockBack, ProjectileSpeed and HitMax,
                        // which discards the values set above. That is why the projectile damage
                        // stat is applied again right after. HitMax is 1–3 with p1_2_1 and 2–4
                        // without it.
                        weap.Damage = 7500;
                        weap.KnockBack = 90;
                        weap.ProjectileSpeed = new MinMax(5000);
                        weap.HitMax = Perks.p1_2_1 ? new MinMax(1, 3) : new MinMax(2, 4);
                        if (Perks.Stat_ProjectileDamage != 0)
                            weap.ApplyDamageBuff(0.005f * Perks.Stat_ProjectileDamage);
                    }
                    break;
                case 14:
                    weap.ApplyDamageBuff(0.04f);
                    break;
                case 16:
                    weap.ApplyDamageBuff(0.08f);
                    break;
                case 23:
                    weap.ApplyDamageBuff(0.04f);
                    break;
                case 29:
                    weap.ApplyDamageBuff(0.08f);
                    break;
            }

            switch (FacewearBuff)
            {
                case 5:
                    // Facewear 5 sets a fixed Recoil of 2 and Spread of 4 for the machine gun
                    // group. The last id is compared against the ProjectileWeapon.TOMMY_GUN
                    // constant, not a literal.
                    if (id == 1 || id == 10 || id == 13 || id == ProjectileWeapon.TOMMY_GUN)
                    {
                        weap.Recoil = 2;
                        weap.Spread = 4;
                    }
                    break;
                case 6:
                    // Facewear 6 raises the upper HitMax bound by one for the rifle group, so 2–4
                    // becomes 2–5.
                    if (id == 3 || id == 9 || id == 12 || id == ProjectileWeapon.SCOPED_RIFLE)
                        weap.HitMax.Max += 1;
                    break;
                case 17:
                    // Facewear 17 adds one to ProjectileAmount for the shotgun group.
                    if (id == 2 || id == 8 || id == 11 || id == 14)
                        weap.ProjectileAmount += 1;
                    break;
                case 23:
                    weap.ApplyDamageBuff(0.02f);
                    break;
            }

            if (NearDeathDamageBuff)
                weap.ApplyDamageBuff(0.5f);

            return weap;
        }

        /// <summary>
        /// Builds a melee weapon from id. Any id outside 1–13 returns null; for a character that is
        /// not a player, it also clears the current melee weapon and hides the model's "melee"
        /// node.
        /// </summary>
        public MeleeWeapon GetWeaponMelee(int id)
        {
            MeleeWeapon weap = null;
            switch (id)
            {
                case 1:
                    {
                        weap = new Weapons.Melee.CricketBat(Game, this);
                        break;
                    }
                case 2:
                    {
                        weap = new Weapons.Melee.Pipe(Game, this);
                        break;
                    }
                case 3:
                    {
                        weap = new Weapons.Melee.MorningStar(Game, this);
                        break;
                    }
                case 4:
                    {
                        weap = new Weapons.Melee.SledgeHammer(Game, this);
                        break;
                    }
                case 5:
                    {
                        weap = new Weapons.Melee.KitchenKnife(Game, this);
                        break;
                    }
                case 6:
                    {
                        weap = new Weapons.Melee.ButchersKnife(Game, this);
                        break;
                    }
                case 7:
                    {
                        weap = new Weapons.Melee.Machete(Game, this);
                        break;
                    }
                case 8:
                    {
                        weap = new Weapons.Melee.Sword(Game, this);
                        break;
                    }
                case 9:
                    {
                        weap = new Weapons.Melee.Shovel(Game, this);
                        break;
                    }
                case 10:
                    {
                        weap = new Weapons.Melee.BaseballBat(Game, this);
                        break;
                    }
                case 11:
                    {
                        weap = new Weapons.Melee.WoodAxe(Game, this);
                        break;
                    }
                case 12:
                    {
                        weap = new Weapons.Melee.ChainBoneSaw(Game, this);
                        break;
                    }
                case 13:
                    {
                        weap = new Weapons.Melee.Broadsword(Game, this);
                        break;
                    }
            }
            if (weap == null)
            {
                if (!IsPlayer())
                {
                    Weapon_Melee = null;
                    Weapon_MeleeID = 0;
                    // Model.Anim is used through dynamic, so GetNode and Hide are resolved at run
                    // time, not at compile time.
                    dynamic anim = Model.Anim;
                    if (anim != null)
                    {
                        dynamic melee_holder = anim.GetNode("melee");
                        if (melee_holder != null)
                            melee_holder.Hide();
                    }
                }
                return null;
            }

            // Every melee weapon built here limits its sound effects.
            weap.LimitSoundEffects = true;

            // Perks p3 and p3_3 apply to every melee id. Ids 5, 6, 7, 8, 11 and 13 then use
            // p3_1_*, and ids 1, 2, 3, 4 and 10 use p3_2_*. Ids 9 and 12 get neither pair.
            if (Perks.p3)
                weap.ApplyPerk(0);
            if (Perks.p3_3)
                weap.ApplyPerk(3);

            switch (id)
            {
                case 5:
                case 6:
                case 7:
                case 8:
                case 11:
                case 13:
                    if (Perks.p3_1_1)
                        weap.ApplyPerk(1);
                    if (Perks.p3_1_2)
                        weap.ApplyPerk(2);
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 10:
                    if (Perks.p3_2_1)
                        weap.ApplyPerk(1);
                    if (Perks.p3_2_2)
                        weap.ApplyPerk(2);
                    break;
            }

            if (Perks.Stat_MeleeDamage != 0)
                weap.ApplyDamageBuff(0.005f * Perks.Stat_MeleeDamage);

            switch (HatBuff)
            {
                case 12:
                    // Hat 12 adds half of the current knockback: 40 becomes 60.
                    weap.KnockBack += weap.KnockBack * 0.5f;
                    break;
                case 18:
                    weap.ApplyDamageBuff(0.2f);
                    break;
                case 23:
                    weap.ApplyDamageBuff(0.04f);
                    break;
                case 29:
                    weap.ApplyDamageBuff(0.08f);
                    break;
            }

            switch (FacewearBuff)
            {
                case 3:
                    weap.ApplyDamageBuff(0.08f);
                    break;
                case 4:
                    weap.ApplyDamageBuff(0.25f);
                    break;
                case 15:
                    // Facewear 15 and 16 each add 60% of the current knockback: 40 becomes 64.
                    weap.KnockBack += weap.KnockBack * 0.6f;
                    break;
                case 16:
                    weap.KnockBack += weap.KnockBack * 0.6f;
                    weap.KnockBackAnim = true;
                    // The knockback animation chance rises by 2 but never above 10.
                    weap.KnockBackAnimChance = Math.Min(weap.KnockBackAnimChance + 2, 10);
                    break;
                case 22:
                    // Facewear 22 doubles Damage after the stat and hat buffs and before the
                    // near-death buff.
                    weap.Damage *= 2;
                    break;
                case 23:
                    weap.ApplyDamageBuff(0.02f);
                    break;
                case 25:
                    // The chances are scaled and then truncated to uint: 10 × 1.25 = 12.5 gives
                    // 12. With facewear 26, a chance of 10 becomes 15.
                    weap.HeadRemoveChance = (uint)(weap.HeadRemoveChance * 1.25f);
                    weap.ArmRemoveChance = (uint)(weap.ArmRemoveChance * 1.25f);
                    break;
                case 26:
                    weap.HeadRemoveChance = (uint)(weap.HeadRemoveChance * 1.5f);
                    weap.ArmRemoveChance = (uint)(weap.ArmRemoveChance * 1.5f);
                    break;
            }

            if (NearDeathDamageBuff)
                weap.ApplyDamageBuff(0.5f);
            return weap;
        }
    }
}
