/*
 * A one-hit crate that, once killed, plays a fuse animation and explodes at a set frame, hurting
 * and knocking back physical entities nearby. Init builds its collision shapes and OnAdded places
 * a companion interactable beside it and decides whether the ammo aura runs. Update makes the
 * crate shove characters while it slides, and on the server it refills dynamite ammo for nearby
 * Rupert players, sending an event so clients play the same sound. OnDeath records who set it off
 * and starts the animation, AnimationUpdate drives the blast by frame number, and OnRemoved leaves
 * a scorch decal.
 */
using TALBETRA.Entities.Characters;
using TALBETRA.Weapons.Primary;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.System;
using Lidgren.Network;
using System;


namespace TALBETRA.Entities.Objects
{
    class TNTCrate : PhysicalEntity
    {
        /// <summary>
        /// Wider than the base (130 against 110), so Update finds characters just beside the
        /// sliding crate; it is moved to the crate's position before each check.
        /// </summary>
        private RectangleShape PushHitRect;
        /// <summary>
        /// Added to the same parent in OnAdded, then detached and nulled on death or removal, so it
        /// is never detached twice.
        /// </summary>
        private TNTCrateInteractable Interactable;
        /// <summary>
        /// Chosen in OnDeath and passed as the damage source for every hit the explosion deals.
        /// </summary>
        private Character SetOffBy;

        /// <summary>
        /// Decided once in OnAdded; a weapon change after that does not switch the aura on or off.
        /// </summary>
        private bool DoAuraCheck = false;
        private const int NET_AURA = 21;
        /// <summary>
        /// Seconds gathered towards the next refill; only whole seconds are spent and the fraction
        /// is kept.
        /// </summary>
        private float AuraTick = 0f;

        public TNTCrate(Game game) : base(game, Graphics.GetAnimatedSpriteData("object/crate/tnt.xml"))
        {
            this.SpawnType = ObjectSpawnType.Object_TNTCrate;
            // One health point, so any damage that Damage lets through kills the crate.
            this.Health = 1;

            this.CorpseDisapearDelay = false;
            this.CanBeSetOnFire = false;

            this.Interactable = new TNTCrateInteractable(game);
        }

        public override void Init()
        {
            base.Init();

            // Origins sit at the bottom centre, so each shape reaches upward from Position.
            this.Collision_Base = new RectangleShape(new Vector2f(110f, 30f))
            {
                Origin = new Vector2f(55f, 30f)
            };
            this.Collision_Body = new RectangleShape(new Vector2f(110f, 90f))
            {
                Origin = new Vector2f(55f, 90f)
            };

            this.PushHitRect = new RectangleShape(new Vector2f(130f, 34f))
            {
                Origin = new Vector2f(65f, 32f)
            };

            // The origin's Y of 40 in a 70-high shape lets the interaction area reach 30 units
            // below the crate's position.
            this.Interactable.Collision_Base = new RectangleShape(new Vector2f(140f, 70f))
            {
                Origin = new Vector2f(70f, 40f)
            };

            // The crate stays after death until its death animation ends, so the fuse and blast
            // frames can play.
            this.RemoveOnDeath = false;
            this.RemoveOnDeathAnimationEnd = true;
            this.CorpseDisapearDelay = false;

            this.Moveable = false;
            this.Friction = 300f;

            // Apply shader
            if (this.Game.Config.ShadersEnabled)
            {
                // A shader that fails to build is ignored, and the body is drawn without it.
                try
                {
                    this.Model.GetNode("body").Shader = Shader.FromString(null, null, Assets.Shader_Tint);
                }
                catch (Exception)
                {
                }
            }

            this.Model.GetNode("body").IgnoreAnimationTinting = false;
            this.Model.UnnestedAdvFrameEvents = true;

            // Frame 1 holds the intact crate; OnDeath jumps to frame 2 to start the fuse.
            this.Model.GotoAndStop(1);

            this.SyncOverNetwork();
        }

        public override void OnAdded()
        {
            base.OnAdded();

            this.Parent.AddChild(this.Interactable, true, true);
            this.Interactable.Position = new Vector2f(this.X, this.Y + 1);

            for (int i = 0; i < this.Game.Players.Count; i++)
            {
                // && binds tighter than ||, so either side is enough: a Rupert holding a
                // DynamiteLauncher, or a MapRupert whose special weapon ID is 17.
                if (this.Game.Players[i]?.Character is Rupert r && r.Weapon_Special is DynamiteLauncher ||
                    this.Game.Players[i]?.Character is MapRupert && this.Game.Players[i].Weapon_SpecialID == 17)
                {
                    this.DoAuraCheck = true;
                    return;
                }
            }
        }

