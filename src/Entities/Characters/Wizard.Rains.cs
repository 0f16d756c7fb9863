using System;
using SFML.Audio;
using SFML.System;
using Steamworks;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using TALBETRA.UI;

namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (Model.CurrentFrame == ANIM_TELEPORT)
            {
                // Vanishing: once the poof has played through he is gone.
                if (Teleporting == 0 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    Hide(false);
                // Coming back: Update starts the poof backwards when TeleportTimer runs out, and
                // at its first frame he is there.
                else if (Teleporting == 1 && TeleportTimer == 0 && Model.Anim.PlayInReverse && Model.Anim.CurrentFrame == 1)
                {
                    Teleporting = -1;
                    Model.Anim.PlayInReverse = false;
                    Model.GotoAndStop(ANIM_IDLE);
                    GasEmitterBack.Visible = true;
                    // During the intro Update lets him move once he has risen.
                    if (!Intro)
                        CanMove = true;
                }
            }
            // Landing, unmasking and dying hold their last frame, where Update looks for the
            // player who finishes him and the corpse fades.
            else if (Model.CurrentFrame >= ANIM_LAND && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && Model.Anim.Playing)
            {
                Model.Anim.GotoAndStop(Model.Anim.TotalFrames);

                if (Model.CurrentFrame >= ANIM_UNMASK && FinishingChar != null)
                {
                    // The finisher is let go, as the other bosses do.
                    LetFinisherGo();

                    // Unmasked, he is the player picked at his death (OnDeath): that player now
                    // plays the Wizard, against the others.
                    if (Model.CurrentFrame == ANIM_UNMASK && ControllingPlayerNo != -1)
                        StartPlayerControl();

                    // The player who lost as the Wizard gets back the Rupert StartPlayerControl
                    // took from him, to walk out with the others.
                    if (Model.CurrentFrame == ANIM_DEATH && ControllingPlayer != null)
                    {
                        ControllingPlayer.ControllingSomething = false;
                        ControllingPlayer.Visible = true;
                        ControllingPlayer.CanControl = true;
                        ControllingPlayer.CanMove = true;
                        ControllingPlayer.CanTakeDamage = true;
                        ControllingPlayer.ToggleAimline(true);
                    }

                    // After the final death coins rain on the survivors (Update drops them one by
                    // one), and in the story the exits open shortly after.
                    if (Model.CurrentFrame == ANIM_DEATH && MainBoss)
                    {
                        RainCoins = MONEYREWARD_RAIN;
                        if (Game.Level.Mode != GameMode.BaseDefence)
                            ExitLevelDelay = 3;
                    }
                }
            }

            if (FinishingChar != null && (Model.CurrentFrame == ANIM_UNMASK || Model.CurrentFrame == ANIM_DEATH))
                UpdatePlayerNodes("p_");

            UpdateNodes();
        }

        /// <summary>
        /// The controlling player becomes the Wizard: his Rupert is hidden (Update keeps it on the
        /// Wizard for the camera and HUD), the Wizard is whole again and rises under the player's
        /// input. A player alone gets two AI survivors in slots 1 and 2 who walk in and fight him
        /// (the death screen, the pause menu and his win take them out again). The round ends in OnDeath
        /// (PlayerLost) or, when the last survivor falls, in OnWizardWon.
        /// </summary>
        void StartPlayerControl()
        {
            ControllingPlayer = Game.Players[ControllingPlayerNo].Character as Rupert;
            ControllingPlayer.ControllingSomething = true;
            ControllingPlayer.Visible = false;
            ControllingPlayer.CanControl = false;
            ControllingPlayer.CanMove = false;
            ControllingPlayer.CanTakeDamage = false;
            ControllingPlayer.StopMoving();
            ControllingPlayer.ToggleAimline(false);

            PlayerControlling = true;
            Heal(HealthMax, false, false);
            BelongsToClient = Game.Multiplayer ? ControllingPlayerNo : 0;
            SetPlayer(true, ControllingPlayerNo, Game.Multiplayer && ControllingPlayerNo != Game.ClientNo);
            CanControl = true;
            CanMove = true;

            // Back to hovering: he rises from the floor, his gas fading back in.
            Model.GotoAndStop(ANIM_IDLE);
            ZTarget = -300;
            ZStart = Z;
            ZTargetPerc = 0;
            GasEmitterBack.Visible = true;
            GasEmitterAlphaTarget = 255;
            foreach (GreenGas gg in GreenGasBits)
            {
                gg.Loop = true;
                gg.Visible = true;
                gg.Model.Anim.Play();
            }

            if (Game.Players.Count == 1 && !Game.Multiplayer)
            {
                for (int i = 1; i <= 2; i++)
                {
                    // Placed outside the level, they walk into it (SurvivorAI) before they fight.
                    // They carry a new game's weapons (without save data a Rupert's primary is
                    // his special, and an emptied one reloaded itself without end).
                    SaveData save = new Save(Game).NewGame();
                    Rupert survivor = new Rupert(Game, save);
                    survivor.Position = new Vector2f(Game.Level.Boundaries.Left - 100 * i, Position.Y);
                    Game.Players.Add(new Player(survivor, save));
                    survivor.SetPlayer(true, i, true);
                    survivor.SetAI(new SurvivorAI(Game));
                    Game.Layer_Objects.AddChild(survivor, true, true);
                }
                // Their panels (weapons and health show there)
                Game.HUD?.UpdatePlayerHUD();
                SpawnedAIPlayers = true;
            }
        }

        /// <summary>
        /// The player on the Wizard charges his hand blast while he holds fire and lets it go when
        /// he lets go (Update).
        /// </summary>
        protected override void Controls(object key, bool value)
        {
            base.Controls(key, value);

            if (PlayerControlling && CanControl && Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? PlayerNo : 0].Control_Shoot))
                HoldingFire = value;
        }

        /// <summary>
        /// Takes the Wizard out of the level: he is not drawn, not updated (Update only runs while
        /// Visible), cannot be hit (Damage ignores him while Teleporting is not -1) and stops
        /// moving and charging. Appear brings him back.
        /// </summary>
        public void Hide(bool syncOverNetwork = true)
        {
            Teleporting = 2;
            Visible = false;
            CanMove = false;
            Velocity = new Vector2f();
            HoldingFire = false;
            HandBlast.StopCharging(true);
            Model.Anim?.Stop();

            if (syncOverNetwork)
                NetworkObjectEvent(NET_HIDE);
        }

        /// <summary>
        /// Brings the Wizard in at pos: he is placed there unseen, and when TeleportTimer runs out
        /// Update shows him with the teleport poof played backwards and his gas fading in; at the
        /// poof's first frame AnimationUpdate makes him present (Teleporting -1).
        /// </summary>
        public void Appear(Vector2f pos, bool syncOverNetwork = true)
        {
            Position = pos;
            Velocity = new Vector2f();
            CanMove = false;
            Visible = true;

            Teleporting = 1;
            TeleportTimer = 0.5f;

            Model.Visible = false;
            Model.GotoAndStop(ANIM_TELEPORT);
            Model.Anim.SetDefaultFrameLength();
            Model.Anim.PlayInReverse = true;
            Model.Anim.GotoAndStop(Model.Anim.TotalFrames);

            // The gas is out until he arrives, when Update fades it back in.
            GasEmitterBack.Visible = false;
            GasEmitter.Visible = true;
            GasEmitterAlpha = 0;
            GasEmitterAlphaTarget = 0;
            GasTop.SetAlpha(0);
            GasBot.SetAlpha(0);
            foreach (GreenGas gg in GreenGasBits)
                gg.Visible = false;

            if (syncOverNetwork)
                NetworkObjectEvent(NET_APPEAR, (short)pos.X, (short)pos.Y);
        }

        /// <summary>
        /// Lights a fire on the ground at pos, sized between minSize and maxSize percent (rock
        /// debris lights small ones, a boulder big ones), as the hospital's fires are lit: on the
        /// server, sent to the clients, and kept in Fires so the flame loop is as loud as there
        /// are fires.
        /// </summary>
        public void SpawnFire(Vector2f pos, int minSize, int maxSize)
        {
            if (!Game.IsServer) return;

            var fire = new Fire(Game);
            fire.SourceObject = this;
            fire.Position = pos;
            fire.SetFireSize(Utils.RandomInt(minSize, maxSize) / 100f);
            Game.Layer_Objects.AddChild(fire, true, true);

            int RandomFrame = Utils.RandomInt(1, 24);
            fire.Model.GotoAndPlay(RandomFrame);
            fire.Model.GetNode("flame").GotoAndPlay(RandomFrame);

            fire.Removed += OnFireRemoved;
            Fires.Add(fire);
            UpdateFlamesVolume();

            if (SoundEffect_Flames != null && SoundEffect_Flames.CPointer != IntPtr.Zero && SoundEffect_Flames.Status != SoundStatus.Playing)
                SoundEffect_Flames.Play();

            if (Game.Multiplayer)
                Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Fire, fire);
        }

        private void OnFireRemoved(object sender, EventArgs e)
        {
            var fire = sender as Fire;
            fire.Removed -= OnFireRemoved;
            Fires.Remove(fire);
            UpdateFlamesVolume();
        }

        /// <summary>
        /// A quarter of the general volume per fire, up to the full volume, as in the hospital.
        /// </summary>
        private void UpdateFlamesVolume()
        {
            float full = Audio.GetVolume(0) * (Audio.MasterVolume / 100f);
            SoundEffect_FlamesVolumeTarget = Math.Min(full / 100f * (Fires.Count / 4f), full);
            if (SoundEffect_Flames != null)
                SoundEffect_Flames.Volume = SoundEffect_FlamesVolumeTarget;
        }

        /// <summary>
        /// One drop of the acid rain (server): a spit falls from above the view onto a random spot
        /// of the ground in view and leaves a burning puddle, as a Spitter's spit does.
        /// </summary>
        public void SpawnAcid()
        {
            Vector2f pos = GetRainSpot();

            SpitParticle particle = new SpitParticle(Game, pos.Y, 0, Utils.RandomInt(-100, 100), 500);
            particle.Position = pos;
            // Starts 100 above the top of the view.
            particle.Model.Y = -Game.Camera.Y - 100 - pos.Y;
            particle.SourceObject = this;
            particle.PuddleDamage = 80;

            Game.Layer_OtherAbove.AddChild(particle, true, true);
            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Particle_Spit, particle);
        }

        /// <summary>
        /// One rock of the rock rain (server): a boulder falls near a random living player (or
        /// anywhere in view) and, on landing, bursts into fire and rock debris. The boulder syncs
        /// itself.
        /// </summary>
        public void SpawnRock()
        {
            Vector2f pos = GetRainSpot();

            int alive = 0;
            for (int i = 0; i < Game.Players.Count; i++)
                if (Game.Players[i]?.Character != null && !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Visible)
                    alive++;
            if (alive > 0)
            {
                int pick = Utils.RandomInt(0, alive - 1);
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character == null || Game.Players[i].Character.IsDead() || !Game.Players[i].Character.Visible)
                        continue;
                    if (pick-- == 0)
                    {
                        pos = Game.Players[i].Character.Position + new Vector2f(Utils.RandomInt(-300, 300), Utils.RandomInt(-100, 100));
                        break;
                    }
                }
                pos.Y = Math.Min(Math.Max(pos.Y, Game.Level.Boundaries.Top + 50), Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 50);
            }

            // Nearly straight down (80 to 100 degrees).
            float angle = (float)Utils.ToRadians(Utils.RandomInt(80, 100));
            Boulder boulder = new Boulder(Game, angle, pos, this);
            Game.Layer_Objects.AddChild(boulder, true, true);
        }

        /// <summary>
        /// One coin of the coin rain: it falls from above the view onto a random spot of the
        /// ground in view (the particle is made on the server and sent to the clients).
        /// </summary>
        public void SpawnCoinRain()
        {
            Vector2f pos = GetRainSpot();
            Particle.SpawnParticle(new Vector2f(pos.X, -Game.Camera.Y - 50), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, pos.Y, new MinMax(0), new MinMax(0), new MinMax(-100, 100));
        }

        /// <summary>
        /// A random point of the level's ground that is in view.
        /// </summary>
        private Vector2f GetRainSpot()
        {
            float left = Math.Max(-Game.Camera.X, Game.Level.Boundaries.Left) + 50;
            float right = Math.Min(-Game.Camera.X + Game.Camera.Width, Game.Level.Boundaries.Left + Game.Level.Boundaries.Width) - 50;
            float top = Game.Level.Boundaries.Top + 50;
            float bottom = Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 50;

            return new Vector2f(Utils.RandomInt(left, Math.Max(left, right)), Utils.RandomInt(top, Math.Max(top, bottom)));
        }

        /// <summary>
        /// Called when the last survivor falls while a player controls the Wizard (pos is where
        /// they fell): the Wizard has won. His player is marked as having won the final battle as
        /// the boss (the unlock behind the "&lt;3wizard&lt;3" hearts), "The Wizard Wins" shows,
        /// the ending music plays, the game is saved and the exits open shortly after.
        /// </summary>
        public void OnWizardWon(Vector2f pos)
        {
            if (ControllingPlayerNo >= 0 && ControllingPlayerNo < Game.Players.Count && Game.Players[ControllingPlayerNo]?.SaveData?.Progress != null)
                Game.Players[ControllingPlayerNo].Progress.WonFinalBattleAsBoss = true;

            if (Game.SteamworksEnabled && ControllingPlayerNo >= 0 && Game.Players[ControllingPlayerNo] == Game.Player)
            {
                SteamUserStats.SetAchievement("BOSS_WIZARD_WON");
                SteamUserStats.StoreStats();
            }

            string[] texts = { "gui/text/wizardThe.xml", "gui/text/wizard.xml", "gui/text/wizardWins.xml" };
            for (int i = 0; i < texts.Length; i++)
            {
                GraphicPopup popup = new GraphicPopup(Game, texts[i], 4f, true, 1f, 0.5f, 0f, 255f, 10f, i * 0.5f);
                popup.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2 - 100 + i * 100);
                Game.Layer_GUI.AddChild(popup);
            }

            Audio.PlayMusic(Assets.Music_Final_End, 0, true, true, 1f, 0.6f);
            Audio.Music.Loop = false;

            Game.Save.SaveGames();

            // The fallen survivors leave the players, as the death screen takes them out when the
            // Wizard falls (else they would come along into the next levels)
            if (SpawnedAIPlayers)
            {
                SpawnedAIPlayers = false;
                Game.Players.RemoveAt(2);
                Game.Players.RemoveAt(1);
                Game.HUD?.BackToSinglePlayerHUD();
            }

            ExitLevelDelay = 3;
        }
    }
}
