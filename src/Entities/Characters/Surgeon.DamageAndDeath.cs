/*
 * Runs the Surgeon boss's damage, phase, death and scripted-pose logic. Damage scales incoming
 * hits, then checks health thresholds that speed the boss up at half health and start the angry
 * turn at a third. Death either runs through OnDeath or is forced by SetAsDead, which also settles
 * AI manager counts and may drop a heart. The table, spook, hide and leap states each mirror
 * themselves to other peers through NetworkObjectEvent unless told not to.
 */
using Lidgren.Network;
using SFML.Audio;
using SFML.System;
using System;
using TALBETRA.Entities.AI;

namespace TALBETRA.Entities.Characters {
    partial class Surgeon : Boss {
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null) {
            // Explosive and pose doubling stack: 10 explosive damage taken on frame 7 becomes 40.
            if (damageType == DamageType.EXPLOSIVE)
                amount *= 2;

            // Frames 7 and 8 are the ones SetAtTable and Spook stop on, so those poses take double
            // damage.
            if (Model.CurrentFrame == 7 || Model.CurrentFrame == 8)
                amount *= 2;

            // The base result is ignored; Health is read back after it for the threshold checks.
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Only fires from speed state 0, so crossing half health switches to state 1 once.
            // With HealthMax 300 that happens at 150 or below.
            if (SpeedState == 0 && Health <= HealthMax / 2) {
                if (SpeedState == 2)
                    SpeedStatePrev = 1;
                else
                    SpeedState = 1;

                ArmAttackgap.Set(1, 25);

                // Shortens the AI's leap gap along with the faster arm attack gap.
                if (AI != null)
                    ((AI.SurgeonAI)AI).LeapGap = 1.25f;
            }

            // With HealthMax 300 this triggers at 100 or below; the flags stop it from restarting
            // the angry turn.
            if (!Angry && !TurningAngry && Health <= HealthMax / 3)
                SetAsAngry();

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0) {
            base.OnDeath(sourceObject, damageType);

            CanBePushed = false;
            IgnoreEntityCollision = true;

            Model.SetFrame(ANIM_DEATH);

            // Only the volume target is zeroed, so the loop sound fades rather than stopping at
            // once.
            if (LoopSound != null)
                LoopSoundVolumeTarget = 0;
            
            // Only the server stops the AI, and only when this Surgeon is the main boss.
            if (Game.IsServer && MainBoss)
                Game.AIManager.StopAll();

            if (MainBoss) {
                Audio.Music.Tracks["main"].VolumeTarget = 0;
                Audio.PlaySound(Assets.Music_Surgeon_FinishHim, 1, -1, 1, 1);
            }
            else
                Audio.PlaySound(Assets.Music_Boss_FinishHim, 1, -1, 1, 1);
        }

        protected override void SetFinishingChar(Character obj) {
            base.SetFinishingChar(obj);

            // ScaleX mirrors the 158 offset, so the finishing character stands on the side the
            // boss faces.
            FinishingChar.Position = new Vector2f(X + 158 * ScaleX, Y + 1);
        }

        /// <summary>
        /// Puts the boss straight onto the last frame of the finish-him animation without running
        /// OnDeath.
        /// </summary>
        public void SetAsDead() {
            Health = 0;
            IgnoreEntityCollision = true;

            Model.GotoAndStop(ANIM_FINISH_HIM);
            Model.Anim.GotoAndStop(Model.Anim.TotalFrames);

            if (Game.AIManager != null) {
                // OnEnemyRemoved is detached and the enemy counts are decremented by hand here
                // instead.
                Removed -= Game.AIManager.OnEnemyRemoved;

                Game.AIManager.EnemyCount--;
                Game.AIManager.SpecialEnemyCount--;

                // Exits light up when there is no encounter or this was the last counted enemy.
                if (Game.AIManager.CurrentEncounter == null ||
                    Game.AIManager.EnemyCount == 0)
                    Game.Level.LightUpExits();
            }

            DropHeart();
        }

