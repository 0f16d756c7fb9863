
/*
 * Puts the character's chosen colours back on its model when a damage flash ends, by tinting named
 * nodes in the animation tree. The hood, hat and facewear are coloured first. The body and arms
 * are coloured only when the body colour is not white. Where the front arm's sprite sits depends
 * on the current weapon id.
 */
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        protected override void OnFlashDamageEnd()
        {
            if (CurrentFaceWear == 20)
            {
                dynamic node = Model.Anim.GetNode("head").GetNode("hood");
                if (node != null)
                {
                    node.SetBaseColor(FaceWearColour);
                }
            }
            //then hats!
            {
               // Hat ids 0 and 28 are skipped even when colourable; otherwise the front and back
               // hat pieces both get the same colour.
               if (CurrentHat != 0 && CurrentHat != 28 && HatIsColourable(CurrentHat))
               {
                   Model.Anim.GetNode("head").GetNode("hat").SetBaseColor(HatColour);
                   Model.Anim.GetNode("head").GetNode("hatBack").SetBaseColor(HatColour);
               }
            }
            //then facewear
            if (CurrentFaceWear != 0 && this.FacewearCanBeSeen() && FacewearIsColourable(CurrentFaceWear))
            {
               Model.Anim.GetNode("head").GetNode("facewear").SetBaseColor(FaceWearColour);
            }

            //Body
            if (BodyColour != SFML.Graphics.Color.White)
            {
                Model.Anim.GetNode("body").SetBaseColor(BodyColour, false);
                var fphand = Model.Anim.GetNode("armfront");
                if (fphand != null)
                {
                    TALBETRA.Display.AnimatedSprite charhand;
                    // Weapon 3 keeps the arm under an "anim" node, and weapons 13 and 14 keep it
                    // under "wepAnim". Any other weapon has "arm" directly under armfront.
                    if (CurrentWeapon == 3)
                    {
                        dynamic node = Model.Anim.GetNode("armfront").GetNode("anim");
                        charhand = node == null ? null : (TALBETRA.Display.AnimatedSprite)node.GetNode("arm", true);
                    }
                    else if (CurrentWeapon == 13 || CurrentWeapon == 14)
                    {
                        dynamic node = Model.Anim.GetNode("armfront").GetNode("wepAnim", true);
                        TALBETRA.Display.AnimatedSprite wepAnim = node == null ? null : (TALBETRA.Display.AnimatedSprite)node.GetNode("arm", true);
                        charhand = wepAnim;
                    }
                    else
                    {
                        charhand = (TALBETRA.Display.AnimatedSprite)Model.Anim.GetNode("armfront").GetNode("arm", true);
                    }


                    // If no arm sprite was found, armfront itself is tinted, but only when the
                    // weapon node name is empty.
                    if (charhand != null) { charhand.SetBaseColor(BodyColour, false); }
                    else if (CurrentWeaponNodeName == "")
                    {
                        Model.Anim.GetNode("armfront").SetBaseColor(BodyColour, false);
                    }
                }

                // The back arm is looked up from the animation root and tinted only if it exists.
                TALBETRA.Display.AnimatedSprite charhand2 = (TALBETRA.Display.AnimatedSprite)Model.Anim.GetNode("armback", true);
                if (charhand2 != null) charhand2.SetBaseColor(BodyColour, false);
            }
        }
    }
}
