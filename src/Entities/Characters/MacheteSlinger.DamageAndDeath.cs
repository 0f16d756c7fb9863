/*
 * Handles how the boss takes damage, flees, sits and dies. Damage scales incoming hits, tracks
 * whether only the machete was used, ends any sit early, and adds damage toward a threshold that
 * calls Flee. Flee gives the AI two waypoints toward and past the nearer horizontal edge.
 * FleeTimerEnd makes the boss damageable again and sends it back inward. OnDeath plays death audio
 * and may grant a mask unlock. SetAsDead forces the final dead pose, spawns the machete on the
 * server, updates the AI manager and drops a heart.
 */
using System;
using System.Linq;
using TALBETRA;
using TALBETRA.Levels;
using TALBETRA.Network;
using TALBETRA.Effects.Particles;
using SFML.System;
using Steamworks;
using TALBETRA.Entities.Objects.Pickups;

namespace TALBETRA.Entities.Characters
{
    partial class MacheteSlinger : Boss
    {

        /// <summary>
        /// The boss levitates off to safety
        /// </summary>
        void Flee()
        {
            // Repeat calls return early, so speeds and the flee path are set only once per flee.
            if (Fleeing)
                return;

            // Starts a fresh damage tally. Damage keeps adding to it while fleeing, but cannot
            // trigger another flee until Fleeing is cleared.
            FleeDamageCount = 0;
            Fleeing = true;
            StopMoving();
            StopAttacking();
            CanMove = true;
            IgnoreEntityCollision = true;
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                SpeedMax = 800;
                Acc = 3200;
                Friction = 4800;
            }
            else
            {
                SpeedMax = 600;//stop this guy getting run down
                Acc = 2700;
                Friction = 3800;
            }
            SitTimerRunning = false;
            if (AI != null)
            {
                AI.SearchForTarget = false;
                // Example: with Left 0 and Width 2000 the midpoint is 1000. At X=400 the boss is
                // on the left, so the waypoints are (100, midY) and then (-200, midY), which is
                // off the left edge.
                bool AtLeftSide = X < Game.Level.Boundaries.Left + (Game.Level.Boundaries.Width / 2);
                AI.AddWaypointsToPath(new Vector2f((AtLeftSide ? 100 : Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 100), Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2)),
                                      new Vector2f((AtLeftSide ? -200 : Game.Level.Boundaries.Left + Game.Level.Boundaries.Width + 200), Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2)));
            }
        }

        /// <summary>
        /// The boss starts a timer until he levitates up
        /// </summary>
        public void FleeTimerStart()
        {
            FleeTimer = 2;
            FleeTimerRunning = true;
        }

        private void FleeTimerEnd()
        {
            FleeTimer = 0;
            FleeTimerRunning = false;

            // Damage taken while the boss is back in play counts again.
            CanTakeDamage = true;
            RunningBackOut = true;

            if (AI != null)
            {
                // Example: in BaseDefence on the left side at X=300, the waypoint is (1850, Y),
                // which points back toward the level's interior.
                bool AtLeftSide = X < Game.Level.Boundaries.Left + (Game.Level.Boundaries.Width / 2);
                if (Game.Level.Mode == GameMode.BaseDefence)
                    AI.SetWaypoint(new Vector2f(X + (AtLeftSide ? 1550 : -1550), Y));
                else
                    AI.SetWaypoint(new Vector2f(X + (AtLeftSide ? 450 : -450), Y));
            }
        }


        /// <summary>
        /// Call a boss bops on the sticks
        /// </summary>
        public void SitTimerStart()
        {
            SitTimer = SitDuration;
            SitTimerRunning = true;
        }

        private void SitTimerEnd()
        {
            SitTimer = 0;
            SitTimerRunning = false;
            CanMove = true;

            // Only the server picks a new target, and only if the AI has none.
            if (Game.IsServer && AI != null && AI.Target == null)
                AI.TargetClosestPlayer(false);
        }

        /// <summary>
        /// The boss revs up to spew some bats.
        /// </summary>
        public void SpewBatsNext()
        {
            RunningBackOut = false;

            SpewBats = true;
            // Remote peers are told about the bat spew through a network object event.
            if (Game.Multiplayer)
                NetworkObjectEvent(NET_SPEWBATS);
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // Scaling order matters. In BaseDefence, 10 becomes ceil(7.0)=7; if also fleeing, that
            // becomes ceil(3.5)=4.
            if (Game.Level.Mode == GameMode.BaseDefence)
                amount = (uint)Math.Ceiling(amount * 0.7f);

            if (Fleeing)
                amount = (uint)Math.Ceiling(amount / 2.0f);

            // Once cleared, this flag is never set again here. It is cleared by any non-melee hit,
            // or by a Rupert whose melee weapon ID isn't 7. Melee hits from other sources keep it.
            if (HitOnlyByMachete && (!DamageType.MELEE(damageType) || (sourceObject is Rupert && (sourceObject as Rupert).Weapon_MeleeID != 7)))
                HitOnlyByMachete = false;

            if (sourceObject is Rupert && (sourceObject as Rupert).IsPlayer())
                HitAtLeastOnceByClient = true;

            base.Damage(amount, damageType, sourceObject, hitObject);

            // Any hit cuts a sit short, letting the boss move and retarget.
            if (SitTimerRunning)
                SitTimerEnd();

            if (Health > 0 && CanSpewBats)
            {
                // Adds the scaled amount. Flee is skipped while already fleeing or while a bat
                // spew is pending.
                FleeDamageCount += amount;
                if (FleeDamageCount >= FleeAtDamage && !Fleeing && !SpewBats)
                    Flee();
            }

            if (AI != null)
                AI.AttackCheckOnUpdate = true;

            // Returns Health after the base call, not the base call's return value.
            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            Model.SetFrame(5);
            IgnoreEntityCollision = true;

            DeathSpewSound = Audio.PlaySound("voice/macheteSlinger/spew.ogg", 3, 1, 1, 1.2f);

            // The unlock needs all three conditions. Each player gets the unlock only if their
            // FacewearUnlocks list has more than three entries.
            if (MainBoss && HitOnlyByMachete && HitAtLeastOnceByClient)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i] != null && Game.Players[i].SaveData != null && Game.Players[i].SaveData.FacewearUnlocks.Count > 3)
                        Game.Players[i].SaveData.FacewearUnlocks[3] = true;
                }
                if (TALBETRA.Game.SteamworksEnabled)
                {
                    SteamUserStats.SetAchievement("UNLOCK_BLOODYMETALMASK");
                    SteamUserStats.StoreStats();
                }
            }

            if (MainBoss && Audio.Music != null && Audio.Music.Tracks.Count > 0)
                Audio.Music.Tracks["main"].VolumeTarget = 0;
            // The finish-him music plays whether or not this is the main boss.
            Audio.PlaySound(Assets.Music_Boss_FinishHim, 1, -1);

        }

        protected override void SetFinishingChar(Character obj)
        {
            base.SetFinishingChar(obj);
            var itm = FinishingChar;
            // The body node's X offset is multiplied by ScaleX, so a mirrored boss places the
            // finishing character on the correct side; it sits 3 units below Y.
            itm.Position = new Vector2f(X + Model.Anim.GetNode("body").PositionTransformed().X * ScaleX, Y + 3);
        }
        public void SetAsDead()
        {
            // Sets the dead state directly, without going through Damage or OnDeath.
            Health = 0;

            Model.GotoAndStop(7);
            Model.Anim.GotoAndStop(Model.Anim.TotalFrames);

            IgnoreEntityCollision = true;

            if (Game.IsServer)
            {
                // Only the server spawns the pickup. Type 7 is the same melee ID that Damage
                // checks for.
                MeleeWeaponPickup pickup = new MeleeWeaponPickup(Game);
                pickup.SetType(7);
                pickup.Position = Position + new Vector2f(0, 2);
                Game.Layer_Objects.AddChild(pickup);
            }

            if (Game.AIManager != null)
            {
                // This will otherwise cause a crash as the Removed event doesn't remove the enemy from the AI manager, That is done in RemoveMe, which is called later.
                Removed -= Game.AIManager.OnEnemyRemoved;
                // The counts are adjusted by hand here because the Removed handler has just been
                // detached.
                Game.AIManager.EnemyCount--;
                Game.AIManager.SpecialEnemyCount--;
                Game.Level.LightUpExits();
            }

            DropHeart();
        }

        /// <summary>
        /// Called when the boss dies to spawn a heart pickup.
        /// </summary>
        public void DropHeart()
        {
            int HeartID = 0;
            bool HeartPickupRequired = false;
            if (Game.LocalMultiplayer)
            {
                // In local multiplayer, the heart is needed if any player has killed this boss but
                // lacks the heart. Otherwise, only the single local player's heart is checked.
                foreach (Player p in Game.Players)
                {
                    if (p.Progress.GotHeart(HeartID) == false && p.Progress.KilledBoss(HeartID) == true)
                    {
                        HeartPickupRequired = true;
                        break;
                    }
                }
            }
            else
            {
                HeartPickupRequired = !Game.Player.Progress.GotHeart(HeartID);
            }
            if (HeartPickupRequired)
                Particle.SpawnParticle(Position, Game.Layer_Objects, Game, new HeartPickup(Game, HeartID), Y, new MinMax(40, 150), new MinMax(-1200, -400), new MinMax(-400, 400), 500, false, false);
        }

        public override void HitWall()
        {
            base.HitWall();
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                // In BaseDefence, hitting a wall forces an attack and pauses the AI's per-update
                // attack check; the next Damage call turns it back on.
                Attack = true;
                if (AI != null)
                    AI.AttackCheckOnUpdate = false;
            }
        }

        public override void PackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            // Attack is written after the base fields, so the reader must read it in the same
            // position.
            buffer.Write(Attack);
        }

    }
}
