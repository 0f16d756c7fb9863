/*
 * Implements a skeleton enemy on top of Zombie. The constructor picks a random bone tint, skull
 * and walk speed, and sets fixed body-part health. StartRising puts the model on the ANIM_RISE
 * frame; with a delay it also hides the skeleton and pauses until Update counts RiseDelay down to
 * zero. While that frame plays, AnimationUpdate throws dirt and Damage ignores every hit.
 * GibBodyPart breaks the head, arms or hips into tinted bone particles. PackUpdateSpawn and
 * UnpackUpdateSpawn carry RiseDelay after the base spawn data, and network event 30 replays a rise
 * on other peers.
 */
using System;
using System.Linq;
using Lidgren.Network;
using TALBETRA.Display;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Characters
{
    class Skeleton : Zombie
    {
        /// <summary>
        /// Model frame that holds the rise animation; Damage, AnimationUpdate and StartRising all
        /// compare Model.CurrentFrame against it.
        /// </summary>
        protected const int ANIM_RISE = 22;
        /// <summary>
        /// Tint picked by SetBoneColour, applied as the sprite's base colour in UpdateBodyParts and
        /// to every bone particle GibBodyPart spawns.
        /// </summary>
        private Color BoneColour = Color.White;
        /// <summary>
        /// Time left before a delayed rise starts; Update reduces it by dt and zero means no rise
        /// is pending.
        /// </summary>
        private float RiseDelay = 0;
        /// <summary>
        /// Index 0 is the lower bone and index 1 the upper; GibBodyPart uses index 1 alone in the
        /// upper-arm case and both in the scattered case.
        /// </summary>
        private string[] ArmBones = new string[] {
            "character/skeleton/armBoneLower.xml",
            "character/skeleton/armBoneUpper.xml"
        };
        /// <summary>
        /// Indexed by leg bone within the front leg; the hips gib uses index 0 alone when the leg
        /// stays joined to its foot.
        /// </summary>
        private string[] LegFrontBones = new string[] {
            "character/skeleton/legBoneFrontUpper.xml",
            "character/skeleton/legBoneFrontLower.xml"
        };
        private string[] LegBackBones = new string[] {
            "character/skeleton/legBoneBackUpper.xml",
            "character/skeleton/legBoneBackLower.xml"
        };
        /// <summary>
        /// One of these is picked at random for the foot end of a leg that gibs in one piece.
        /// </summary>
        private string[] LegWithFootBones = new string[] {
            "character/skeleton/legAndFoot1.xml",
            "character/skeleton/legAndFoot2.xml"
        };
        private string[] FeetBones = new string[] {
            "character/skeleton/foot1.xml",
            "character/skeleton/foot2.xml"
        };
        /// <summary>
        /// When true, an arm gib always spawns the whole-arm particle and skips the random split
        /// into bones.
        /// </summary>
        protected bool GibArmsFullOnly = false;
        /// <summary>
        /// Holds the randomised SpeedMax, captured once the entity has been added.
        /// </summary>
        private float SpeedMaxDefault = 0;

        public Skeleton(Game Game) : base(Game, Graphics.GetAnimatedSprite(Game, "character/skeleton/skeleton.xml"))
        {
            SpawnType = ObjectSpawnType.Character_Skeleton;

            /* init basic stuff */
            Common = false;
            HandFront = -1;
            HandBack = -1;
            Armour = -1;
            LegColor = Color.White;
            // BodyParts values also pick the gib particle frame (value + 1) in GibBodyPart, so
            // these set which frame the arm pieces show.
            BodyParts[3] = 2;
            BodyParts[4] = 2;
            // A non-zero head index keeps the head visible; zero makes UpdateBodyParts hide it.
            // The head gib frame is this value + 1.
            BodyParts[0] = Utils.RandomInt(1, 6);
            // Used as the frame for the eyes node, both on the live head and on the severed head
            // particle.
            Mouth = Utils.RandomInt(1, 10);
            SetBoneColour();
            // Indexed like BodyParts; index 1 has no label here and no gib case in GibBodyPart.
            BodyParts_Health = new uint[] {
                12500, // head
                12000,
                8000,  // hips
                5200,  // L arm
                5200   // R arm
            };
            CanBleed = false;
            ProjRicochet = false;
            DieOnDecapitation = false;
            CanExplodeHead = false;
            HasVoice = false;

            // walk
            SpeedMax = (float)Utils.RandomInt(1500, 2500) / 10f;
            Acc = SpeedMax * 8f;
            Friction = Acc * 3f;

            /* start on the first frame */
            Model.GotoAndStop(1);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // Read after base.OnAdded so the value recorded is whatever SpeedMax is once the base
            // has run.
            SpeedMaxDefault = SpeedMax;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // rising from the grave
            if (RiseDelay != 0)
            {
                // Only a positive delay from StartRising reaches here; with no delay the animation
                // already plays and this block is skipped.
                RiseDelay -= dt;
                if (RiseDelay <= 0)
                {
                    // Clamped to zero so the countdown stops and this reveal runs only once.
                    RiseDelay = 0;
                    Visible = true;
                    IgnoreEntityCollision = false;
                    // Resumes the animation that StartRising stopped, so the rise begins from
                    // where it was paused.
                    Model.Anim.Play();
                }
            }
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            // Base update runs first so the frame values read below match the current step.
            base.AnimationUpdate(sender, e);

            // dirt kicked up while rising
            if (Model.CurrentFrame == ANIM_RISE && (Model.Anim.CurrentFrame >= 2 && Model.Anim.CurrentFrame <= 8 || Model.Anim.CurrentFrame >= 18 && Model.Anim.CurrentFrame <= 24 || Model.Anim.CurrentFrame >= 64 && Model.Anim.CurrentFrame <= 84))
            {
                // Frames 2 to 8 throw dirt 8 units behind the facing side, frames 18 to 24 throw
                // it 21 units ahead (both scaled by ScaleX so they flip with facing), and frames
                // 64 to 84 scatter it within 6 units unscaled.
                Vector2f pos = Position;
                if (Model.Anim.CurrentFrame <= 8)
                    pos.X -= 8f * ScaleX;
                else if (Model.Anim.CurrentFrame <= 24)
                    pos.X += 21f * ScaleX;
                else
                    pos.X += Utils.RandomInt(-6, 6);

                // The late window uses wider spreads, for example horizontal speed -350 to 350
                // against -200 to 200 earlier, so the final burst looks bigger.
                MinMax ss = Model.Anim.CurrentFrame >= 64 ? new MinMax(-40, 40) : new MinMax(-25, 25);
                MinMax s = Model.Anim.CurrentFrame >= 64 ? new MinMax(-800, -350) : new MinMax(-700, -300);
                Particle.SpawnParticle(pos, Game.Layer_Objects, Game, Game.GetLevelDirt(), Y, ss, s, Model.Anim.CurrentFrame >= 64 ? new MinMax(-350, 350) : new MinMax(-200, 200), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0, 255, 100, 255, 1.0f, true, false, null, null, false, new Vector2f(), 0f);
            }
        }

        public override void UpdateBodyParts()
        {
            base.UpdateBodyParts();

            // The head node may be absent, so every head change is guarded by this check.
            AnimatedSprite head = Model.Anim.GetNode("head");
            if (head != null)
            {
                if (BodyParts[0] == 0)
                    head.Hide();
                else
                {
                    dynamic eyes = head.GetNode("eyes");
                    if (eyes != null)
                        eyes.GotoAndStop(Mouth);
                }

                if (head.GetNode("hat") != null)
                {
                    head.GetNode("hat").IgnoreTinting = true;
                    // Both accessories are excluded from tinting before SetBaseColor below, so
                    // they keep their own colours while the bones take BoneColour.
                    head.GetNode("facewear").IgnoreTinting = true;
                }
            }

            // Applied on every body-part update, so the tint survives any part changes the base
            // makes.
            Model.Anim.SetBaseColor(BoneColour);
        }

        protected override object GibBodyPart(int bodypart, Vector2f OriginPosition, bool passParticleInfo = false, int forceX = 0, int forceY = 0, int groundY = 0, bool explode = false, int rnd = -1, int rnd_slices = -1, int rnd_bones = -1, int rnd_pelvis = -1, int rnd_spine = -1)
        {
            // gib bodyparts given
            AnimatedSprite bpart = GetBodyPart(bodypart);
            // The emitter starts at the part's local origin and is moved into world space by the
            // part's full transform; with no sprite for the part it falls back to the entity
            // position.
            Vector2f emitterLocation = new Vector2f();
            if (bpart != null)
                emitterLocation = bpart.FullTransform().TransformPoint(emitterLocation);
            else
                emitterLocation = Position;

            switch (bodypart)
            {
                // head
                case 0:
                    {
                        // With passParticleInfo the caller's ground height and forces are used
                        // exactly; otherwise speeds are random, and the piece flies away from
                        // OriginPosition, for example leftward (-800 to -200) when the origin is
                        // to the right of the skeleton.
                        Particle particle = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData("character/skeleton/head.xml"),
                            passParticleInfo ? groundY : Position.Y,
                            passParticleInfo ? new MinMax(0) : new MinMax(-40, 40),
                            passParticleInfo ? new MinMax(forceY) : new MinMax(-1500, -500),
                            passParticleInfo ? new MinMax(forceX) : (OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800)),
                            500f, true, true, BodyParts[0] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, Utils.RandomInt(-15, 15), -1, -1,
                            100, 255, 1f, true, ScaleX == -1);

                        // body part selection
                        particle.Model.GetNode("eyes").GotoAndStop(Mouth);
                        particle.Model.GetNode("eyes").SetColor(BoneColour, true, true);
                        // The hat is always hidden on the severed head, while facewear depends on
                        // DropFacewearOnDeath.
                        particle.Model.GetNode("hat").Hide();

                        // if dropping facewear, hide it.
                        if (DropFacewearOnDeath)
                            particle.Model.GetNode("facewear").Hide();
                        else
                            particle.Model.GetNode("facewear").GotoAndStop(CurrentFacewear);

                        return particle;
                    }

                // left + right arms
                case 3:
                case 4:
                    // With the flag off, this gives a 50% whole arm, a 25% upper bone plus forearm
                    // with hand, and a 25% spread of two arm bones and eight hand bones.
                    if (GibArmsFullOnly || Utils.RandomInt(0, 1) == 1)
                    {
                        // full arm
                        Particle particle = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, bodypart == 3 ? Graphics.GetAnimatedSpriteData("character/skeleton/armfront.xml") : Graphics.GetAnimatedSpriteData("character/skeleton/armback.xml"), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                        particle.Model.SetColor(BoneColour, true, true);
                    }
                    else if (Utils.RandomInt(0, 1) == 1)
                    {
                        // upper arm bone
                        Particle upper = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData(ArmBones[1]), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                        upper.Model.SetColor(BoneColour, true, true);

                        // lower arm + hand
                        Particle lower = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData("character/skeleton/forearmWithHand.xml"), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                        lower.Model.SetColor(BoneColour, true, true);
                    }
                    else
                    {
                        int i;

                        // full arm bones
                        for (i = 0; i < 2; i++)
                        {
                            Particle particle = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData(ArmBones[i]), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                            particle.Model.SetColor(BoneColour, true, true);
                        }

                        // full hand bones
                        for (i = 0; i < 8; i++)
                        {
                            Particle particle = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData("character/skeleton/handBones.xml"), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                            particle.Model.SetColor(BoneColour, true, true);
                        }
                    }
                    // Returns an empty array when not passing particle info and null when passing
                    // it.
                    return !passParticleInfo ? new int[] { } : null; // because i need an arm to keep getting values.

                // hips (no head)
                case 2:
                    {
                        // j 0 is the front leg and j 1 the back leg. Each leg splits, with even
                        // odds, into two bones plus a random foot or into an upper bone plus a
                        // leg-with-foot piece, so a hips gib spawns between four and six
                        // particles.
                        for (int j = 0; j < 2; j++)
                        {
                            if (Utils.RandomInt(0, 1) == 1)
                            {
                                // split up legs
                                for (int i = 0; i < 2; i++)
                                {
                                    // leg bone
                                    Particle particle = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData(j == 0 ? LegFrontBones[i] : LegBackBones[i]), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                                    particle.Model.SetColor(BoneColour, true, true);
                                }

                                // foot
                                Particle foot = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData(FeetBones[Utils.RandomInt(0, 1)]), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                                foot.Model.SetColor(BoneColour, true, true);
                            }
                            else
                            {
                                // stuck legs + feet

                                // leg bone
                                Particle particle = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData(j == 0 ? LegFrontBones[0] : LegBackBones[0]), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                                particle.Model.SetColor(BoneColour, true, true);

                                // feet
                                Particle foot = Particle.SpawnParticle(emitterLocation, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData(LegWithFootBones[Utils.RandomInt(0, 1)]), Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), OriginPosition.X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, BodyParts[bodypart] + 1, false, false, ObjectSpawnType.Invalid, this.Game.Config.GibShadows, 0f, -1, -1, 100, 255, 1f, true, ScaleX == -1);
                                foot.Model.SetColor(BoneColour, true, true);
                            }
                        }

                        break;
                    }
            }

            // The hips case and any index without a case end here; index 1 spawns nothing.
            return null;
        }

        public override uint DamageBodyPart(int part, uint amount, object sourceObject, bool callOnLostBodyPart = true, uint damageType = 0, bool dieOnNoLimbs = true)
        {
            // Doubled before the base applies it, so burning skeletons lose part health twice as
            // fast.
            if (OnFire)
                amount *= 2;

            return base.DamageBodyPart(part, amount, sourceObject, callOnLostBodyPart, damageType, dieOnNoLimbs);
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // While on the rise frame every hit is ignored and current health is returned
            // unchanged, with no sound.
            if (Model.CurrentFrame == ANIM_RISE)
                return Health; // we're rising from the grave. this is an invalid state to die in.
            else
            {
                // play hit sound
                if (!DamageType.CONSTANT(damageType))
                    Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, 0.45f, Utils.RandomInt(85, 115) / 100f);

                // min 1 hp
                if (amount >= Health && (BodyParts[0] != 0 || BodyParts[3] != 0 || BodyParts[4] != 0 || BodyParts[2] != 0))
                    return Health;
                else
                    return base.Damage(amount, damageType, sourceObject, hitObject);
            }
        }

        /// <summary>
        /// With -1, it picks a random index from 0 to 11. The index is stored in HairColour so
        /// UnpackUpdateSpawn can rebuild the same tint from it after the base unpack.
        /// </summary>
        private void SetBoneColour(int colour = -1)
        {
            Color[] colours = new Color[] {
                Color.White, // white
                new Color(245,245,245), // white smoke
                new Color(235,235,235), // gainsboro
                new Color(220,220,220), // light gray
                new Color(255,242,204), // buff
                new Color(251,254,231), // beige
                new Color(240,243,255), // ghost white
                new Color(249,238,221), // antique white
                new Color(241,231,228), // seashell
                new Color(255,251,236), // off white
                new Color(190,179,164), // khaki
                new Color(225,220,213) // coral crayola
            };

            if (colour == -1)
                colour = Utils.RandomInt(0, colours.Length - 1);

            BoneColour = colours[colour];
            HairColour = colour;
        }

        public void StartRising(float delay = 0, bool syncOverNetwork = true)
        {
            // Movement and target-facing are switched off for the rise; the shown code does not
            // restore them.
            CanMove = false;

            if (AI != null)
                AI.FaceTarget = false;

            // goto rising frame
            Model.GotoAndStop(ANIM_RISE);

            // if we have delay, pause the anim
            if (delay != 0)
            {
                // The delayed rise stays hidden and passes through other entities until Update's
                // countdown reaches zero and undoes all three changes.
                RiseDelay = delay;
                Visible = false;
                IgnoreEntityCollision = true;
                Model.Anim.Stop();
            }

            // network sync
            if (syncOverNetwork)
                NetworkObjectEvent(30, RiseDelay);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Written after the base data, in the same order UnpackUpdateSpawn reads it back.
            buffer.Write(RiseDelay);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Reapplies the tint from the index the base unpack restored, so remote copies match
            // the host's bone colour.
            if (HairColour != -1)
                SetBoneColour(HairColour);

            // rising from grave
            RiseDelay = buffer.ReadFloat();
            // Only a pending positive delay restarts the hidden rise on the receiver.
            if (RiseDelay > 0)
                StartRising(RiseDelay, false);
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case 30:
                    // Sync is off here so that replaying the rise does not broadcast event 30
                    // again.
                    StartRising(args.ReadFloat(), false);
                    break;

                case 1:
                    // If this copy is already dead, it zeroes the head and hips parts and their
                    // health. Damage's guard then no longer counts them.
                    if (IsDead())
                    {
                        BodyParts[0] = 0;
                        BodyParts_Health[0] = 0;
                        BodyParts[2] = 0;
                        BodyParts_Health[2] = 0;
                    }
                    break;
            }
        }
    }
}
