/*
 * Models a placeable food crate that stores up to 40 units of food, refills it over time, and
 * spends it to heal characters. A character who activates the crate gets up to 20000 health. If a
 * build upgrade turns the aura on, nearby characters are also healed every 5 seconds. Update runs
 * the refill timer and the aura healing, and fades five food indicator nodes toward the current
 * amount. The food amount is sent as one byte in the spawn data and in object event 20, and
 * clients overwrite their local value when those arrive.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Base
{
    /// <summary>
    /// Each food indicator node stands for 8 units of food. Ghost instances skip refilling, healing
    /// and interaction, and only draw the aura outline where the crate would be placed.
    /// </summary>
    internal class FoodCrate : BaseObject
    {
        /// <summary>
        /// Current alpha of each of the five food nodes, index 0 for food1. Each value eases toward
        /// 0 or 255 rather than jumping.
        /// </summary>
        private List<float> FoodAlphas;
        private DisplayObject Aura;
        private ConvexShape AuraShape;
        /// <summary>
        /// Grid position at which the aura shape was last built. A ghost rebuilds the shape
        /// whenever its GridPos differs from this.
        /// </summary>
        private Vector2i AuraGridPosUpdate;
        public int FoodAmount = 40;
        public int FoodMax = 40;
        /// <summary>
        /// Seconds needed to add one unit of food. CheckBuildUpgrades sets it to 1.5 or 3.
        /// </summary>
        public float ReplenishTime = 3f;
        private float ReplenishTick = 0.0f;
        /// <summary>
        /// Pause in seconds before refilling resumes. It is set to 6 after each use and each time
        /// the aura stops healing, and counts down to zero.
        /// </summary>
        private float ReplenishDelay = 0.0f;
        public bool HasAura = false;
        public bool AuraHealing = false;
        private float AuraTick = 0.0f;
        /// <summary>
        /// The aura's fill alpha moves toward AuraAlphaTarget. While healing, the target swaps
        /// between 100 and 30 so the aura pulses.
        /// </summary>
        private float AuraAlpha = 0.0f;
        private float AuraAlphaTarget = 0.0f;
        /// <summary>
        /// Event id used to send the food amount. OnNetworkObjectEvent tests for the same value,
        /// 20.
        /// </summary>
        private const int NET_AMOUNT_CHANGE = 20;

        /// <summary>
        /// The aura fill starts fully transparent, so nothing shows until an aura draw or a heal
        /// gives it alpha.
        /// </summary>
        public FoodCrate(Game Game)
          : base(Game, Display.Graphics.GetAnimatedSpriteData("object/building/foodcrate.xml"))
        {
            this.SpawnType = ObjectSpawnType.Base_FoodCrate;
            this.HealthMax = 320000U;
            this.Health = this.HealthMax;
            this.Model.GotoAndStop(1);
            this.Model.GetNode("front").GotoAndStop(1);
            this.Model.GetNode("glow").GotoAndStop(1);
            this.Model.GetNode("glow").Hide();
            this.FoodAlphas = new List<float>();
            for (int index = 0; index < 5; ++index)
                this.FoodAlphas.Add(byte.MaxValue);
            this.Aura = new DisplayObject();
            this.AuraShape = new ConvexShape(4U);
            this.AuraShape.FillColor = new Color(0, 102, byte.MaxValue, 0);
            this.Aura.AddChild(this.AuraShape);
            this.GridMovable = true;
        }

        /// <summary>
        /// Searches every player's build upgrades. If any one player has bu12, refilling twice as
        /// fast applies to the crate. If any one player has bu14, the aura is enabled. Players
        /// without save data are skipped, and the loop stops once both upgrades have been found.
        /// </summary>
        public override void CheckBuildUpgrades()
        {
            base.CheckBuildUpgrades();
            bool a = false;
            bool b = false;
            int i = 0;
            while (i < this.Game.Players.Count)
            {
                if (this.Game.Players[i]?.SaveData?.BuildUpgrades != null)
                {
                    if (!a && this.Game.Players[i].SaveData.BuildUpgrades.bu12) a = true;
                    if (!b && this.Game.Players[i].SaveData.BuildUpgrades.bu14) b = true;
                    if (a && b) break;
                }
                i++;
            }
            this.ReplenishTime = a ? 1.5f : 3f;
            this.HasAura = b;
        }

        /// <summary>
        /// A negative saved value is ignored, so the crate keeps its current amount, 40 when newly
        /// built.
        /// </summary>
        public override void LoadSaveValue(int value)
        {
            if (0 <= value)
                this.FoodAmount = value;
        }

        public override int GetSaveValue() => this.FoodAmount;

        /// <summary>
        /// For a ghost with the aura enabled, the aura is inserted at child index 0 so it draws
        /// beneath the crate, with a visible fill and outline. Real crates register the interaction
        /// and set pip alphas at once, without fading. For example, 20 food gives ceil(2.5) = 3
        /// pips, so indices 2, 3 and 4 become opaque and 0 and 1 stay hidden. The glow uses frame 3
        /// for no pips, frame 1 for 4 or more, and frame 2 otherwise.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();
            if (this.HasAura)
            {
                if (this.Ghost)
                {
                    this.AddChildAt(this.Aura, 0);
                    this.AuraShape.FillColor = new Color(0, 102, byte.MaxValue, 30);
                    this.AuraShape.OutlineThickness = 4f;
                    this.AuraShape.OutlineColor = new Color(0, 102, byte.MaxValue, 200);
                }
                this.DrawAura();
            }
            if (this.Ghost)
                return;
            this.AddInteractable();
            this.Interactable.CanBeUsedOverride = this;
            int pips = (int)Math.Ceiling(this.FoodAmount / 8.0);
            for (int i = 0; i < 5; ++i)
            {
                int alpha = 5 - pips <= i ? byte.MaxValue : 0;
                if (this.FoodAlphas[i] != alpha)
                {
                    this.FoodAlphas[i] = alpha;
                    this.Model.GetNode("food" + Convert.ToString(i + 1)).SetBaseAlpha((byte)this.FoodAlphas[i]);
                }
            }
            var glow = this.Model.GetNode("glow");
            if (glow == null)
                return;
            glow.GotoAndStop(pips <= 0 ? 3 : (pips >= 4 ? 1 : 2));
        }

        /// <summary>
        /// Detaches the aura from whichever parent holds it, the crate itself or the background
        /// layer, and then drops the reference.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();
            this.Aura?.Parent?.RemoveChild(this.Aura, false);
            this.Aura = (DisplayObject)null;
        }

        /// <summary>
        /// Acts only when the healing state changes. Turning healing on puts the aura on the
        /// background layer at the crate's position and fades it in. Turning it off fades the aura
        /// out and holds back refilling for 6 seconds.
        /// </summary>
        public void ToggleAura(bool value)
        {
            if (!this.HasAura || this.AuraHealing == value)
                return;
            this.AuraHealing = value;
            if (value)
            {
                if (this.Aura.Parent == null)
                    this.Game.Layer_Background.AddChild(this.Aura);
                this.Aura.Position = this.Position;
                this.AuraAlphaTarget = 100f;
            }
            else
            {
                this.AuraAlphaTarget = 0.0f;
                this.ReplenishDelay = 6f;
            }
        }

        /// <summary>
        /// Builds a parallelogram five cells wide and five rows tall. Each cell is 70 px wide and
        /// 50 px tall, and each row leans 30 px to the left. The shape is offset so it reaches two
        /// rows above the crate. At GridPos.Y 0, size.Y drops to 3 and shift is 2, so the position
        /// is (-140, 0) and no rows sit above. Past row 11, rows are removed from the bottom
        /// instead.
        /// </summary>
        private void DrawAura()
        {
            if (!this.HasAura)
                return;
            Vector2f size = new Vector2f(5f, 5f);
            float shift = 0.0f;
            if (this.GridPos.Y < 2)
            {
                size.Y -= 2 - this.GridPos.Y;
                shift = 2 - this.GridPos.Y;
            }
            else if (this.GridPos.Y > 11)
                size.Y -= this.GridPos.Y - 11;
            this.AuraShape.SetPoint(0U, new Vector2f());
            this.AuraShape.SetPoint(1U, new Vector2f(70f * size.X, 0.0f));
            this.AuraShape.SetPoint(2U, new Vector2f((float)((double)size.X * 70.0 - (double)size.Y * 30.0), 50f * size.Y));
            this.AuraShape.SetPoint(3U, new Vector2f(-30f * size.Y, 50f * size.Y));
            this.AuraShape.Position = new Vector2f((float)(-140.0 + 30.0 * (2.0 - (double)shift)), (float)-(50.0 * (2.0 - (double)shift)));
            this.AuraGridPosUpdate = this.GridPos;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Refilling runs only on real crates that are below FoodMax and are not healing
            // through the aura.
            if (!this.Ghost && this.FoodAmount < this.FoodMax && !this.AuraHealing)
            {
                if (this.ReplenishDelay <= 0.0)
                {
                    this.ReplenishTick += dt;
                    // A long frame can add several units at once. For example, with a
                    // ReplenishTime of 3, a ReplenishTick of 7 adds 2 units and leaves 1.
                    while (this.ReplenishTick >= this.ReplenishTime)
                    {
                        this.ReplenishTick -= this.ReplenishTime;
                        ++this.FoodAmount;
                    }
                }
                else
                    this.ReplenishDelay = (double)this.ReplenishDelay - (double)dt > 0.0 ? this.ReplenishDelay - dt : 0.0f;
            }
            if (this.HasAura)
            {
                if (!this.Ghost)
                {
                    this.AuraTick += dt;
                    if (this.AuraTick >= 5.0)
                    {
                        // Whole 5-second periods are consumed at once, so a long frame still heals
                        // per elapsed period; for example an AuraTick of 12.3 gives periods = 2 and
                        // leaves 2.3 carried over.
                        uint periods = (uint)Math.Floor(this.AuraTick / 5.0);
                        this.AuraTick -= (float)((int)periods * 5);
                        bool healed = false;
                        if (this.FoodAmount > 0)
                        {
                            // Periods are capped at the remaining food, so heals on one tick never
                            // count more periods than there are units.
                            if (periods > this.FoodAmount)
                                periods = (uint)this.FoodAmount;
                            for (int index = 0; index < this.Game.Players.Count; ++index)
                            {
                                if (this.FoodAmount <= 0)
                                    break;
                                // A player qualifies when the player has a character that is
                                // alive, is below full health, has a JustHealed of at least 2, and
                                // whose position, taken relative to the crate plus the shape's
                                // offset, lies inside the aura polygon.
                                if (this.Game.Players[index]?.Character != null && !this.Game.Players[index].Character.IsDead() && (this.Game.Players[index].Character.Health < this.Game.Players[index].Character.HealthMax && !(((Rupert)this.Game.Players[index].Character).JustHealed < 2f)) && Collision.InPolygon(this.AuraShape, this.Game.Players[index].Character.Position - this.AuraShape.Position - this.Position))
                                {
                                    healed = true;
                                    // In multiplayer only the client that owns the character
                                    // applies the heal. JustHealed and the food cost are updated
                                    // on every machine.
                                    if (!this.Game.Multiplayer || this.Game.Players[index].Character.BelongsToClient == this.Game.ClientNo)
                                        this.Game.Players[index].Character.Heal(10000U * periods);
                                    ((Rupert)this.Game.Players[index].Character).JustHealed = 0.0f;
                                    // Each character healed costs 2 food per period. For example,
                                    // a 1-period heal of two players uses 4 units.
                                    this.FoodAmount = Math.Max(0, this.FoodAmount - (int)periods * 2);
                                }
                            }
                            for (int index = 0; index < this.Game.AISurvivors.Count; ++index)
                            {
                                if (this.FoodAmount <= 0)
                                    break;
                                // AI survivors count only if they are Rupert instances. Only the
                                // server applies their heal, but each machine charges the food.
                                if (this.Game.AISurvivors[index] is Rupert && !this.Game.AISurvivors[index].IsDead() && (this.Game.AISurvivors[index].Health < this.Game.AISurvivors[index].HealthMax && !(((Rupert)this.Game.AISurvivors[index]).JustHealed < 2f)) && Collision.InPolygon(this.AuraShape, this.Game.AISurvivors[index].Position - this.AuraShape.Position - this.Position))
                                {
                                    healed = true;
                                    if (this.Game.IsServer)
                                        this.Game.AISurvivors[index].Heal(10000U * periods);
                                    ((Rupert)this.Game.AISurvivors[index]).JustHealed = 0.0f;
                                    this.FoodAmount = Math.Max(0, this.FoodAmount - (int)periods * 2);
                                }
                            }
                        }
                        // A tick that heals nobody turns the aura off, which also starts the 6
                        // second refill delay.
                        this.ToggleAura(healed);
                        // The server broadcasts the new amount. It fits in a byte because it never
                        // exceeds 40 through these paths.
                        if (healed && this.Game.IsServer)
                            this.NetworkObjectEvent(NET_AMOUNT_CHANGE, (byte)this.FoodAmount);
                    }
                    if (this.AuraAlpha != this.AuraAlphaTarget)
                    {
                        // Fading out is linear at rate 5·dt. Fading in uses cosine interpolation
                        // at rate 15·dt.
                        if (this.AuraAlphaTarget == 0.0)
                            this.AuraAlpha = Utils.LinearInterpolate(this.AuraAlpha, this.AuraAlphaTarget, 5f * dt, true, 0.1f, true);
                        else
                            this.AuraAlpha = Utils.CosineInterpolate(this.AuraAlpha, this.AuraAlphaTarget, 15f * dt, true, 0.5f, true);
                        this.AuraShape.FillColor = new Color(this.AuraShape.FillColor.R, this.AuraShape.FillColor.G, this.AuraShape.FillColor.B, (byte)this.AuraAlpha);
                    }
                    // Once the aura's alpha reaches its target, a zero target removes the aura
                    // from the layer. Any other target swaps between 100 and 30 so the glow keeps
                    // pulsing.
                    if (this.AuraAlpha == this.AuraAlphaTarget)
                    {
                        if (this.AuraAlphaTarget == 0.0)
                            this.Aura?.Parent?.RemoveChild(this.Aura, true);
                        else
                            this.AuraAlphaTarget = this.AuraAlphaTarget == 100.0 ? 30f : 100f;
                    }
                }
                else if (this.AuraGridPosUpdate != this.GridPos)
                    this.DrawAura();
            }
            // Ghosts skip the pip updates. A full crate skips them once food1, the last node to
            // appear, is fully opaque.
            if (this.Ghost || (this.FoodAmount >= this.FoodMax && this.FoodAlphas[0] >= byte.MaxValue))
                return;
            int pips = (int)Math.Ceiling(this.FoodAmount / 8.0);
            for (int i = 0; i < 5; ++i)
            {
                float alpha = 5 - pips <= i ? byte.MaxValue : 0.0f;
                if (this.FoodAlphas[i] != alpha)
                {
                    // Unlike in OnAdded, each pip fades toward its target at rate 3·dt instead of
                    // being set directly.
                    this.FoodAlphas[i] = Utils.LinearInterpolate(this.FoodAlphas[i], alpha, 3f * dt, true, 1f, true);
                    this.Model.GetNode("food" + Convert.ToString(i + 1)).SetBaseAlpha((byte)this.FoodAlphas[i]);
                }
            }
            var glow = this.Model.GetNode("glow");
            if (glow == null)
                return;
            glow.GotoAndStop(pips <= 0 ? 3 : (pips >= 4 ? 1 : 2));
        }

        public override void SetColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
        {
            base.SetColor(color, colorChildren, ignoreAlpha);
            if (!this.HasAura || !this.Ghost)
                return;
            this.AuraShape.FillColor = new Color(0, 102, byte.MaxValue, 30);
        }

        /// <summary>
        /// The damage frame comes from the health ratio: full health gives frame 1, zero health
        /// gives frame 5, and 60% gives floor(2.6) = 2. Pip alphas and the glow frame are reapplied
        /// only when the frame actually changes.
        /// </summary>
        protected override void UpdateDamageFrame()
        {
            int frame = (int)Math.Floor(5.0 - 4.0 * ((double)this.Health / this.HealthMax));
            bool frameChanged = frame != this.Model.CurrentFrame;
            this.Model.GotoAndStop(frame);
            var front = this.Model.GetNode("front");
            if (front != null)
                front.GotoAndStop(frame);
            if (!frameChanged)
                return;
            int pips = (int)Math.Ceiling(this.FoodAmount / 8.0);
            for (int index = 0; index < 5; ++index)
                this.Model.GetNode("food" + Convert.ToString(index + 1)).SetBaseAlpha((byte)this.FoodAlphas[index]);
            var glow = this.Model.GetNode("glow");
            if (glow != null)
                glow.GotoAndStop(pips <= 0 ? 3 : (pips >= 4 ? 1 : 2));
            this.UpdateGlow();
        }

        /// <summary>
        /// Debris bursts from a random point within the crate's footprint, 70 px per grid column
        /// and 50 px per grid row. On death it spawns 14 pieces, or 7 with LessZombieGibs set.
        /// Otherwise it spawns one piece per 4000 damage, rounded up, so 10000 damage gives 3.
        /// </summary>
        public override void SpawnDebris(uint damage, bool death = false)
        {
            base.SpawnDebris(damage, death);
            Particle.Explosion(this.Position + new Vector2f(Utils.RandomInt(0, 70 * this.GridSize.X), Utils.RandomInt(0, 50 * this.GridSize.Y)), death ? (this.Game.Config.LessZombieGibs ? 7 : 14) : (int)Math.Ceiling((double)damage / 4000.0), this.Game.Layer_OtherAbove, this.Game, Display.Graphics.GetAnimatedSpriteData("object/surfing/boxDebris.xml"), (float)((double)this.Y + (double)(50 * this.GridSize.Y)), new MinMax(-50, 50), new MinMax(-1500, -500), new MinMax(-600, 600), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255f, Utils.RandomInt(80, 100), 255, 1f, true, false, this.Game.Layer_Other, null);
        }

        /// <summary>
        /// A full heal is 20000 for 4 units of food. With fewer than 4 units, the heal is in
        /// proportion: 3 units give 15000 and empty the crate. Every use pauses refilling for 6
        /// seconds and broadcasts the new amount.
        /// </summary>
        protected override void Activated(object sender, InteractableEventArgs e)
        {
            base.Activated(sender, e);
            if (e.Obj == null || (e.Obj as Rupert).Health >= (e.Obj as Rupert).HealthMax || this.FoodAmount <= 0)
                return;
            (e.Obj as Rupert).PlayCharacterAnimation(29);
            if (this.FoodAmount < 4)
            {
                (e.Obj as Rupert).Heal((uint)(20000 * this.FoodAmount / 4));
                this.FoodAmount = 0;
            }
            else
            {
                (e.Obj as Rupert).Heal(20000);
                this.FoodAmount -= 4;
            }
            this.ReplenishDelay = 6f;
            this.NetworkObjectEvent(NET_AMOUNT_CHANGE, (byte)this.FoodAmount);
        }

        /// <summary>
        /// Serves as the interactable's can-be-used check and matches the guard in Activated.
        /// </summary>
        public override bool InteractableCanBeUsed(Rupert obj)
        {
            return obj != null && this.FoodAmount > 0 && (int)obj.Health < (int)obj.HealthMax;
        }

        /// <summary>
        /// Only an aura sitting on the background layer, shown while healing, needs moving by hand.
        /// A ghost's aura is a child of the crate and moves with it.
        /// </summary>
        public override void GridMove(
          Vector2i gridPos,
          bool flipped,
          Vector2f placeOffset,
          float placeRot,
          bool syncOverNetwork = true)
        {
            base.GridMove(gridPos, flipped, placeOffset, placeRot, syncOverNetwork);
            DisplayObject parent = this.Aura?.Parent;
            DisplayObject layerBackground = this.Game.Layer_Background;
            if (this.Aura == null || parent != layerBackground)
                return;
            this.Aura.Position = this.Position;
        }

        /// <summary>
        /// The food amount is written as one byte after the base spawn data. UnpackUpdateSpawn
        /// reads it back in the same order.
        /// </summary>
        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            buffer.Write((byte)this.FoodAmount);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            this.FoodAmount = buffer.ReadByte();
        }

        /// <summary>
        /// Reads the byte that the sender wrote as the event's only argument and replaces the local
        /// amount with it.
        /// </summary>
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            if (eventID != 20)
                return;
            this.FoodAmount = args.ReadByte();
        }
    }
}
