/*
 * Replays Wizard boss actions received over the network on this machine. Each event ID picks one
 * branch, which reads its arguments from the NetBuffer in a fixed order and calls the matching
 * local action. Branches that take a player index first check the index through
 * HasPlayerCharacter, or ElementAtOrDefault for ID 33, and drop the event if the check fails. The
 * branches share Wizard state such as FinishingChar, ControllingPlayerNo and HoldingFire.
 */
using System.Linq;
using Lidgren.Network;
using SFML.Graphics;
using SFML.Window;
using static TALBETRA.Game;

namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        /// <summary>
        /// ElementAtOrDefault returns the default instead of throwing for an out-of-range index, so
        /// index 5 with two players gives false rather than an exception.
        /// </summary>
        private bool HasPlayerCharacter(int index)
        {
            var player = Game.Players.ElementAtOrDefault(index);
            return player != null && player.Character != null;
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            // The base handler runs first for every ID, so IDs this switch lists get both
            // handlers, and other IDs reach the base handler only.
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case 20:
                    // C# evaluates arguments left to right, so six Int16 values are read in order:
                    // x, y, one value, x, y, one value. The sender must write them in that same
                    // order.
                    RockThrower.Fire(new SFML.System.Vector2f(args.ReadInt16(), args.ReadInt16()),
                        args.ReadInt16(),
                        new SFML.System.Vector2f(args.ReadInt16(), args.ReadInt16()),
                        null, args.ReadInt16());
                    break;
                case 22:
                    int i = args.ReadByte();
                    // If the byte index fails the check, nothing changes and FinishingChar keeps
                    // its previous value.
                    if (!HasPlayerCharacter(i)) break;
                    FinishingChar = Game.Players[i].Character;
                    // The finishing character is hidden, made immune, stripped of movement and
                    // control, and given zero velocity, so it cannot act while the boss holds it.
                    FinishingChar.Visible = false;
                    FinishingChar.CanTakeDamage = false;

                    FinishingChar.Model.SetFrame(1);
                    FinishingChar.CanMove = false;
                    FinishingChar.CanControl = false;
                    FinishingChar.StopMoving();
                    FinishingChar.StopAttacking();
                    FinishingChar.Velocity = new SFML.System.Vector2f();
                    FinishingChar.Model.GotoAndStop(1);

                    FinishingChar.Model.Anim.GotoAndStop(1);
                    (FinishingChar as Rupert).ToggleAimline(false);
                    // The horizontal offset is scaled by ScaleX, so a mirrored model flips the
                    // side. For example, with X = 100 and ScaleX = -1 the character is placed at
                    // 2.8.
                    FinishingChar.Position = new SFML.System.Vector2f(X + (97.2f * Model.ScaleX), Y - 17.4f);
                    Model.SetFrame(6);
                    Model.Anim.FrameLength = 0.033333335f;
                    Model.Anim.GetNode("glow").FrameLength = 0.033333335f;
                    UpdatePlayerNodes("p_");
                    // The boss health bar is removed only for the main boss.
                    if (MainBoss) Game.HUD.RemoveBossHealth(true, true);

                    if (FinishHimText != null)
                    {
                        // The text is set to null after removal so later code sees no pending
                        // text. The ?. skips removal when the text has no parent.
                        FinishHimText.Parent?.RemoveChild(FinishHimText, false, true);
                        FinishHimText = null;
                    }
                    break;
                // Freezes and places the character as case 22 does, but uses frame 5 and a shorter
                // frame length, leaves the glow node and the HUD as they are, and calls
                // ShowWhoIsBehindTheHood.
                case 21:
                    int playerNo = args.ReadByte();
                    if (!HasPlayerCharacter(playerNo)) break;
                    FinishingChar = Game.Players[playerNo].Character;
                    FinishingChar.Visible = false;
                    FinishingChar.CanTakeDamage = false;

                    FinishingChar.Model.SetFrame(1);
                    FinishingChar.CanMove = false;
                    FinishingChar.CanControl = false;
                    FinishingChar.StopMoving();
                    FinishingChar.StopAttacking();
                    FinishingChar.Velocity = new SFML.System.Vector2f();
                    FinishingChar.Model.GotoAndStop(1);

                    FinishingChar.Model.Anim.GotoAndStop(1);
                    (FinishingChar as Rupert).ToggleAimline(false);
                    FinishingChar.Position = new SFML.System.Vector2f(X + (97.2f * Model.ScaleX), Y - 17.4f);
                    Model.SetFrame(5);
                    Model.Anim.FrameLength = 0.02f;
                    UpdatePlayerNodes("p_");
                    ShowWhoIsBehindTheHood();
                    break;
                case 23:
                    // The position arrives as two Int16 values, so only whole coordinates from
                    // -32768 to 32767 can be sent.
                    Appear(new SFML.System.Vector2f(args.ReadInt16(), args.ReadInt16()), false);
                    break;
                case 24:
                    Hide(false);
                    break;
                case 25:
                    Teleport(false);
                    break;
                case 26:
                    // HoldingFire changes only when PlayerControlling is set, but charging starts
                    // in either case.
                    if (PlayerControlling) HoldingFire = true;
                    HandBlast.StartCharging();
                    break;
                case 27:
                    if (PlayerControlling) HoldingFire = false;
                    // Six floats are read in order: charge x and y, arm angle, then the x and y of
                    // the vector passed to Fire. ChargePos must be set before Fire reads it.
                    HandBlast.ChargePos = new SFML.System.Vector2f(args.ReadFloat(), args.ReadFloat());
                    ArmFrontAngle = args.ReadFloat();
                    HandBlast.Fire(HandBlast.ChargePos, ArmFrontAngle, new SFML.System.Vector2f(args.ReadFloat(), args.ReadFloat()));
                    HandBlast.StopCharging(true);
                    break;
                case 28:
                    if (PlayerControlling) HoldingFire = false;
                    HandBlast.StopCharging(false);
                    break;
                case 29:
                    ChargeSpellBlast(new SFML.System.Vector2f(args.ReadInt16(), args.ReadInt16()), new SFML.System.Vector2f(args.ReadInt16(), args.ReadInt16()), false);
                    break;
                case 30:
                    ReleaseSpellBlastGreen(false);
                    break;
                case 31:
                    ActivateShield(false);
                    break;
                case 32:
                    Unshield(false);
                    break;
                case 33:
                    var controllingNo = args.ReadByte();
                    // Only the player is checked here, not a character, because only the player's
                    // head, hair and save data are used.
                    if (Game.Players.ElementAtOrDefault(controllingNo) == null) break;
                    ControllingPlayerNo = controllingNo;
                    CurrentHead = Game.Players[ControllingPlayerNo].Head;
                    CurrentHair = Game.Players[ControllingPlayerNo].Hair;
                    Game.Players[ControllingPlayerNo].SaveData.FacewearUnlocks[19] = true;
                    break;
            }
        }
    }
}
