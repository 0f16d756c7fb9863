/*
 * Updates the customiser's preview character so it matches the player's saved look and equipped
 * weapons. UpdateCharacter computes BodyColour, then sets frames, visibility, tints and positions
 * on the character's animation nodes: head and hair, the two hat layers, facewear, body, the
 * weapon arms and the melee weapon. How the arms are posed depends on the equipped special and
 * sidearm, and UpdateArmBack is called once the second hand is placed.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Special;
using TALBETRA.Entities.Characters;
using TALBETRA.Weapons.Primary;
using TALBETRA.Display;
using TALBETRA.Effects;

namespace TALBETRA.UI
{
    partial class CharacterCustomiser
    {
        public void UpdateCharacter()
        {
            if (Game.Players[PlayerNo] == null) return;

            // BodyColour is set before the Character and Player checks, so it is refreshed even
            // when the preview has nothing to draw yet. Bodies 31 and 11 always get a fixed
            // colour; other colourable bodies use the saved RGB values, and the rest are white.
            if (SaveData.Body == 31 || SaveData.Body == 11) BodyColour = new Color(241, 114, 29);
            else if (Rupert.BodyIsColourable(SaveData.Body)) BodyColour = new Color(SaveData.BodyR, SaveData.BodyG, SaveData.BodyB);
            else BodyColour = Color.White;
            if (Character == null || Character.Anim == null) return;
            if (Player == null) return;

            Character.Anim.GetNode("head").GotoAndStop(SaveData.Head);

            //hair
            dynamic hairhat = Character.Anim.GetNode("head").GetNode("h", true, 20);
            // The lookup can return null, so the hair frame is only set when the node is found.
            if(hairhat != null)
                hairhat.GotoAndStop(SaveData.Hair);

            // Hats 0 and 28 hide both hat layers. Any other hat sets the front and back layers to
            // the same frame, so the two halves always match. Player.HatColour is applied only
            // when the hat is colourable.
            if (Player.CurrentHat != 0 && Player.CurrentHat != 28)
            {
                Character.Anim.GetNode("head").GetNode("hat").Show();
                Character.Anim.GetNode("head").GetNode("hat").GotoAndStop(Player.CurrentHat);

                Character.Anim.GetNode("head").GetNode("hatBack").Show();
                Character.Anim.GetNode("head").GetNode("hatBack").GotoAndStop(Player.CurrentHat);
                if (Rupert.HatIsColourable(Player.CurrentHat))
                {
                    Character.Anim.GetNode("head").GetNode("hat").SetColor(Player.HatColour);
                    Character.Anim.GetNode("head").GetNode("hatBack").SetColor(Player.HatColour);
                }
            }
            else
            {
                Character.Anim.GetNode("head").GetNode("hat").Hide();
                Character.Anim.GetNode("head").GetNode("hatBack").Hide();
            }

            // Facewear is shown only when it is nonzero and Rupert.FacewearCanBeSeen allows it
            // with the current hat.
            if (Player.CurrentFaceWear != 0 && Rupert.FacewearCanBeSeen(Player.CurrentFaceWear, Player.CurrentHat))
            {
                Character.Anim.GetNode("head").GetNode("facewear").Show();
                Character.Anim.GetNode("head").GetNode("facewear").GotoAndStop(Player.CurrentFaceWear);
                if (Rupert.FacewearIsColourable(Player.CurrentFaceWear))
                {
                    Character.Anim.GetNode("head").GetNode("facewear").SetColor(Player.FaceWearColour);
                }
            }                
            else Character.Anim.GetNode("head").GetNode("facewear").Hide();

            AnimatedSprite hat = Character.Anim.GetNode("head").GetNode("h", true, 40, true);
            if (hat != null)
            {
                // The offset is reset to 0 on every call so an earlier hat's offset does not carry
                // over. For example, a texture height of 50 and a hat origin Y of 20 give an
                // offset of 42.
                hat.OffsetTexture(0);
                if (Player.CurrentHat == 36)//Stylin shades
                    hat.OffsetTexture((int)(hat.Sprite.TextureRect.Height - Character.Anim.GetNode("head").GetNode("hat").SpriteOriginTexture.Y + 12));
            }

            Character.Anim.GetNode("body").GotoAndStop(SaveData.Body);

            //sidearm
            if (Player.Weapon_SpecialID == 0 || (Player.CurrentWeapon == 1 && !(Player.Weapon_SidearmID > 5)))
            {
                // This branch runs when there is no special, or when weapon 1 is current with a
                // sidearm ID of 5 or less. Front-arm frame 1 then holds the sidearm. With special
                // 3, current weapon 1 and sidearm 6, the else branch runs instead.
                Character.Anim.GetNode("special").Hide();
                Character.Anim.GetNode("sidearm").Hide();
                Character.Anim.GetNode("armfront").GotoAndStop(1);

                Character.Anim.GetNode("armfront").GetNode("sidearm").GotoAndStop(Player.Weapon_SidearmID);
                // For sidearm IDs of 5 and above, the wire child (if any) is reset to frame 1.
                if (Player.Weapon_SidearmID >= 5)
                {
                    dynamic wire = Character.Anim.GetNode("armfront").GetNode("sidearm").GetNode("wire");
                    if (wire != null)
                        wire.GotoAndStop(1);
                }
            }
            else
            {
                Character.Anim.GetNode("special").Hide();
                // Front-arm frame 2 holds the special, and the separate sidearm node shows the
                // sidearm, hidden for IDs above 5.
                Character.Anim.GetNode("sidearm").GotoAndStop(Player.Weapon_SidearmID);
                if (Player.Weapon_SidearmID > 5) 
                    Character.Anim.GetNode("sidearm").Hide();
                else if (Player.Weapon_SidearmID == 5)
                {
                    dynamic gun = Character.Anim.GetNode("sidearm").GetNode("wire");
                    if (gun != null)
                        gun.GotoAndStop(1);
                }

                Character.Anim.GetNode("armfront").GotoAndStop(2);
                Character.Anim.GetNode("armfront").GetNode("special").GotoAndStop(Player.Weapon_SpecialID);
                if (Player.Weapon_SpecialID == 17 && Character.Anim.GetNode("armfront").GetNode("special").GetNode("launcher") != null) 
                {
                    // Dividing by TextureScale converts the offset into node space, so a scale of
                    // 2 halves it.
                    Character.Anim.GetNode("armfront").GetNode("special").GetNode("launcher").Position = DynamiteLauncher.WeaponOffset * (1f / Character.Anim.Data.TextureScale);
                }
            }

            //arm        
            Character.Anim.GetNode("armfront").GetNode("arm", true).GotoAndStop(SaveData.Body);

            //back hand
            Character.Anim.GetNode("armfront").Rotation = 45;
            Character.Anim.GetNode("armback").GotoAndStop(SaveData.Body);

            // Only some front-arm frames contain hand2. When it exists, it is moved to the
            // weapon's grip and the back arm follows through UpdateArmBack. Otherwise the back arm
            // returns to rotation 45 and scale 1, so a previous pose does not linger.
            if (Character.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                Vector2f WepOrigin = GetWeaponHandPos(Player.Weapon_SpecialID);
                Character.Anim.GetNode("armfront").GetNode("hand2").Position = WepOrigin * (1f / Character.Anim.Data.TextureScale);
                if (Player.Weapon_SpecialID == 16)
                {
                    Character.Anim.GetNode("armfront").GetNode("hand2").Rotation = -30;
                }
                UpdateArmBack();
            }
            else
            {
                Character.Anim.GetNode("armback").Rotation = 45;
                Character.Anim.GetNode("armback").ScaleX = 1;
            }

            //colour stuff
            Character.Anim.GetNode("body").SetBaseColor(BodyColour, false);
            // The back arm and the front arm take the same tint as the body so the skin stays
            // uniform.
            Character.Anim.GetNode("armback").SetBaseColor(BodyColour, false);
            Character.Anim.GetNode("armfront").GetNode("arm", true).SetBaseColor(BodyColour, false);

            //melee weapon
            Character.Anim.GetNode("melee").GotoAndStop(Player.Weapon_MeleeID);
        }
    }
}
