/*
 * Advances the tommy gun's reload animation by one stage. Each call first copies the previous arm
 * targets into the start values, then sets new rotation, offset and scale targets, or runs a side
 * effect, for the stage in ReloadPart. Stage 6 attaches a loose magazine sprite to the front arm.
 * Stage 7 plays the load sound, shows the model's own magazine and detaches the loose one. Stage 9
 * finishes the reload.
 */
using SFML.System;
using TALBETRA.Display;
using static SFML.Window.Keyboard;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    partial class TommyGun : ProjectileWeapon
    {
        void ReloadAnimationPartChange()
        {
            // Copying targets into starts makes each new stage begin where the previous stage's
            // targets left the arm.
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;
            ArmScaleXStart = ArmScaleXTarget;
            switch (ReloadPart)
            {
                case (2):
                    ArmRotTarget = 15;
                    break;
                case (3):
                    ReleaseMag();
                    break;
                case (4):
                    ArmRotTarget = ArmRotGrabTarget;
                    // For example, a grab rotation of 20 gives an X offset of 3.
                    ArmXTarget = ArmRotTarget * 0.15f; //This is needed to counteract the inner bone's drift.
                    ArmScaleXTarget = 1;
                    break;
                case (6):
                    ArmRotTarget = 10;
                    ArmXTarget = 8;
                    ArmScaleXTarget = 1.2f;

                    InsertMag = Graphics.GetAnimatedSprite(Game, "object/tommyGunMag.xml");
                    InsertMag.Position = new Vector2f(48, 2);
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").AddChildAt(InsertMag, 0);
                    break;
                case (7):
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));

                    HideMag = false;

                    dynamic mag = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("tommyGunMag");

                    if (mag != null) { mag.Show(); }

                    //Remove inserting mag
                    if (InsertMag != null)
                    {
                        // InsertMag is cleared only when it has a parent; an unattached sprite
                        // stays referenced.
                        if (InsertMag.Parent != null)
                        {
                            InsertMag.Parent.RemoveChild(InsertMag);
                            InsertMag = null;
                        }
                    }
                    break;
                case (8):
                    ArmRotTarget = 0;
                    ArmXTarget = 0;
                    ArmScaleXTarget = 1;
                    break;

                case (9):
                    // Only local multiplayer or the owning client calls ReloadEnd(true); other
                    // clients just clear Reloading.
                    if (Game.LocalMultiplayer || (SourceObject as Rupert).BelongsToClient == Game.ClientNo) ReloadEnd(true);
                    else Reloading = false;
                    ReloadingAnimation = false;
                    break;
            }
        }
    }
}
