/*
 * Runs a boss-like enemy that wanders, hides when a player comes near, and spits arcs of
 * puddle-making particles. Update checks player proximity every frame and drives the Hiding
 * property. The property starts the hide animation, or turns it to play in reverse.
 * AnimationUpdate finishes those transitions, fires the spit on a set attack frame and restores
 * movement afterwards. On the server, Spit broadcasts NET_SPIT so clients play the same attack,
 * but only the server spawns particles. Melee damage is multiplied, and a death with no non-melee
 * hits counts toward a melee stat and unlock.
 */
using System;
using System.Linq;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;

using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Effects.Particles;
using TALBETRA.Network;

namespace TALBETRA.Entities.Characters
{
    internal class Spitter : Character
    {
        /// <summary>
        /// Top-level model frames, each holding its own animation that is read through Model.Anim.
        /// </summary>
        private const int ANIM_WALK = 1;
        private const int ANIM_ATTACK = 2;
        private const int ANIM_HIDE = 3;
        private const int ANIM_DEATH = 4;

        /// <summary>
        /// Event id sent by the server from Spit and handled by OnNetworkObjectEvent, which replays
        /// Spit on the receiver.
        /// </summary>
        private const int NET_SPIT = 20;

        /// <summary>
        /// Copied onto every spit particle; SetDifficulty and UnpackUpdateSpawn overwrite this
        /// default.
        /// </summary>
        public uint PuddleDamage = 80;
        /// <summary>
        /// Range for the number of particles per spit; only the low byte of Min and Max is sent in
        /// the spawn packet.
        /// </summary>
        public MinMax PuddleAmount = new MinMax(5, 18);

        /// <summary>
        /// Backing field for Hiding: the setter sets it true at once, but it only returns to false
        /// in AnimationUpdate, once the reversed hide animation reaches frame 1.
        /// </summary>
        private bool _Hiding = false;
        /// <summary>
        /// Recomputed from scratch on every Update.
        /// </summary>
        private bool ShouldHide = false;

        /// <summary>
        /// Set by any non-melee hit and never cleared; OnDeath only credits a melee kill while it
        /// is still false.
        /// </summary>
        private bool HitByNonMelee = false;

        public Spitter(Game game) : base(game,
            Graphics.GetAnimatedSprite(game, @"character/spitter/spitter.xml", true, true))
        {
            this.SpawnType = ObjectSpawnType.Character_Spitter;

            this.Collision_Body = new RectangleShape(new Vector2f(80, 100)) { Origin = new Vector2f(40, 95) };
            this.Collision_Base = new RectangleShape(new Vector2f(80, 40)) { Origin = new Vector2f(40, 35) };

            this.IgnoreLevelBoundaries = true;

            Model.GotoAndStop(ANIM_WALK);

            this.SpeedMax = 80;
            this.Acc = 320;
            this.Friction = 640;

            this.CanBePushed = false;

            // SetDifficulty replaces these health and puddle values and refills Health.
            this.HealthMax = 50000;
            this.Health = this.HealthMax;
            this.RemoveOnDeath = false;
            this.RemoveOnDeathAnimationEnd = true;

            this.TurnAroundOnMove = true;
        }

        public override void SetDefaultAI()
        {
            this.SetAI(new SpitterAI(this.Game));
        }

