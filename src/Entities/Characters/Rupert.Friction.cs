
/*
 * Zeroes the rotation of three named animation nodes and picks the character's friction, switching
 * to the evading value on frame 4.
 */
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        private void ResetNodeRotations()
        {
            Model.Anim.GetNode("armfront").Rotation = 0;
            Model.Anim.GetNode("armback").Rotation = 0;
            Model.Anim.GetNode("head").Rotation = 0;
        }
        public override float GetFriction()
        {
            // Only frame 4 exactly uses evading friction; every other frame uses the normal value.
            if (Model.CurrentFrame == 4)
                return FrictionEvading;
            else
                return Friction;
        }
    }
}
