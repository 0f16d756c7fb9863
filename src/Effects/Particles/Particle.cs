/*
 * Simulates a thrown piece such as debris or gore that flies, bounces and settles on a ground
 * line. The entity sits on that line (Y = GroundY) while its model's Y offset is the height above
 * it: negative values are in the air, and reaching 0 is a ground contact. Update runs the fade
 * timer, fading and removal first, then gravity, friction, rotation, level-boundary clamping and
 * the ground test, which calls OnHitGround and then either bounces or calls OnLand. OnLand may
 * leave a decal, remove the particle, or start the show-then-fade countdown. The static Explosion
 * and SpawnParticle methods build particles from several kinds of model input, put them on a layer
 * and, on a multiplayer server, send a spawn message to clients.
 */
using SFML.Graphics;
using SFML.System;
using System;
using Lidgren.Network;
using Steamworks;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Levels;
using TALBETRA.Network;
using TALBETRA;

namespace TALBETRA.Effects.Particles
{
    class Particle : Entity
    {
        /// <summary>
        /// Each setter turns off a competing flag: enabling removal clears fading, enabling fading
        /// clears removal, and enabling decals clears removal.
        /// </summary>
        public bool RemoveOnHitGround { get => _RemoveOnHitGround; set { _RemoveOnHitGround = value; if (_RemoveOnHitGround) _FadeOnHitGround = false; } }
        public bool FadeOnHitGround { get => _FadeOnHitGround; set { _FadeOnHitGround = value; if (_FadeOnHitGround) _RemoveOnHitGround = false; } }
        public bool DecalOnHitGound { get => _DecalOnHitGound; set { _DecalOnHitGound = value; if (_DecalOnHitGound) _RemoveOnHitGround = false; } }
        /// <summary>
        /// Set when the fade alpha runs out; it is checked later in the same Update, so removal
        /// happens on that tick.
        /// </summary>
        private bool RemoveNextTick = false;
        /// <summary>
        /// Defaults to true, so a particle disappears on landing unless the fade or decal setters
        /// clear this flag.
        /// </summary>
        private bool _RemoveOnHitGround = true;
        private bool _FadeOnHitGround = false;

        public DisplayObject ChangeParentOnHitGround = null;

        /// <summary>
        /// Public backing field; writing it directly skips the setter, so RemoveOnHitGround is not
        /// cleared.
        /// </summary>
        public bool _DecalOnHitGound = false;
        public ObjectSpawnType Decal = ObjectSpawnType.Invalid;
        public bool SeperateEntityModelOnHitGround = true;

        public bool CanBounce = true;
        public bool CanRotate = false;

        public bool RotateBasedOnVelocity = false;
        public float RotateBasedOnVelocity_Offset = 0;

        public bool DecalAfterBounce = false;

        /// <summary>
        /// Set by OnLand; once true, Update skips all movement and only the fade and removal
        /// handling still runs.
        /// </summary>
        protected bool OnGround = false;
        /// <summary>
        /// Set in OnAdded when the model already starts at or below the ground line; the first
        /// ground contact then moves GroundY by that overshoot.
        /// </summary>
        private bool StartedBelowGroundY = false;
        public float GroundY;

        public float SpeedZ = 5;

        /// <summary>
        /// Vertical offset of the shadow, eased toward 0 by UpdateShadow at the rate SpeedZ.
        /// </summary>
        private float ShadowY = 0;
        protected Shadow Shadow;
        public Vector2f ShadowSize = new Vector2f();

        private bool FadeTimerRunning = false;
        private float FadeTimer = 0;
        public bool Fading = false;
        /// <summary>
        /// ShowTime is in seconds before fading starts; FadeSpeed is in alpha units per second, so
        /// the default of 40 takes about 6.4 s to go from 255 to 0.
        /// </summary>
        public float ShowTime = 5;
        public float FadeSpeed = 80/2;
        protected float FadeAlpha = 255;
        private Color FadeColor = Color.White;

        protected AnimatedSprite ShadowBack;
        protected Vector2f ShadowBackOffset;

