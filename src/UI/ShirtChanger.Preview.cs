/*
 * Applies the outfit held in SaveData to the player's character and then redraws the menu's
 * preview figure to match. The body index and a derived BodyColour are written to the player's
 * character first; non-colourable bodies also tint its model white right away. The colour then
 * goes to the in-game HUD and the shop HUD. The rest poses the separate Character animation: head
 * frame, hat, facewear, hair texture offset, arms and the weapons the character holds, with body
 * colour tinted last. BodyColour is a field, so the colour from this call stays there after it
 * returns.
 */
namespace TALBETRA.UI
{
    internal partial class ShirtChanger : UserInterface
    {
        private void UpdateCharacter()
        {
            // With no player in this slot there is nothing to apply, so neither the character nor
            // the preview changes.
            if (Game.Players[PlayerNo] == null)
                return;

            Entities.Characters.Rupert me = Game.Players[PlayerNo].Character as Entities.Characters.Rupert;

            me.CurrentBody = SaveData.Body;

            // Bodies 31 and 11 always get this fixed colour, whatever RGB is saved; other
            // colourable bodies use the saved RGB.
            if(SaveData.Body == 31 || SaveData.Body == 11)
                BodyColour = new SFML.Graphics.Color(241, 114, 29);
            else if (Entities.Characters.Rupert.BodyIsColourable(SaveData.Body))
                BodyColour = new SFML.Graphics.Color(SaveData.BodyR, SaveData.BodyG, SaveData.BodyB);
            else
            {
                // Only this branch tints the player's model directly; for the other branches the
                // colour reaches the model through me.BodyColour below.
                BodyColour = SFML.Graphics.Color.White;
                me.Model.Anim.GetNode("body").SetBaseColor(BodyColour);

                // The front arm sprite is looked up as a nested "arm" node first, falling back to
                // the "armfront" node itself when none is found.
                Display.AnimatedSprite sa = (Display.AnimatedSprite)me.Model.Anim.GetNode("armfront").GetNode("arm", true);
                if (sa == null)
                {
                    sa = (Display.AnimatedSprite)me.Model.Anim.GetNode("armfront");
                }

                if(sa != null)
                    sa.SetBaseColor(BodyColour, true, false);

                Display.AnimatedSprite sa2 = (Display.AnimatedSprite)me.Model.Anim.GetNode("armback", true);
                if (sa2 != null)
                    sa2.SetBaseColor(BodyColour, true, false);
            }

            me.BodyColour = BodyColour;

            // Count is checked before indexing so an empty HUD list doesn't throw.
            if (Game.HUD != null && Game.HUD.Players.Count > 0 && Game.HUD.Players[PlayerNo] != null)
                Game.HUD.Players[PlayerNo].SetBody(SaveData.Body, BodyColour);

            if (Shop != null)
                Shop.PlayerHUD.SetBody(SaveData.Body, BodyColour);

            // From here on only the preview animation is changed; without one, the character and
            // HUDs are already updated and the method stops.
            if (Character == null || Character.Anim == null)
                return;

            // Only the first matching case picks the head frame, so hat 28 wins over any facewear,
            // and the hair node is set only in the final default case.
            if(me.CurrentHat == 28)
            {
                Character.Anim.GetNode("head").GotoAndStop(46);
            }
            else if (me.CurrentFaceWear == 18)
            {
                Character.Anim.GetNode("head").GotoAndStop(42);
            }
            else if (me.CurrentFaceWear == 20)
            {
                Character.Anim.GetNode("head").GotoAndStop(43);
                var hood = Character.Anim.GetNode("head").GetNode("hood");
                if (hood != null)
                {
                    hood.SetColor(me.FaceWearColour);
                }
            }
            else if (SaveData.Facewear == 21)
            {
                Character.Anim.GetNode("head").GotoAndStop(44);
            }
            else if (SaveData.Facewear == 22)
            {
                Character.Anim.GetNode("head").GotoAndStop(45);
            }
            else if (SaveData.Facewear == 29)
            {
                Character.Anim.GetNode("head").GotoAndStop(47);
                // The mask's frame follows the saved hair index.
                Character.Anim.GetNode("head").GetNode("huggerMask").GotoAndStop(SaveData.Hair);
            }
            else if (SaveData.Facewear == 30)
            {
                Character.Anim.GetNode("head").GotoAndStop(48);
                Character.Anim.GetNode("head").GetNode("spitterMask").GotoAndStop(1);
            }
            else if (me.CurrentFaceWear == 31)
            {
                Character.Anim.GetNode("head").GotoAndStop(49);
            }
            else
            {
                Character.Anim.GetNode("head").GotoAndStop(SaveData.Head);

                var h = Character.Anim.GetNode("head").GetNode("h", true, 20);
                if (h != null)
                {
                    h.GotoAndStop(SaveData.Hair);
                }
            }

            // Hat 0 and hat 28 both hide the hat layers; hat 28 is already drawn through the head
            // frame chosen above.
            if (me.CurrentHat != 0 && me.CurrentHat != 28)
            {
                Character.Anim.GetNode("head").GetNode("hat").Show();
                Character.Anim.GetNode("head").GetNode("hat").GotoAndStop(me.CurrentHat);

                Character.Anim.GetNode("head").GetNode("hatBack").Show();
                Character.Anim.GetNode("head").GetNode("hatBack").GotoAndStop(me.CurrentHat);

                if (Entities.Characters.Rupert.HatIsColourable(me.CurrentHat))
                {
                    Character.Anim.GetNode("head").GetNode("hat").SetColor(me.HatColour);
                    Character.Anim.GetNode("head").GetNode("hatBack").SetColor(me.HatColour);
                }
            }
            else
            {
                Character.Anim.GetNode("head").GetNode("hat").Hide();
                Character.Anim.GetNode("head").GetNode("hatBack").Hide();
            }

            // Facewear is drawn only when one is worn and FacewearCanBeSeen allows it with the
            // current hat.
            if (me.CurrentFaceWear != 0 && Entities.Characters.Rupert.FacewearCanBeSeen(me.CurrentFaceWear, me.CurrentHat))
            {
                Character.Anim.GetNode("head").GetNode("facewear").Show();
                Character.Anim.GetNode("head").GetNode("facewear").GotoAndStop(me.CurrentFaceWear);

                if (Entities.Characters.Rupert.FacewearIsColourable(me.CurrentFaceWear))
                {
                    Character.Anim.GetNode("head").GetNode("facewear").SetColor(me.FaceWearColour);
                }
            }
            else
            {
                Character.Anim.GetNode("head").GetNode("facewear").Hide();
            }

            // Hat 36 shifts the hair texture by its rect height minus the hat's origin Y plus 12,
            // e.g. height 60 and origin 20 give 52. Checking TextureOffset first means the shift
            // is applied once and reset only when another hat is worn.
            Display.AnimatedSprite h1 = (Display.AnimatedSprite)Character.Anim.GetNode("head").GetNode("h", true, 40, true);

            if (h1 != null)
            {
                if (h1.TextureOffset == 0 && me.CurrentHat == 36)
                {
                    h1.OffsetTexture((int)(h1.Sprite.TextureRect.Height - Character.Anim.GetNode("head").GetNode("hat").SpriteOriginTexture.Y + 12));
                }
                else if (h1.TextureOffset != 0 && me.CurrentHat != 36)
                    h1.OffsetTexture(0);
            }

            Character.Anim.GetNode("body").GotoAndStop(SaveData.Body);

            // && binds tighter than ||, so this reads: no special weapon, or weapon 1 is current
            // with a sidearm ID of 5 or less.
            if (me.Weapon_SpecialID == 0 || me.CurrentWeapon == 1 && me.Weapon_SidearmID <= 5)
            {
                Character.Anim.GetNode("special").Hide();

                Character.Anim.GetNode("sidearm").Hide();

                // Frame 1 of the front arm holds the sidearm; the else branch uses frame 2 for the
                // special weapon.
                Character.Anim.GetNode("armfront").GotoAndStop(1);

                Character.Anim.GetNode("armfront").GetNode("sidearm").GotoAndStop(me.Weapon_SidearmID);

                if (me.Weapon_SidearmID >= 5)
                {
                    Character.Anim.GetNode("armfront").GetNode("sidearm").GetNode("wire")?.GotoAndStop(1);
                }
            }
            else
            {
                Character.Anim.GetNode("special").Hide();

                Character.Anim.GetNode("sidearm").GotoAndStop(me.Weapon_SidearmID);

                // Sidearms above 5 are hidden on the separate sidearm node, while 5 resets its
                // wire child.
                if (me.Weapon_SidearmID > 5)
                {
                    Character.Anim.GetNode("sidearm").Hide();
                }
                else if (me.Weapon_SidearmID == 5)
                {
                    Character.Anim.GetNode("sidearm").GetNode("wire")?.GotoAndStop(1);
                }

                Character.Anim.GetNode("armfront").GotoAndStop(2);

                Character.Anim.GetNode("armfront").GetNode("special").GotoAndStop(me.Weapon_SpecialID);

                if (me.Weapon_SpecialID == 17 && Character.Anim.GetNode("armfront").GetNode("special").GetNode("launcher") != null)
                {
                    // The offset is divided by the texture scale, e.g. a scale of 2 halves it.
                    Character.Anim.GetNode("armfront").GetNode("special").GetNode("launcher").Position =
                        Weapons.Primary.DynamiteLauncher.WeaponOffset * (1 / (float)Character.Anim.Data.TextureScale);
                }
            }

            // Both arms follow the body index so their frames match the body.
            Character.Anim.GetNode("armfront").GetNode("arm", true).GotoAndStop(SaveData.Body);
            Character.Anim.GetNode("armfront").Rotation = 45;
            Character.Anim.GetNode("armback").GotoAndStop(SaveData.Body);

            // When the front arm has a second hand, its position comes from the special weapon's
            // hand offset scaled like the launcher, and UpdateArmBack poses the back arm;
            // otherwise the back arm is reset to a 45 degree rotation and unflipped scale.
            if(Character.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                SFML.System.Vector2f OffsetPos = GetWeaponHandPos(me.Weapon_SpecialID);

                Character.Anim.GetNode("armfront").GetNode("hand2").Position = (OffsetPos * (1 / (float)Character.Anim.Data.TextureScale));

                if(me.Weapon_SpecialID == 16)
                {
                    Character.Anim.GetNode("armfront").GetNode("hand2").Rotation = -30;
                }

                UpdateArmBack(me);
            }
            else
            {
                Character.Anim.GetNode("armback").Rotation = 45;
                Character.Anim.GetNode("armback").ScaleX = 1;
            }

            // Tinting comes after every frame change above, so the colour is set on the frames now
            // shown.
            Character.Anim.GetNode("body").SetBaseColor(BodyColour, false);
            Character.Anim.GetNode("armback").SetBaseColor(BodyColour, false);

            Character.Anim.GetNode("armfront").GetNode("arm", true).SetBaseColor(BodyColour, false);

            // The melee node is set whichever weapon branch ran.
            Character.Anim.GetNode("melee").GotoAndStop(me.Weapon_MeleeID);
        }
    }
}
