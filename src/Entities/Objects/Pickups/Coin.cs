/*
 * A coin pickup that drifts toward the nearest eligible player's character and, when activated,
 * adds one unit of money to players and refreshes the HUD. OnAdded tunes the pull values for the
 * level mode. Update first runs the base-defence auto-collect timer, then retargets the closest
 * player and moves the coin toward them while they are within PullRange. The auto-collect flag is
 * broadcast as a network object event so that the receiving side's Activate plays the quieter
 * sound and shows the poof. ForceAutoCollect skips the ten-second wait.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Objects.Pickups
{
    class Coin : Pickup
    {
        /// <summary>
        /// Event ID sent by NetworkObjectEvent and matched in OnNetworkObjectEvent, so both sides
        /// must use the same value.
        /// </summary>
        private const int NET_AUTO_COLLECT = 3;

        /// <summary>
        /// PullAcc is the distance moved per second toward the target, multiplied by dt. PullRange
        /// is the distance within which that pull applies.
        /// </summary>
        public float PullAcc = 200f;
        public float PullRange = 200f;
        public bool SurfMode = false;

        Character ClosestPlayer = null;
        /// <summary>
        /// Stays -1 until a target is found and is only read once ClosestPlayer is set.
        /// </summary>
        float ClosestPlayerDistance = -1;

        /// <summary>
        /// Seconds counted in base-defence mode. Once it passes 10, the Timer &lt;= 10 guard stops
        /// both the counting and the auto-collect check.
        /// </summary>
        float Timer = 0f;
        bool AutoCollected = false;

        bool ForcedAutoCollect = false;

        public Coin(Game game) : base(game, Graphics.GetAnimatedSpriteData("object/pickup/coin.xml"))
        {
            SpawnType = ObjectSpawnType.Pickup_Coin;

            // Starting at a random frame keeps coins added at the same moment from showing the
            // same frame.
            Model.GotoAndPlay(Utils.RandomInt(1, Model.TotalFrames - 1));
        }

        public override void OnAdded()
        {
            base.OnAdded();

            AddShadow(Game.Layer_Other);

            SurfMode = Game.Level.Mode == GameMode.Surfing;

            // Surf mode uses a shorter range and a much stronger pull. The surf branch of Update
            // never resets these values, so they hold for the coin's life.
            if (SurfMode == true)
            {
                CollisionDistance = 25;
                PullAcc = 1500;
                PullRange = 150;
            }

            if (Game.Level.Mode == GameMode.BaseDefence)
                SetFadeTime(31f);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Don't spawn/pull in if in particle pool
            if (Parent == null || Parent is Particle)
                return;

            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                // Example: with dt 0.016, Timer goes from 9.99 to 10.006. That passes the >= 10
                // test once, and the outer guard fails on every later frame.
                if (Timer <= 10)
                {
                    Timer += dt;
                    if (Timer >= 10)
                    {
                        // The local player's character collects by default. In multiplayer it is
                        // replaced by the first player with bu08 whose character exists.
                        var player = Game.Player.Character;
                        bool hasBuildVac = false;

                        // check build upgrade for auto collect
                        if (ForcedAutoCollect == true)
                            hasBuildVac = true;
                        else if (Game.Player?.SaveData?.BuildUpgrades != null && Game.Player.SaveData.BuildUpgrades.bu08)
                            hasBuildVac = true;
                        else if (Game.Players.Count > 1)
                        {
                            for (int i = 0; i < Game.Players.Count; i++)
                            {
                                // A player whose build upgrades are unknown (null) is skipped,
                                // like one without the vacuum. The first qualifying player
                                // becomes the collector when their character exists.
                                if (Game.Players[i]?.SaveData?.BuildUpgrades == null || Game.Players[i].SaveData.BuildUpgrades.bu08 == false)
                                    continue;

                                hasBuildVac = true;
                                if (Game.Players[i]?.Character != null)
                                    player = Game.Players[i].Character;
                                break;
                            }
                        }

                        // Activate collects the coin at once. The return skips the pull logic for
                        // this frame.
                        if (hasBuildVac == true)
                        {
                            AutoCollected = true;
                            NetworkObjectEvent(NET_AUTO_COLLECT);
                            Activate(player);
                            return;
                        }
                    }
                }
            }

            // Get distance to player
            if (ClosestPlayer != null)
                ClosestPlayerDistance = Utils.Distance(Position, ClosestPlayer.Position);

            // Surf mode keeps the current target unless another living player is strictly closer,
            // using the distance refreshed just above.
            if (SurfMode == true)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character != null && Game.Players[i].Character.IsDead() == false)
                    {
                        if (ClosestPlayer == Game.Players[i].Character)
                            continue;

                        if (ClosestPlayer == null || Utils.Distance(Position, Game.Players[i].Character.Position) < ClosestPlayerDistance)
                        {
                            ClosestPlayer = Game.Players[i].Character;
                            ClosestPlayerDistance = Utils.Distance(Position, ClosestPlayer.Position);
                        }
                    }
                }
            }
            else
            {
                // find closest player
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // Players without a character or save data, and players who are hidden or
                    // dead, cannot be targets.
                    if (Game.Players[i] == null || Game.Players[i].Character == null || Game.Players[i].Character.Visible == false || Game.Players[i].Character.IsDead() == true || Game.Players[i].SaveData == null)
                        continue;

                    // Outside gatling defence the current target is skipped because its distance
                    // was already refreshed. In gatling defence it is processed again so the pull
                    // values are recomputed.
                    if (ClosestPlayer == Game.Players[i].Character && Game.Level.Mode != GameMode.GatlingDefence)
                        continue;

                    // In gatling defence, once the target is on the mounted gun, every other
                    // player is ignored and the coin stays locked on the gunner.
                    if (Game.Level.Mode == GameMode.GatlingDefence && ClosestPlayer != null && (ClosestPlayer as Rupert).UsingMountedGun && ClosestPlayer != Game.Players[i].Character)
                        continue;

                    // A player who is not closer is skipped, except in gatling defence when they
                    // are on the mounted gun, which wins regardless of distance.
                    if (ClosestPlayer != null && Utils.Distance(Position, Game.Players[i].Character.Position) >= ClosestPlayerDistance && !(Game.Level.Mode == GameMode.GatlingDefence && (Game.Players[i].Character as Rupert).UsingMountedGun))
                        continue;

                    ClosestPlayer = Game.Players[i].Character;
                    ClosestPlayerDistance = Utils.Distance(Position, ClosestPlayer.Position);

                    // reset pull acc and range
                    PullAcc = 200;
                    PullRange = 200;

                    // check magnet perk
                    if (Game.Players[i]?.Perks != null && Game.Players[i].Perks.Stat_MoneyMagnet != 0)
                    {
                        // Example: a Stat_MoneyMagnet of 3 gives mag 1.3, so PullAcc and PullRange
                        // both become 260.
                        float mag = 1 + (0.1f * Game.Players[i].Perks.Stat_MoneyMagnet);

                        PullAcc *= mag;
                        PullRange *= mag;
                    }

                    // A target on the mounted gun gets range 2500, which overrides any magnet
                    // scaling of the range.
                    if (ClosestPlayer != null && (ClosestPlayer as Rupert).UsingMountedGun == true)
                        PullRange = 2500;
                }
            }

            if (ClosestPlayer != null && ClosestPlayerDistance <= PullRange)
            {
                if (SurfMode == true)
                {
                    // Surf mode also steps the coin's model height toward the target's, at the
                    // same rate as the move.
                    Position = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, ClosestPlayer.Position, true), (PullAcc * dt));
                    Model.Y = Utils.StepTo(Model.Y, ClosestPlayer.Model.Y, (PullAcc * dt));
                }
                else
                {
                    Position = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, ClosestPlayer.Position, true), (PullAcc * dt));
                    // Calls SetFadeTime with the same 31 seconds as OnAdded on every frame the
                    // coin is pulled.
                    if (Game.Level.Mode == GameMode.BaseDefence)
                        SetFadeTime(31f);
                }
            }
            else if (SurfMode == true && Model.Y != 0)
            {
                // Out of range, the height eases back to 0 at 750 units per second.
                Model.Y = Utils.StepTo(Model.Y, 0, (0.5f * 1500) * dt);
            }
        }

        public override void Activate(object obj = null)
        {
            base.Activate(obj);

            // The volume depends on the coin's position relative to the camera and is cut to 0.25
            // instead of 0.75 for auto-collected coins.
            Audio.PlaySound("sfx_coin_pickup_1.wav", 0, 6, (Audio.VolumeScaleBasedOnPos(X, Game.Camera) * (AutoCollected ? 0.25f : 0.75f)), 1);

            // Auto collect kill
            if (AutoCollected == true)
            {
                AnimatedSprite poof = Graphics.GetAnimatedSprite(Game, "effect/pickupPoof.xml", true, true);
                poof.Position = new Vector2f(X, Y - 20);
                poof.RemoveOnAnimationFinish = true;
                poof.SetColor(new Color(255, 250, 215, (byte)Utils.RandomInt(150, 230)), true);
                Game.Layer_OtherAbove.AddChild(poof, true, true);
            }

            // Each non-null player is paid unless their character exists and is hidden. A player
            // whose character is null is still paid.
            if (Game.LocalMultiplayer == true)
            {
                for (int i = 0; i < Game.Players.Count; ++i)
                {
                    if (Game.Players[i] == null || (Game.Players[i].Character != null && Game.Players[i].Character.Visible == false))
                        continue;

                    Game.Players[i].MoneyInc(1, true);

                    if (Game.HUD != null)
                        Game.HUD.UpdatePlayersMoney(i);
                }
            }
            else if (Game.Player.Character.Visible == true)
            {
                // Outside local multiplayer, only the local player is paid, and only while their
                // character is visible.
                Game.Player.MoneyInc(1, true);

                if (Game.HUD != null)
                    Game.HUD.SetMoney(Game.Player.Money);
            }
        }

        public void ForceAutoCollect()
        {
            ForcedAutoCollect = true;
            // Setting Timer to 10 makes the next base-defence Update run the collection check at
            // once with hasBuildVac forced true. In other modes it does nothing.
            Timer = 10;
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Only sets the flag, so a later Activate uses the quieter volume and adds the poof.
            if (eventID == NET_AUTO_COLLECT)
                AutoCollected = true;
        }
    }
}