        /// <summary>
        /// Zone 4 or below uses weaker stats. A multiplier of 1.0 or below is ignored, and Max is
        /// never scaled. Example: zone 3 with a multiplier of 1.5 gives HealthMax 60000,
        /// PuddleDamage 90 and PuddleAmount 6..14.
        /// </summary>
        public void SetDifficulty(int zoneID, float additionalMulti = 1.0f)
        {
            if(zoneID <= 4)
            {
                this.HealthMax = 40000;
                this.PuddleDamage = 60;
                this.PuddleAmount = new MinMax(4, 14);
            }
            else
            {
                this.HealthMax = 50000;
                this.PuddleDamage = 80;
                this.PuddleAmount = new MinMax(4, 16);
            }

            if(additionalMulti > 1.0f)
            {
                this.HealthMax = (uint)Math.Round(this.HealthMax * additionalMulti);
                this.PuddleDamage = (uint)Math.Round(this.PuddleDamage * additionalMulti);
                this.PuddleAmount.Min = (int)Math.Round(this.PuddleAmount.Min * additionalMulti);
            }

            // Refill so the new maximum takes effect even after damage was taken.
            this.Health = this.HealthMax;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if(IsDead())
                return;

            // A player counts as near when inside a box of 240 units on either side horizontally
            // and 120 vertically. For example, a player 200 away in X and 100 away in Y triggers
            // hiding.
            ShouldHide = false;
            for(int i = 0; i < this.Game.Players.Count; i++)
            {
                if(this.Game.Players[i] != null && this.Game.Players[i].Character != null && Math.Abs(this.Position.Y - this.Game.Players[i].Character.Position.Y) <= 120
                    && Math.Abs(this.Position.X - this.Game.Players[i].Character.Position.X) <= 240)
                {
                    this.ShouldHide = true;
                    break;
                }
            }

            // Assigned every frame; the setter ignores unchanged values, so the animation is not
            // restarted.
            this.Hiding = ShouldHide;

            // Restores the walk frame when moving resumes after another frame was shown.
            if(!this.Hiding && this.IsMoving())
                this.Model.SetFrame(ANIM_WALK);
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if(IsDead())
                return;

            // While attacking, the rest of this method is skipped until the attack animation ends.
            if(this.Model.CurrentFrame == ANIM_ATTACK)
            {
                // FireSpit returns early on clients, so every peer hears the sound but only the
                // server spawns puddles.
                if(this.Model.Anim.CurrentFrame == 25)
                {
                    this.FireSpit();

                    Audio.PlaySound(@"voice/zombie/Zombie_Death4.ogg", 3, -1, 1.0f, 1.0f);
                    return;
                }

                // Go back to moving after attacking
                if(this.Model.Anim.CurrentFrame == this.Model.Anim.TotalFrames)
                {
                    // After the last attack frame, the spitter can move again and the AI gets a
                    // fresh waypoint.
                    this.Model.SetFrame(ANIM_WALK);
                    this.CanMove = true;
                    this.Attacking = false;

                    if(this.AI != null)
                        ((SpitterAI)this.AI).SetRandomWayPoint();
                }
                else
                    return;
            }

            // Toggle the hide animation
            if(this.Hiding && this.Model.Anim.Playing)
            {
                // Reverse playback reaching the first frame completes the unhide and restores
                // movement, damage and entity collision.
                if(this.Model.Anim.PlayInReverse)
                {
                    if(this.Model.Anim.CurrentFrame == 1)
                    {
                        this._Hiding = false;
                        this.CanMove = true;
                        this.CanTakeDamage = true;
                        this.IgnoreEntityCollision = false;

                        this.Model.Anim.PlayInReverse = false;
                        this.Model.SetFrame(ANIM_WALK);

                        if(this.AI != null)
                            ((SpitterAI)this.AI).SetRandomWayPoint();
                    }
                }
                else
                {
                    // Forward playback holds on the last frame so the spitter stays hidden. From
                    // frame 15 on it becomes immune to damage, until the unhide completes.
                    if(this.Model.Anim.CurrentFrame == this.Model.Anim.TotalFrames)
                        this.Model.Anim.GotoAndStop(this.Model.Anim.TotalFrames);
                    else if(this.Model.Anim.CurrentFrame >= 15)
                        this.CanTakeDamage = false;
                }
            }
        }

