using System;
using System.Linq;
using TALBETRA.Entities;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle : ProjectileWeapon
    {
        public override void UpdateAnimation(float dt)
        {
            if (!(SourceObject is Rupert rupert) || !rupert.CanControl || !SourceObject.Model.Anim.NodeExists("armfront")
                    || !SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                return; //Do not animate without player control or without the arm nodes

            // The pump waits PumpDelayCount up to PumpDelay after the shot before it starts
            // animating.
            if (Fired && PumpDelayCount >= PumpDelay)
            {
                if (PumpTimer > 0)
                    PumpTimer = Math.Max(PumpTimer - dt, 0);
                // Progress runs 0 to 1 as the timer counts down, e.g. PumpTime 0.5 with 0.2 left
                // gives 0.6.
                PumpProgress = 1 - PumpTimer / PumpTime;

                // Advance as many parts as the elapsed progress covers, so a long frame can skip
                // several parts; at progress 1 every remaining part is passed, each still firing
                // its change callback.
                while (PumpPart < PumpAnimTimes.Length && (PumpProgress == 1 || PumpProgress >= AnimPartLastCheck + PumpAnimTimes[PumpPart]))
                {
                    AnimPartLastCheck += PumpAnimTimes[PumpPart];
                    PumpPart++;
                    // After the last part the current part's progress is pinned at 1 so the arm
                    // ends exactly on its final target.
                    if (PumpPart >= PumpAnimTimes.Length)
                        AnimPartProgress = 1;
                    PumpAnimationPartChange();
                }
                if (PumpPart < PumpAnimTimes.Length)
                    AnimPartProgress = (PumpProgress - AnimPartLastCheck) / PumpAnimTimes[PumpPart];

                //Eject casing at the right time
                if (!EjectedCasing && ArmX <= -8)
                {
                    EjectCasing();
                    // The flag keeps the casing to one ejection per pump, even though the arm
                    // stays behind -8 over several frames.
                    EjectedCasing = true;
                }
            }
            else if (Fired)
                PumpDelayCount += dt;
            else if (ReloadingAnimation)
            {
                if (ReloadTimer > 0)
                    ReloadTimer = Math.Max(ReloadTimer - dt, 0);
                ReloadProgress = 1 - ReloadTimer / ReloadTime;

                while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= AnimPartLastCheck + ReloadAnimTimes[ReloadPart]))
                {
                    AnimPartLastCheck += ReloadAnimTimes[ReloadPart];
                    ReloadPart++;
                    if (ReloadPart >= ReloadAnimTimes.Length)
                        AnimPartProgress = 1;
                    ReloadAnimationPartChange();
                }
                if (ReloadPart < ReloadAnimTimes.Length)
                    AnimPartProgress = (ReloadProgress - AnimPartLastCheck) / ReloadAnimTimes[ReloadPart];

                //The most SFX heavy reload part have some SFX points to add. Add them at the altered volume, because the player can move.
                if (ReloadPart == 4 && InsertMagSFXPoint < 2 && AnimPartProgress >= InsertMagSFXPoints[InsertMagSFXPoint])
                {
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera) * 0.7f, 1 + 0.05f * InsertMagSFXPoint); //Increment the pitch a bit at every shell insertion
                    InsertMagSFXPoint++;
                }
            }
            
            // During the pre-pump delay the arm is left where it is.
            if (!Fired || PumpDelayCount >= PumpDelay)
            {
                ArmRot = Utils.LinearRotateTowards(ArmRotStart, ArmRotTarget, AnimPartProgress, 2.0f / 1000.0f);
                ArmX = Utils.LinearInterpolate(ArmXStart, ArmXTarget, AnimPartProgress);
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                // Offsets are in model units, so they are divided by the texture scale to land on
                // the node.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmX * (1 / SourceObject.Model.Anim.Data.TextureScale);


                if (ReloadPart >= 3)
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = 1 + 0.25f * (ArmX / 6); //Make the damn arm bigger if it's on the front again (Bad)
                else if (Fired)
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = 1 - 0.15f * (ArmX / -12); //Make the damn arm smaller to give the back-effect (Bad)

                //Bolt animation
                if (!ReloadingAnimation && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special") && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("bolt"))
                {
                    // Past -5 the bolt follows at half the arm offset, e.g. ArmX -9 gives a bolt X
                    // of -4.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("bolt").X = (ArmX < -5 ? (ArmX + 1) / 2 : 0) * (1 / SourceObject.Model.Anim.Data.TextureScale); //Move the bolt back with the arm when the arm is in back position
                }
            }

            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2")) { 
                // The hand is set again every frame, even without control animation running.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(5, -5) * (1 / SourceObject.Model.Anim.Data.TextureScale); //Compensate the move
            }
        }
    }
}
