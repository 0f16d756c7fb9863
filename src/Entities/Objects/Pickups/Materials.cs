/*
 * A material pickup that drifts toward one chosen player and, when activated, adds one material to
 * each visible player (or to the local player only). In base defence mode it gets a 31-second fade
 * time, which is set again on every frame it is pulled. After 10 seconds it collects itself if
 * ForceAutoCollect was called or a player owns the bu08 build upgrade. Auto-collection plays a
 * quieter sound and adds a poof effect. ClosestPlayer and ClosestPlayerDistance persist between
 * updates, so the target stays fixed until another player passes the selection rules in Update.
 */
using Lidgren.Network;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Objects.Pickups
{
    class Materials : Pickup
    {
        public float PullAcc = 200f;
        public float PullRange = 200f;
        /// <summary>
        /// This is the pull target remembered across updates. The distance stays -1 until a target
        /// is chosen.
        /// </summary>
        Character ClosestPlayer = null;
        float ClosestPlayerDistance = -1f;
        /// <summary>
        /// Counts seconds in base defence mode, up to the 10-second auto-collect point.
        /// </summary>
        float Timer = 0f;
        bool AutoCollected = false;
        bool ForcedAutoCollect = false;
        public Materials(Game game) : base(game, Display.Graphics.GetAnimatedSpriteData("object/pickup/mats.xml"))
        {
            SpawnType = ObjectSpawnType.Pickup_Materials;
            Model.Y = -12;
            // The scale is random, from 0.75 to 1.00.
            Model.SetScale(Utils.RandomInt(75, 100) / 100f);
        }

        public override void OnAdded()
        {
            base.OnAdded();
            AddShadow(Game.Layer_Other);
            if (Game.Level.Mode == GameMode.BaseDefence)
                SetFadeTime(31f);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Nothing happens while the pickup has no parent or is held by a particle.
            if (Parent == null || Parent is Particle)
                return;
            // The Timer <= 10 test matters for ForceAutoCollect. Because it sets Timer to exactly
            // 10, the next update still enters here, adds dt and collects. Once the timer passes
            // 10 without success, this check never runs again.
            if (Game.Level.Mode == GameMode.BaseDefence && Timer <= 10f)
            {
                Timer += dt;
                if (Timer >= 10f)
                {
                    // The default recipient is the local player's character. It is replaced by the
                    // first player who owns bu08, but only when the local player lacks the
                    // upgrade.
                    Character pl = Game.Player.Character;
                    bool success = false;
                    if (ForcedAutoCollect)
                        success = true;
                    else if (Game.Player?.SaveData?.BuildUpgrades != null && Game.Player.SaveData.BuildUpgrades.bu08)
                        success = true;
                    else if (Game.Players.Count > 1)
                    {
                        for (int i = 0; i < Game.Players.Count; i++)
                        {
                            if (Game.Players[i]?.SaveData?.BuildUpgrades == null || !Game.Players[i].SaveData.BuildUpgrades.bu08)
                                continue;
                            success = true;
                            if (Game.Players[i]?.Character != null)
                                pl = Game.Players[i].Character;
                            break;
                        }
                    }
                    if (success)
                    {
                        AutoCollected = true;
                        Activate(pl);
                        return;
                    }
                }
            }
            // The distance to the current target is refreshed before other players are compared
            // against it.
            if (ClosestPlayer != null)
                ClosestPlayerDistance = Utils.Distance(Position, ClosestPlayer.Position);
            for (int i = 0; i < Game.Players.Count; i++)
            {
                // Each empty branch rejects a candidate. Rejected are: players with a missing,
                // hidden or dead character; players with no save data; the current target itself
                // outside gatling defence; and in gatling defence, anyone else while the target is
                // on a mounted gun. A player no nearer than the target is also rejected, unless in
                // gatling defence they are on a mounted gun.
                if (Game.Players[i] == null || Game.Players[i].Character == null || !Game.Players[i].Character.Visible ||
                    Game.Players[i].Character.IsDead())
                    ;
                else if (Game.Players[i].SaveData == null)
                    ;
                else if ((Game.Level.Mode != GameMode.GatlingDefence && ClosestPlayer == Game.Players[i].Character) ||
                    (Game.Level.Mode == GameMode.GatlingDefence && ClosestPlayer != null &&
                    (ClosestPlayer as Rupert).UsingMountedGun && ClosestPlayer != Game.Players[i].Character))
                    ;
                else if (ClosestPlayer != null && Utils.Distance(Position, Game.Players[i].Character.Position) >= ClosestPlayerDistance &&
                    (Game.Level.Mode != GameMode.GatlingDefence || !(Game.Players[i].Character as Rupert).UsingMountedGun))
                    ;
                else
                {
                    ClosestPlayer = Game.Players[i].Character;
                    ClosestPlayerDistance = Utils.Distance(Position, ClosestPlayer.Position);
                    // The pull values are reset before this player's perk is applied, so a
                    // previous target's multiplier is not carried over. For example,
                    // Stat_MoneyMagnet 3 gives mul 1.3, so PullAcc and PullRange both become 260.
                    PullAcc = 200f;
                    PullRange = 200f;
                    if (Game.Players[i].Perks.Stat_MoneyMagnet != 0)
                    {
                        float mul = 1f + 0.1f * Game.Players[i].Perks.Stat_MoneyMagnet;
                        PullAcc *= mul;
                        PullRange *= mul;
                    }
                    // A target on a mounted gun pulls from 2500 units away.
                    if (ClosestPlayer != null && (ClosestPlayer as Rupert).UsingMountedGun)
                        PullRange = 2500f;
                }
            }
            if (ClosestPlayer != null)
            {
                if (ClosestPlayerDistance <= PullRange)
                {
                    Position = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, ClosestPlayer.Position), PullAcc * dt);
                    // In base defence, SetFadeTime(31) is called again on every frame the pickup
                    // is being pulled.
                    if (Game.Level.Mode == GameMode.BaseDefence)
                        SetFadeTime(31f);
                }
            }
        }

        public override void Activate(dynamic obj = null)
        {
            base.Activate((object)obj);
            // Auto-collected pickups play at 30% of the position-scaled volume. The pitch is
            // random, from 0.80 to 1.00.
            Audio.PlaySound("misc/matpickup.ogg", 0, 6, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * (AutoCollected ? 0.3f : 1f), Utils.RandomInt(80, 100) / 100f);
            if (AutoCollected)
            {
                // The poof copies the pickup's scale and takes a random alpha from 150 to 230. It
                // removes itself when its animation finishes.
                AnimatedSprite poof = Graphics.GetAnimatedSprite(Game, "effect/pickupPoof.xml", true, true);
                poof.Position = Position;
                poof.RemoveOnAnimationFinish = true;
                poof.SetScale(Model.Scale);
                poof.SetAlpha((byte)Utils.RandomInt(150, 230), true);
                Game.Layer_OtherAbove.AddChild(poof);
            }
            if (Game.LocalMultiplayer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // As with money, a hidden character is skipped, while a player with no
                    // character is still credited.
                    if (Game.Players[i] == null || (Game.Players[i].Character != null && !Game.Players[i].Character.Visible))
                        continue;
                    Game.Players[i].MaterialsInc(1);
                    if (Game.HUD != null)
                        Game.HUD.UpdatePlayersMaterials(i);
                }
            }
            else if (Game.Player.Character.Visible)
            {
                Game.Player.MaterialsInc(1);
                if (Game.HUD != null)
                    Game.HUD.SetMaterials(Game.Player.Materials);
            }
        }

        /// <summary>
        /// Makes the next base defence update auto-collect regardless of upgrades. Outside
        /// BaseDefence mode, the timer block never runs, so this has no effect.
        /// </summary>
        public void ForceAutoCollect()
        {
            ForcedAutoCollect = true;
            Timer = 10f;
        }
    }
}
