/*
 * An egg pickup that, on the server only, creeps toward the nearest living player within
 * PullRange. When activated it plays a sound, adds 10 money to each visible player (or only to the
 * local player outside local multiplayer) and adds one to the "eastereggs" Steam stat. The spawn
 * packet carries the current animation frame as a single byte, and the receiver applies it with
 * GotoAndStop, so both ends show the same frame.
 */
using Lidgren.Network;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Pickups
{
    class EasterEgg : Pickup
    {
        public float PullAcc = 200f;
        public float PullRange = 100f;
        public EasterEgg(Game Game) : base(Game, Display.Graphics.GetAnimatedSpriteData("object/pickup/easterEgg.xml"))
        {
            SpawnType = ObjectSpawnType.Pickup_EasterEgg;
        }

        public override void OnAdded()
        {
            base.OnAdded();
            AddShadow(Game.Layer_Other);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Only the server runs the pull; every other instance returns after the base update.
            if (!Game.IsServer)
                return;
            // While a particle is its parent, the egg does not pull toward players.
            if (Parent is Particle)
                return;
            Character closest = null;
            for (int i = 0; i < Game.Players.Count; i++)
            {
                // A null entry or a null character is skipped. Ties keep the earlier player, since the distance must
                // be strictly greater to switch.
                if (Game.Players[i] != null && Game.Players[i].Character != null &&
                    !Game.Players[i].Character.IsDead() && (closest == null ||
                    Utils.Distance(Position, closest.Position) > Utils.Distance(Position, Game.Players[i].Character.Position)))
                {
                    closest = Game.Players[i].Character;
                }
            }
            if (closest != null)
            {
                // Each frame the egg moves PullAcc * dt along the angle to the player, at a fixed
                // speed. With 200 and a 0.016 s frame, that is 3.2 units.
                if (Utils.Distance(Position, closest.Position) <= PullRange)
                    Position = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, closest.Position), PullAcc * dt);
            }
        }

        public override void Activate(object obj = null)
        {
            base.Activate(obj);
            // The volume is 0.75 scaled by the egg's X position relative to the camera, and the
            // pitch is 1.3.
            Audio.PlaySound("sfx_coin_pickup_1.wav", 0, 6, 0.75f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.3f);
            if (Game.LocalMultiplayer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // A player whose character exists but is hidden is skipped. A player with no
                    // character at all is still credited.
                    if (Game.Players[i] == null || (Game.Players[i].Character != null && !Game.Players[i].Character.Visible))
                        continue;
                    Game.Players[i].MoneyInc(10);
                    if (Game.HUD != null)
                        Game.HUD.UpdatePlayersMoney(i);
                }
            }
            else if (Game.Player.Character.Visible)
            {
                Game.Player.MoneyInc(10);
                if (Game.HUD != null)
                    Game.HUD.SetMoney(Game.Player.Money);
            }

            if (TALBETRA.Game.SteamworksEnabled)
            {
                int eastereggs;
                // The stat is incremented and written back only when reading it succeeds.
                if (Steamworks.SteamUserStats.GetStat("eastereggs", out eastereggs))
                {
                    eastereggs++;
                    Steamworks.SteamUserStats.SetStat("eastereggs", eastereggs);
                }
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // The frame is cut down to one byte. UnpackUpdateSpawn reads it back as a byte
            // straight after the base fields, so both methods must keep the same order.
            buffer.Write((byte)Model.CurrentFrame);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            Model.GotoAndStop((int)buffer.ReadByte());
        }
    }
}
