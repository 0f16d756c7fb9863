/*
 * A ramp object for surfing levels. Setup builds its look from randomly arranged barrels, crates
 * and ramp sprites and defines a four-corner collision body. OnAdded registers two thin platform
 * rectangles with the level. Each Update attaches any surfing Rupert that touches the body, tilts
 * it toward Angle and slides it along the slope. Setup has to run before OnAdded, because OnAdded
 * reads LargeRamp. Over the network, the spawn packet carries LargeRamp and the position, and
 * unpacking replays Setup before SetPosition.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects
{
    class Ramp : CollisionEntity
    {
        /// <summary>
        /// Selects the large layout in Setup and the lower platform in OnAdded, and is sent in
        /// spawn packets.
        /// </summary>
        public bool LargeRamp = false;
        /// <summary>
        /// Slope in degrees that riders rotate toward; Update also feeds it to cos and sin, giving
        /// cos(30°)≈0.866 and sin(-30°)=-0.5.
        /// </summary>
        private float Angle = -30;
        /// <summary>
        /// Only the large non-snow layout changes it, to -111; snow ramps keep -74.
        /// </summary>
        public float CenterYOffset = -74;

        public Ramp(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Object_Ramp;
        }

        public void Setup(bool largeRamp)
        {
            LargeRamp = largeRamp;
            int r = 0;
            // Snow levels use one ramp sprite; the large snow ramp shows a frame picked through
            // Utils.RandomInt(1, 2).
            if (Game.CurrentLevel == Game.LEVEL.SNOW_SURF)
            {
                if (largeRamp)
                {
                    var model = Graphics.GetAnimatedSprite(Game, "object/surfing/rampSnowLarge.xml");
                    model.GotoAndStop(Utils.RandomInt(1, 2));
                    AddChild(model, true, true);
                }
                else
                {
                    var model = Graphics.GetAnimatedSprite(Game, "object/surfing/rampSnow.xml");
                    AddChild(model, true, true);
                }
            }
            else if (LargeRamp)
            {
                CenterYOffset = -111;

                var model = Graphics.GetAnimatedSprite(Game, "object/surfing/barrelSide.xml");
                model.Position = new Vector2f(52, 74);
                AddChild(model, true, true);

                var model3 = Graphics.GetAnimatedSprite(Game, "object/surfing/barrelSide.xml");
                model3.Position = new Vector2f(-5, 146);
                AddChild(model3, true, true);

                var model4 = Graphics.GetAnimatedSprite(Game, "object/surfing/barrelSide.xml");
                model4.Position = new Vector2f(-48, 199);
                AddChild(model4, true, true);

                var model6 = Graphics.GetAnimatedSprite(Game, "object/surfing/barrelSide.xml");
                model6.Position = new Vector2f(-106, 286);
                AddChild(model6, true, true);

                var crate = new SimpleCrate(Game);
                crate.Position = new Vector2f(100, 62);
                AddChild(crate, true, true);

                var crate2 = new SimpleCrate(Game);
                crate2.Position = new Vector2f(46, 135);
                AddChild(crate2, true, true);

                var crate3 = new SimpleCrate(Game);
                crate3.Position = new Vector2f(0, 202);
                AddChild(crate3, true, true);

                var model2 = Graphics.GetAnimatedSprite(Game, "object/surfing/ramp.xml");
                AddChild(model2, true, true);

                var model5 = Graphics.GetAnimatedSprite(Game, "object/surfing/ramp.xml");
                model5.Position = new Vector2f(-100, 140);
                AddChild(model5, true, true);
            }
            else
            {
                // r picks the small layout: 0 gives two barrels plus a hittable crate at (100,62),
                // 1 gives two stacked unhittable crates, and 2 gives those crates plus a hittable
                // crate at (115,70).
                r = Utils.RandomInt(0, 2);
                if (r == 0)
                {
                    var model = Graphics.GetAnimatedSprite(Game, "object/surfing/barrelSide.xml");
                    model.Position = new Vector2f(53, 74);
                    AddChild(model, true, true);

                    var model3 = Graphics.GetAnimatedSprite(Game, "object/surfing/barrelSide.xml");
                    model3.Position = new Vector2f(-5, 146);
                    AddChild(model3, true, true);
                }
                else if (r == 1 || r == 2)
                {
                    var Crate = new SimpleCrate(Game);
                    Crate.CanBeHit = false;
                    Crate.Position = new Vector2f(53, 39);                  
                    AddChild(Crate, true, true);

                    var Crate2 = new SimpleCrate(Game);
                    Crate2.CanBeHit = false;
                    Crate2.Position = new Vector2f(16, 92);
                    AddChild(Crate2, true, true);
                }

                if (r == 0 || r == 2)
                {
                    var Crate = new SimpleCrate(Game);
                    Crate.Position = r == 0 ? new Vector2f(100, 62) : new Vector2f(115, 70);
                    AddChild(Crate, true, true);
                }
               
                var model2 = Graphics.GetAnimatedSprite(Game, "object/surfing/ramp.xml");
                AddChild(model2, true, true);
                
            }

            // Local quadrilateral that IsCollidingWithBody tests in Update, running from the top
            // corner (104,-58) down to (-106,137), or to (-216,283) for a large ramp.
            Collision_Body = new ConvexShape(4);
            Collision_Body.SetPoint(0, new Vector2f(-14, 1));
            if (LargeRamp)
            {
                Collision_Body.SetPoint(1, new Vector2f(-216, 283));
                Collision_Body.SetPoint(2, new Vector2f(-96, 220));
            }
            else
            {
                Collision_Body.SetPoint(1, new Vector2f(-106, 137));
                Collision_Body.SetPoint(2, new Vector2f(4, 80));
            }            
            Collision_Body.SetPoint(3, new Vector2f(104, -58));
        }

        public override void OnAdded()
        {
            base.OnAdded();

            var X = (int)this.X;
            var Y = (int)this.Y;
            // Top platform in world coordinates, 154 wide (X-14 to X+140) and 6 tall; the int
            // casts truncate the ramp's position.
            Game.Level.AddConvexShape(new int[]{
                        X - 14, Y,
                        X + 140, Y,
                        X + 140, Y + 6,
                        X - 14, Y + 6
                    });
            // Foot platform, 164 wide: X-212 to X-48 at Y+282 for large ramps, X-104 to X+60 at
            // Y+138 otherwise.
            if (LargeRamp)
                Game.Level.AddConvexShape(new int[]{
                        X - 212, Y + 282,
                        X - 48, Y + 282,
                        X - 48, Y + 288,
                        X - 212, Y + 288
                    });
            else
                Game.Level.AddConvexShape(new int[]{
                        X - 104, Y + 138,
                        X + 60, Y + 138,
                        X + 60, Y + 144,
                        X - 104, Y + 144
                    });
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            for (int j = 0; j < Game.Players.Count; j++)
            {
                // Only surfing Rupert characters are affected; the null-conditional skips empty
                // player slots.
                if (Game.Players[j]?.Character is Rupert && (Game.Players[j].Character as Rupert).Surfing)
                {
                    // Whether this ramp held the rider before this frame's test, which decides
                    // release and boost below.
                    bool was = (Game.Players[j].Character as Rupert).OnRamp == this;

                    // Attaches a rider who is not jumping, is lower than the ramp origin (SFML y
                    // grows downward) and overlaps the body; otherwise it clears OnRamp only if
                    // this ramp held it, so another ramp's hold stays intact.
                    if (!(Game.Players[j].Character as Rupert).Jumping && Game.Players[j].Character.Y > Y && IsCollidingWithBody(Game.Players[j].Character, true))
                        (Game.Players[j].Character as Rupert).OnRamp = this;
                    else if (was)
                       (Game.Players[j].Character as Rupert).OnRamp = null;

                    if ((Game.Players[j].Character as Rupert).OnRamp != this)
                    {
                        // A rider that leaves without jumping gets RampSurfBoost(-1000, 1.5f);
                        // leaving by a jump gives no boost.
                        if (was && !(Game.Players[j].Character as Rupert).Jumping)
                            (Game.Players[j].Character as Rupert).RampSurfBoost(-1000,1.5f);
                        continue;
                    }

                    // Turns toward Angle at a rate of MoveSpeedTarget/10 on a SurfLevel, or 80 on
                    // other levels, multiplied by dt.
                    Game.Players[j].Character.Model.Rotation =
                        Utils.RotateTowards(Game.Players[j].Character.Model.Rotation, Angle, (Game.Level is Levels.SurfLevel ? (Game.Level as Levels.SurfLevel).MoveSpeedTarget / 10 : 80) * dt);

                    // A quarter of this frame's horizontal velocity drives the slide along the
                    // slope.
                    float xPower = (Game.Players[j].Character.GetActualVelocity(dt).X / 4);

                    // For example, a velocity X of 400 gives xPower 100, so X grows by about 86.6.
                    Game.Players[j].Character.X += (float)Math.Cos(-Angle * Math.PI / 180) * xPower;

                    // The same example gives yPower = -0.5 × 100 = -50.
                    float yPower = (float)Math.Sin(Angle * Math.PI / 180) * xPower;

                    // The offset goes to Model.Y rather than the character's Y, so only the drawn
                    // model climbs.
                    Game.Players[j].Character.Model.Y += yPower;
                }
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            // The write order here must match the read order in UnpackUpdateSpawn.
            base.PackUpdateSpawn(buffer);
            buffer.Write(LargeRamp);
            buffer.Write(Position.X);
            buffer.Write(Position.Y);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            // Setup runs before positioning, and C# evaluates the arguments left to right, so X is
            // read before Y.
            Setup(buffer.ReadBoolean());
            SetPosition(buffer.ReadFloat(), buffer.ReadFloat());
        }
    }
}
