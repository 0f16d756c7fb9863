/*
 * Makes a crate of random type that can be thrown by riding as a child of a Particle. While a
 * Particle carries it, the crate skips normal crate updates. Its built-in shadow node is hidden
 * and replaced by a separate Shadow placed on the particle's ground line. Once the crate has
 * another parent, that Shadow is removed and the built-in node shown again. Normal updates then
 * resume, and entity collision and level boundaries are switched back on.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using Game = TALBETRA.Game;

namespace TALBETRA.Entities.Objects
{
    class ThrowableCrate : Crate
    {
        private Shadow Shadow;
        private float GroundY = 0;
        private float ActualX = 0;

        public ThrowableCrate(Game Game) : base(Game)
        {
            // Weighted pool: type 6 appears five times. Outside Treasure mode three 5s are added,
            // so with 16 entries type 6 has a 5/16 chance.
            List<int> types = new List<int> { 6, 6, 6, 6, 6, 7, 8, 9, 10, 11, 12, 13, 14 };
            if (Game.Level.Mode != GameMode.Treasure)
            {
                types.Add(5);
                types.Add(5);
                types.Add(5);
            }
            Type = types[Utils.RandomInt(0, types.Count - 1)];

            if (Type >= 7 && Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas)
                Ribbon = Utils.RandomInt(1, 3);

            UpdateIcon();
            HealthMax = 1000;
            Health = HealthMax;

            // Collisions are turned back on in Update once the crate is no longer carried and not
            // dead.
            if (Game.Level.Mode != GameMode.Treasure)
            {
                IgnoreEntityCollision = true;
                IgnoreLevelBoundaries = true;
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();

            if (Parent is Particle)
            {
                Model.Anim.GetNode("shadow").Hide();
                AddShadow(Game.Layer_Other);
                // Starts tiny; Update grows the scale back toward 1 while in flight.
                SetScale(0.05f);
                UpdateIcon();
            }
            else
            {
                UpdateIcon();
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            RemoveShadow();
        }

        public override void Update(float dt)
        {
            UpdateShadow();
            if (ScaleX != 1)
                SetScale(Utils.LinearInterpolate(ScaleX, 1, 10 * dt, true, 0.05f, true));
            // While carried, the particle moves it, so crate physics are skipped.
            if (Parent is Particle) return;

            if (!IsDead() && IgnoreEntityCollision)
            {
                IgnoreEntityCollision = false;
                IgnoreLevelBoundaries = false;
            }

            base.Update(dt);
        }

        private void UpdateShadow()
        {
            if (Shadow == null) return;
            float dist = 0;

            if (Parent is Particle)
            {
                GroundY = (Parent as Particle).GroundY;
                // Shadow grows with height: 200 above ground gives dist 10, so a 165 by 40 shadow.
                dist = Math.Abs(GroundY - Parent.Y) * 0.05f;
                ActualX = Parent.X;
            }
            else
            {
                // No longer carried, so swap back to the sprite's own shadow node.
                RemoveShadow();
                Model.Anim.GetNode("shadow").Show();
                return;
            }

            Shadow.Update(new Vector2f(ActualX, GroundY), 155 + dist, 30 + dist);
        }

        public void AddShadow(DisplayObject layer)
        {
            Shadow = new Shadow();
            Shadow.Alpha = 51;
            layer.AddChild(Shadow);
        }

        public void RemoveShadow()
        {
            if (Shadow == null) return;
            Shadow.Parent?.RemoveChild(Shadow);
            Shadow = null;
        }
    }
}
