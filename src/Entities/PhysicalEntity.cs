using System;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Levels;

namespace TALBETRA.Entities
{
    /// <summary>
    /// A colliding entity with a body: health, damage, healing and death (the Death event), its own
    /// movement (acceleration up to SpeedMax, slowing down by Friction, pushes), a flash when hit,
    /// burning, and a corpse that fades away after Config.CorpseShowTime.
    /// </summary>
    class PhysicalEntity : CollisionEntity
    {
        // Object events of every physical entity; subclasses use 5 and up
        protected const int NET_DAMAGE = 0;
        protected const int NET_HEAL = 1;
        protected const int NET_SET_ON_FIRE = 2;

        #region Health

        private uint _Health = 100;
        public uint Health
        {
            get { return _Health; }
            set
            {
                _Health = value;
                // The hearts on the HUD follow the players' characters
                if (Game?.HUD != null && Game.Player?.Character == this)
                    Game.HUD.SetHealth(value);
                if (Game?.HUD != null && Game.HUD.Players.Count > 0)
                    Game.HUD.UpdatePlayersHealth(this);
            }
        }
        public uint HealthMax = 100;
        public bool CanTakeDamage = true;

        public event EventHandler<DeathEventArgs> Death;

        // Whether OnDeath has run for the current death (a heal above 0 clears it)
        private bool DeathHandled = false;

        // Set while a damage event from the server is applied on a client
        private bool ApplyingNetworkDamage = false;

        #endregion

        #region Movement

        public float SpeedMax = 300;
        public float Acc = 1500;
        public float Friction = 3000;
        public float SpeedMod = 1;
        public float YSpeedMod = 1;

        /// <summary>
        /// Whether friction slows the entity down while it is not moving itself.
        /// </summary>
        public bool DefaultSlowdown = true;

        public bool CanBePushed = true;

        #endregion

        #region Teams, projectiles

        public int Team = 0;

        /// <summary>
        /// Whether projectiles glance off this entity (a hit sound plays even where flesh hits have
        /// their own explosion).
        /// </summary>
        public bool ProjRicochet = true;

        /// <summary>
        /// How many of a projectile's hits one hit on this entity uses up.
        /// </summary>
        public int ProjHitCountWorth = 1;

        #endregion

        #region Death and corpse

        public bool RemoveOnDeath = true;
        public bool RemoveOnDeathAnimationEnd = false;

        /// <summary>
        /// With RemoveOnDeathAnimationEnd: whether the body stays for the corpse delay (then fades)
        /// once its death animation has ended, or goes at once.
        /// </summary>
        public bool CorpseDisapearDelay = true;
        public bool CorpseDisapearStarted = false;
        private float CorpseDisapearTimer = 0;

        /// <summary>
        /// Whether the corpse fades out (CorpseFadeSpeed alpha a second) or goes at once.
        /// </summary>
        public bool CorpseFade = true;
        public bool CorpseFading = false;
        public float CorpseFadeAlpha = 255;
        public float CorpseFadeSpeed = 255;

        #endregion

        #region Damage flash

        public bool FlashOnDamage = true;
        public bool FlashOnDamageBright = false;
        // The colour of the flash showing now (FlashOnHitColor, or FlashOnHealColor for a heal)
        public Color FlashOnDamageColor = new Color(255, 120, 120);
        public Color FlashOnHitColor = new Color(255, 120, 120);
        public Color FlashOnDamageOriginalColor = Color.White;
        public Color FlashOnHealColor = new Color(140, 255, 140);
        public float FlashOnDamageTime = 0.1f;
        private float FlashOnDamageTimer = 0;

        #endregion

        #region Fire

        public bool CanBeSetOnFire = true;
        public bool OnFire = false;
        public uint FireDamage = 300;
        public float FireDamageGap = 0.25f;
        private float FireTimer = 0;
        private float FireDamageTimer = 0;
        private Entity FireSourceObject = null;
        private AnimatedSprite FireSprite = null;

        #endregion

