/*
 * A timed acid puddle that damages whatever overlaps its collision polygon, in ticks of 0.1
 * seconds. The constructor picks one of three sprite frames with a matching polygon and tints the
 * puddle bluish when it is friendly. Each update counts down the puddle's life, then fades its
 * alpha until it removes itself from its parent. While it exists, a friendly puddle hurts
 * damageable physical entities in the level's collision list. Otherwise it hurts player
 * characters, and AI survivors in base defence mode.
 */
using System;
using SFML;
using SFML.Audio;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Effects
{
    class AcidPuddle : Entity
    {
        /// <summary>
        /// Passed on to every Damage call as the source, together with the puddle itself.
        /// </summary>
        public Entity SourceObject;
        private ConvexShape CollisionShape;
        /// <summary>
        /// Damage dealt per 0.1 s tick, multiplied by the number of ticks elapsed.
        /// </summary>
        public uint Damage = 0;
        private float DamageTimer = 0;
        /// <summary>
        /// Seconds before fading begins.
        /// </summary>
        private float LifeTimer = 8;
        private bool Fading = false;
        /// <summary>
        /// Kept as a float so that small per-frame decrements add up; it is cast to byte only when
        /// the colour is set. With the defaults, 200 at 80 per second fades out in 2.5 s.
        /// </summary>
        public float Alpha = 200;
        public byte FadeSpeed = 80;
        public bool Friendly = false;
        /// <summary>
        /// Red and green channel value; blue stays 255, so 200 gives friendly puddles a bluish
        /// tint.
        /// </summary>
        private byte Colour = 255;

        public AcidPuddle(Game Game, int type = 1, bool flip = false, bool friendly = false) : base(Game, Graphics.GetAnimatedSprite(Game, "effect/spitDecal.xml", true))
        {
            SetShape(type, flip);

            Friendly = friendly;
            if (Friendly) Colour = 200;

            Model.SetColor(new Color(Colour, Colour, 255, (byte)Alpha));
        }

        /// <summary>
        /// Shows frame i and builds its polygon in local coordinates; a value other than 1 to 3
        /// leaves a polygon with no points.
        /// </summary>
        public void SetShape(int i, bool flip = false)
        {
            Model.GotoAndStop(i);

            ScaleX = flip ? -1 : 1;

            CollisionShape = new ConvexShape();
            switch (i)
            {
                case 1:
                    CollisionShape.SetPointCount(6);
                    CollisionShape.SetPoint(0, new Vector2f(-65.3f, 35.3f));
                    CollisionShape.SetPoint(1, new Vector2f(-70.8f, 14.5f));
                    CollisionShape.SetPoint(2, new Vector2f(-16.8f, -40.8f));
                    CollisionShape.SetPoint(3, new Vector2f(66f, -36f));
                    CollisionShape.SetPoint(4, new Vector2f(74.4f, 6f));
                    CollisionShape.SetPoint(5, new Vector2f(28.8f, 38.4f));
                    break;
                case 2:
                    CollisionShape.SetPointCount(7);
                    CollisionShape.SetPoint(0, new Vector2f(-54.6f, 11.4f));
                    CollisionShape.SetPoint(1, new Vector2f(-24.6f, -14.88f));
                    CollisionShape.SetPoint(2, new Vector2f(-9.4f, -24f));
                    CollisionShape.SetPoint(3, new Vector2f(28.2f, -24.2f));
                    CollisionShape.SetPoint(4, new Vector2f(53.4f, -16f));
                    CollisionShape.SetPoint(5, new Vector2f(55.4f, 7.6f));
                    CollisionShape.SetPoint(6, new Vector2f(13.2f, 25.6f));
                    break;
                case 3:
                    CollisionShape.SetPointCount(10);
                    CollisionShape.SetPoint(0, new Vector2f(-53.3f, 10.3f));
                    CollisionShape.SetPoint(1, new Vector2f(-45.8f, 1.2f));
                    CollisionShape.SetPoint(2, new Vector2f(-17.6f, -2.4f));
                    CollisionShape.SetPoint(3, new Vector2f(-13.8f, -14.6f));
                    CollisionShape.SetPoint(4, new Vector2f(17f, -23f));
                    CollisionShape.SetPoint(5, new Vector2f(48.5f, -15.5f));
                    CollisionShape.SetPoint(6, new Vector2f(53f, -2.8f));
                    CollisionShape.SetPoint(7, new Vector2f(32.5f, 17.5f));
                    CollisionShape.SetPoint(8, new Vector2f(-2.8f, 23f));
                    CollisionShape.SetPoint(9, new Vector2f(-32.8f, 17.8f));
                    break;
            }

        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Because the fading check below is a separate if, alpha starts dropping in the same
            // frame the timer runs out.
            if (!Fading)
            {
                LifeTimer -= dt;
                if (LifeTimer <= 0)
                {
                    LifeTimer = 0;
                    Fading = true;
                }
            }
            if (Fading)
            {
                Alpha -= FadeSpeed * dt;
                if (Alpha <= 0)
                {
                    // Returning here means the puddle deals no damage in its final frame.
                    Parent.RemoveChild(this);
                    return;
                }
                Model.SetColor(new Color(Colour, Colour, 255, (byte)Alpha));
            }

            DamageTimer += dt;
            if (DamageTimer >= 0.1f)
            {
                // Pays out every whole tick that has accumulated and keeps the remainder. Example:
                // a timer of 0.25 gives a Multiplier of 2, leaves 0.05, and deals 2 × Damage.
                int Multiplier = (int)Math.Floor(DamageTimer / 0.1f);
                DamageTimer -= 0.1f * Multiplier;

                if (Friendly)
                {
                    for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                    {
                        // Typed as dynamic, so members such as Floating and Collision_Base are
                        // resolved at runtime.
                        dynamic o = Game.Level.CollisionList[i];
                        // Skips anything that is not a live, non-floating, damageable
                        // PhysicalEntity, anything that is Rupert, and any BaseObject.
                        if (!(o is PhysicalEntity && !(o is Rupert) && !o.IsDead() && !o.Floating && o.CanTakeDamage) || o is Entities.Objects.Base.BaseObject) continue;
                        if (o.Collision_Base == null) continue;

                        if (!Collision.IsPolygonsIntersecting(CollisionShape, o.Collision_Base, Position, o.Position)) continue;
                        o.Damage(Damage * (uint)Multiplier, DamageType.ACID, SourceObject, this);
                    }
                    // Friendly puddles stop here and never test players or survivors.
                    return;
                }

                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // The null-conditional check skips both an empty player slot and a player with
                    // no character.
                    if ((Game.Players[i]?.Character == null) || (!Game.Players[i].Character.CanTakeDamage) || (Game.Players[i].Character.IsDead())) continue;
                    if (Game.Players[i].Character.Collision_Base == null) continue;

                    if (!Collision.IsPolygonsIntersecting(CollisionShape, Game.Players[i].Character.Collision_Base, Position, Game.Players[i].Character.Position)) continue;
                    Game.Players[i].Character.Damage(Damage * (uint)Multiplier, DamageType.ACID, SourceObject, this);
                }

                // AI survivors can be hurt only in base defence mode.
                if (Game.Level.Mode == GameMode.BaseDefence)
                {
                    for (int i = 0; i < Game.AISurvivors.Count; i++)
                    {
                        // Casting to object allows a runtime type check that skips entries that
                        // are not Characters.
                        if (!((object)Game.AISurvivors[i] is Character) || (!Game.AISurvivors[i].CanTakeDamage) || Game.AISurvivors[i].IsDead()) continue;
                        if (Game.AISurvivors[i].Collision_Base == null) continue;

                        if (!Collision.IsPolygonsIntersecting(CollisionShape, Game.AISurvivors[i].Collision_Base, Position, Game.AISurvivors[i].Position)) continue;
                        Game.AISurvivors[i].Damage(Damage * (uint)Multiplier, DamageType.ACID, SourceObject, this);
                    }
                }
            }
        }
    }
}
