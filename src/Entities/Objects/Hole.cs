/*
 * A diggable hole that deepens over three digs, each showing a larger sprite and sometimes
 * throwing coins and easter eggs. The third dig releases all remaining loot, plus a treasure
 * chest, crate, bones or an antlered wolf if their flags are set. Money and EasterEggs are reduced
 * as they are paid out. A multi-dig is sent over the network as event 1, and OnNetworkObjectEvent
 * replays it locally with syncing off. Spawn packing carries position, Step and Hint, and
 * unpacking restores them and adds the hole to the level's list.
 */
using System.Collections.Generic;

namespace TALBETRA.Entities.Objects
{
    class Hole : Entity
    {
        /// <summary>
        /// Dig depth from 0 to 3; at 3 the hole is fully dug and further digs do nothing.
        /// </summary>
        public int Step = 0;
        public int Hint = 0;
        public int Money = 0;
        public bool TreasureChest = false;
        public bool Bones = false;
        public bool Crate = false;
        public bool ReinWolf = false;
        public int EasterEggs = 0;

        /// <summary>
        /// The sprite depends on the current level: snow, beach or default. It stays hidden until
        /// the first dig.
        /// </summary>
        public Hole(Game Game) : base(Game, Display.Graphics.GetAnimatedSpriteData(Game.CurrentLevel == Game.LEVEL.SNOW ? "effect/holeSnow.xml" : Game.CurrentLevel == Game.LEVEL.BEACH ? "effect/holeBeach.xml" : "effect/hole.xml"), true)
        {
            SpawnType = ObjectSpawnType.Object_Hole;

            Model.Visible = false;
        }

        public override void Init()
        {
            base.Init();

            SyncOverNetwork(-1, false, false, false);
        }

        public bool Dig(float dir = 1f, int amount = 1, bool syncOverNetwork = true)
        {
            // Sent before any digging, so it goes out even when the hole is already full. Only an
            // exact 1f counts as true, and anything else replays as -1. The amount is cast to
            // byte, so values above 255 wrap on the receiving side.
            if (syncOverNetwork) NetworkObjectEvent(1, new object[] { dir == 1f, (byte)amount });

            if (amount == 1) return Dig(dir);
            else
            {
                bool changed = false;

                // Stops at the first failed dig and reports true if any dig succeeded; e.g. from
                // Step 2 with amount 3, the first dig reaches 3, the second fails and breaks, and
                // the result is true.
                for (int i = 0; i < amount; i++)
                {
                    bool result = Dig(dir);

                    if (result && !changed) changed = true;
                    if (!result) break;
                }

                return changed;
            }
        }

        public bool Dig(float dir)
        {
            // A full hole returns false with no effects, which is what ends the multi-dig loop.
            if (Step >= 3) return false;

            Step++;
            UpdateHole();

            // The final step always throws loot; earlier steps do so only when RandomInt(0, 1)
            // yields 0.
            if (Step == 3 || Utils.RandomInt(0, 1) == 0)
            {
                // dir picks the horizontal speed range: positive for dir 1f, negative otherwise.
                Effects.Particles.Particle.Explosion(Position, GetRandomAmountOfMoney(), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, Y, new MinMax(-40, 40), new MinMax(-1200, -500), dir == 1f ? new MinMax(50, 600) : new MinMax(-600, -50), 500, false, false, -1, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100);
                if (EasterEggs != 0) Effects.Particles.Particle.Explosion(Position, GetRandomAmountOfEasterEggs(), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_EasterEgg, Y, new MinMax(-40, 40), new MinMax(-1200, -500), dir == 1f ? new MinMax(50, 600) : new MinMax(-600, -50), 500, false, false, 0, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100);
            }

            if (Step == 3)
            {
                if (TreasureChest) Effects.Particles.Particle.SpawnParticle(Position, Game.Layer_Objects, Game, ObjectSpawnType.Object_TreasureChest, Y, new MinMax(0), new MinMax(-1200, -1000), dir == 1f ? new MinMax(200, 600) : new MinMax(-600, -200), 500, false, false, -1, true, false, ObjectSpawnType.Invalid, true, 0, -1, -1, 100);
                if (Crate) Effects.Particles.Particle.SpawnParticle(Position, Game.Layer_Objects, Game, ObjectSpawnType.Object_ThrowableCrate, Y, new MinMax(0), new MinMax(-1200, -1000), dir == 1f ? new MinMax(200, 600) : new MinMax(-600, -200), 500, false, false, -1, true, false, ObjectSpawnType.Invalid, true, 0, -1, -1, 100);
                // Only the server creates the wolf, then announces it with a spawn message so
                // clients receive it from there.
                if (ReinWolf && Game.IsServer)
                {
                    Characters.Hugger Wolf = (Characters.Hugger)Spawning.Spawn(ObjectSpawnType.Character_Hugger, Game);
                    Wolf.Antlers = true;
                    Wolf.Model.SetScale(0.01f);
                    Wolf.Position = Position;
                    Wolf.SetDifficulty(5, 1f);
                    if (Game.Multiplayer) Wolf.BelongsToClient = Game.ClientNo;
                    Wolf.SetDefaultAI();
                    Wolf.Angry = true;
                    Wolf.Model.SetFrame(6);
                    Wolf.CanMove = false;
                    // Pushes the wolf out sideways in the dig direction while CanMove is false.
                    Wolf.Velocity = new SFML.System.Vector2f(2000 * dir, 0);
                    Game.Layer_Objects.AddChild(Wolf);

                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_Hugger, Wolf);
                }

                if (Bones)
                {
                    Effects.Particles.Particle.Explosion(Position, Utils.RandomInt(1, 4), Game.Layer_Objects, Game, ObjectSpawnType.Gore_Bone, Y, new MinMax(-40, 40), new MinMax(-1200, -500), dir == 1f ? new MinMax(50, 600) : new MinMax(-600, -50), 500, true, true);
                    if (Utils.RandomInt(0, 2) != 0) Effects.Particles.Particle.Explosion(Position, Utils.RandomInt(1, 6), Game.Layer_Objects, Game, ObjectSpawnType.Gore_RibPiece, Y, new MinMax(-40, 40), new MinMax(-1200, -500), dir == 1f ? new MinMax(50, 600) : new MinMax(-600, -50), 500, true, true);
                    if (Utils.RandomInt(0, 3) == 0) Effects.Particles.Particle.SpawnParticle(Position, Game.Layer_Objects, Game, ObjectSpawnType.Gore_Skull, Y, new MinMax(-40, 40), new MinMax(-1200, -500), dir == 1f ? new MinMax(50, 600) : new MinMax(-600, -50), 500, true, true, -1, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100);
                }
            }

