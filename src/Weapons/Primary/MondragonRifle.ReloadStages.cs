/*
 * Drives the rifle's staged reload animation. Each time the reload stage advances, the arm's
 * current targets become the new start pose. The stage number then either sets new rotation,
 * offset and scale targets or runs a side action: dropping the magazine, attaching and later
 * detaching a temporary magazine sprite, or finishing the reload.
 */
using TALBETRA.Display;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    /// <summary>
    /// Assault rifle that replaces mondragon smg.
    /// </summary>
    internal partial class MondragonRifle : ProjectileWeapon
    {
        private void ReloadAnimationPartChange()
        {
            // Copying the targets into the start values first makes each stage begin from the pose
            // the previous stage aimed for.
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;
            ArmScaleXStart = ArmScaleXTarget;
            // Stages without a case, such as 1 or 5, keep the previous targets.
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
                    // The X offset follows the grab rotation, so a rotation of 40 gives an offset
                    // of 6.
                    ArmXTarget = ArmRotTarget * 0.15f;
                    ArmScaleXTarget = 1;
                    break;
                case 6:
                    ArmRotTarget = 10;
                    ArmXTarget = 8;
                    ArmScaleXTarget = 1.15f;
                    InsertMag = Graphics.GetAnimatedSprite(Game, "object/mondragonMag.xml", true, true);
                    InsertMag.Position = new SFML.System.Vector2f(48, 2);
                    ((dynamic)SourceObject.Model).Anim.GetNode("armfront").GetNode("arm2").AddChildAt(InsertMag, 0);
                    break;
                case 7:
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), 1f);
                    HideMag = false;
                    dynamic show = ((dynamic)SourceObject.Model).Anim.GetNode("armfront").GetNode("special").GetNode("mag2");
                    if (show != null) show.Show();
                    // The sprite is detached only while it still has a parent, and the field is
                    // then cleared.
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
                    // Only local multiplayer or the owning client calls ReloadEnd. Other clients
                    // just clear Reloading.
                    if (Game.LocalMultiplayer || (SourceObject as Rupert).BelongsToClient == Game.ClientNo)
                        ReloadEnd(true);
                    else Reloading = false;
                    // This runs in both branches, so the animation always stops at stage 9.
                    ReloadingAnimation = false;
                    break;
            }
        }
    }
}