        /// <summary>
        /// Amount of horizontal speed removed per second; with 500 and dt 0.016, Velocity.X moves 8
        /// toward 0 each tick.
        /// </summary>
        protected float FrictionX;

        public Vector2f Velocity;
        private Vector2f LastPos;
        public float GravityMod = 1;

        /// <summary>
        /// When nonzero, gravity is not applied, so the vertical speed stays as set unless a bounce
        /// changes it.
        /// </summary>
        public float StaticFallSpeed = 0;

        /// <summary>
        /// The model is passed to the base as object; the configured show time is in milliseconds.
        /// With fast corpse fading or Mayhem mode, a setting under 100 ms is kept (50 gives 0.05 s)
        /// and anything else becomes 0.1 s, with faster fading.
        /// </summary>
        public Particle(Game Game, dynamic model, float groundY, float forceY, float forceX, float frictionX = 500f)
            : base(Game, (object)model)
        {
            SpawnType = ObjectSpawnType.Particle;
            GroundY = groundY;
            FrictionX = frictionX;

            Velocity = new Vector2f(forceX, forceY);

            LastPos = new Vector2f();

            if (Game.Level != null && (Game.Level.FastCorpseFading || Game.Level.Mode == GameMode.Mayhem))
            {
                ShowTime = Game.Config.ParticleShowTime < 100 ? (Game.Config.ParticleShowTime / 1000f) : 0.1f;
                FadeSpeed = 100;
            }
            else
                ShowTime = (Game.Config.ParticleShowTime / 1000f);

            if (CanRotate && Model.Rotation == 0)
                Model.Rotation = Utils.RandomInt(0, 359);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            RemoveShadow();
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // A model Y offset of 0 or more means the particle was added at or below its ground
            // line.
            if (Model.Y >= 0)
                StartedBelowGroundY = true;
        }