        public bool Hiding
        {
            get { return this._Hiding; }
            set
            {
                if(this._Hiding == value)
                    return;

                // Entering hiding cancels any attack, stops motion, drops the AI waypoints and
                // switches to the hide animation.
                if(value == true)
                {
                    this._Hiding = value;
                    this.CanMove = false;
                    this.IgnoreEntityCollision = true;
                    this.Attacking = false;

                    this.StopMoving();
                    this.Velocity = new Vector2f();

                    if(this.AI != null)
                        this.AI.RemoveWaypoints(false);

                    this.Model.SetFrame(ANIM_HIDE);
                }
                else
                {
                    // Leaving hiding only reverses the hide animation. The state itself is reset
                    // in AnimationUpdate once the animation has played back.
                    if(this.Model.CurrentFrame == ANIM_HIDE && !this.Model.Anim.PlayInReverse)
                    {
                        this.Model.Anim.PlayInReverse = true;
                        this.Model.Anim.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while hiding. It faces the AI target when there is one, and the actual
        /// projectiles come later from AnimationUpdate at attack frame 25.
        /// </summary>
        public void Spit()
        {
            if(this.Hiding)
                return;

            this.Model.SetFrame(ANIM_ATTACK);
            this.CanMove = false;
            this.Attacking = true;
            this.StopMoving();

            if(this.AI != null && this.AI.HasTarget())
            {
                this.ScaleX = (this.AI.Target.X > this.X) ? 1 : -1;
            }

            // MULTIPLAYER
            if(this.Game.Multiplayer && this.Game.IsServer)
                this.NetworkObjectEvent(NET_SPIT);
        }

        /// <summary>
        /// Server-only. It turns to face the first player who has a character, overriding the
        /// facing chosen in Spit, and then spawns count particles.
        /// </summary>
        public void FireSpit()
        {
            if(!this.Game.IsServer)
                return;

            int count = Utils.RandomInt(this.PuddleAmount.Min, this.PuddleAmount.Max);

            for(int i = 0; i < this.Game.Players.Count; i++)
            {
                if(this.Game.Players[i] == null || this.Game.Players[i].Character == null)
                    continue;

                this.ScaleX = (this.Game.Players[i].Character.X > this.X) ? 1 : -1;
                break;
            }

            for(int i = 0; i < count; i++)
            {
                // The landing row is clamped to 50 units inside the level's top and bottom.
                // Example: with Top 0, Height 600 and Y 80, a roll of -150 gives -70, which is
                // raised to 50.
                float strafeY = this.Y + Utils.RandomInt(-150, 150);
                if(strafeY < this.Game.Level.Boundaries.Top + 50)
                    strafeY = this.Game.Level.Boundaries.Top + 50;
                else if(strafeY > this.Game.Level.Boundaries.Top + this.Game.Level.Boundaries.Height - 50)
                    strafeY = this.Game.Level.Boundaries.Top + this.Game.Level.Boundaries.Height - 50;

                // Base horizontal throw of 500 to 1500, jittered by up to 100 and signed by ScaleX
                // so the particles fly the way the spitter faces.
                int strafeX = Utils.RandomInt(500, 1500);

                SpitParticle particle = new SpitParticle(this.Game, strafeY, Utils.RandomInt(-3000, -1000), Utils.RandomInt(strafeX - 100, strafeX + 100) * this.ScaleX, 500);
                particle.Position = new Vector2f(this.X, strafeY);
                // Sets the model 72 units above the spitter's Y, offset by the particle's GroundY.
                particle.Model.Y = this.Y - 72 - particle.GroundY;
                particle.SourceObject = this;
                particle.PuddleDamage = this.PuddleDamage;

                this.Game.Layer_OtherAbove.AddChild(particle, true, true);
                // Sends each particle to clients so they create matching copies.
                Spawning.SendSpawnNetworkOutgoingMessage(this.Game, ObjectSpawnType.Particle_Spit, particle);
            }
        }

        /// <summary>
        /// Melee hits are quadrupled, for example 1000 becomes 4000. Any other type marks the kill
        /// as non-melee.
        /// </summary>
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            if(DamageType.MELEE(damageType))
                amount *= 4U;
            else
                this.HitByNonMelee = true;

            return base.Damage(amount, damageType, sourceObject, hitObject);
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            this.Model.SetFrame(ANIM_DEATH);
            this.IgnoreEntityCollision = true;

            Audio.PlaySound(@"voice/zombie/Zombie_Death4.ogg", 3, -1, 1.0f, 0.7f);

            // In local multiplayer every player with SaveData gets the increment; otherwise only
            // the main player does. At 8 kills, melee unlock slot 10 is set and, with Steamworks
            // on, the achievement is stored.
            if(!this.HitByNonMelee)
            {
                if(this.Game.LocalMultiplayer)
                {
                    for(int i = 0; i < this.Game.Players.Count; i++)
                    {
                        // Players without SaveData are skipped entirely, including the stat
                        // increment.
                        if(this.Game.Players[i] == null || this.Game.Players[i].SaveData == null)
                            continue;

                        this.Game.Players[i].Stats.SpittersKilledWithMelee++;

                        if(this.Game.Players[i].Stats.SpittersKilledWithMelee >= 8)
                        {
                            this.Game.Players[i].SaveData.WeaponUnlocks_Melee[10] = true;
                            if(Game.SteamworksEnabled)
                            {
                                Steamworks.SteamUserStats.SetAchievement(@"LUMBER_JACK");
                                Steamworks.SteamUserStats.StoreStats();
                            }
                        }
                    }
                }
                else
                {
                    this.Game.Player.Stats.SpittersKilledWithMelee++;

                    if(this.Game.Player.Stats.SpittersKilledWithMelee >= 8)
                    {
                        this.Game.Player.SaveData.WeaponUnlocks_Melee[10] = true;
                        if(Game.SteamworksEnabled)
                        {
                            Steamworks.SteamUserStats.SetAchievement(@"LUMBER_JACK");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                }
            }

            base.OnDeath(sourceObject, damageType);
        }

        public override void HitWall()
        {
            base.HitWall();

            if(!this.Hiding && !this.Attacking && this.AI != null)
            {
                // Inside the level bounds, a wall hit clears the waypoints and starts a spit.
                // Outside the bounds, which this character may cross, it just picks a new
                // waypoint.
                if(Utils.PointInBounds((SFML.System.Vector2f)this.Position, this.Game.Level.Boundaries))
                {
                    ((SpitterAI)this.AI).RemoveWaypoints(false);
                    this.Spit();
                }
                else
                    ((SpitterAI)this.AI).SetRandomWayPoint();
            }
        }

        public override void HitEntity(CollisionEntity entity)
        {
            base.HitEntity(entity);

            // Bumping into another entity while free to act sends the AI to a new random waypoint.
            if(!this.Hiding && !this.Attacking && this.AI != null)
                ((SpitterAI)this.AI).SetRandomWayPoint();
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Field order must match UnpackUpdateSpawn: a uint, then the Min byte, then the Max
            // byte.
            buffer.Write(this.PuddleDamage);
            buffer.Write((byte)this.PuddleAmount.Min);
            buffer.Write((byte)this.PuddleAmount.Max);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            this.PuddleDamage = buffer.ReadUInt32();
            // C# evaluates arguments left to right, so the first byte read becomes Min, matching
            // the pack order.
            this.PuddleAmount = new MinMax(buffer.ReadByte(), buffer.ReadByte());
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Any event id other than NET_SPIT is left to the base handler.
            switch (eventID)
            {
                default:
                    return;

                case NET_SPIT:
                    this.Spit();
                    break;
            }
        }
    }
}