        public PhysicalEntity(Game game, object model = null) : base(game, model)
        {
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Damage flash
            if (FlashOnDamageTimer > 0)
            {
                FlashOnDamageTimer -= dt;

                if (FlashOnDamageTimer <= 0)
                {
                    FlashOnDamageTimer = 0;
                    FlashOnDamageBright = false;
                    FlashOnDamageHandler(true);
                }
            }

            // Burning
            if (OnFire)
            {
                FireTimer -= dt;

                // Only the server hurts; the clients get the damage from it
                if (!IsDead() && (!Game.Multiplayer || Game.IsServer))
                {
                    FireDamageTimer += dt;

                    while (FireDamageTimer >= FireDamageGap && !IsDead())
                    {
                        FireDamageTimer -= FireDamageGap;
                        Damage(FireDamage, DamageType.FIRE, FireSourceObject, null);
                    }
                }

                if (FireTimer <= 0 || IsDead())
                    SetOnFire(false, 0, null);
            }

            // Once the death animation has played, the body goes: after the corpse delay, or at once
            if (RemoveOnDeathAnimationEnd && IsDead() && !CorpseDisapearStarted && Parent != null && Model is AnimatedSprite)
            {
                AnimatedSprite anim = Model.Anim ?? Model;

                if (anim.CurrentFrame == anim.TotalFrames)
                {
                    if (CorpseDisapearDelay)
                        StartCorpseDisapearDelay(false);
                    else
                    {
                        Parent.RemoveChild(this);
                        return;
                    }
                }
            }

            // Corpse
            if (CorpseDisapearStarted && !CorpseFading)
            {
                CorpseDisapearTimer -= dt;

                if (CorpseDisapearTimer <= 0)
                {
                    if (CorpseFade)
                        CorpseFading = true;
                    else
                    {
                        Parent?.RemoveChild(this);
                        return;
                    }
                }
            }

            if (CorpseFading)
            {
                CorpseFadeAlpha -= CorpseFadeSpeed * dt;

                if (CorpseFadeAlpha <= 0)
                {
                    CorpseFadeAlpha = 0;
                    Parent?.RemoveChild(this);
                    return;
                }

                if (Model != null)
                    Model.SetAlpha((byte)CorpseFadeAlpha);
            }

            // Slow down on each axis the entity is not moving along itself
            if (DefaultSlowdown)
            {
                float friction = GetFriction() * dt;

                if (!IsMovingHorizontally())
                    Velocity.X = Velocity.X > 0 ? Math.Max(Velocity.X - friction, 0) : Math.Min(Velocity.X + friction, 0);

                if (!IsMovingVertically())
                    Velocity.Y = Velocity.Y > 0 ? Math.Max(Velocity.Y - friction, 0) : Math.Min(Velocity.Y + friction, 0);
            }

            // Move: the level and its boundaries first stop or slide the velocity, then it is applied
            if (Moveable && (Velocity.X != 0 || Velocity.Y != 0))
            {
                CalculateCollisions(dt);
                Position += GetActualVelocity(dt);
            }
        }

        #region Health, damage and death

        public bool IsDead()
        {
            return Health == 0;
        }

        /// <summary>
        /// Takes amount off Health (down to 0, which is death) and returns what is left. The server
        /// (or a game that is not online) decides; it sends the damage to the clients, which show
        /// the hit and take the health it sends.
        /// </summary>
        public virtual uint Damage(uint amount, uint damageType = DamageType.UNKNOWN, object sourceObject = null, object hitObject = null)
        {
            if (IsDead() || !CanTakeDamage)
                return Health;

            if (Game.Multiplayer && !Game.IsServer && !ApplyingNetworkDamage)
                return Health;

            if (FlashOnDamage && amount > 0 && !DamageType.CONSTANT(damageType))
                FlashOnDamageStart(damageType);

            Health = amount >= Health ? 0 : Health - amount;

            if (Game.Multiplayer && Game.IsServer)
                NetworkObjectEvent(NET_DAMAGE, amount, damageType, (short)(sourceObject is Entity ? (sourceObject as Entity).NetworkID : -1), Health);

            if (Health == 0)
                Die(sourceObject, damageType);

            return Health;
        }

        /// <summary>
        /// Adds amount to Health, up to HealthMax (it also brings a dead entity back), and returns
        /// the new Health.
        /// </summary>
        public virtual uint Heal(uint amount, bool syncOverNetwork = true, bool effect = true)
        {
            Health = (uint)Math.Min((ulong)Health + amount, HealthMax);

            if (Health > 0)
                DeathHandled = false;

            if (syncOverNetwork)
                NetworkObjectEvent(NET_HEAL, amount, effect);

            return Health;
        }

        private void Die(object sourceObject, uint damageType)
        {
            if (DeathHandled)
                return;

            DeathHandled = true;

            OnDeath(sourceObject, damageType);

            Death?.Invoke(this, new DeathEventArgs(sourceObject as Entity, damageType));

            if (RemoveOnDeath && Parent != null)
                Parent.RemoveChild(this);
        }

        /// <summary>
        /// Called once when Health reaches 0, before the Death event.
        /// </summary>
        protected virtual void OnDeath(object sourceObject = null, uint damageType = DamageType.UNKNOWN)
        {
            // The dead do not burn
            if (OnFire)
                SetOnFire(false, 0, null);
        }

