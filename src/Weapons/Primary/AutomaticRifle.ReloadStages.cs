/*
 * Advances the rifle's reload animation one stage at a time. On each change of ReloadPart, the
 * arm's current targets become its start values, and the stage number sets new rotation, offset
 * and scale targets or triggers a side effect. Stage 3 drops the magazine, 6 attaches a new
 * magazine sprite to the front arm, 7 swaps that sprite for the arm's own mag node, and 9 finishes
 * the reload.
 */
using SFML.System;
using TALBETRA;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using SFML.Graphics;

namespace TALBETRA.Weapons.Primary
{
    partial class AutomaticRifle : ProjectileWeapon
    {
        private void ReloadAnimationPartChange()
        {
            // Starting from the previous targets makes each stage tween on from where the last one
            // ended; stages with no case here hold the arm still.
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;
            ArmScaleXStart = ArmScaleXTarget;

            switch (ReloadPart)
            {
                case 2:
                    ArmRotTarget = 15;
                    break;
                case 3:
                    ReleaseMag();
                    break;
                case 4:
                    ArmRotTarget = ArmRotGrabTarget;
                    // The X offset follows the grab rotation, so a grab target of 40 gives an
                    // offset of 6.
                    ArmXTarget = ArmRotTarget * 0.15f;
                    ArmScaleXTarget = 1;
                    break;
                case 6:
                    ArmRotTarget = 10;
                    ArmXTarget = 8;
                    ArmScaleXTarget = 1.15f;
                    InsertMag = Graphics.GetAnimatedSprite(Game, "object/autoRifleMag.xml", true, true);
                    InsertMag.Position = new Vector2f(48, 2);
                    // Index 0 makes the magazine the first child of arm2.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").AddChildAt(InsertMag, 0);
                    break;
                case 7:
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), 1f);
                    HideMag = false;

                    dynamic node = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("mag");
                    if (node != null)
                    {
                        node.Show();
                    }
                    // The sprite is removed only while it is still attached, and it is then
                    // cleared.
                    if (InsertMag != null && InsertMag.Parent != null)
                    {
                        InsertMag.Parent.RemoveChild(InsertMag, false, true);
                        InsertMag = null;
                    }
                    break;
                case 8:
                    ArmRotTarget = 0;
                    ArmXTarget = 0;
                    ArmScaleXTarget = 1;
                    break;
                case 9:
                    // Only local multiplayer or the client that owns this character calls
                    // ReloadEnd(true); other clients just clear Reloading.
                    if (Game.LocalMultiplayer || (SourceObject as Rupert).BelongsToClient == Game.ClientNo)
                        ReloadEnd(true);
                    else
                        Reloading = false;

                    ReloadingAnimation = false;
                    break;
            }
        }
    }
}