            // Counted once per hole, on its first dig. The achievement is set once the stat
            // reaches 750, and progress is shown when it equals exactly 500.
            if (Game.SteamworksEnabled && Step == 1)
            {
                int count;

                if (Steamworks.SteamUserStats.GetStat("holes", out count)) Steamworks.SteamUserStats.SetStat("holes", ++count);

                if (count >= 750)
                {
                    Steamworks.SteamUserStats.SetAchievement("TREASURE_250HOLES");
                    Steamworks.SteamUserStats.StoreStats();
                }
                else if (count == 500) Steamworks.SteamUserStats.IndicateAchievementProgress("TREASURE_250HOLES", 500, 750);
            }

            return true;
        }

        void UpdateHole()
        {
            // A random frame on each step varies the look of holes at the same depth.
            Model.GotoAndStop(Utils.RandomInt(1, Model.TotalFrames));

            Model.Visible = true;

            // Alpha and scale grow with depth; Step 0 hides the sprite again.
            switch (Step)
            {
                case 1:
                    Model.SetAlpha(200);
                    Model.SetScale(0.5f);
                    break;
                case 2:
                    Model.SetAlpha(230);
                    Model.SetScale(0.75f);
                    break;
                case 3:
                    Model.SetAlpha(255);
                    Model.SetScale(1);
                    break;
                case 0:
                    Model.Visible = false;
                    break;
            }
        }

        public void SetHint(int hint)
        {
            Hint = hint;

            // Hints 1 to 4 darken the tint step by step and keep the current alpha. Other values
            // are stored but leave the color unchanged.
            switch (Hint)
            {
                case 1: Model.SetColor(new SFML.Graphics.Color(215, 215, 215, Model.TintColor.A)); break;
                case 2: Model.SetColor(new SFML.Graphics.Color(185, 185, 185, Model.TintColor.A)); break;
                case 3: Model.SetColor(new SFML.Graphics.Color(160, 160, 160, Model.TintColor.A)); break;
                case 4: Model.SetColor(new SFML.Graphics.Color(155, 155, 155, Model.TintColor.A)); break;
            }
        }

        /// <summary>
        /// On step 1 a random share up to half, rounded up, is taken; on step 2 up to everything
        /// left. On step 3 the whole remainder is returned. E.g. Money 10: step 1 draws from 0 to
        /// 5; if 3 is drawn, 7 remain for step 2.
        /// </summary>
        public int GetRandomAmountOfMoney()
        {
            if (Money <= 0) return 0;

            int amount = 0;

            if (Step < 3)
            {
                amount = Utils.RandomInt(0, Step == 1 ? (int)System.Math.Ceiling(Money / 2f) : Money);
                Money -= amount;
            }
            else amount = Money;

            return amount;
        }

        /// <summary>
        /// Same share rule as GetRandomAmountOfMoney, applied to EasterEggs.
        /// </summary>
        public int GetRandomAmountOfEasterEggs()
        {
            if (EasterEggs <= 0) return 0;

            int amount = 0;

            if (Step < 3)
            {
                amount = Utils.RandomInt(0, Step == 1 ? (int)System.Math.Ceiling(EasterEggs / 2f) : EasterEggs);
                EasterEggs -= amount;
            }
            else amount = EasterEggs;

            return amount;
        }

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Coordinates are truncated to short and Step and Hint to byte. The write order must
            // match UnpackUpdateSpawn.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);

            buffer.Write((byte)Step);
            buffer.Write((byte)Hint);
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Arguments are evaluated left to right, so X is read before Y, matching the pack
            // order.
            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            Step = buffer.ReadByte();
            // Redraws the sprite for the received Step before the hint tint is applied on top.
            UpdateHole();

            SetHint(buffer.ReadByte());

            Game.Layer_Other.AddChild(this);

            // The list is created lazily, so the first hole unpacked on a level sets it up.
            if (Game.Level.Holes == null) Game.Level.Holes = new List<Hole>();
            Game.Level.Holes.Add(this);
        }

        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Replays with syncing off so the event is not sent again. The bool maps back to
            // direction 1 or -1.
            if (eventID == 1) Dig(args.ReadBoolean() ? 1 : -1, args.ReadByte(), false);
        }
    }
}
