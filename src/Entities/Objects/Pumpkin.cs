/*
 * A breakable pumpkin with one health point, randomly scaled and mirrored when created and
 * registered for network sync in Init. Killing it by the local player's character bumps a Steam
 * stat, which at 100 sets an achievement and a facewear unlock, and any death then runs Explode
 * for the blast, debris and sounds. Spawn packets carry position, health and a mirror flag after
 * the base data, and UnpackUpdateSpawn must read them in the same order PackUpdateSpawn writes
 * them.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using Steamworks;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Objects
{
    class Pumpkin : PhysicalEntity
    {
        public Pumpkin (Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/pumpkin.xml"))
        {
            this.SpawnType = ObjectSpawnType.Object_Pumpkin;

            // The random integer is turned into a fraction, e.g. 87 gives a scale of 0.87.
            this.SetScale(Utils.RandomInt(80, 100) / 100f);

            // Mirroring lives only in Model.ScaleX, which PackUpdateSpawn sends as a boolean.
            if (Utils.RandomInt(0, 1) == 1)
                this.Model.ScaleX = -1;

            this.Collision_Body = new RectangleShape(new Vector2f(46, 46));
            // A y origin of 40 on a 46-high box puts most of the body above the entity's position,
            // while the base box is centered on it.
            this.Collision_Body.Origin = new Vector2f(23, 40);

            this.Collision_Base = new RectangleShape(new Vector2f(48, 12));
            this.Collision_Base.Origin = new Vector2f(24, 6);

            // With one health point, any damage that reduces health kills it.
            this.HealthMax = 1;
            this.Health = this.HealthMax;
        }
        public override void Init()
        {
            base.Init();
            
            this.SyncOverNetwork(-1, true, false, false);
        }

        public void Explode(dynamic sourceObject = null)
        {
            this.Model.GotoAndStop(Utils.RandomInt(3, 6));

            // After bursting, the remains stop colliding with other entities.
            this.IgnoreEntityCollision = true;

            // The as cast gives null when the source is not an Entity, so the explosion is then
            // created without one.
            Explosion explosion = new Explosion(this.Game, sourceObject as Entity, 14000, 600, false, 0.5f, 150);
            explosion.Position = this.Position;

            explosion.SetColor(new Color(252, 232, 78, 220));

            this.Game.Layer_Objects.AddChild(explosion, true, true);
            Audio.PlayRandomSound(Assets.Sounds_Explode, 4, 0.3f, Utils.RandomInt(100, 120) / 100f);

            // Debris spawns 15 units above the pumpkin, with 30 to 40 pieces.
            Particle.Explosion(new Vector2f(this.X, this.Y - 15), Utils.RandomInt(30, 40), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Object_PumpkinDebris, this.Y, new MinMax(-100, 100), new MinMax(-1200, -500), new MinMax(-600, 900), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0, -1, -1, 100, 255, 1, true, false, null, null);
            Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, 0.8f, Utils.RandomInt(105, 125) / 100f);
            Audio.PlaySound("splat/sfx_splat_3.ogg", 0, -1, 1.4f, Utils.RandomInt(70, 90) / 100f);
        }

        protected override void OnDeath(dynamic sourceObject = null, uint damageType = 0)
        {
            base.OnDeath((object)sourceObject, damageType);

            // Only a kill by exactly the local player's character counts toward the stat.
            if (Game.SteamworksEnabled && this.Game.Player.Character != null && sourceObject == this.Game.Player.Character)
            {
                int pumpkins;
                // If the stat cannot be read, nothing is counted or unlocked, but the pumpkin
                // still explodes below.
                if (SteamUserStats.GetStat("pumpkins", out pumpkins))
                {
                    pumpkins += 1;
                    SteamUserStats.SetStat("pumpkins", pumpkins);

                    // In this method StoreStats is called only here, once the count reaches 100 or
                    // more.
                    if (pumpkins >= 100)
                    {
                        SteamUserStats.SetAchievement("HALLOWEEN_PUMPKIN");
                        SteamUserStats.StoreStats();

                        if (this.Game.LocalMultiplayer == true)
                        {
                            for (int i = 0; i < this.Game.Players.Count; i++)
                            {
                                if (this.Game.Players[i] == null || this.Game.Players[i].SaveData == null)
                                    continue;

                                // In local multiplayer, every player with save data gets the
                                // unlock, not just the killer.
                                this.Game.Players[i].SaveData.FacewearUnlocks[17] = true;
                            }
                        }
                        else
                        {
                            this.Game.Player.SaveData.FacewearUnlocks[17] = true;
                        }
                    }
                    else if (pumpkins == 50)
                    {
                        SteamUserStats.IndicateAchievementProgress("HALLOWEEN_PUMPKIN", 50, 100);
                    }
                }
            }

            this.Explode(sourceObject);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            buffer.Write(this.Position.X);
            buffer.Write(this.Position.Y);

            buffer.Write((int)this.Health);

            // True means mirrored, e.g. ScaleX of -1 writes true.
            buffer.Write(this.Model.ScaleX != 1);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // C# evaluates arguments left to right, so X is read before Y, matching the write
            // order.
            this.SetPosition(buffer.ReadFloat(), buffer.ReadFloat());
            this.Health = (uint)buffer.ReadInt32();

            if (buffer.ReadBoolean())
                this.Model.ScaleX = -1;
        }
    }
}
