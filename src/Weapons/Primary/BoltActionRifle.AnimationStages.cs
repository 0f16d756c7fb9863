/*
 * Drives the bolt-action rifle's reload and bolt-pull animations as numbered stages, each run when
 * ReloadPart or PumpPart changes. Each stage sets new arm rotation and X targets, starting from
 * the previous stage's targets. Reload stages attach a clip sprite to the arm, play a load sound,
 * detach the clip, and finally call IncAmmo and either loop the reload or pull the bolt. Pump
 * stages move the arm through the bolt pull and then either fire a queued player shot or resume
 * reloading.
 */
using System.Drawing;
using TALBETRA.Entities.Characters;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities;
using TALBETRA.Display;

namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle : ProjectileWeapon
    {
        private void ReloadAnimationPartChange()
        {
            // Copying the old targets into the start values makes each stage move on from where
            // the previous stage aimed.
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;
            switch (ReloadPart)
            {
                case 2:
                    ArmRotTarget = 5;
                    ArmXTarget = 0;
                    InsertMag = Display.Graphics.GetAnimatedSprite(Game, "object/leeEnfieldClip.xml", true, true);
                    InsertMag.Position = new Vector2f(48, 2);
                    // The clip sprite goes in at child index 0 of the arm2 node, ahead of that
                    // node's other children.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").AddChildAt(InsertMag, 0);
                    break;
                case 3:
                    ArmRotTarget = -25;
                    ArmXTarget = 6;
                    break;
                case 4:
                    ArmRotTarget = -8;
                    ArmXTarget = 4.5f;
                    InsertMagSFXPoint = 0;
                    break;
                case 5:
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), 1);
                    // The clip is only detached while it still has a parent, and the field is
                    // cleared only in that case.
                    if (InsertMag != null)
                        if (InsertMag.Parent != null)
                        {
                            InsertMag.Parent.RemoveChild(InsertMag, false, true);
                            InsertMag = null;
                        }
                    break;
                case 6:
                    Reloading = false;
                    ReloadingAnimation = false;
                    IncAmmo(5, true);
                    // If Ammo is still 5 or less after IncAmmo(5, true), the reload starts again;
                    // otherwise the bolt is pulled and the pump delay restarts.
                    if (Ammo <= 5)
                    {
                        Reload(true);
                    }
                    else
                    {
                        PullBolt();
                        PumpDelayCount = PumpDelay;
                        EjectedCasing = true;
                    }
                    break;
            }
        }
        private void PumpAnimationPartChange()
        {
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;
            // Parts 1, 3 and 5 have no case here, so the arm keeps moving toward the previous
            // targets.
            switch (PumpPart)
            {
                case 2:
                    ArmRotTarget = -18;
                    ArmXTarget = -8;
                    Audio.PlaySound("weapons/BoltPull.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), 1);
                    break;
                case 4:
                    ArmRotTarget = -15;
                    ArmXTarget = -5;
                    break;
                case 6:
                    ArmRotTarget = 0;
                    ArmXTarget = 0;
                    break;
                case 7:
                    Fired = false;
                    // A queued shot goes to the player character only while ammo remains;
                    // otherwise a reload still flagged during the pump resumes here.
                    if (ShootAfterPump && Ammo > 0 && ((Character)SourceObject).IsPlayer())
                    {
                        Reloading = false;
                        ReloadingAnimation = false;
                        ((Rupert)SourceObject).Shoot = true;
                    }
                    else if (Reloading)
                    {
                        Reloading = false;
                        ReloadingAnimation = false;
                        Reload(true);
                    }
                    break;
            }
        }
    }
}