        /// <summary>
        /// The order matters: fade handling and removal run before the OnGround check, so landed
        /// particles can still fade out and be removed.
        /// </summary>
        public override void Update(float dt)
        {
            if (FadeTimerRunning)
            {
                FadeTimer -= dt;
                if (FadeTimer <= 0)
                {
                    FadeTimer = 0;
                    FadeTimerRunning = false;
                    Fading = true;
                }
            }
            if (Fading)
            {
                FadeAlpha -= FadeSpeed * dt;
                if (FadeAlpha > 0)
                {
                    // FadeAlpha is above 0 here and starts at 255, so the byte cast stays in
                    // range; the shadow alpha scales from 80, giving about 40 at a model alpha of
                    // 128.
                    FadeColor.A = (byte)FadeAlpha;
                    Model.SetColor(FadeColor);
                    if (Shadow != null)
                        Shadow.Alpha = (byte)(80 * (FadeColor.A / 255f));
                }
                else
                    RemoveNextTick = true;
            }
            // A null Model also triggers removal, because OnLand sets Model to null after moving
            // it to another parent.
            if (RemoveNextTick || Model == null)
            {
                RemoveShadow();
                // RemoveChild with callOnRemoved runs OnRemoved, which calls RemoveShadow again;
                // that second call finds nothing left and returns.
                if (Parent == null)
                    Deinit();
                else
                    Parent.RemoveChild(this, callOnRemoved: true);
                return;
            }

            if (OnGround)
                return;

            UpdateShadow(dt);

            if (StaticFallSpeed == 0)
                Velocity.Y += Game.Gravity * GravityMod * dt;

            if (Velocity.X != 0)
                Velocity.X = Utils.StepTo(Velocity.X, 0, (FrictionX * dt));

            if (CanRotate)
            {
                if (RotateBasedOnVelocity)
                {
                    // The angle is measured from the previous position to the current one; LastPos
                    // starts at (0,0), so the first frame measures from the origin.
                    Model.Rotation = (float)Utils.GetAngle(LastPos, new Vector2f(X, Model.Y)) + RotateBasedOnVelocity_Offset;
                    LastPos = new Vector2f(X, Model.Y);
                }
                else
                    Model.Rotation += Velocity.X * dt;
            }

            // A ground contact happens when moving down and the next step would reach offset 0;
            // for example, Model.Y -3, Velocity.Y 300 and dt 0.016 give -3 + 4.8 = 1.8, which
            // counts as a hit.
            if (Velocity.Y >= 0 && Model.Y + (Velocity.Y * dt) >= 0)
            {
                if (StartedBelowGroundY)
                {
                    // Moves the ground line down by the overshoot, so a model that started at
                    // offset 10 with no vertical speed lands 10 units lower, where it is drawn.
                    GroundY += (float)(Model.Y + (Velocity.Y * dt));
                    StartedBelowGroundY = false;
                }

                Model.Y = 0;
                Y = GroundY;
                OnHitGround();
                StartedBelowGroundY = false;
                UpdateShadow(dt);
                // A bounce happens only when CanBounce is set and no decal is pending, unless
                // DecalAfterBounce allows it.
                if (CanBounce && (!DecalOnHitGound || DecalAfterBounce))
                {
                    // A vertical speed no larger than twice one tick of scaled gravity counts as
                    // settled; otherwise the speed is reversed and halved, so 400 becomes -200.
                    if (Velocity.Y <= (Game.Gravity * GravityMod * dt * Game.GameSpeed) * 2)
                    {
                        Velocity.Y = 0;
                        OnLand();
                        return;
                    }
                    else
                        Velocity.Y = -(Velocity.Y * 0.5f);
                }
                else
                {
                    // Without a bounce, one last horizontal step is applied before landing.
                    X += Velocity.X * dt;
                    OnLand();
                    return;
                }
            }

            if (Game.Level != null)
            {
                // Models with a collision base are clamped by their collision bounds and actual
                // velocity, so the whole box stays inside the level; a boundary Width of 0 means
                // there is no right limit.
                if (Model is CollisionEntity && (Model as CollisionEntity).Collision_Base != null)
                {
                    Vector2f velocity = (Model as CollisionEntity).GetActualVelocity(dt);
                    FloatRect bounds = (Model as CollisionEntity).Collision_Base.GetGlobalBounds();
                    if (X + bounds.Left + velocity.X <= GetLevel().Boundaries.Left)
                    {
                        X = GetLevel().Boundaries.Left - bounds.Left;
                        Velocity.X = 0;
                    }
                    else if (GetLevel().Boundaries.Width != 0 && X + bounds.Left + bounds.Width + velocity.X >= GetLevel().Boundaries.Left + GetLevel().Boundaries.Width)
                    {
                        X = GetLevel().Boundaries.Left + GetLevel().Boundaries.Width - bounds.Left - bounds.Width;
                        Velocity.X = 0;
                    }
                }
                else
                {
                    // Other models are clamped by the entity's X point alone.
                    if (X + Velocity.X * dt <= Game.Level.Boundaries.Left)
                    {
                        X = Game.Level.Boundaries.Left;
                        Velocity.X = 0;
                    }
                    else if (Game.Level.Boundaries.Width != 0 && X + Velocity.X * dt >= Game.Level.Boundaries.Left + Game.Level.Boundaries.Width)
                    {
                        X = Game.Level.Boundaries.Left + Game.Level.Boundaries.Width;
                        Velocity.X = 0;
                    }
                }
            }

            // Vertical motion changes only the model's offset from the ground line; horizontal
            // motion moves the whole entity.
            Model.Y += Velocity.Y * dt;
            Move(Velocity.X * dt, 0);
        }

        /// <summary>
        /// Runs on every ground contact, including bounces, but the reparent happens at most once
        /// because the target is cleared afterward.
        /// </summary>
        protected virtual void OnHitGround()
        {
            if (ChangeParentOnHitGround != null && Parent != null)
            {
                Parent.RemoveChild(this, true, false);
                ChangeParentOnHitGround.AddChild(this);
                ChangeParentOnHitGround = null;
            }
        }

