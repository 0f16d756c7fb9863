/*
 * A floating character that ignores entity and level collision and level boundaries, runs a
 * RabbitAI with no target, and pays out coins as it is hit. Damage raises its top speed as health
 * falls and sheds coins from the Coins pool. Death switches the model to frame 2, and
 * AnimationUpdate then drops a hat pickup, unlocks hat 34 for the players and releases whatever
 * coins remain. Coins are shared by both paths, so coins shed on hits are not paid out again at
 * death.
 */
#define LEVELEDITOR
#define DEBUG

using System;
using SFML.System;
using SFML.Window;
using SFML.Graphics;
using System.Linq;
using SFML.Audio;

using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.AI;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;


namespace TALBETRA.Entities.Characters
{
    class Cupid : Character
    {
        /// <summary>
        /// Coins still to release. Damage lowers this count, and the death burst spends whatever is
        /// left.
        /// </summary>
        public int Coins = 150;
        public Cupid(Game game) : 
            base(game, Graphics.GetAnimatedSprite(game, @"character/cupid/cupid.xml", true))
        {
            SpawnType = ObjectSpawnType.Character_Cupid;

            Collision_Body = new RectangleShape(new Vector2f(70, 130)) { Origin = new Vector2f(40, 210) }; 
            Collision_Base = new RectangleShape(new Vector2f(50, 15)) { Origin = new Vector2f(25, 10) };

            IgnoreEntityCollision = true;
            IgnoreLevelCollision = true;
            IgnoreLevelBoundaries = true;
            IgnoreLevelBoundariesSide = true;

            Floating = true;

            // Frame 1 is the living pose; OnDeath moves to frame 2, the frame AnimationUpdate
            // watches.
            Model.GotoAndStop(1);

            RemoveOnDeath = false;
            RemoveOnDeathAnimationEnd = true;

            HealthMax = 150000;
            Health = HealthMax;

            SpeedMax = 300;
            Acc = 3000;
            Friction = 3000;
        }
        public override void SetDefaultAI()
        {
            // The cast works because SetAI has just set AI to this RabbitAI instance.
            SetAI(new RabbitAI(Game));
            (AI as RabbitAI).RndValue = 1;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // The null check covers the case where no AI has been set by the time the character is
            // added.
            if (AI != null)
                AI.Target = null;
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // Frame 14 of the death animation (frame 2) plays once per death: the body lies on it,
            // so the sound, bleed, hat drop, unlock and coin release happen a single time.
            if(Model.CurrentFrame == 2 && Model.Anim.CurrentFrame == 14)
            {
                Model.Anim.Stop();
                Audio.PlaySound("weapons/melee/sfx_melee_hit_1.ogg", 0, -1, 0.8f, 1.15f);
                Bleed(DamageType.HEAVY_IMPACT, Position, 1);
                // The hat spawns 65 pixels to the side given by ScaleX, and its horizontal
                // velocity range takes the sign of the facing.
                Particle.SpawnParticle(new Vector2f(X + (65 * ScaleX), Y - 34), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Hat, Y, new MinMax(0, 120), new MinMax(-1200, -400), ScaleX == 1 ? new MinMax(10, 400) : new MinMax(-400, -10), 500, false, false, 35);
                
                if (Game.LocalMultiplayer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        // The null-conditional skips empty player slots and players with no save
                        // data.
                        if (Game.Players[i]?.SaveData != null)
                            Game.Players[i].SaveData.HatUnlocks[34] = true;
                    }
                }
                else
                    Game.Player.SaveData.HatUnlocks[34] = true;

                if(Coins > 0)
                {
                    Particle.Explosion(new Vector2f(X, Y + 2), Coins, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, Y, new MinMax(-40, 40), new MinMax(-1200, -400), new MinMax(-300, 300));
                }
            }
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Top speed grows as health drops: at 75000 of 150000 health it is 300 + 600 × 0.5 =
            // 600, and at zero health it reaches 900.
            SpeedMax = 300f + (600f * ( 1f - ((float)Health / (float)HealthMax)));

            if (Coins > 0 && amount >= 0)
            {
                // One coin per 1000 damage, at least one, capped at the coins left: 2500 damage
                // gives floor(2.5) = 2, and 300 damage gives 0, raised to 1.
                int coins = Math.Min((int)Math.Max(Math.Floor((float)amount / 1000), 1), Coins);

                Particle.Explosion(new Vector2f(X, Y - 158), coins, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, Y, new MinMax(-40, 40), new MinMax(-1200, -400), new MinMax(-300, 300));

                Coins -= coins;
            }

            // Returns the Health value after the base class has applied the damage.
            return Health;
        }
        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);
            Model.GotoAndStop(2);
        }
    }
}
