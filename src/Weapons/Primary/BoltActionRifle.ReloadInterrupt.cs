/*
 * Cancels a rifle reload by running the base interruption, then zeroing the arm pose values and
 * applying them to the model's arm node when it exists.
 */
namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle : ProjectileWeapon
    {
        public override void ReloadInterrupt(bool syncOverNetwork = true)
        {
            base.ReloadInterrupt(syncOverNetwork);
            // Start and target values are cleared along with the current ones, so no leftover
            // endpoint remains.
            ArmRot = 0;
            ArmX = 0;
            ArmXTarget = 0;
            ArmXStart = 0;
            ArmRotTarget = 0;
            ArmRotStart = 0;
            ReloadingAnimation = false;

            // A model lacking armfront or its arm2 child skips the pose update.
            if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmX;
            }
        }
    }
}
