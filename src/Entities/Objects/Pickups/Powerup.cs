/*
 * Gives a touching Rupert a special weapon picked by an integer type, shows a floating overlay
 * animation for that weapon, and sends the type over the network at spawn. Both constructors load
 * the same sprite data, find the "object" child under "anim", and call SetType to show the
 * matching frame. Init turns off activation on touch, shows a control prompt and sets a short
 * reinteract delay. Activate with null only calls the base, while a Rupert is served once
 * ReinteractTime is no longer positive. The pack and unpack overrides must handle the same fields
 * in the same order.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Entities.Objects.Pickups
{
    class Powerup : Pickup
    {
        AnimatedSprite Obj;

        /// <summary>
        /// These values serve both as frame numbers for Obj in SetType and as the weapon id passed
        /// to ChangeSpecialWeapon.
        /// </summary>
        public const int MACHINEGUN = 1;
        public const int SHOTGUN = 2;
        public const int SNIPERRIFLE = 3;
        public const int FLAMETHROWER = 4;
        public int Type = MACHINEGUN;

        public Powerup(TALBETRA.Game game) : base(game, Graphics.GetAnimatedSpriteData("object/pickup/powerup.xml"))
        {
            this.SpawnType = ObjectSpawnType.Pickup_Powerup;
            this.Obj = Model.GetNode("anim").GetNode("object");
            SetType(MACHINEGUN);
        }
        public Powerup(TALBETRA.Game game, int type) : base(game, Graphics.GetAnimatedSpriteData("object/pickup/powerup.xml"))
        {
            this.SpawnType = ObjectSpawnType.Pickup_Powerup;
            this.Obj = Model.GetNode("anim").GetNode("object");
            SetType(type);
        }

        public override void Init()
        {
            base.Init();
            this.ActivateOnPlayerTouch = false;
            this.ShowControlPrompt = true;
            this.ControlPromptOffset.Y = -115;

            // A 100 by 80 box with origin (50, 60) spans 50 to each side of the position, and from
            // 60 above it to 20 below.
            this.Collision_Base = new RectangleShape(new Vector2f(50 * 2, 40 * 2));
            this.Collision_Base.Origin = new Vector2f(50, 60);
            this.IgnoreEntityCollision = true;
            this.IgnoreProjectileCollision = true;

            this.ReinteractTime = 0.25f;
        }

        public override void Activate(dynamic obj = null)
        {
            if (obj == null)
            {
                base.Activate(null);
            }
            else
            {
                if (obj is Rupert)
                {
                    // Init sets ReinteractTime to 0.25, and while it stays above zero a Rupert's
                    // activation is ignored.
                    if (ReinteractTime > 0) return;

                    base.Activate((object)obj);
                    (obj as Rupert).ChangeSpecialWeapon(Type, true, true);
                    (obj as Rupert).ClearKillStreak();

                    string anim = "";
                    switch (Type)
                    {
                        case Powerup.SHOTGUN: anim = "gui/overlay/powerup/supaShotgun.xml"; break;
                        case Powerup.MACHINEGUN: anim = "gui/overlay/powerup/supaMG.xml"; break;
                        case Powerup.SNIPERRIFLE: anim = "gui/overlay/powerup/supaSniper.xml"; break;
                        case Powerup.FLAMETHROWER: anim = "gui/overlay/powerup/supaFlamer.xml"; break;
                    }

                    AnimatedSprite supa = Graphics.GetAnimatedSprite(Game, anim, true, true);
                    supa.RemoveOnAnimationFinish = true;
                    if (Game.Config.ShadersEnabled)
                    {
                        // Any exception while attaching the tint shaders is swallowed, so the
                        // overlay is still positioned and added.
                        try
                        {
                            supa.GetNode("supa", false, 10).Shader = Shader.FromString(null, null, Assets.Shader_Tint);
                            supa.GetNode("text", false, 10).Shader = Shader.FromString(null, null, Assets.Shader_Tint);
                            supa.IgnoreAnimationTinting = false;
                        }
                        catch (Exception) { }
                    }
                    supa.Position = new Vector2f(X, Y - 200);
                    Game.Layer_OtherAbove.AddChild(supa, true, true);
                }
            }
        }
        public void SetType(int type)
        {
            Type = type;
            Obj.GotoAndStop(Type);
            // Model starts on a random frame from 1 to TotalFrames, so powerups spawned together
            // need not animate in step.
            Model.GotoAndPlay(Utils.RandomInt(1, Model.TotalFrames));
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // Only the low 8 bits of Type are sent, and UnpackUpdateSpawn reads them back after
            // the base fields.
            buffer.Write((byte)Type);
        }
        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            SetType(buffer.ReadByte());
        }
    }
}
