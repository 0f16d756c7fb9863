/*
 * An overworld map marker that grows from scale 0.01 to full size and can show a snow effect
 * during the Xmas event. On the server, it starts an encounter once the player's character comes
 * within 30 units. Despawn then flags it for removal, takes it off the OverMap bookkeeping and
 * sends network event 0 so clients shrink it too. When its scale drops to 0.05 or below, it
 * detaches from its parent and deinitialises. Spawn data holds the icon, a snow flag (Xmas and
 * icon 1 only) and the position as 16-bit values, so the pack and unpack steps must keep the same
 * order.
 */
using Lidgren.Network;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Objects
{
    class MiniGameIcon : CollisionEntity
    {
        Layer SnowLayer;
        public int Icon = 1;
        bool Removing = false;
        public bool Snow = false;
        float SnowTimer = 0;

        public MiniGameIcon(Game Game)
            : base(Game, Graphics.GetAnimatedSpriteData("gui/icon/miniGameAnim.xml"))
        {
            SpawnType = ObjectSpawnType.Object_MiniGameIcon;
        }
        public MiniGameIcon(Game Game, int icon = 1, Vector2f pos = default)
            : base(Game, Graphics.GetAnimatedSpriteData("gui/icon/miniGameAnim.xml"))
        {
            SpawnType = ObjectSpawnType.Object_MiniGameIcon;
            Position = pos;
            // Icon 1 gets snow only at Xmas, in zone 3 or lower, and when Utils.RandomInt(0, 1)
            // returns 0; SetIcon adds snow to icon 3 on its own during Xmas.
            SetIcon(icon, (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && icon == 1 && (Game.OverworldLevel as OverMap).GetZoneID(Position) <= 3 && Utils.RandomInt(0, 1) == 0));
            SetScale(0.01f);
        }
        public override void Init()
        {
            base.Init();
            IgnoreEntityCollision = true;

            SyncOverNetwork(-1);
        }
        public override void Update(float dt)
        {
            base.Update(dt);

            // Sets the icon frame on every update, so a later change to Icon shows up on the next
            // frame.
            Model.GetNode("icon").GotoAndStop(Icon);

            if (Removing)
            {
                // Shrinks toward 0 at a rate of 6*dt, and removal happens at 0.05 rather than at
                // exactly zero; with no parent the icon just stays tiny.
                SetScale(Utils.LinearInterpolate(ScaleX, 0, 6f * dt, true, 0.005f));

                if (ScaleX <= 0.05f && Parent != null)
                {
                    Parent.RemoveChild(this, false);
                    Deinit();
                }
            }
            else
            {
                if (ScaleX != 1)
                    SetScale(Utils.LinearInterpolate(ScaleX, 1, 8f * dt, true, 0.005f));
                if (Snow)
                {
                    SnowTimer += dt;
                    // Subtracting keeps the leftover time: a dt of 0.3 spawns one particle and
                    // leaves 0.05, so a long frame still spawns only one.
                    if (SnowTimer >= 0.25f)
                    {
                        SnowTimer -= 0.25f;
                        Particle.SpawnParticle(new Vector2f(Utils.RandomInt(0, 70), -90 - Utils.RandomInt(0, 20)), SnowLayer, Game, Graphics.GetAnimatedSpriteData("effect/snow.xml"), Utils.RandomInt(-10, 20), new MinMax(0), new MinMax(0), new MinMax(0), 500, true, false, 0, false, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359), -1, -1f, Utils.RandomInt(30, 75), (byte)255, 0.05f, false, false, null, null, false, default(Vector2f), 0f);
                    }
                }
                // Runs only on the server, and the EnteringEncounter check stops a second
                // encounter from starting while one is already under way.
                if (Game.IsServer && Game.Player.Character != null && !(Game.OverworldLevel as OverMap).EnteringEncounter && Utils.Distance(Game.Player.Character.Position, Position) <= 30)
                {
                    switch (Icon)
                    {
                        case 1:
                            (Game.OverworldLevel as OverMap).Encounter(21, 2, Position, this);
                            break;
                        case 2:
                            (Game.OverworldLevel as OverMap).Encounter(20, 2, Position, this);
                            break;
                        case 3:
                            (Game.OverworldLevel as OverMap).Encounter(22, 2, Position, this);
                            break;
                        case 4:
                            (Game.OverworldLevel as OverMap).Encounter(23, 2, Position, this);
                            break;
                    }
                    // Runs for every icon value, so an icon outside 1–4 despawns without starting
                    // an encounter.
                    Despawn();
                }
            }
        }

        public void Despawn()
        {
            Removing = true;
            (Game.OverworldLevel as OverMap).MiniGameIcons.Remove(this);
            NetworkObjectEvent(0);
            // The count is decremented only on the server, at index Icon - 1, so icon 1 maps to
            // slot 0.
            if (Game.IsServer)
                (Game.OverworldLevel as OverMap).MiniGameIconsCount[Icon - 1]--;
        }
        public void SetIcon(int icon, bool snow = false)
        {
            Icon = icon;
            if (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && (Icon == 3 || snow))
            {
                Snow = true;
                AnimatedSprite oSprite = (AnimatedSprite)Graphics.GetAnimatedSprite(Game, "object/map/snow.xml", true, true);
                oSprite.SetAlpha(220);
                AddChildAt(oSprite, 0, true);

                // The layer sits at X -35 and particles spawn at x 0–70, which spreads the snow
                // from -35 to 35 around the icon.
                SnowLayer = new Layer();
                SnowLayer.X = -35f;
                AddChild(SnowLayer);

                AnimatedSprite oSprite2 = (AnimatedSprite)Graphics.GetAnimatedSprite(Game, "object/map/snowCloud.xml", true, true);
                oSprite2.SetAlpha(220);
                AddChild(oSprite2);
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            buffer.Write((byte)Icon);
            if (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && Icon == 1)
                buffer.Write(Snow);
            // Converting to short drops the fractional part of each coordinate.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
        }
        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            int i = buffer.ReadByte();
            SetIcon(i, (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && i == 1) ? buffer.ReadBoolean() : false);
            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            // Clients learn about removal only through event 0; they start shrinking but do not
            // touch the OverMap lists or counts.
            if (eventID == 0)
                Removing = true;
        }
    }
}