        /// <summary>
        /// Starts the wait before the corpse goes (Config.CorpseShowTime, in ms; short on levels
        /// with fast corpse fading); instant skips the wait.
        /// </summary>
        public void StartCorpseDisapearDelay(bool instant = false)
        {
            CorpseDisapearStarted = true;

            float showTime = Game.Config.CorpseShowTime / 1000f;

            if (Game.Level != null && (Game.Level.FastCorpseFading || Game.Level.Mode == GameMode.Mayhem))
                showTime = Math.Min(showTime, 0.1f);

            CorpseDisapearTimer = instant ? 0 : showTime;
        }

        #endregion

        #region Damage flash

        /// <summary>
        /// Lights the entity up for FlashOnDamageTime: the damage colour, or green for a heal.
        /// </summary>
        public void FlashOnDamageStart(uint damageType = DamageType.UNKNOWN)
        {
            if (Model == null)
                return;

            if (!FlashOnDamageBright)
                FlashOnDamageOriginalColor = Model.TintColor;

            FlashOnDamageColor = damageType == DamageType.HEAL ? FlashOnHealColor : FlashOnHitColor;
            FlashOnDamageBright = true;
            FlashOnDamageTimer = FlashOnDamageTime;

            FlashOnDamageHandler(false);
            OnFlashDamage();
        }

        /// <summary>
        /// Shows the flash colour while FlashOnDamageBright is set, else the colour from before
        /// the flash; triggerEnd calls OnFlashDamageEnd once the colour is back.
        /// </summary>
        public virtual void FlashOnDamageHandler(bool triggerEnd = true)
        {
            if (Model != null)
                Model.SetColor(FlashOnDamageBright ? FlashOnDamageColor : FlashOnDamageOriginalColor);

            if (!FlashOnDamageBright && triggerEnd)
                OnFlashDamageEnd();
        }

        protected virtual void OnFlashDamage()
        {
        }

        protected virtual void OnFlashDamageEnd()
        {
        }

        #endregion

        #region Fire

        /// <summary>
        /// Sets the entity burning for time seconds (FireDamage every FireDamageGap), or puts it out.
        /// </summary>
        public virtual void SetOnFire(bool value = true, int time = 5, Entity sourceObject = null)
        {
            if (value)
            {
                if (!CanBeSetOnFire || IsDead())
                    return;

                FireTimer = Math.Max(FireTimer, time);
                FireSourceObject = sourceObject;

                if (OnFire)
                    return;

                OnFire = true;
                FireDamageTimer = 0;

                FireSprite = Graphics.GetAnimatedSprite(Game, Utils.RandomInt(0, 1) == 1 ? "effect/fire1.xml" : "effect/fire2.xml");
                FireSprite.SetScale(0.5f);
                AddChild(FireSprite);
            }
            else
            {
                if (!OnFire)
                    return;

                OnFire = false;
                FireTimer = 0;
                FireSourceObject = null;

                if (FireSprite != null)
                {
                    RemoveChild(FireSprite);
                    FireSprite = null;
                }
            }

            // The server says who burns
            if (Game.Multiplayer && Game.IsServer)
                NetworkObjectEvent(NET_SET_ON_FIRE, value, (short)time);
        }

        #endregion

        #region Movement

        public virtual float GetFriction()
        {
            return Friction;
        }

        public virtual bool IsMoving()
        {
            return Velocity.X != 0 || Velocity.Y != 0;
        }

        /// <summary>
        /// Whether the entity drives itself along X (then friction leaves that axis alone).
        /// </summary>
        public virtual bool IsMovingHorizontally()
        {
            return false;
        }

        public virtual bool IsMovingVertically()
        {
            return false;
        }

        /// <summary>
        /// Adds amount to the velocity, unless the entity cannot be pushed.
        /// </summary>
        public void Push(Vector2f amount)
        {
            if (!CanBePushed)
                return;

            Velocity += amount;
        }

        public void Push(float x, float y = 0)
        {
            Push(new Vector2f(x, y));
        }

        #endregion

        #region Networking

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case NET_DAMAGE:
                    {
                        uint amount = args.ReadUInt32();
                        uint damageType = args.ReadUInt32();
                        int sourceID = args.ReadInt16();
                        uint health = args.ReadUInt32();

                        Entity source = null;
                        if (Game.Level != null && sourceID >= 0 && sourceID < Game.Level.NetworkUpdateList.Count)
                            source = Game.Level.NetworkUpdateList[sourceID];

                        ApplyingNetworkDamage = true;
                        Damage(amount, damageType, source, null);
                        ApplyingNetworkDamage = false;

                        // The server's health counts
                        Health = health;
                        if (Health == 0)
                            Die(source, damageType);
                        break;
                    }
                case NET_HEAL:
                    Heal(args.ReadUInt32(), false, args.ReadBoolean());
                    break;
                case NET_SET_ON_FIRE:
                    {
                        bool value = args.ReadBoolean();
                        int time = args.ReadInt16();
                        SetOnFire(value, time, null);
                        break;
                    }
            }
        }

        #endregion
    }
}