        public void DropHeart() {
            int boss = 4; // The Surgeon

            bool spawnableHeart = false;

            // In local multiplayer a heart spawns if any player has killed this boss without
            // collecting its heart.
            if (Game.LocalMultiplayer) {
                foreach (Player p in Game.Players) {
                    if (p.Progress.GotHeart(boss) ||
                        !p.Progress.KilledBoss(boss))
                        continue;

                    spawnableHeart = true;

                    break;
                }
            }
            else {
                // In single player only the heart check applies; the kill record is not consulted.
                spawnableHeart = !Game.Player.Progress.GotHeart(boss);
            }

            if (!spawnableHeart)
                return;

            // The heart pickup is thrown from the boss position by the particle system.
            Effects.Particles.Particle.SpawnParticle(Position, Game.Layer_Objects, Game, new Objects.Pickups.HeartPickup(Game, boss), Y, new MinMax(40, 150), new MinMax(-1200, -400), new MinMax(-400, 400), 500);
        }

        public void SetAsAngry() {
            if (Angry || TurningAngry)
                return;

            // TurnAngry is also written into the spawn packet, so late joiners see the angry turn.
            TurnAngry = TurningAngry = true;
            StopMoving();
            StopAttacking();
            CanMove = false;

            // The AI drops its target and waypoints and gets a narrower range while the boss is
            // frozen.
            if (AI != null) {
                AI.SearchForTarget = false;
                AI.SetTarget(null);
                AI.RemoveWaypoints(false);
                AI.Range = new Vector2f(40, 15);
            }
        }

        public void SetAtTable(int phase, bool syncOverNetwork = true) {
            StopMoving();
            StopAttacking();
            Velocity = new Vector2f();
            CanMove = false;
            Position = new Vector2f(3000, 692);
            RemotePosition = Position;
            ScaleX = -1;
            CanTakeDamage = true;
            Visible = true;
            SpeedState = 0;

            // Phases up to 2 pose the boss on frame 7; arms 1 and 3 spin faster and reset their
            // own animation. Later phases only restore entity collision.
            if (phase <= 2) {
                if (phase == 2)
                    Audio.PlaySound("misc/sfx_woosh_7.wav", 0, -1, 1, 1.5f);

                Model.GotoAndStop(7);

                for (int i = 0; i < Arms.Count; i++) {
                    if (i == 1 || i == 3) {
                        Model.Anim.GetNode(Arms[i].Name).Anim.GotoAndStop(1);
                        Arms[i].RotateSpeed = Utils.RandomInt(180, 270);
                    }
                    else
                        Arms[i].RotateSpeed = Utils.RandomInt(45, 120);
                }
            }
            else
                IgnoreEntityCollision = false;

            // With syncOverNetwork false the change stays local.
            if (syncOverNetwork)
                NetworkObjectEvent(NET_SET_AT_TABLE, (byte)phase);
        }

        public void Spook(bool syncOverNetwork = true) {
            ScaleX = -1;
            CanMove = false;
            SpeedState = 1;

            Model.GotoAndStop(8);

            // Every arm spins at 540 while spooked.
            foreach (var a in Arms)
                a.RotateSpeed = 90 * 6;

            Audio.PlaySound("voice/zombie/Zombie_Death2.ogg", 0, -1, 1.5f, 0.5f);

            if (syncOverNetwork)
                NetworkObjectEvent(NET_SPOOK);
        }

        public void Hide(bool hide, bool syncOverNetwork = true) {
            // Hidden also means invulnerable; showing restores both.
            Visible = !hide;
            CanTakeDamage = !hide;
            SpeedState = 0;

            if (syncOverNetwork)
                NetworkObjectEvent(NET_HIDE, hide);
        }

        public void DoLeap(bool syncOverNetwork = true) {
            TimeSinceLastAttack = 0;

            Leap = true;
            Model.SetFrame(G_ANIM_LEAP);
            // The current speed state is saved before leap state 2 overwrites it.
            SpeedStatePrev = SpeedState;
            SpeedState = 2;
            IgnoreLevelCollision = IgnoreEntityCollision = true;
            SnapNetworkPos = false;

            if (AI != null)
                AI.AttackRange = new Vector2f(360, 270);

            Audio.PlaySound("misc/sfx_woosh_7.wav", 0, -1, 1, 1.5f);

            if (syncOverNetwork)
                NetworkObjectEvent(NET_LEAP);
        }

        public override void PackUpdateSpawn(NetBuffer buffer) {
            base.PackUpdateSpawn(buffer);

            // Field order after the base data is Angry, SpeedState as a byte, then TurnAngry; the
            // reader must match it.
            buffer.Write(Angry);
            buffer.Write((byte)SpeedState);
            buffer.Write(TurnAngry);
        }
    }
}
