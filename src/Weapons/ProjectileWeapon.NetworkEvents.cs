/*
 * Spawns cosmetic shell casings for a projectile weapon and carries its multiplayer events.
 * NetworkObjectEvent packs an event id and typed arguments behind the source object's network id
 * and sends them reliably to everyone in the level. OnNetworkObjectEvent is the receiving side: it
 * dispatches on the id to reload, ammo, explosion and repel handling. Arguments are read back in
 * the order and widths the sender wrote them, so both sides must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.System;
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Weapons
{
    partial class ProjectileWeapon : Weapon
    {
        public virtual void EjectCasing(Vector2f? ejectPos = null)
        {
            // Nothing is spawned when casings are turned off in the game config or when this
            // weapon does not eject them.
            if (!Game.Config.CasingEjecting || !EjectCasings) return;

            // A caller-supplied position wins. Otherwise GetEjectPos is asked, and if it also
            // yields nothing the casing is skipped.
            if (!ejectPos.HasValue) ejectPos = GetEjectPos();
            if (!ejectPos.HasValue) return;

            float dir = 0;

            // The casing copies the front arm's rotation only for a Rupert whose model has that
            // node. Every other source leaves it at 0.
            if (SourceObject is Rupert && SourceObject.Model.Anim.NodeExists("armfront"))
            {
                dir = SourceObject.Model.Anim.GetNode("armfront").Rotation;
            }
            // The random offset moves the casing's ground line up or down, clamped to 4 below the
            // level top. For example, with Y 50, top 0 and offset -100, startY is -50 and becomes
            // 4.
            float awayFromArm = Utils.RandomInt(-120 , 120);
            float startY = SourceObject.Y + awayFromArm;
            if (startY < Game.Level.Boundaries.Top + 4)
                startY = Game.Level.Boundaries.Top + 4;
            // Horizontal speed is multiplied by -ScaleX, so the casing flies against the facing
            // direction. With a roll of 400, offset 60 and ScaleX 1, it is (400 + 30) * -1 = -430.
            Casing c = new Casing(Game, startY,
                -Utils.RandomInt(300,800),
                (Utils.RandomInt(320,600) + awayFromArm / 2) * -SourceObject.ScaleX, 
                500);
            // The entity sits on its ground line while the model is offset to appear at the eject
            // point. With ejectPos.Y 200 and GroundY 260, Model.Y is -60.
            c.SetPosition(new Vector2f(ejectPos.Value.X, c.GroundY));
            c.Model.Y = ejectPos.Value.Y - c.GroundY;
            c.Model.Rotation = dir;
            // The casing's frame is chosen by the weapon's ammo type.
            c.Model.GotoAndStop(this.AmmoType);
            // A coin flip puts the casing in front of or behind other objects.
            if (Utils.RandomInt(0,1) == 0)
                Game.Layer_OtherAbove.AddChild(c);
            else
                Game.Layer_Other.AddChild(c);
        }



        public void NetworkObjectEvent(int eventID, bool sourceOnly = true, params object[] args)
        {
            // Sending needs multiplayer and a synced source with an assigned network id. When
            // sourceOnly is true, only the client owning the source sends.
            if(Game.Multiplayer && SourceObject != null && SourceObject.NetworkSynced && SourceObject.NetworkID != -1 &&
               (!sourceOnly || sourceOnly && SourceObject.BelongsToClient == Game.ClientNo))
            {
                Lidgren.Network.NetBuffer m = new Lidgren.Network.NetBuffer();
                // The header is the message type, the source's network id as a short, then the
                // event id as a byte.
                m.Write((byte)Network.DataMessageType.ObjectEvent);
                m.Write((short)SourceObject.NetworkID);
                m.Write((byte)eventID);
                for (int c = 0; c < args.Length; c++)
                {           
                    // Each argument is written at its own type's width. Values of any type not
                    // listed add nothing to the message.
                    if (args[c] is bool)
                        m.Write((bool)args[c]);
                    else if (args[c] is byte)
                        m.Write((byte)args[c]);
                    else if(args[c] is int)
                        m.Write((int)args[c]);
                    else if(args[c] is short)
                        m.Write((short)args[c]);
                    else if(args[c] is ushort)
                        m.Write((ushort)args[c]);
                    else if (args[c] is uint)
                        m.Write((uint)args[c]);
                    else if(args[c] is float)
                        m.Write((float)args[c]);
                    else if(args[c] is string)
                        m.Write((string)args[c]);
                    else if(args[c] is List<float>)
                    {
                        // A float list goes out as a short count followed by that many floats.
                        m.Write((short)(args[c] as List<float>).Count);
                        for (int cc = 0; cc < (args[c] as List<float>).Count; cc++)
                            m.Write((float)(args[c] as List<float>)[cc]);
                    }
                }
                
                Game.Conn.SendMessageToAllInLevel(m, Steamworks.EP2PSend.k_EP2PSendReliable, Network.Connection.CHANNEL_EVENT);
            }
        }

        public virtual void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            Entity t;
            Entity t2;
            switch (eventID)
            {
                case 80: //Reload
                    Reload(false);
                    break;
                case 81: //ReloadEnd
                    ReloadEnd(false);
                    break;
                case 82: //ReloadInterrupt
                    ReloadInterrupt(false);
                    break;
                case 85: //SetAmmoReserve
                    // The new reserve arrives as a single byte.
                    SetAmmoReserve(args.ReadByte(), true);
                    break;


                //WEAPON EVENTS
                case 83: //Explode(Projectile, SourceObject)
                    // Two 16-bit network ids are read, the projectile first and then the source.
                    // The explosion runs only if the projectile is still attached to a parent.
                    t = this.Game.GetEntityViaNetworkID(args.ReadInt16());
                    t2 = this.Game.GetEntityViaNetworkID(args.ReadInt16());
                    if (t is Projectile && t.Parent != null)
                        Explode(t as Projectile, t2);
                    break;
                case 84: //RepelShot(Projectile, SourceObject)
                    t = this.Game.GetEntityViaNetworkID(args.ReadInt16());
                    t2 = this.Game.GetEntityViaNetworkID(args.ReadInt16());
                    // The repel applies only when the new source differs from the projectile's
                    // current owner.
                    if(t is Projectile && t2 != null && (t as Projectile).SourceObject.NetworkID != t2.NetworkID)
                    {
                        Projectile p = t as Projectile;
                        // Position, rotation and target must be read in exactly this order after
                        // the two ids.
                        p.Position = new Vector2f(args.ReadInt32(), args.ReadInt32());
                        float rot = args.ReadFloat();
                        p.Rotation = rot;
                        p.StartRotation = rot;
                        float rad = (float)Utils.ToRadians(rot);
                        // Velocity is rebuilt from the new rotation at StartSpeed. At 90 degrees
                        // it is roughly (0, StartSpeed).
                        p.Velocity = new Vector2f((float)Math.Cos(rad) * p.StartSpeed, (float)Math.Sin(rad) * p.StartSpeed);
                        p.SetTargetPosition(new Vector2f(args.ReadInt32(), args.ReadInt32()), p.Position);
                        // Ownership passes to the repeller, and hit state and lifespan restart.
                        p.SourceObject = t2;
                        p.Trail.LineColor = new Color(255, 255, 255, 200);
                        p.Trail.ShiftTrail(p.Position);
                        p.TimesRepelled++;
                        p.SetLifeSpan(ProjectileLifeSpan);
                        p.HitCount = 0;
                        p.HitGround = false;
                        p.CanOnlyHitPlayers = false;
                        // The scaled damage is truncated to a whole number. For example, 40 * 1.5
                        // gives 60.
                        p.Damage = (uint)((float)p.Damage * ProjectileRepelDamageMulti);

                        p.Unhide();
                        Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt, 0, Audio.VolumeScaleBasedOnPos(p.X, Game.Camera));
                        Audio.PlaySound("sfx_critical_hit.wav", 0, -1,
                            0.6f * Audio.VolumeScaleBasedOnPos(p.X, Game.Camera));

                        TALBETRA.Display.AnimatedSprite a = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, Utils.RandomInt(0, 1) == 1 ? "effect/meleeHit1.xml" : "effect/meleeHit2.xml");
                        a.RemoveOnAnimationFinish = true;
                        a.Position = p.Position;
                        Game.Layer_OtherAbove.AddChild(a);
                        // A combo label such as "2HIT" appears from the second repel onward.
                        if (p.TimesRepelled >= 2)
                        {
                            TextParticle hitText = new TextParticle(Game, p.TimesRepelled+"HIT", t2.Y, -700, Utils.RandomInt(-200,200), 500);
                            hitText.Position = new Vector2f(p.X, hitText.GroundY);
                            // The text's ground is the repeller's Y, and the model is lifted so
                            // the text shows 100 above the projectile.
                            hitText.Model.Y = -(float)Math.Abs(hitText.GroundY-(p.Y-100));
                            Game.Layer_OtherAbove.AddChild(hitText);
                        }
                    }
                    break;
            }
        }
    }
}