        /// <summary>
        /// Runs once, on the final landing. A decal uses the particle itself when Decal is 0 or
        /// when RandomInt(0, 15) returns 0; otherwise a separate decal sprite is spawned with a
        /// random frame, the model's color and scale, and a random horizontal flip.
        /// </summary>
        protected virtual void OnLand()
        {
            if (DecalOnHitGound)
            {
                // The setter also clears FadeOnHitGround, so decal particles are removed rather
                // than faded.
                RemoveOnHitGround = true;
                if (Decal == 0 || Utils.RandomInt(0, 15) == 0)
                {
                    Game.Level.AddDecal(this);
                }
                else
                {
                    AnimatedSprite m = new AnimatedSprite(Game, (AnimatedSpriteData)Spawning.Spawn(Decal, Game), false, true);
                    m.Position = Position;
                    m.GotoAndStop(Utils.RandomInt(0, m.TotalFrames - 1));
                    if (Model is DisplayObject)
                        m.SetColor((Model as DisplayObject).BaseColor);
                    m.SetScale(Model.Scale);
                    if (Utils.RandomInt(0, 1) == 0)
                        m.ScaleX = -m.ScaleX;
                    Game.Level.AddDecal(m);
                }
            }
            if (RemoveOnHitGround && Parent != null)
            {
                // An Entity model that is not an AnimatedSprite is moved to the particle's parent
                // at the particle's position, with both rotations combined, and takes the level ID
                // when its new grandparent is a Level.
                if (Model != null && !(Model is AnimatedSprite) && Model is Entity && SeperateEntityModelOnHitGround)
                {
                    Model.Position = Position;
                    Model.Rotation = Model.Rotation + Rotation;
                    Model.MoveToDifferentParent(Parent);

                    if (Model.Parent.Parent is Level)
                        Model.LevelID = (Model.Parent.Parent as Level).ID;
                    Model = null;
                }
                RemoveShadow();
                Parent.RemoveChild(this, callOnRemoved: true);
            }
            else if (FadeOnHitGround && !Fading && !FadeTimerRunning)
            {
                if (ShowTime > 0)
                {
                    FadeTimer = ShowTime;
                    FadeTimerRunning = true;
                }
                else
                    Fading = true;
            }

            // Set even after removal, so any later Update stops before the physics code.
            OnGround = true;

            if (Parent != null)
                UpdateShadow();
        }

        /// <summary>
        /// Added at child index 0 so it draws behind the model; ShadowY starts at the model's
        /// height and is eased to 0 by UpdateShadow.
        /// </summary>
        public void AddShadow()
        {
            Shadow = new Shadow();
            AddChildAt(Shadow, 0);
            ShadowY = Model.Y;
        }

        public void RemoveShadow()
        {
            if (ShadowBack != null)
            {
                if (ShadowBack.Parent != null)
                    ShadowBack.Parent.RemoveChild(ShadowBack, callOnRemoved: true);
                ShadowBack = null;
            }

            if (Shadow == null)
                return;
            if (Shadow.Parent != null)
                Shadow.Parent.RemoveChild(Shadow, callOnRemoved: true);
            Shadow = null;
        }

        /// <summary>
        /// Also keeps the shadow copy in line with the model's rotation and position. A dt of 0, or
        /// a ShadowY already at 0, snaps ShadowY to 0.
        /// </summary>
        private void UpdateShadow(float dt = 0)
        {
            if (ShadowBack != null)
            {
                ShadowBack.Rotation = Model.Rotation;
                ShadowBack.Position = Model.Position + ShadowBackOffset;
            }

            if (Shadow == null)
                return;

            if (dt != 0 && ShadowY != 0)
                ShadowY = Utils.LinearInterpolate(ShadowY, 0, SpeedZ * dt, true, 1f, true);
            else
                ShadowY = 0;
            // A ShadowSize left at (0,0) means the model's transformed size is used instead.
            Vector2f scale = ShadowSize == default(Vector2f) ? Model.TransformedSize() : ShadowSize;
            // The shadow grows with height: Model.Y -500 gives 1.5, and the factor is capped at
            // 1.9 from 900 units up; its height is 40% of the size's Y.
            float mod = 1 + Math.Min(Math.Abs(Model.Y) / 1000, 0.9f);
            Shadow.Update(new Vector2f(0, ShadowY), scale.X * mod, (scale.Y * 0.4f) * mod);
        }

