/*
 * Implements a stationary dummy entity that takes damage, plays hit and death animations, and can
 * carry dynamite so that its death becomes an explosion. Its look is held in child nodes of the
 * animated model (head, body, two arms). Calls to UpdateNodes after each main-frame change reapply
 * those nodes from PartFrames and DynamiteStrapped. On death it either falls away from its killer
 * or runs Explode, which gibs each body part at most once. Spawn state is written and read in one
 * fixed field order, and dynamite is sent to peers as a network object event.
 */
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects
{
    class Dummy : PhysicalEntity
    {
        public TALBETRA.Entities.Objects.Base.BaseDummy Manager;

        /// <summary>
        /// A value of 1 means the part is intact and 2 means it has been gibbed. UpdateNodes and
        /// RemoveBodyPart index this array with the constants below.
        /// </summary>
        private int[] PartFrames = new int[] { 1, 1, 1 }; //0 - head, 1 - armfront, 2 - armback
        private const int HEAD = 0;
        private const int ARMFRONT = 1;
        private const int ARMBACK = 2;

        //animnames
        private const int ANIM_IDLE = 1;
        private const int ANIM_HIT1 = 2;
        private const int ANIM_HIT2 = 3;
        /// <summary>
        /// AnimationUpdate plays a hit sound on sub-frame 15 of either death animation. OnDeath
        /// picks between the two from the killer's side and the dummy's facing.
        /// </summary>
        private const int ANIM_DEATH_FORWARD = 4;
        private const int ANIM_DEATH_BACKWARD = 5;
        private const int ANIM_DEATH_EXPLODE = 6;

        //Network Events
        private const int NET_ADD_DYNAMITE = 11;

        /// <summary>
        /// Shown as frame 2 of the body node. OnDeath reads it to choose Explode instead of a fall.
        /// </summary>
        public bool DynamiteStrapped = false;

        public Dummy(Game game) : base(game, TALBETRA.Display.Graphics.GetAnimatedSprite(game, "character/dummy/dummy.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Object_Dummy;

            // Both origins sit near the bottom edge of their rectangle, so the position acts as
            // the feet. The body origin (40,140) on an 80x145 shape reaches 140 up and 5 down.
            Collision_Body = new RectangleShape(new Vector2f(80, 145));
            Collision_Body.Origin = new Vector2f(40, 140);

            Collision_Base = new RectangleShape(new Vector2f(50, 20));
            Collision_Base.Origin = new Vector2f(25, 15);

            IgnoreLevelCollision = true;
            IgnoreLevelBoundaries = true;
            IgnoreLevelBoundariesSide = true;

            // UpdateNodes has to follow each GotoAndStop so the child nodes of the new frame show
            // the current part and dynamite state.
            Model.GotoAndStop(ANIM_IDLE);
            UpdateNodes();

            HealthMax = 80000;
            Health = HealthMax;
            Team = 1;

            CanBePushed = false;
            Moveable = false;

            // At zero health it is not removed at once. Removal waits for the death animation to
            // end, so the fall or explosion plays out.
            RemoveOnDeath = false;
            RemoveOnDeathAnimationEnd = true;
        }

        public override void Init()
        {
            base.Init();

            // An instance already marked as synced is not announced a second time.
            if (!NetworkSynced)
                SyncOverNetwork();
        }

        #region Events

        public override void OnAdded()
        {
            base.OnAdded();

            // Kept in AISurvivors while it is in the world. OnDeath removes it earlier, so a dead
            // dummy drops out before it is removed.
            Game.AISurvivors.Add(this);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            Game.AISurvivors.Remove(this);
        }

        #endregion

        public override void AnimationUpdate(object sender, System.EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // Model.CurrentFrame selects the main animation, while Model.Anim.CurrentFrame is the
            // sub-frame inside it.
            if (Model.CurrentFrame == ANIM_DEATH_FORWARD || Model.CurrentFrame == ANIM_DEATH_BACKWARD)
            {
                if (Model.Anim.CurrentFrame == 15)
                    Audio.PlaySound("weapons/melee/sfx_melee_hit_2.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 0.7f);
            }
            else if ((Model.CurrentFrame == ANIM_HIT1 || Model.CurrentFrame == ANIM_HIT2) && Model.Anim.OnLastFrame())
            {
                // Hit reactions play once. On the last frame of either hit animation the dummy
                // returns to idle and reapplies its part frames.
                Model.GotoAndStop(ANIM_IDLE);
                UpdateNodes();
            }
        }

        #region Damage

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // The base result is ignored, and the Health left after base damage is returned.
            base.Damage(amount, damageType, sourceObject, hitObject);

            if (!IsDead())
            {
                // One of the two hit animations is picked at random while the dummy is alive.
                Model.GotoAndStop(Utils.RandomInt(0, 1) == 0 ? ANIM_HIT1 : ANIM_HIT2);
                UpdateNodes();
            }

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            Game.AISurvivors.Remove(this);
            IgnoreEntityCollision = true;

            // Example: a killer at a greater X than a dummy with ScaleX 1 gives
            // ANIM_DEATH_BACKWARD. A null or non-Entity source falls to the last branch, which
            // bases the choice on facing only.
            if (DynamiteStrapped)
                Explode(sourceObject);
            else if (sourceObject is Entity && ((Entity)sourceObject).X > X)
                Model.GotoAndStop(ScaleX == 1 ? ANIM_DEATH_BACKWARD : ANIM_DEATH_FORWARD);
            else
                Model.GotoAndStop(ScaleX == 1 ? ANIM_DEATH_FORWARD : ANIM_DEATH_BACKWARD);

            UpdateNodes();
        }

        public void Explode(object sourceObject)
        {
            // The explosion is credited to the source only when it is an Entity, otherwise to
            // null.
            var explosion = new Explosion(Game, sourceObject is Entity ? sourceObject as Entity : null, 25000, 600, false, 0.75f, 150);
            explosion.Position = Position;
            // The explosion is mirrored to match the dummy's facing, with the same magnitude as
            // its ScaleY.
            explosion.ScaleX = ScaleX > 0 ? explosion.ScaleY : -explosion.ScaleY;
            Game.Layer_Objects.AddChild(explosion);

            Audio.PlaySound("misc/SFX_tntExplode.ogg", 4, -1, 0.9f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), Utils.RandomInt(115, 135) / 100F);

            TALBETRA.Effects.Particles.Particle.Explosion(new Vector2f(X, Y - 70), 35, Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/dummy/gib.xml"),
                Y, new MinMax(-60, 60), new MinMax(-1000, -300), new MinMax(-500, 500), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid,
                true, 0f, -1, -1f, Utils.RandomInt(80, 100), 255, 0.75f);

            // Each part flies left or right at random. Parts gibbed earlier are skipped inside
            // RemoveBodyPart.
            RemoveBodyPart(HEAD, Utils.RandomInt(0, 1) == 0);
            RemoveBodyPart(ARMFRONT, Utils.RandomInt(0, 1) == 0);
            RemoveBodyPart(ARMBACK, Utils.RandomInt(0, 1) == 0);

            // This frame is set last. UpdateNodes returns early on it, so part frames are no
            // longer pushed to the nodes.
            Model.GotoAndStop(ANIM_DEATH_EXPLODE);
        }

        #endregion

        public void RemoveBodyPart(int bodypart, bool flyLeft)
        {
            // Indexes outside 0..2 are ignored, and a part already at frame 2 is never gibbed
            // twice.
            if (bodypart < 0 || bodypart > 2) return;
            if (PartFrames[bodypart] == 2) return; //Already gibbed

            var part = GetBodyPart(bodypart);
            if (part == null) return;

            // For an arm, the gib starts at (40,-9) in the arm's local space, and for the head at
            // its local origin. FullTransform turns that point into world space.
            var offset = bodypart == HEAD ? new Vector2f(0, 0) : new Vector2f(40, -9);
            Vector2f pos = part.FullTransform().TransformPoint(offset);

            // The gib is flipped when the dummy faces left, and the back arm takes the opposite
            // flip.
            var flip = ScaleX == -1;
            if (bodypart == ARMBACK)
                flip = !flip;
            // flyLeft sets the sign of the third range, -500..-150 or 150..500. In Mayhem and
            // BaseDefence an extra layer, Game.Layer_Other, is passed.
            var gib = Particle.SpawnParticle(pos, Game.Layer_Objects, Game, bodypart == HEAD ? ObjectSpawnType.Object_Dummy_Head : ObjectSpawnType.Object_Dummy_Arm, Position.Y,
                new MinMax(-40, 40), new MinMax(-1300, -400), flyLeft ? new MinMax(-500, -150) : new MinMax(150, 500), 500f, true, true, 1, false, false, ObjectSpawnType.Invalid,
                Game.Config.GibShadows, 0f, -1, -1f, 100f, 255, 1f, true, flip,
                Game.Level.Mode == TALBETRA.Levels.GameMode.Mayhem || Game.Level.Mode == TALBETRA.Levels.GameMode.BaseDefence ? Game.Layer_Other : null);

            TALBETRA.Effects.Particles.Particle.Explosion(new Vector2f(X, Y - 70), Utils.RandomInt(2, 6), Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/dummy/gib.xml"),
                Y, new MinMax(-60, 60), new MinMax(-1000, -300), new MinMax(-800, 800), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid,
                true, 0f, -1, -1f, Utils.RandomInt(80, 100), 255, 0.75f);

            // Recording frame 2 makes later calls return early, and later UpdateNodes calls keep
            // the node on its gibbed frame.
            PartFrames[bodypart] = 2;
            part.GotoAndStop(2);
        }

        public AnimatedSprite GetBodyPart(int index)
        {
            // Returns null when the current frame has no such node.
            switch (index)
            {
                case HEAD:
                    if (Model.Anim.NodeExists("head"))
                        return Model.Anim.GetNode("head");
                    break;
                case ARMFRONT:
                    if (Model.Anim.NodeExists("armfront"))
                        return Model.Anim.GetNode("armfront");
                    break;
                case ARMBACK:
                    if (Model.Anim.NodeExists("armback"))
                        return Model.Anim.GetNode("armback");
                    break;
            }

            return null;
        }

        public Vector2f GetBodyPartPos(int bodypart)
        {
            // GetBodyPart can return null, so the caller must make sure the part exists in the
            // current frame.
            var part = GetBodyPart(bodypart);
            var origin = -part.SpriteOrigin;

            return part.FullTransform().TransformPoint(origin);
        }

        private void UpdateNodes()
        {
            // Node frames are never set while the explode frame is shown.
            if (Model.CurrentFrame == ANIM_DEATH_EXPLODE)
                return;

            Model.Anim.GetNode("head").GotoAndStop(PartFrames[HEAD]);
            // Body frame 2 shows the dynamite.
            Model.Anim.GetNode("body").GotoAndStop(DynamiteStrapped ? 2 : 1);
            Model.Anim.GetNode("armfront").GotoAndStop(PartFrames[ARMFRONT]);
            Model.Anim.GetNode("armback").GotoAndStop(PartFrames[ARMBACK]);
        }

        public void AddDynamite(bool sfx = true, bool syncOverNetwork = true)
        {
            DynamiteStrapped = true;
            // Sets the body node directly and does not go through UpdateNodes.
            Model.Anim.GetNode("body").GotoAndStop(2);
            if (sfx) Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 0.75f);
            // Passing false when replaying a received event keeps it from being sent back out.
            if (syncOverNetwork) NetworkObjectEvent(NET_ADD_DYNAMITE);
        }

        #region Networking

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The field order here must match UnpackUpdateSpawn. Positions are cut down to short.
            buffer.Write((short)Manager.NetworkID);
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
            buffer.Write(ScaleX == -1);
            buffer.Write((int)Health);
            // The main frame is written only when health is zero, matching the conditional read on
            // the other side.
            if (Health == 0)
                buffer.Write((byte)((dynamic)Model).CurrentFrame);
            buffer.Write(DynamiteStrapped);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            int n_id = buffer.ReadInt16();
            // An id of 0 or less leaves Manager as it was.
            if (n_id > 0)
                if (Game.Level.NetworkUpdateList[n_id] is TALBETRA.Entities.Objects.Base.BaseDummy)
                    Manager = (TALBETRA.Entities.Objects.Base.BaseDummy)Game.Level.NetworkUpdateList[n_id];

            // Without a manager, the rest of the buffer is not read.
            if (Manager == null)
                return;

            Manager.Dummy = this;
            // The manager is subscribed to this dummy's Death event.
            Death += new System.EventHandler<DeathEventArgs>(Manager.Dummy_Death);

            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            ScaleX = buffer.ReadBoolean() ? -1 : 1;

            Health = (uint)buffer.ReadInt32();
            if (Health == 0)
            {
                // OnDeath picks its own death frame, which the next line then replaces with the
                // sender's frame.
                OnDeath();
                Model.GotoAndStop((byte)buffer.ReadByte());
            }
            DynamiteStrapped = buffer.ReadBoolean();
            // The body node is refreshed only when dynamite is present.
            if (DynamiteStrapped) UpdateNodes();
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // The dynamite event is replayed with sound but is not sent over the network again.
            if (eventID == NET_ADD_DYNAMITE)
                AddDynamite(true, false);
        }

        #endregion
    }
}
