using SFML.Graphics;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// Puts the character's look on the nodes of the animation now showing: head (or the head
        /// frame that hat 28 and head-replacing face wear bring), hair, hat and face wear, body
        /// (with maggots), both arms, the weapon in hand and the ones carried, with the chosen
        /// colours. The nodes belong to the current animation, so this runs again after the
        /// animation, the weapon or the look changes. A node the animation lacks is skipped.
        /// </summary>
        public void UpdateNodes()
        {
            if (Model.Anim == null)
                return;

            AnimatedSprite head = Model.Anim.GetNode("head");
            if (head != null)
            {
                // Same head frames as the finishing bosses use for the player's head.
                if (CurrentHat == 28)
                    head.GotoAndStop(46);
                else if (CurrentFaceWear == 18)
                    head.GotoAndStop(42);
                else if (CurrentFaceWear == 20)
                    head.GotoAndStop(43);
                else if (CurrentFaceWear == 21)
                    head.GotoAndStop(44);
                else if (CurrentFaceWear == 22)
                    head.GotoAndStop(45);
                else if (CurrentFaceWear == 29)
                {
                    head.GotoAndStop(47);
                    head.GetNode("huggerMask")?.GotoAndStop(CurrentHair);
                }
                else if (CurrentFaceWear == 30)
                {
                    // The spitter mask opens while the acid spit charges and fires.
                    head.GotoAndStop(48);
                    head.GetNode("spitterMask")?.GotoAndStop(CurrentFacewearAnimFrame);
                }
                else if (CurrentFaceWear == 31)
                    head.GotoAndStop(49);
                else
                {
                    head.GotoAndStop(CurrentHead);
                    head.GetNode("h", true, 20)?.GotoAndStop(CurrentHair);
                }

                if (CurrentFaceWear == 20)
                    head.GetNode("hood")?.SetBaseColor(FaceWearColour);

                if (CurrentHat != 0 && CurrentHat != 28)
                {
                    head.GetNode("hat")?.Show();
                    head.GetNode("hat")?.GotoAndStop(CurrentHat);
                    head.GetNode("hatBack")?.Show();
                    head.GetNode("hatBack")?.GotoAndStop(CurrentHat);
                    if (HatIsColourable(CurrentHat))
                    {
                        head.GetNode("hat")?.SetBaseColor(HatColour);
                        head.GetNode("hatBack")?.SetBaseColor(HatColour);
                    }
                }
                else
                {
                    head.GetNode("hat")?.Hide();
                    head.GetNode("hatBack")?.Hide();
                }

                if (CurrentFaceWear != 0 && FacewearCanBeSeen())
                {
                    head.GetNode("facewear")?.Show();
                    head.GetNode("facewear")?.GotoAndStop(CurrentFaceWear);
                    if (FacewearIsColourable(CurrentFaceWear))
                        head.GetNode("facewear")?.SetBaseColor(FaceWearColour);
                }
                else
                    head.GetNode("facewear")?.Hide();

                // Hat 36 pushes the hair texture down under the hat.
                AnimatedSprite hair = head.GetNode("h", true, 40, true);
                if (hair != null && hair.Sprite != null)
                {
                    if (hair.TextureOffset == 0f && CurrentHat == 36 && head.GetNode("hat") != null)
                        hair.OffsetTexture((int)(hair.Sprite.TextureRect.Height - head.GetNode("hat").SpriteOriginTexture.Y + 12));
                    else if (hair.TextureOffset != 0 && CurrentHat != 36)
                        hair.OffsetTexture(0);
                }
            }

            AnimatedSprite body = Model.Anim.GetNode("body");
            if (body != null)
            {
                // Bodies with maggots are 40 frames on.
                body.GotoAndStop(MaggotCount > 0 ? CurrentBody + 40 : CurrentBody);
                if (BodyColour != Color.White)
                    body.SetBaseColor(BodyColour, false);
                UpdateMaggots();
            }

            // The weapons carried but not in hand: the sidearm holstered while another weapon is
            // held, the special on the back while neither gun is held.
            AnimatedSprite carriedSidearm = Model.Anim.GetNode("sidearm");
            if (carriedSidearm != null)
            {
                if (CurrentWeapon != 1 && Weapon_Sidearm != null && Weapon_Sidearm.Frame != 0)
                {
                    carriedSidearm.GotoAndStop(Weapon_Sidearm.Frame);
                    carriedSidearm.Show();
                }
                else
                    carriedSidearm.Hide();
            }

            AnimatedSprite carriedSpecial = Model.Anim.GetNode("special");
            if (carriedSpecial != null)
            {
                if (CurrentWeapon > 2 && Weapon_Special != null)
                {
                    carriedSpecial.GotoAndStop(Weapon_Special.Frame);
                    carriedSpecial.Show();
                }
                else
                    carriedSpecial.Hide();
            }

            AnimatedSprite melee = Model.Anim.GetNode("melee");
            if (melee != null && Weapon_Melee != null)
            {
                if (Weapon_MeleeID <= 0)
                    melee.Hide();
                else
                    melee.GotoAndStop(Weapon_Melee.Frame);
            }

            UpdateNodesArmfront();

            AnimatedSprite armBack = Model.Anim.GetNode("armback");
            if (armBack != null)
            {
                armBack.GotoAndStop(CurrentBody);
                if (BodyColour != Color.White)
                    armBack.SetBaseColor(BodyColour, false);
            }

            UpdateZombieSurfNodes();
        }

        /// <summary>
        /// Puts the weapon in hand on the front arm: the arm's frame is the current weapon (1
        /// sidearm, 2 special, 3 dynamite, 12 shovel, 13 and 14 a stabbing weapon), the weapon
        /// node in it shows that weapon's frame, and the arm itself wears the body's frame and
        /// colour. The sidearm's visibility is left to mounting a gun while one is mounted.
        /// </summary>
        private void UpdateNodesArmfront()
        {
            AnimatedSprite armFront = Model.Anim?.GetNode("armfront");
            if (armFront == null)
                return;

            armFront.GotoAndStop(CurrentWeapon);

            AnimatedSprite arm;
            if (CurrentWeapon == 1)
            {
                CurrentWeaponNodeName = "sidearm";
                AnimatedSprite sidearm = armFront.GetNode("sidearm");
                if (sidearm != null && Weapon_Sidearm != null && !UsingMountedGun)
                {
                    // HandBlast and AcidSpit have no sprite of their own (frame 0).
                    if (Weapon_Sidearm.Frame == 0)
                        sidearm.Hide();
                    else
                    {
                        sidearm.Show();
                        sidearm.GotoAndStop(Weapon_Sidearm.Frame);
                    }
                }
                arm = armFront.GetNode("arm", true);
            }
            else if (CurrentWeapon == 2)
            {
                CurrentWeaponNodeName = "special";
                if (Weapon_Special != null)
                    armFront.GetNode("special")?.GotoAndStop(Weapon_Special.Frame);
                arm = armFront.GetNode("arm", true);
            }
            else if (CurrentWeapon == 3)
            {
                CurrentWeaponNodeName = "anim";
                arm = armFront.GetNode("anim")?.GetNode("arm", true);
            }
            else if (CurrentWeapon == 13 || CurrentWeapon == 14)
            {
                CurrentWeaponNodeName = "wepAnim";
                arm = armFront.GetNode("wepAnim", true)?.GetNode("arm", true);
            }
            else
            {
                CurrentWeaponNodeName = "";
                arm = armFront.GetNode("arm", true);
            }

            if (arm != null)
            {
                arm.GotoAndStop(CurrentBody);
                if (BodyColour != Color.White)
                    arm.SetBaseColor(BodyColour, false);
            }
            else if (CurrentWeaponNodeName == "" && BodyColour != Color.White)
                armFront.SetBaseColor(BodyColour, false);
        }
    }
}