        /// <summary>
        /// Does nothing unless the model is an AnimatedSprite; otherwise it adds a black, alpha-120
        /// copy of the current frame behind the model.
        /// </summary>
        public void AddShadowBack(Vector2f offset = default(Vector2f))
        {
            if (!(Model is AnimatedSprite))
                return;

            ShadowBack = new AnimatedSprite(Game, (Model as AnimatedSprite).Data, false, true);
            ShadowBack.GotoAndStop(Model.CurrentFrame);
            ShadowBack.SetColor(new Color(0, 0, 0, 120));
            ShadowBackOffset = offset;
            if (Model.ScaleY != 1)
                ShadowBack.SetScale(Model.ScaleX, Model.ScaleY);
            AddChildAt(ShadowBack, 0);
        }

        #region statics static

        /// <summary>
        /// Clients return at once for synced effects; the loop uses a float count, so an amount of
        /// 2.5 spawns 3 particles.
        /// </summary>
        public static void Explosion(Vector2f position, float amount, Layer layer, Game Game, dynamic model, float groundY, MinMax groundYOffset, MinMax forceY, MinMax forceX, float frictionX = 500, bool canRotate = false, bool fadeOnHitGround = false, int modelFrame = -1, bool syncOverNetwork = true, bool decalOnHitGround = false, ObjectSpawnType decal = ObjectSpawnType.Invalid, bool shadow = false, float rotation = 0, int showTime = -1, float fadeSpeed = -1, float scale = 100f, byte tint = 255, float gravityMod = 1, bool canBounce = true, bool flipX = false, DisplayObject changeParentOnHitGround = null, Action<Particle> spawnFunc = null)
            {
            if (!Game.IsServer && syncOverNetwork)
                return;

            for (int i = 0; i < amount; i++)
                SpawnParticle(position, layer, Game, model, groundY, groundYOffset, forceY, forceX, frictionX, canRotate, fadeOnHitGround, modelFrame, syncOverNetwork, decalOnHitGround, decal, shadow, rotation, showTime, fadeSpeed, scale, tint, gravityMod, canBounce, flipX, changeParentOnHitGround, spawnFunc);
        }

