/*
 * Food pickup that, on the server, drifts toward the nearest living, wounded player within range,
 * and heals a character when activated. Activation hands off to the base pickup only when the heal
 * actually raised health, then increments Steam stats. Candy variants also count toward thresholds
 * of 100 and 200 that unlock cosmetics in save data. Spawn packets carry the sprite's current
 * frame so clients show the same frame.
 */
using Lidgren.Network;
using Steamworks;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Pickups
{
    class Food : Pickup
    {
        /// <summary>
        /// Used as a speed: each server update moves the pickup PullAcc * dt units, e.g. 200 *
        /// 0.016 = 3.2 units.
        /// </summary>
        public float PullAcc = 200;
        /// <summary>
        /// Pull starts only when the chosen player is at most this distance away, measured with
        /// Utils.Distance.
        /// </summary>
        public float PullRange = 100;
        /// <summary>
        /// Amount passed to Heal on activation.
        /// </summary>
        protected uint Health = 20000;
        /// <summary>
        /// When true, activation also counts toward the candy stat and its unlocks.
        /// </summary>
        protected bool Candy = false;

        // Spawning builds pickups through their constructor of one Game
        public Food(Game Game) : this(Game, null) { }

        /// <summary>
        /// A null model falls back to the default food sprite data.
        /// </summary>
        public Food(Game Game, object model = null) : base(Game, model ?? Graphics.GetAnimatedSpriteData("object/pickup/food.xml"))
        {
            SpawnType = ObjectSpawnType.Pickup_Food;
            ClientCanActivate = true;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            AddShadow(Game.Layer_Other);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Pull movement runs only on the server.
            if (!Game.IsServer)
                return;

            // No pull while the pickup is parented to a Particle.
            if (Parent is Particle)
                return;

            // Find nearest player who needs healing.
            Character target = null;
            // Only the single nearest qualifying player is chosen, and the pickup moves only if
            // that player is within PullRange.
            for(int i = 0; i < Game.Players.Count; i++)
            {
                // A player qualifies when alive and not at exactly HealthMax; the strict
                // greater-than keeps the earlier player on equal distances.
                if (Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead() && 
                    Game.Players[i].Character.Health != Game.Players[i].Character.HealthMax && 
                    (target == null || Utils.Distance(Position, target.Position) > Utils.Distance(Position, Game.Players[i].Character.Position)))
                {
                    target = Game.Players[i].Character;
                }
            }

            // Move closer to target.
            if (target != null && Utils.Distance(Position, target.Position) <= PullRange)
                Position = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, target.Position, true), PullAcc * dt);
        }

        public override void Activate(dynamic obj = null)
        {
            if (obj == null)
                base.Activate();
            else
            {
                // True for objects that are not Characters or are already at full health; these do
                // nothing.
                dynamic objB = (!(obj is Character) || obj.Health >= obj.HealthMax);

                // In multiplayer, only the client that owns the character applies the heal.
                if (objB || 
                    (Game.Multiplayer && obj.BelongsToClient != Game.ClientNo))
                {
                    // Do nothing (can't heal other client player 
                    // as the position difference.
                }
                else
                {
                    uint previousHealthValue = obj.Health;
                    // Health is compared before and after because Heal may raise it by less than
                    // the amount, or not at all.
                    obj.Heal((uint)Health);
                    uint newHealthValue = obj.Health;

                    // Stop pickup from depleting when receiving no heal.
                    if (previousHealthValue == newHealthValue)
                        return;

                    base.Activate((object)obj);
                    if (Game.SteamworksEnabled)
                    {
                        int food;
                        // Stats are only incremented when the read succeeds, so a failed read
                        // changes nothing.
                        if (SteamUserStats.GetStat("food", out food))
                        {
                            food++;
                            SteamUserStats.SetStat("food", food);
                        }

                        if (Candy)
                        {
                            int candy;
                            if (SteamUserStats.GetStat("candy", out candy))
                            {
                                candy++;
                                SteamUserStats.SetStat("candy", candy);

                                // Example: candy going from 99 to 100 shows progress toward 200
                                // and unlocks facewear 18; reaching 200 or more also sets the
                                // achievement, stores stats and unlocks hat 23.
                                if (candy >= 200)
                                {
                                    SteamUserStats.SetAchievement("HALLOWEEN_CANDY");
                                    SteamUserStats.StoreStats();

                                    // With local multiplayer, unlocks go to every player that has
                                    // save data; otherwise only Game.Player gets them.
                                    if (Game.LocalMultiplayer)
                                    {
                                        for (int i = 0; i < Game.Players.Count; i++)
                                        {
                                            if (Game.Players[i] == null || Game.Players[i].SaveData == null)
                                                continue;

                                            Game.Players[i].SaveData.HatUnlocks[23] = true;
                                            Game.Players[i].SaveData.FacewearUnlocks[18] = true;
                                        }
                                    }
                                    else
                                    {
                                        Game.Player.SaveData.HatUnlocks[23] = true;
                                        Game.Player.SaveData.FacewearUnlocks[18] = true;
                                    }
                                }
                                else if (candy >= 100)
                                {
                                    // Update progress indicator for reaching 100.
                                    if (candy == 100)
                                        SteamUserStats.IndicateAchievementProgress("HALLOWEEN_CANDY", 100, 200);

                                    if (Game.LocalMultiplayer)
                                    {
                                        for (int i = 0; i < Game.Players.Count; i++)
                                        {
                                            if (Game.Players[i] == null || Game.Players[i].SaveData == null)
                                                continue;

                                            Game.Players[i].SaveData.FacewearUnlocks[18] = true;
                                        }
                                    }
                                    else
                                        Game.Player.SaveData.FacewearUnlocks[18] = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The frame index is written as one byte, so only values 0 to 255 survive the trip.
            buffer.Write((byte)Model.CurrentFrame);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Read after the base data, in the same order PackUpdateSpawn writes it, and the model
            // is stopped on that frame.
            Model.GotoAndStop(buffer.ReadByte());
        }
    }
}
