/*
 * Handles the Wizard boss taking hits and dying. Damage filters out hits the boss ignores, absorbs
 * hits while Shielded, raises damage in some solo cases, then moves Phase forward at fixed Health
 * thresholds, with one schedule for base defence and another for other modes. OnDeath stops every
 * attack and effect, then takes one of three paths: base defence resets the wave settings; a
 * defeat of the AI-run boss pays rewards, lets the server pick the player who controls the wizard
 * next, unlocks items and achievements, and saves; a defeat of a player-controlled wizard hands
 * control back. ActivateShield and Unshield flip the shield state and can send it over the
 * network.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA;
using TALBETRA.Weapons;
using TALBETRA.UI;
using TALBETRA.Entities.Objects;
using TALBETRA.Network;
using TALBETRA.Levels;
using Steamworks;
using TALBETRA.Weapons.Sidearms;

namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        public override uint Damage(uint amount, uint damageType = DamageType.DEFAULT, object sourceObject = null, object hitObject = null)
        {
            // The server starts the clear timer on any hit outside base defence, even a hit the
            // checks below then ignore.
            if(Game.IsServer && Game.Level.Mode != GameMode.BaseDefence)
                ClearTimerStarted = true;
            // Hits are ignored while the boss is invisible or Teleporting is anything other than
            // -1. Melee hits are also ignored when Z is -40 or lower. Ignored hits return the
            // current Health without change.
            if (!Visible || Teleporting != -1 || (DamageType.MELEE(damageType) && Z <= -40))
                return Health;

            // A shielded boss takes no damage at all. It only shows an impact effect and plays a
            // ricochet sound, then returns Health.
            if (Shielded)
            {
                //create the impact effect
                TALBETRA.Display.AnimatedSprite animImpact = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, (Utils.RandomInt(0, 1) == 1 ? "effect/impact1.xml" : "effect/impact2.xml"), true, true);
                // The impact effect goes where the hit object is when that object is a
                // DisplayObject. Otherwise it goes 67 units above the boss's origin.
                if (hitObject is TALBETRA.Display.DisplayObject)
                    animImpact.Position = (hitObject as TALBETRA.Display.DisplayObject).Position;
                else
                    animImpact.Position = new Vector2f(X, Y - 67);
                animImpact.RemoveOnAnimationFinish = true;
                // Tints the impact sprite so shield hits look different from ordinary impacts.
                animImpact.SetColor(new Color(114, 0, 255, 210), true, false);
                // Gives each impact a random scale from 1.00 to 1.40.
                animImpact.SetScale(Utils.RandomInt(100, 140) / 100f);
                Game.Layer_OtherAbove.AddChild(animImpact, true, true);
                // The ricochet volume falls off with the boss's distance from the camera.
                Audio.PlayRandomSound(Assets.Sounds_Ricochet, 0, 1.5f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.75f);
                return Health;
            }

            // Bonus damage applies only while the AI runs the boss. The two multipliers stack: a
            // hit of 100 at 150000 Health in solo play, with no money spent, becomes
            // ceil(100*1.25)=125 and then ceil(125*1.4)=175.
            if (!PlayerControlling)
            {
                if (Health <= 200000)
                    amount = (uint)Math.Ceiling(amount * 1.25f);
                // The 1.4 bonus needs a single online-or-solo player who has never spent money.
                if (Health <= 400000 && !Game.LocalMultiplayer && Game.Players.Count == 1 && !Game.Player.Progress.SpentMoney)
                    amount = (uint)Math.Ceiling((float)amount * 1.4f);
            }
            //prevent the boss jumping over to the next phase early?
            if (Phase == 1 && Health > 400000 && Health - amount < 400000)
                amount = Health - 400000;

            // The damage has been filtered, scaled and clamped by this point. The phase checks
            // below read Health after this base call.
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Outside base defence there are three phases. Phase 1 to 2 is the step that brings in
            // the pedestal and the shield.
            if (Game.Level.Mode != GameMode.BaseDefence)
            {
                switch (Phase)
                {
                    case 0:
                        // Below 600000 Health the boss starts raining acid, sets SpellTimer to 20
                        // and enters phase 1.
                        if (Health <= 600000) //3/5
                        {
                            RainingAcid = true;
                            SpellTimer = 20;
                            Phase = 1;
                        }
                        break;
                    case 1:
                        // Because of the clamp above, a phase 1 boss at 410000 Health hit for
                        // 20000 lands on exactly 400000, so this branch runs on the same hit.
                        if (Health <= 400000) //2/5
                        {
                            RainingAcid = false;
                            SpellTimer = 0;

                            //spawn the pedestal
                            Pedestal p = new Pedestal(Game);
                            // The pedestal spawns at a fixed level position.
                            p.Position = new Vector2f(1318, 800);
                            Game.Layer_Objects.AddChild(p);

                            // The shield goes back up without sending NET_SHIELD.
                            ActivateShield(false);

                            (Game.Level as ParliamentBuilding).ShowNextPortal();
                            // Stops the enemy spawning that runs over time, if an AI manager
                            // exists.
                            if (Game.AIManager != null)
                                Game.AIManager.StopSpawnEnemiesOverTime();

                            Phase = 2;
                        }
                        break;
                    case 2:
                        // The 40000 check comes first, so low Health turns the rock rain off and
                        // keeps it off. Between 40000 and 200000 the rock rain is on.
                        if (Health <= 40000)
                        {
                            //stop the rain of rocks
                            RainingRocks = false;
                            if (Game.AIManager != null)
                                Game.AIManager.StopSpawnEnemiesOverTime();
                        }
                        else if (Health <= 200000) //2/5
                            RainingRocks = true;

                        break;
                }
            }
            else
            {
                // Base defence uses two phases. Acid starts below 600000, and below 200000 acid
                // gives way to rocks, with SpellTimer 15 both times.
                switch (Phase)
                {
                    case 0:
                        if (Health <= 600000) //3/5
                        {
                            RainingAcid = true;
                            SpellTimer = 15;
                            Phase = 1;
                        }
                        break;
                    case 1:
                        if (Health <= 200000) //1/5
                        {
                            RainingAcid = false;
                            SpellTimer = 15;
                            RainingRocks = true;

                            Phase = 2;
                        }
                        break;
                }
            }

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = DamageType.DEFAULT)
        {
            base.OnDeath(sourceObject, damageType);

            // Stops the clear timer and sends Z back toward 0, starting from the Z the boss has
            // when it dies.
            ClearTimerStopped = true;
            ZTarget = 0;
            ZStart = Z;
            ZTargetPerc = 0;

            HeadRotation = 0;

            // Holds the model on frame 3 and turns off both rains. Only the front gas emitter
            // stays visible, with its alpha target at 0.
            Model.GotoAndStop(3);
            RainingRocks = false;
            RainingAcid = false;
            GasEmitterBack.Visible = false;
            GasEmitter.Visible = true;

            GasEmitterAlphaTarget = 0;

            //wipeout the green gas bits
            foreach (GreenGas gas in GreenGasBits)
            {
                gas.Loop = false;
                // Each gas bit stops looping and plays at the wizard's own frame length, so it
                // finishes and does not repeat.
                gas.Model.Anim.FrameLength = Model.Anim.FrameLength;
            }

            ChargingSpellBlastGreen = false;
            // The green spell blast is removed only while it is still attached to a parent. Either
            // way the charging flag has already been cleared.
            if (SpellBlastGreen != null && SpellBlastGreen.Parent != null)
            {
                SpellBlastGreen.Parent.RemoveChild(SpellBlastGreen, false, true);
                SpellBlastGreen = null;
            }
            if (SpellChargeSound != null)
                SpellChargeSound.Stop();

            // Cancels any hand blast that is still charging.
            if (HandBlast.Charging)
                HandBlast.StopCharging(false);

            // In base defence a death only resets the wave spawner to its default AI settings and
            // plays the ending music, with the roaming track queued after it.
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                if (Game.AIManager != null)
                {
                    Game.AIManager.StopSpawnEnemiesOverTime();
                    if (Game.Level is BaseDefenceLevel)
                        (Game.Level as BaseDefenceLevel).WaveSpawner?.SetDefaultAIManagerSettings();
                }

                Audio.PlayMusic(Assets.Music_Final_End, 0, true, true, 1f, 0.6f);
                Audio.PlayMusicNext(Assets.Music_Roam3, 0, 0, true, 1f, true);
            }
            else if (ControllingPlayerNo == -1) // boss defeated and player not controlling
            {
                // The reward is MONEYREWARD_DEFEAT plus MONEYREWARD_RAIN for each difficulty step
                // from 0 upward. At lowest difficulty 1 that is two MONEYREWARD_RAIN on top. At -1
                // there is no bonus.
                int wage = MONEYREWARD_DEFEAT;
                if (Game.DifficutlyLowestThisLevel >= 0)
                    wage += MONEYREWARD_RAIN * (Game.DifficutlyLowestThisLevel + 1);

                // In local multiplayer every non-null player is paid and their HUD entry updated.
                // Otherwise only the main player is paid.
                if (Game.LocalMultiplayer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] == null) continue;
                        Game.Players[i].MoneyInc(wage);
                        if (Game.HUD != null)
                            Game.HUD.UpdatePlayersMoney(i);
                    }
                }
                else
                    Game.Player.MoneyInc(wage);
                // The main HUD shows the money of Game.Player whichever branch ran.
                if (Game.HUD != null)
                    Game.HUD.SetMoney(Game.Player.Money);

                // Puts out fire on every player's character and heals it to full, skipping null
                // players or characters.
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    Game.Players[i]?.Character?.SetOnFire(false);
                    Game.Players[i]?.Character?.Heal(Game.Players[i].Character.HealthMax);
                }

                // Only the server picks who controls the wizard next. It then sends that choice
                // with NET_DECIDED_PLAYER.
                if (Game.IsServer)
                {
                    if (Game.LocalMultiplayer || Game.Players.Count > 1)
                    {
                        // Picks a random slot and falls back to slot 0 if that slot is null.
                        int choosePlayerOtherThan0 = Utils.RandomInt(0, Game.Players.Count - 1);
                        if (Game.Players[choosePlayerOtherThan0] == null)
                            choosePlayerOtherThan0 = 0;

                        // If the picked player has already been the wizard this session, the
                        // choice moves to a random player who has not. If there is none, the first
                        // pick stays.
                        if (Game.Players[choosePlayerOtherThan0].BeenWizardThisSession)
                        {
                            List<int> Unused = new List<int>();
                            for (int i = 0; i < Game.Players.Count; i++)
                            {
                                if (Game.Players[i] != null && !Game.Players[i].BeenWizardThisSession)
                                    Unused.Add(i);
                            }
                            if (Unused.Count != 0)
                                choosePlayerOtherThan0 = Unused[Utils.RandomInt(0, Unused.Count - 1)];
                        }

                        // The chosen player's head and hair become the wizard's look, and that
                        // player is marked as having been the wizard.
                        ControllingPlayerNo = choosePlayerOtherThan0;
                        CurrentHead = Game.Players[choosePlayerOtherThan0].Head;
                        CurrentHair = Game.Players[choosePlayerOtherThan0].Hair;
                        Game.Players[choosePlayerOtherThan0].BeenWizardThisSession = true;
                    }
                    else
                    {
                        // With one player, that player is always the one chosen.
                        ControllingPlayerNo = 0;
                        CurrentHead = Game.Player.Head;
                        CurrentHair = Game.Player.Hair;
                    }

                    //unlock mask
                    Game.Players[ControllingPlayerNo].SaveData.FacewearUnlocks[19] = true;
                    NetworkObjectEvent(NET_DECIDED_PLAYER, (byte)ControllingPlayerNo);
                }


                // Shows the defeat dialog near the top centre for 8000. It is kept in MessageWho.
                MessageWho = new MessageFade(Game, Language.DIALOG_FINALBOSS_DEFEAT, 30, new Vector2f(Game.Size.X / 2, 300), null, 8000, true);
                Game.Layer_GUI.AddChild(MessageWho, true, true);

                // Records the lowest difficulty of this level on every player whose save data has
                // a Progress.
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.SaveData?.Progress != null)
                    Game.Players[i].Progress.DefeatedWizardAtDiff = Game.DifficutlyLowestThisLevel;
                }
                // Defeating the boss adds base defence to the overworld map.
                if (Game.OverworldLevel != null)
                    (Game.OverworldLevel as OverMap).AddBaseDefence();

                if (Game.SteamworksEnabled)
                {
                    // The difficulty achievements build on one another. If both this level's
                    // lowest difficulty and the save's lowest setting are at least 1, easy, normal
                    // and hard are all granted.
                    SteamUserStats.SetAchievement("BOSS_WIZARD");
                    if (Game.DifficutlyLowestThisLevel >= -1 && Game.Player.SaveData.DifficultyLowestSet >= -1)
                        SteamUserStats.SetAchievement("BEAT_EASY");
                    if (Game.DifficutlyLowestThisLevel >= 0 && Game.Player.SaveData.DifficultyLowestSet >= 0)
                        SteamUserStats.SetAchievement("BEAT_NORMAL");
                    if (Game.DifficutlyLowestThisLevel >= 1 && Game.Player.SaveData.DifficultyLowestSet >= 1)
                    {
                        SteamUserStats.SetAchievement("BEAT_HARD");
                        // In local multiplayer every player gets the sword. BEAT_HARDCORE is set
                        // once, for the first player found who never spent money. Every such
                        // player gets the hardcore flag and the helmet.
                        if (Game.LocalMultiplayer)
                        {
                            bool hardcoreAchievUlocked = false;
                            foreach (var p in Game.Players)
                            {
                                p.SaveData.WeaponUnlocks_Melee[(int)Items.MeleeWeaponType.StegosaurusSword] = true;
                                if (!p.SaveData.Progress.SpentMoney)
                                {
                                    if(!hardcoreAchievUlocked)
                                    {
                                        hardcoreAchievUlocked = true;
                                        SteamUserStats.SetAchievement("BEAT_HARDCORE");
                                    }
                                        p.SaveData.Progress.GotHardcoreAchiev = true;
                                    p.SaveData.FacewearUnlocks[(int)FacewearUnlocks.DarkKnightHelmet] = true;
                                }
                            }
                        }
                        else
                        {
                            Game.Player.SaveData.WeaponUnlocks_Melee[(int)Items.MeleeWeaponType.StegosaurusSword] = true;
                            if (!Game.Player.SaveData.Progress.SpentMoney)
                            {
                                SteamUserStats.SetAchievement("BEAT_HARDCORE");
                                Game.Player.SaveData.Progress.GotHardcoreAchiev = true;
                                Game.Player.SaveData.FacewearUnlocks[(int)FacewearUnlocks.DarkKnightHelmet] = true;
                            }
                        }
                    }
                    // Commits the achievement changes set above.
                    SteamUserStats.StoreStats();

                    // The server uploads the clear time in milliseconds, truncated, so 83.4567
                    // becomes 83456. The best score is kept, with the player count as detail, and
                    // in multiplayer the score is also sent to peers.
                    if (Game.IsServer && ClearTimer > 0)
                    {
                        int score = (int)(ClearTimer * 1000);
                        SteamUserStats.UploadLeaderboardScore(Game.SteamLeaderboard_WizardClearTime, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, new int[] { Game.Players.Count }, 1);
                        if (Game.Multiplayer)
                            Game.Conn.SendNetworkMiscEvent(MiscEventType.Leaderboard_WizardTime, score, (byte)Game.Players.Count);
                    }
                }

                // Saves all games after the rewards and unlocks have been written.
                Game.Save.SaveGames();

                // Clears the queued track so that stopping the music leaves silence.
                Audio.MusicPlayNext = null;
                Audio.StopMusic(true);
            }
            else //boss defeated and player on control
            {
                // A defeated player-controlled wizard marks the player as lost and removes all
                // their control and firing. Enemy spawning stops, and the end music plays once.
                PlayerLost = true;

                PlayerControlling = false;
                SetPlayer(false, 0, false);
                CanMove = false;
                CanControl = false;
                HoldingFire = false;

                if (Game.AIManager != null)
                    Game.AIManager.StopSpawnEnemiesOverTime();

                Audio.PlayMusic(Assets.Music_Final_End, 0, true, true, 1f, 0.6f);
                Audio.Music.Loop = false;
            }
        }

        /// <summary>
        /// At the unmask the player picked at his first defeat is the one behind the hood: the hood
        /// comes down on his head, and his name answers MessageWho.
        /// </summary>
        void ShowWhoIsBehindTheHood()
        {
            // Shows the name of the player in slot ControllingPlayerNo. The "^" in the dialog is
            // replaced with that name and drawn in the player's own name font, just below
            // MessageWho.
            CurrentHeadS = 2;

            Player behind = Game.Players[ControllingPlayerNo];
            MessageName = new MessageFade(Game, Language.DIALOG_FINALBOSS_NAME.Replace("^", behind.Name), 30, new Vector2f(Game.Size.X / 2, 340), null, 8000, true, 2, Fonts.GetFont(behind.NameFont));
            Game.Layer_GUI.AddChild(MessageName, true, true);
        }

        protected override void SetFinishingChar(Character obj)
        {
            base.SetFinishingChar(obj);

            // The horizontal offset is multiplied by Model.ScaleX, so a negative scale puts the
            // finishing character on the other side of the boss.
            FinishingChar.Position = new SFML.System.Vector2f(97.2f * Model.ScaleX + X, Y - 17.4f);
        }

        //callback to handle what happens once the core has risen on the pedestal (magic cape)
        public void OnPedestalFullyRisen()
        {
            (Game.Level as ParliamentBuilding).Portal.Activate();
        }

        /// <summary>
        /// Shielding makes each projectile hit count 10 instead of the 2 it counts when unshielded.
        /// By default the change is sent over the network. Pass false when the caller does not want
        /// that.
        /// </summary>
        public void ActivateShield(bool syncOverNetwork = true)
        {
            Shielded = true;
            ShieldScaleTarget = 1f;
            ProjHitCountWorth = 10;
            if (syncOverNetwork)
                NetworkObjectEvent(NET_SHIELD);
        }
        /// <summary>
        /// Reverses ActivateShield: the shield shrinks to 0 and projectile hit worth drops back to
        /// 2. It sends NET_UNSHIELD unless told not to.
        /// </summary>
        public void Unshield(bool syncOverNetwork = true)
        {
            Shielded = false;
            ShieldScaleTarget = 0f;
            ProjHitCountWorth = 2;
            if (syncOverNetwork)
                NetworkObjectEvent(NET_UNSHIELD);
        }
    }
}