        /// <summary>
        /// Returns null on a client when syncOverNetwork is set; otherwise it returns the particle
        /// after adding it to the layer.
        /// </summary>
        public static Particle SpawnParticle(Vector2f position, Layer layer, Game Game, dynamic model, float groundY, MinMax groundYOffset, MinMax forceY, MinMax forceX, float frictionX = 500, bool canRotate = false, bool fadeOnHitGround = false, int modelFrame = -1, bool syncOverNetwork = true, bool decalOnHitGround = false, ObjectSpawnType decal = ObjectSpawnType.Invalid, bool shadow = false, float rotation = 0, int showTime = -1, float fadeSpeed = -1, float scale = 100f, byte tint = 255, float gravityMod = 1, bool canBounce = true, bool flipX = false, DisplayObject changeParentOnHitGround = null, Action<Particle> spawnFunc = null, bool shadowBack = false, Vector2f shadowBackOffset = default(Vector2f), float staticFallSpeed = 0)
        {
            if (!Game.IsServer && syncOverNetwork)
                return null;

            dynamic d;
            // The model may be a spawn type, a Type built with Game as its constructor argument,
            // or an object used as is; sprite data is then wrapped in an AnimatedSprite.
            if ((model is ObjectSpawnType))
                d = Spawning.Spawn(model, Game);
            else if (model is Type)
                d = Activator.CreateInstance(model, Game);
            else
                d = model;

            if (d is AnimatedSpriteData)
                d = new AnimatedSprite(Game, (AnimatedSpriteData)d, false, true);

            AnimatedSprite sprite = null;

            if (d is AnimatedSprite)
                sprite = d;
            else if (d is Entity && (d as Entity).Model is AnimatedSprite)
                sprite = (d as Entity).Model;

            if (sprite != null)
            {
                // A modelFrame of -1 leaves the sprite's frame unchanged and is sent as 0; 0 picks
                // a random frame from 1 to TotalFrames; any other value is used directly.
                if (modelFrame != -1)
                {
                    if (modelFrame == 0)
                        modelFrame = Utils.RandomInt(1, sprite.TotalFrames);
                    sprite.GotoAndStop(modelFrame);
                }
                else
                    modelFrame = 0;
            }

            // The randomized ground line is clamped into the level's vertical boundaries.
            float y = groundY + groundYOffset.Random();

            if (Game.Level != null)
            {
                if (y > Game.Level.Boundaries.Top + Game.Level.Boundaries.Height)
                    y = Game.Level.Boundaries.Top + Game.Level.Boundaries.Height;
                else if (y < Game.Level.Boundaries.Top)
                    y = Game.Level.Boundaries.Top;
            }

            Particle p = new Particle(Game, d, y, forceY.Random(), forceX.Random(), frictionX);
            // The entity is placed on the ground line, and the model offset puts the model back at
            // the requested position.Y.
            p.SetPosition(new Vector2f(position.X, p.GroundY));

            p.Model.Y = position.Y - p.GroundY;

            // Scale is a percentage, so 50 becomes 0.5.
            if (scale != 100f)
                p.Model.SetScale(scale / 100);

            if (flipX)
                p.Model.ScaleX = -p.Model.ScaleX;

            if (tint != 255)
                p.Model.SetBaseColor(new Color(tint, tint, tint), true, true);

            p.CanRotate = canRotate;
            p.Model.Rotation = rotation;

            // FadeOnHitGround is set before DecalOnHitGound, so a decal particle ends up with both
            // fading and removal cleared until OnLand turns removal back on.
            p.FadeOnHitGround = fadeOnHitGround;
            if (showTime != -1)
                p.ShowTime = showTime / 1000f;
            if (fadeSpeed != -1)
                p.FadeSpeed = fadeSpeed;
            p.DecalOnHitGound = decalOnHitGround;
            if (decalOnHitGround)
                p.Decal = decal;
            if (changeParentOnHitGround != null)
                p.ChangeParentOnHitGround = changeParentOnHitGround;

            if (shadow)
                p.AddShadow();
            if (shadowBack)
                p.AddShadowBack(shadowBackOffset);

            p.GravityMod = gravityMod;
            p.CanBounce = canBounce;
            // Besides disabling gravity, this sets the initial fall speed and replaces the random
            // forceY.
            if (staticFallSpeed != 0)
            {
                p.StaticFallSpeed = staticFallSpeed;
                p.Velocity.Y = staticFallSpeed;
            }

            // spawnFunc runs after the particle is on the layer, so it can change any setting made
            // above.
            layer.AddChild(p);
            spawnFunc?.Invoke(p);

            // Sent only for spawn-type models from a multiplayer server with connected clients.
            // Fields are written in a fixed order that the receiver must read in the same order;
            // the decal byte is present only when decals are on, and rotation is truncated to a
            // short.
            if (syncOverNetwork && model is ObjectSpawnType && Game.Multiplayer && Game.IsServer && Game.Conn.GetClients(true).Count > 0)
            {
                NetBuffer message = Spawning.GetSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Particle, p.Model.NetworkID);
                message.Write((byte)model);
                message.Write((byte)modelFrame);
                message.Write(p.GroundY);
                message.Write(p.Velocity.Y);
                message.Write(p.Velocity.X);
                message.Write(p.FrictionX);
                message.Write(position.X);
                message.Write(position.Y);
                message.Write(p.CanRotate);
                message.Write((short)rotation);
                message.Write(p.FadeOnHitGround);
                message.Write(p.DecalOnHitGound);
                if (p.DecalOnHitGound)
                    message.Write((byte)p.Decal);
                message.Write(shadow);
                if (d is Entity)
                    (d as Entity).PackUpdateSpawn(message);
                Game.Conn.SendMessageTo(message, Game.Conn.GetClients(true), EP2PSend.k_EP2PSendReliable, 0);
            }
            return p;
        }
        #endregion
    }
}
