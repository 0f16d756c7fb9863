/*
 * Gives the skeleton boss a lookup for its body parts, a damage flash for its separate arms, state
 * sync and network events. PackUpdate and UnpackUpdate must handle the same fields in the same
 * order after the base class's own: head angle target as a short, lean flag, retreat state as a
 * byte shifted by one, then the boss's attack flag and each arm's attack flag and attack type.
 * After the base handler, events finish the boss, start its intro, or retract and return its
 * pieces.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects;

namespace TALBETRA.Entities.Characters
{
    partial class SkeletonBoss : Boss
    {
        public AnimatedSprite GetBodyPart(int index)
        {
            // Indices 0 and 1 are head and body. 2 and 3 are the front arm's upper part and the
            // arm inside armLower, and 4 and 5 are the same on the back arm. Any other index gives
            // null.
            switch (index)
            {
                case 0:
                    return (AnimatedSprite)Model.Anim.GetNode("head");
                case 1:
                    return (AnimatedSprite)Model.Anim.GetNode("body");
                case 2:
                    return (AnimatedSprite)ArmFront.Anim.GetNode("armUpper");
                case 3:
                    return (AnimatedSprite)ArmFront.Anim.GetNode("armLower").GetNode("arm");
                case 4:
                    return (AnimatedSprite)ArmBack.Anim.GetNode("armUpper");
                case 5:
                    return (AnimatedSprite)ArmBack.Anim.GetNode("armLower").GetNode("arm");
            }
            return null;
        }
        public Vector2f GetBodyPartPos(int bodypart)
        {
            AnimatedSprite body = GetBodyPart(bodypart);
            // The point at minus SpriteOrigin is passed through the part's full transform, giving
            // where that point lands after all parent transforms.
            Vector2f lookup = -body.SpriteOrigin;
            return body.FullTransform().TransformPoint(lookup);
        }
        public override void FlashOnDamageHandler(bool triggerEnd = true)
        {
            base.FlashOnDamageHandler(triggerEnd);

            // The arms keep their own colour, so they are tinted here as well. This is skipped
            // while on fire or without a model, and a dead arm keeps its colour.
            if (Model == null || OnFire)
                return;

            if (FlashOnDamageBright)
            {
                if (!ArmFront.Dead)
                    ArmFront.SetColor(FlashOnDamageColor);
                if (!ArmBack.Dead)
                    ArmBack.SetColor(FlashOnDamageColor);
            }
            else
            {
                if (!ArmFront.Dead)
                    ArmFront.SetColor(FlashOnDamageOriginalColor);
                if (!ArmBack.Dead)
                    ArmBack.SetColor(FlashOnDamageOriginalColor);
            }
        }
        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            // HeadAngleTarget is cast to short, so only values from -32768 to 32767 survive the
            // trip.
            buffer.Write((short)HeadAngleTarget);
            buffer.Write(LeanForward);
            // The retreat state is shifted up by one so that -1 fits an unsigned byte. For
            // example, -1 is sent as 0 and 0 as 1, and UnpackUpdate subtracts 1 again.
            buffer.Write((byte)(Retrating + 1));

            buffer.Write(Attack);
            buffer.Write(ArmFront.Attack);
            buffer.Write((byte)ArmFront.CurrentAttackType);
            buffer.Write(ArmBack.Attack);
            buffer.Write((byte)ArmBack.CurrentAttackType);
        }
        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // If the base data is rejected, none of this class's fields are read.
            if (!base.UnpackUpdate(buffer))
                return false;

            HeadAngleTarget = buffer.ReadInt16();
            LeanForward = buffer.ReadBoolean();
            Retrating = (int)(buffer.ReadByte() - 1);

            Attack = buffer.ReadBoolean();

            ArmFront.Attack = buffer.ReadBoolean();
            ArmFront.CurrentAttackType = buffer.ReadByte();

            ArmBack.Attack = buffer.ReadBoolean();
            ArmBack.CurrentAttackType = buffer.ReadByte();

            return true;
        }
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case (int)BossEvent.OnDead:
                    // A byte indexes Game.Players, and that player's Character is set as the
                    // finishing character.
                    int id = args.ReadByte();
                    SetFinishingChar(Game.Players[id].Character);

                    Model.SetFrame(8);
                    // Adds a four-sided shape from (X-624, Y-14) to (X, Y-14), (X, Y+110) and
                    // (X-578, Y+110), reaching to the left of the boss.
                    Game.Level.AddConvexShape((int)this.X - 624, (int)this.Y - 14, (int)this.X, (int)this.Y - 14, (int)this.X, (int)this.Y + 110, (int)this.X - 578, (int)this.Y + 110);

                    if (base.MainBoss)
                        Game.HUD.RemoveBossHealth(true, true);
                    break;
                case (int)BossEvent.OnInit:
                    // The intro shows the boss, stops the model at frame 2, plays its Anim from
                    // frame 1 and starts phase 1.
                    Visible = true;

                    Model.GotoAndStop(2);
                    Model.Anim.GotoAndPlay(1);

                    Phase = 1;
                    break;

                case (int)BossEvent.OnRetractPieces:
                    Retract(false);
                    break;
                case (int)BossEvent.OnReturnPieces:
                    Return(false);
                    break;
            }
        }
    }
}
