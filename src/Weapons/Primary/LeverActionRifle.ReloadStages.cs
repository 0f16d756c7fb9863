/*
 * Drives the lever-action rifle's staged reload animation: each change of reload part sets a new
 * arm rotation target, loads one round with a sound, or restarts or ends the reload.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Primary
{
    /// <summary>
    /// A Rifle that is cocked after each shot between shots.
    /// </summary>
    partial class LeverActionRifle : ProjectileWeapon
    {
        private void ReloadAnimationPartChange()
        {
            // Each stage tweens from where the previous one was headed, so the arm moves without
            // jumping.
            ArmRotStart = ArmRotTarget;
            switch (ReloadPart)
            {
                case 2:
                    //Open Arm.
                    ArmRotTarget = -10;
                    break;
                case 3:
                    //Add Ammo
                    IncAmmo(1);
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, this.Game.Camera));
                    break;
                case 4:
                    //Reload End
                    if (Ammo < AmmoMax)
                    {
                        //Reset VALUEES
                        ArmRotTarget = CalculateArmGrabPos();
                        // If the rifle is not yet full, the cycle restarts from part 0 with a
                        // fresh timer and loads one round per pass, so 2 of 5 rounds takes three
                        // more passes.
                        ReloadTimer = ReloadTime;
                        ReloadPart = 0;
                        ReloadPartLastCheck = 0;
                        ReloadProgress = 0;
                    }
                    else
                        ArmRotTarget = 0;
                    break;
                // Only the client that owns this character calls ReloadEnd; other clients just
                // clear the Reloading flag.
                case 5:
                    //Close Arm
                    //Cancel Reload
                    if ((SourceObject as Entities.Characters.Rupert).BelongsToClient == this.Game.ClientNo)
                        ReloadEnd(true);
                    else
                        Reloading = false;
                    ReloadingAnimation = false;
                    break;
            }
        }
    }
}
