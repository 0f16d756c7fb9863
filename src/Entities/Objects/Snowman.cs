/*
 * Turns a snowman into a one-shot trigger that a Rupert character sets off by touch. Each Update
 * checks the players in order, and the first Rupert that touches the collision body (and is not
 * jumping high) calls Explode. Explode bursts snow, plays a hit sound and detaches the snowman.
 * Update then may grant a save-data facewear unlock and a Steam achievement to a player character,
 * and bursts coins. Spawn packets carry the position as two 16-bit integers.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using Steamworks;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;
using Graphics = TALBETRA.Display.Graphics;
using Game = TALBETRA.Game;

namespace TALBETRA.Entities.Objects
{
    class Snowman : PhysicalEntity
    {
        public Snowman(Game Game) : base(Game, Display.Graphics.GetAnimatedSprite(Game, "object/snowman.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Snowman;
            // A 100 by 50 rectangle with its origin at its centre, so the body is centred on the
            // entity position.
            Collision_Body = new RectangleShape(new Vector2f(100, 50));
            Collision_Body.Origin = new Vector2f(50, 25);
        }

        public override void Init()
        {
            base.Init();
            // Other entities pass through it; contact with Rupert is detected by hand in Update
            // instead.
            IgnoreEntityCollision = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (!(Game.Players[i]?.Character is Rupert)) continue;
                // A Rupert triggers it when not jumping, or when jumping but with the model no
                // higher than 50 above the ground; a jump clears the snowman otherwise. Any other
                // character type is skipped above.
                if ((!(Game.Players[i].Character as Rupert).Jumping
                    || (Game.Players[i].Character.Model.Y >= -50))
                    && Game.Players[i].Character.IsCollidingWithBody(this)) {
                    Explode();
                    // The unlock and achievement only go to player characters, but the explosion
                    // and coins happen for any Rupert.
                    if (Game.Players[i].Character.IsPlayer()) {
                        // The flag is set right after, so the facewear is equipped only the first
                        // time; a null SaveData skips this block.
                        if (Game.Players[i].SaveData != null && !Game.Players[i].SaveData.FacewearUnlocks[30]) {
                            (Game.Players[i].Character as Rupert).ChangeFacewear(31, true);
                            Game.Players[i].SaveData.FacewearUnlocks[30] = true;
                            Save.CheckAllHatsAchiev(Game.Players[i].SaveData);
                        }
                        if (Game.SteamworksEnabled)
                        {
                            SteamUserStats.SetAchievement("XMAS_SNOWMAN");
                            SteamUserStats.StoreStats();
                        }
                    }
                    // The entity is already detached by Explode, but X and Y still hold its last
                    // position for the coin burst.
                    Particle.Explosion(new Vector2f(X, Y + 2), 40, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(100, 1200), 500, false, false, -1, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100, 255, 1, false, false, null, null);
                    // Stops the loop so one snowman cannot be triggered by a second player in the
                    // same frame.
                    break;
                }
            }
        }

        public void Explode()
        {
            // The snow burst starts 82 above the entity position, near the top of the sprite.
            Particle.Explosion(new Vector2f(X, Y - 82), 60, Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("effect/snow.xml"), Y, new MinMax(-60, 60), new MinMax(-1000, -300), new MinMax(-800, 800), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, true, 0, -1, -1, Utils.RandomInt(100, 200), 255, 0.6f, false, false, null, null);
            // Pitch is RandomInt(115, 120) / 100, so about 1.15 to 1.20.
            Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", pitch: Utils.RandomInt(115, 120) / 100f);
            Parent?.RemoveChild(this);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The casts to short drop the fraction, so 120.7 becomes 120; this matches the
            // ReadInt16 calls on the receiving side.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // C# evaluates arguments left to right, so the first short read is X, in the same
            // order they were written.
            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
        }
    }
}
