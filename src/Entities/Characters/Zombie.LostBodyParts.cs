/*
 * Reacts to a zombie losing a body part, picked by index: 0 is the head, 2 the legs, and 3 and 4
 * the arms. Each branch spawns gibs or blood and updates the zombie's animation and movement
 * state. On the server it also sends a network event carrying enough detail to replay the loss.
 * When a player-controlled Rupert caused the loss, it bumps Steam stats and per-player unlock
 * counters. In the head branch the frame is chosen before the network event, so the frame that is
 * sent is the one just set.
 */
using SFML.Graphics;
using SFML.System;
using System.Linq;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        protected virtual void OnLostBodyPart(int index, Vector2f HitPosition, Vector2f OriginPosition, object sourceObject = null, bool canExplode = true, uint damageType = 0)
        {
            // Index 1 is ignored outright, and any index other than 0, 2, 3 or 4 also falls
            // through every branch and does nothing.
            if(index == 1)
                return;

            // DECAPITATION
            if(index == 0)
            {
                // The head bursts into blood chunks only when every condition holds and the random
                // roll returns 0: head explosion allowed, no hat, no facewear, and damage that is
                // not SHARP. In every other case it is gibbed as a single piece.
                bool GoopHead = (!(CanExplodeHead && CurrentHat == 0 && CurrentFacewear == 0 && damageType != DamageType.SHARP) || Utils.RandomInt(0, 3) != 0);
                
                // Items are thrown away from the origin of the hit. An origin to the right of the
                // zombie gives a velocity range of -800..-200, and one to the left gives 200..800.
                DropHat(OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800));
                if(DropFacewearOnDeath)
                    DropFacewear(OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800));
                
                // Only the gib path sets this. The server event below reads its velocity and
                // ground Y, and that happens only on the same GoopHead path.
                Particle gibMask = null;
                if(GoopHead)
                    gibMask = (Particle)GibBodyPart(0, OriginPosition);
                else
                {
                    int count = Utils.RandomInt(5, 8);
                    // Scales the chunk count by the blood setting and keeps at least one chunk.
                    // For example, 6 chunks at BloodAmount 50 gives 3, and any count at
                    // BloodAmount 0 gives 1.
                    if(Game.Config.BloodAmount != 100)
                        count = (int)System.Math.Max(count * (Game.Config.BloodAmount / 100f), 1);

                    // The burst starts at the head's position, and a coin flip decides whether it
                    // draws on the layer above the other objects or on the normal one.
                    Particle.Explosion(
                        GetBodyPartPos(0),
                        count,
                        Utils.RandomInt(0, 1) == 0 ? Game.Layer_OtherAbove : Game.Layer_Other,
                        Game,
                        ObjectSpawnType.Blood_Chunk,
                        Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500,
                        true, false, 0, false, true
                    );
                }
                
                // The head slot is cleared before the kill and frame choice below, so the head is
                // already recorded as lost when they run.
                BodyParts[0] = 0;
                if(!IsDead() && DieOnDecapitation)
                {
                    // Only the server applies the killing damage, equal to all remaining Health.
                    // Clients only change the frame here.
                    if(Game.IsServer)
                        Damage(Health, damageType, sourceObject);

                    // Frame 21 is kept as it is. Otherwise a legless zombie goes to the
                    // incapacitated frame, and one with legs goes to one of two decapitation
                    // frames.
                    if(Model.CurrentFrame == 21)
                        Model.SetFrame(21);
                    else if(!HasLegs())
                        Model.SetFrame(ANIM_INCAPACITATED);
                    else
                    {
                        dynamic currFrameData = Model.CurrentFrame == ANIM_KNOCKDOWN;
                        // True when the source is at greater X while ScaleX is 1, or at smaller X
                        // while ScaleX is -1. A null source always gives false.
                        bool dir = (sourceObject != null && ((ScaleX == 1 && (sourceObject as Entity).X > X) || (ScaleX == -1 && (sourceObject as Entity).X < X)));
                        // Either a knockdown in progress or that source position selects the
                        // second decapitation frame.
                        if(currFrameData || dir)
                            Model.SetFrame(ANIM_DECAPITATED2);
                        else
                            Model.SetFrame(ANIM_DECAPITATED1);
                    }
                }
                
                if(Game.IsServer)
                {
                    // The gibbed case also sends the origin plus the gib's velocity and ground Y,
                    // each truncated to short. The burst case sends only the frame and false.
                    if(GoopHead)
                        NetworkObjectEvent(NET_DECAPPITTATION, (byte)Model.CurrentFrame, GoopHead, OriginPosition.X, OriginPosition.Y, (short)gibMask.Velocity.X, (short)gibMask.Velocity.Y, (short)gibMask.GroundY);
                    else
                        NetworkObjectEvent(NET_DECAPPITTATION, (byte)Model.CurrentFrame, false);
                }
                
                // Stats and unlocks count only when the source is a Rupert that IsPlayer reports
                // as player-controlled.
                if(sourceObject is Rupert && (sourceObject as Rupert).IsPlayer())
                {
                    if(TALBETRA.Game.SteamworksEnabled)
                    {
                        // Headshots
                        if(Steamworks.SteamUserStats.GetStat("zombie_head", out int headsShot))
                        {
                            // Reads the stored count, adds one and writes it back. Reaching 10000
                            // or more sets the achievement and stores it. The progress notice
                            // fires only at exactly 7500, so a count of 7499 becoming 7500 shows
                            // it once.
                            headsShot += 1;
                            Steamworks.SteamUserStats.SetStat("zombie_head", headsShot);

                            if(headsShot >= 10000)
                            {
                                Steamworks.SteamUserStats.SetAchievement("ZOMBIE_HEADS");
                                Steamworks.SteamUserStats.StoreStats();
                            }
                            else if(headsShot == 7500)
                                Steamworks.SteamUserStats.IndicateAchievementProgress("ZOMBIE_HEADS", 7500, 10000);
                        }
                        
                        // Traditional headshots
                        if(!DamageType.MELEE(damageType))
                        {
                            // Melee decapitations are left out of this counter.
                            if(Steamworks.SteamUserStats.GetStat("headshots", out int headshots))
                                Steamworks.SteamUserStats.SetStat("headshots", headshots + 1);
                        }
                    }
                    
                    // Rifle headshots for Darksteampunk mask
                    if(Game.Players[(sourceObject as Rupert).PlayerNo] != null)
                    {
                        // Rifle and SUPA_SNIPER kills go to one counter, and pistol, revolver and
                        // hand crossbow kills go to a second. Other damage types count toward
                        // neither.
                        if(damageType == DamageType.RIFLE || damageType == DamageType.SUPA_SNIPER)
                        {
                            Game.Players[(sourceObject as Rupert).PlayerNo].Stats.HeadshotsWithRifles++;

                            // The unlock flag check means slot 5 is unlocked only once, even
                            // though the counter keeps climbing past 400.
                            if(Game.Players[(sourceObject as Rupert).PlayerNo].Stats.HeadshotsWithRifles >= 400 && !Game.Players[(sourceObject as Rupert).PlayerNo].SaveData.FacewearUnlocks[5])
                            {
                                Game.Players[(sourceObject as Rupert).PlayerNo].SaveData.FacewearUnlocks[5] = true;
                                // The unlock itself is saved whether or not Steam is enabled. Only
                                // the achievement depends on Steam.
                                if(TALBETRA.Game.SteamworksEnabled)
                                {
                                    Steamworks.SteamUserStats.SetAchievement("UNLOCK_DARKSTEAMPUNK");
                                    Steamworks.SteamUserStats.StoreStats();
                                }
                            }
                        }
                        // Sidearm headshots for custom bandit mask
                        else if(damageType == DamageType.PISTOL || damageType == DamageType.REVOLVER || damageType == DamageType.HAND_CROSSBOW)
                        {
                            Game.Players[(sourceObject as Rupert).PlayerNo].Stats.HeadshotsWithSidearms++;
                            // Works the same way as the rifle case, but the threshold is 300 and
                            // the unlock goes into facewear slot 7.
                            if(Game.Players[(sourceObject as Rupert).PlayerNo].Stats.HeadshotsWithSidearms >= 300 && !Game.Players[(sourceObject as Rupert).PlayerNo].SaveData.FacewearUnlocks[7])
                            {
                                Game.Players[(sourceObject as Rupert).PlayerNo].SaveData.FacewearUnlocks[7] = true;
                                if(TALBETRA.Game.SteamworksEnabled)
                                {
                                    Steamworks.SteamUserStats.SetAchievement("UNLOCK_CUSTOMBANDITMASK");
                                    Steamworks.SteamUserStats.StoreStats();
                                }
                            }
                        }
                    }
                }
            }
            // ARM DECAPPITTATION
            else if(index == 3 || index == 4)
            {
                // An arm can explode only when the caller allows it, this zombie allows it and the
                // random roll gives 1. The result is read as an array of gib values.
                int[] gibs = (int[])GibBodyPart(index, OriginPosition, false, 0, 0, 0, (canExplode && ArmsCanExplode && Utils.RandomInt(0, 1) == 1));
                if(Game.IsServer)
                {
                    // Index 3 sends event 20 and index 4 sends event 21. The first two gib values
                    // go along as bytes only when gibs came back.
                    if(gibs == null || gibs.Length == 0)
                        NetworkObjectEvent(index == 3 ? 20 : 21, false, OriginPosition.X, OriginPosition.Y);
                    else
                        NetworkObjectEvent(index == 3 ? 20 : 21, true, OriginPosition.X, OriginPosition.Y, (byte)gibs[0], (byte)gibs[1]);
                }
                
                if(sourceObject is Rupert && (sourceObject as Rupert).IsPlayer() && TALBETRA.Game.SteamworksEnabled)
                {
                    if(Steamworks.SteamUserStats.GetStat("zombie_arm", out int armsShot))
                    {
                        // Follows the same pattern as the head counter, with the achievement at
                        // 8000 and the progress notice at exactly 6000.
                        armsShot += 1;
                        Steamworks.SteamUserStats.SetStat("zombie_arm", armsShot);

                        if(armsShot >= 8000)
                        {
                            Steamworks.SteamUserStats.SetAchievement("ZOMBIE_ARMS");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                        else if(armsShot == 6000)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("ZOMBIE_ARMS", 6000, 8000);
                    }
                    
                    // Chainsaw limbs
                    if(damageType == DamageType.SAW && Steamworks.SteamUserStats.GetStat("chainsaw_limbs", out int chainsawDismemberment))
                    {
                        // Each arm lost to the saw adds 1 to the chainsaw counter. The achievement
                        // unlocks at 1000, and no StoreStats call follows here.
                        chainsawDismemberment += 1;
                        Steamworks.SteamUserStats.SetStat("chainsaw_limbs", chainsawDismemberment);
                        
                        if(chainsawDismemberment >= 1000)
                            Steamworks.SteamUserStats.SetAchievement("ZOMBIE_SAWYER");
                        else if(chainsawDismemberment == 500)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("ZOMBIE_SAWYER", 500, 1000);
                    }
                }
            }
            // LEG DECAPPITTATION
            else if(index == 2)
            {
                // Legs are always gibbed in pieces and never exploded.
                int[] gibs = (int[])GibBodyPart(index, OriginPosition, false, 0, 0, 0, false);
                
                // Cripples the zombie. It stops moving and loses its velocity, and it no longer
                // collides with other entities.
                CanMove = false;
                StopMoving();
                Velocity = new Vector2f(0, 0);
                IgnoreEntityCollision = true;
                // Looking at the target is turned off only when an AI is attached.
                if(AI != null)
                    AI.LookAtTargetEnabled = false;
                // SpeedMax 100 and Acc 400 set a low speed cap and acceleration for the crippled
                // state.
                SpeedMax = 100;
                Acc = 400;
                if(!IsDead())
                {
                    // Frame 21 is kept and the leg tint is reset to white. Any other frame
                    // switches to the crippled animation. Dead zombies keep their current frame.
                    if(Model.CurrentFrame == 21)
                    {
                        Model.SetFrame(21);
                        LegColor = Color.White;
                    }
                    else
                        Model.SetFrame(ANIM_CRIPPLED);
                }
                
                if(Game.IsServer)
                {
                    // When gibs came back, all five gib values go along as bytes. Otherwise only
                    // the origin is sent.
                    if(gibs != null)
                        NetworkObjectEvent(NET_CRIPPLED, true, OriginPosition.X, OriginPosition.Y, (byte)gibs[0], (byte)gibs[1], (byte)gibs[2], (byte)gibs[3], (byte)gibs[4]);
                    else
                        NetworkObjectEvent(NET_CRIPPLED, false, OriginPosition.X, OriginPosition.Y);
                }
                
                if(sourceObject is Rupert && (sourceObject as Rupert).IsPlayer() && TALBETRA.Game.SteamworksEnabled)
                {
                    if(Steamworks.SteamUserStats.GetStat("zombie_legs", out int legsShot))
                    {
                        // Follows the same pattern, with the achievement at 5000 and the progress
                        // notice at exactly 4000.
                        legsShot += 1;
                        Steamworks.SteamUserStats.SetStat("zombie_legs", legsShot);

                        if(legsShot >= 5000)
                            Steamworks.SteamUserStats.SetAchievement("ZOMBIE_LEGS");
                        else if(legsShot == 4000)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("ZOMBIE_LEGS", 4000, 5000);
                    }
                    
                    // Chainsaw limbs
                    if(damageType == DamageType.SAW && Steamworks.SteamUserStats.GetStat("chainsaw_limbs", out int chainsawDismemberment))
                    {
                        // Losing legs to the saw adds 2 to the shared chainsaw counter, where each
                        // arm adds 1.
                        chainsawDismemberment += 2;
                        Steamworks.SteamUserStats.SetStat("chainsaw_limbs", chainsawDismemberment);
                        
                        if(chainsawDismemberment >= 1000)
                            Steamworks.SteamUserStats.SetAchievement("ZOMBIE_SAWYER");
                        else if(chainsawDismemberment == 500 || chainsawDismemberment == 51)
                            Steamworks.SteamUserStats.IndicateAchievementProgress("ZOMBIE_SAWYER", 500, 1000);
                    }
                }
            }
        }
    }
}