        public override void OnRemoved()
        {
            // A decal is left only when the crate was dead at removal and the game is running with
            // a level.
            if (this.IsDead() && this.Game.Started && this.Game.Level != null)
            {
                AnimatedSprite decal = Graphics.GetAnimatedSprite(this.Game, "effect/explosionDecal.xml", true);
                decal.Position += new Vector2f(this.X - 10.56f, this.Y + 8.16f);
                this.Game.Level.AddDecal(decal);
            }

            base.OnRemoved();

            // It may already be null here, because OnDeath detaches it first.
            if (this.Interactable != null && this.Interactable.Parent != null)
                this.Interactable.Parent.RemoveChild(this.Interactable);
            this.Interactable = null;
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // Frame 68 is the blast, frame 62 stops the slide and frames from 70 on fade the
            // shadow.
            if (this.Model.CurrentFrame == 68)
            {
                this.IgnoreEntityCollision = true;

                Audio.PlaySound("misc/SFX_tntExplode.ogg", Utils.SoundParamPriority.High, -1, Audio.VolumeScaleBasedOnPos(this.X, this.Game.Camera));

                for (int i = 0; i < this.Game.Level.CollisionList.Count; i++)
                {
                    var item = this.Game.Level.CollisionList[i];

                    // Skips anything that is not physical, has no base shape or lies outside a
                    // 300-radius circle round the crate; anything else that can take damage gets
                    // 20000 if it is a Rupert and 50000 otherwise.
                    if (!(item is PhysicalEntity) || (item as CollisionEntity).Collision_Base == null ||
                        !Collision.CircleRectangleCollision(this.Position, 300, (item as CollisionEntity).Collision_Base, (item as CollisionEntity).Position))
                        continue;

                    // Damage zombies
                    if (item is Zombie z && !z.IsDead())
                    {
                        // Damage some body parts to simulate the graphical blast
                        if (item is Skeleton || Utils.RandomInt(0, 1) == 0) z.DamageBodyPart(2, 50000, this.SetOffBy, true, DamageType.EXPLOSIVE);
                        // A Skeleton always has all four parts hit; any other zombie has each part
                        // hit only when its roll comes back 0.
                        if (item is Skeleton || Utils.RandomInt(0, 1) == 0) z.DamageBodyPart(3, 50000, this.SetOffBy, true, DamageType.EXPLOSIVE);
                        if (item is Skeleton || Utils.RandomInt(0, 1) == 0) z.DamageBodyPart(4, 50000, this.SetOffBy, true, DamageType.EXPLOSIVE);
                        if (item is Skeleton || Utils.RandomInt(0, 1) == 0) z.DamageBodyPart(0, 50000, this.SetOffBy, true, DamageType.EXPLOSIVE);
                    }

                    // Check if the entity take damage
                    if ((item as PhysicalEntity).CanTakeDamage && !(item as PhysicalEntity).IsDead())
                        (item as PhysicalEntity).Damage((uint)((item is Rupert) ? 10000 * 2 : 50000), DamageType.EXPLOSIVE, this.SetOffBy);

                    // Characters are pushed sideways away from the crate, a Rupert by 1000 and
                    // others by 1800; a character at exactly the crate's X is pushed left.
                    if (item is Character c)
                    {
                        int forceX = c is Rupert ? 1000 : 1800;

                        c.KnockBack(new Vector2f(forceX * (c.X > this.X ? 1 : -1), 0));
                    }
                }
            }
            else if (this.Model.CurrentFrame == 62)
            {
                // Stops any slide so the blast happens where the fuse ends.
                this.Velocity = new Vector2f();
            }
            else if (this.Model.CurrentFrame >= 70)
            {
                // Alpha runs from 255 at frame 70 down to 0 at frame 125; at frame 92 it is (1 -
                // 22/55) * 255 = 153.
                var shadow = this.Model.GetNode("shadow");
                if (shadow != null)
                    shadow.SetAlpha((byte)((1f - ((this.Model.CurrentFrame - 70f) / 55f)) * 255));
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Is moving
            if (this.Model.CurrentFrame < 62 && this.Velocity.X != 0)
            {
                // Plays the hit sound at most once per Update, however many characters are shoved.
                bool soundPlayed = false;

                for (int i = 0; i < this.Game.Level.CollisionList.Count; i++)
                {
                    var item = this.Game.Level.CollisionList[i];

                    this.PushHitRect.Position = this.Position;

                    // Rupert is never shoved, nor is a character that ignores entity collision or
                    // can't be pushed; others get twice the crate's X velocity, so 150 becomes
                    // 300.
                    if (item is Character && !(item as Character).IgnoreEntityCollision && (item as Character).CanBePushed && !(item is Rupert) &&
                        (item as CollisionEntity).IsCollidingWithBase(this.PushHitRect))
                    {
                        if (!soundPlayed && (item as Character).CanMove)
                        {
                            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, Utils.SoundParamPriority.None, Audio.VolumeScaleBasedOnPos(this.X, this.Game.Camera));
                            soundPlayed = true;
                        }

                        (item as Character).KnockBack(new Vector2f(this.Velocity.X * 2, this.Velocity.Y));
                    }
                }
            }

            // Only the server hands out ammo, and only while the crate is alive.
            if (this.Game.IsServer && this.DoAuraCheck && !this.IsDead())
            {
                this.AuraTick += dt;

                bool shouldSync = false;
                if (this.AuraTick >= 1f)
                {
                    // After a long frame AuraTick can pass 2; with 2.3, cycles is 2, the 0.3
                    // carries over and each qualifying Rupert gains 2 ammo.
                    int cycles = (int)Math.Floor(this.AuraTick);
                    this.AuraTick -= cycles;

                    for (int i = 0; i < this.Game.Players.Count; i++)
                    {
                        // Qualifies only a living Rupert with a DynamiteLauncher, a reserve below
                        // its maximum and a distance of 150 or less.
                        if (this.Game.Players[i]?.Character == null || this.Game.Players[i].Character.IsDead() || !(this.Game.Players[i].Character is Rupert r) || !(r.Weapon_Special is DynamiteLauncher) || r.Weapon_Special.AmmoReserve >= r.Weapon_Special.AmmoReserveMax || Utils.Distance(this.Position, this.Game.Players[i].Character.Position) > 150f)
                            continue;

                        r.Weapon_Special.IncAmmoReserve(cycles, true, true);
                        shouldSync = true;
                    }
                }

                // One event and one sound per tick, however many players were refilled.
                if (shouldSync)
                {
                    NetworkObjectEvent(TNTCrate.NET_AURA, Array.Empty<object>());
                    Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", Utils.SoundParamPriority.None, -1, 0.6f * Audio.VolumeScaleBasedOnPos(this.X, this.Game.Camera));
                }
            }
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            // Credit goes to a Rupert source first, then to the local character when there is one
            // player, and otherwise to the source as a Character, which is null for anything else.
            if (sourceObject is Rupert)
                this.SetOffBy = sourceObject as Character;
            else if (this.Game.Players.Count == 1 && this.Game.Player.Character != null)
                this.SetOffBy = this.Game.Player.Character;
            else
                this.SetOffBy = sourceObject as Character;

            base.OnDeath(sourceObject, damageType);

            if (this.Interactable != null && this.Interactable.Parent != null)
                this.Interactable.Parent.RemoveChild(this.Interactable);
            this.Interactable = null;

            // Frame 2 begins the fuse sequence that reaches the blast at frame 68.
            this.Model.GotoAndPlay(2);

            Audio.PlaySound("misc/SFX_tntfuse.ogg", Utils.SoundParamPriority.None, -1, Audio.VolumeScaleBasedOnPos(this.X, this.Game.Camera));
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // Thrown damage leaves the crate untouched and just reports its current health.
            if (damageType == DamageType.THROWN)
                return this.Health;

            base.Damage(amount, damageType, sourceObject, hitObject);

            return this.Health;
        }

        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            // The fractional part is dropped; X and Y are written in the order UnpackUpdate reads
            // them.
            buffer.Write((short)this.Position.X);
            buffer.Write((short)this.Position.Y);
        }

        public override bool UnpackUpdate(NetBuffer buffer)
        {
            if (!base.UnpackUpdate(buffer))
                return false;

            // Arguments are evaluated left to right, so X is read before Y, matching PackUpdate.
            this.SetPosition(buffer.ReadInt16(), buffer.ReadInt16());

            return true;
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Clients play the same refill sound the server plays when it sends this event.
            if (eventID == TNTCrate.NET_AURA)
                Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", Utils.SoundParamPriority.None, -1, 0.6f * Audio.VolumeScaleBasedOnPos(this.X, this.Game.Camera));
        }
    }
}
