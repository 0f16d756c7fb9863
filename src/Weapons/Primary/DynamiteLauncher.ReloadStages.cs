/*
 * Runs the staged reload of the dynamite launcher, one shell per cycle. Whenever the reload part
 * changes, the arm's old targets become its start values, and the part number picks the next pose.
 * The stages pull the arm back, play the load sound, add a shell, and then either restart at part
 * 0 for another shell or finish.
 */
using TALBETRA.Weapons;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Primary
{
    partial class DynamiteLauncher : ProjectileWeapon
    {
        private void ReloadAnimationPartChange()
         {
            // Copying the targets into the starts lets each stage begin its motion from where the
            // previous stage ended.
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;

            switch (ReloadPart)
            {                
                case 2:
                    ArmXTarget = -10;
                    ArmScaleXTarget = 1 + ArmXTarget / 90;
                    break;
                case 4:
                    // The wire node may be missing from the model, so its frame length is only set
                    // when the whole node path exists.
                    if (SourceObject.Model.Anim.GetNode("armfront")?.GetNode("sidearm")?.GetNode("wire") != null)
                    {
                        SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm").GetNode("wire").FrameLength = ReloadAnimFrameLength;
                    }

                    // The volume depends on the source's position relative to the camera, and the
                    // pitch is random, roughly 0.3 to 0.4.
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, 1.25f * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), Utils.RandomInt(30, 40) / 100f);
                    ArmXTarget = -10;
                    ArmScaleXTarget = 1 + ArmXTarget / 90;
                    StickScaleY = 1.2f;
                    // The stick only stays at full scale when this shell is the one that fills the
                    // magazine.
                    StickScaleYTarget = Ammo == AmmoMax - 1 ? 1 : 0;
                    LoadSFX = false;
                    break;
                //At 6 load the shell
                case 6:
                    IncAmmo(1, true);

                    // Another shell is loaded only while there is room and reserve ammo remains or
                    // is unlimited (AmmoReserveMax 0), and no shot is queued. Otherwise the arm
                    // returns from its current pose.
                    if (Ammo < AmmoMax && (AmmoReserveMax == 0 || AmmoReserve > 0) && ShootAfterReload == false)
                    {
                        ArmXStart = 0;
                        // The arm's rotation target depends on the model's current frame.
                        if (SourceObject.Model.CurrentFrame == 11)
                        {
                            ArmRotTarget = 0;
                        }
                        else if (SourceObject.Model.CurrentFrame == 13)
                        {
                            ArmRotTarget = 25;
                        }
                        else
                        {
                            ArmRotTarget = 75;
                        }

                        ReloadTimer = ReloadTime;

                        ReloadPart = 0;
                        ReloadPartLastCheck = 0;
                        ReloadProgress = 0;
                    }
                    else
                    {
                        ArmRotStart = ArmRot;

                        ArmXStart = ArmX;
                        ArmXTarget = 0;
                        ArmScaleXTarget = 1.4f;
                    }

                    break;
                //Done loading
                case 7:
                    // Only the owning client, or any player in local multiplayer, calls ReloadEnd.
                    // The casts here and below require SourceObject to be a Rupert.
                    if (ShootAfterReload == true && (Game.LocalMultiplayer == true || ((Entities.Characters.Rupert)SourceObject).BelongsToClient == Game.ClientNo))
                    {
                        Reloading = false;
                        ReloadingAnimation = false;
                    }
                    else
                    {
                        if (Game.LocalMultiplayer == true || ((Entities.Characters.Rupert)SourceObject).BelongsToClient == Game.ClientNo)
                        {
                            ReloadEnd(true);
                        }
                        else
                        {
                            Reloading = false;
                        }

                        ReloadingAnimation = false;
                    }
                    
                    ((Entities.Characters.Rupert)SourceObject).AimAngleOffsetTarget = 0;
                    break;
            }
        }
    }
}
