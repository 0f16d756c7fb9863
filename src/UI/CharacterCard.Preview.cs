/*
 * Refreshes a character preview from its save data, so the card shows the chosen head, hat,
 * facewear, body, weapons and colours. UpdateCharacter walks the node tree under Character.Anim,
 * setting a frame on each node with GotoAndStop, hiding nodes that should not appear and tinting
 * the colourable ones. Rupert helpers decide which items can be tinted and whether facewear can be
 * seen. The head frame is set first because the hat, facewear and hair nodes looked up afterwards
 * sit under it. At the end, a MainMenu in local co-op mode is told to refresh its selectors for
 * this save's ID.
 */
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Primary;
using Sentry;
using SFML.Graphics;
using SFML.System;
using System.Runtime.CompilerServices;

namespace TALBETRA.UI
{
    internal partial class CharacterCard : Button
    {
        public void UpdateCharacter()
        {
            // Nothing happens unless the character, its animation and the save data all exist, so
            // a card without save data keeps whatever it last showed.
            if (Character != null && Character.Anim != null && SaveData != null)
            {
                // The order of these branches matters. Hat 28 is checked before any facewear
                // value, so it takes priority over facewear. Some facewear values replace the head
                // frame entirely, and only when none of them match does the head use SaveData.Head
                // and show hair.
                if (SaveData.Hat == 28)
                    Character.Anim.GetNode("head").GotoAndStop(46);
                else if (SaveData.Facewear == 18)
                    Character.Anim.GetNode("head").GotoAndStop(42);
                else if (SaveData.Facewear == 20)
                {
                    Character.Anim.GetNode("head").GotoAndStop(43);
                    // The frame may have no hood node, so it is checked for null before it is
                    // tinted.
                    dynamic hood = Character.Anim.GetNode("head").GetNode("hood");
                    if (hood != null)
                        hood.SetColor(FacewearColour);
                }
                else if (SaveData.Facewear == 21)
                    Character.Anim.GetNode("head").GotoAndStop(44);
                else if (SaveData.Facewear == 22)
                    Character.Anim.GetNode("head").GotoAndStop(45);
                else if (SaveData.Facewear == 29)
                {
                    Character.Anim.GetNode("head").GotoAndStop(47);
                    // This mask's frame follows the saved hair value, so the mask changes with the
                    // hair choice.
                    Character.Anim.GetNode("head").GetNode("huggerMask").GotoAndStop(SaveData.Hair);
                }
                else if (SaveData.Facewear == 30)
                {
                    Character.Anim.GetNode("head").GotoAndStop(48);
                    Character.Anim.GetNode("head").GetNode("spitterMask").GotoAndStop(1);
                }
                else if (SaveData.Facewear == 31)
                    Character.Anim.GetNode("head").GotoAndStop(49);
                else
                {
                    Character.Anim.GetNode("head").GotoAndStop(SaveData.Head);
                    // This head frame may have no hair node, so it is checked for null before its
                    // frame is set.
                    dynamic hair = Character.Anim.GetNode("head").GetNode("h", true, 20);
                    if (hair != null)
                        hair.GotoAndStop(SaveData.Hair);
                }

                // Hat 28 is left out here because the head frame already handles it, so its
                // separate hat and hatBack nodes are hidden.
                if (SaveData.Hat != 0 && SaveData.Hat != 28)
                {
                    // The front and back hat layers get the same frame and colour so that they
                    // match.
                    Character.Anim.GetNode("head").GetNode("hat").GotoAndStop(SaveData.Hat);
                    Character.Anim.GetNode("head").GetNode("hatBack").GotoAndStop(SaveData.Hat);
                    if (Rupert.HatIsColourable(SaveData.Hat))
                    {
                        Character.Anim.GetNode("head").GetNode("hat").SetColor(HatColour);
                        Character.Anim.GetNode("head").GetNode("hatBack").SetColor(HatColour);
                    }
                }
                else
                {
                    Character.Anim.GetNode("head").GetNode("hat").Hide();
                    Character.Anim.GetNode("head").GetNode("hatBack").Hide();
                }

                // Facewear is drawn only when one is chosen and Rupert.FacewearCanBeSeen allows it
                // with the current hat; otherwise the node is hidden.
                if (SaveData.Facewear != 0 && Rupert.FacewearCanBeSeen(SaveData.Facewear, SaveData.Hat))
                {
                    Character.Anim.GetNode("head").GetNode("facewear").GotoAndStop(SaveData.Facewear);
                    if (Rupert.FacewearIsColourable(SaveData.Facewear))
                        Character.Anim.GetNode("head").GetNode("facewear").SetColor(FacewearColour);
                }
                else Character.Anim.GetNode("head").GetNode("facewear").Hide();

                AnimatedSprite animatedSprite = Character.Anim.GetNode("head").GetNode("h", true, 40, true);
                if (animatedSprite != null)
                {
                    // Hat 36 shifts the texture of node "h" by the sprite rect height minus the
                    // hat's origin Y, plus 14. For example, a height of 60 and an origin Y of 20
                    // give an offset of 54. The TextureOffset check applies the shift only once
                    // and resets it to 0 for any other hat, so repeated calls don't add up.
                    bool hatOffset = animatedSprite.TextureOffset == 0 && SaveData.Hat == 36;
                    if (hatOffset)
                        animatedSprite.OffsetTexture((int)(animatedSprite.Sprite.TextureRect.Height - Character.Anim.GetNode("head").GetNode("hat").SpriteOriginTexture.Y + 14));
                    else if (animatedSprite.TextureOffset != 0 && SaveData.Hat != 36)
                        animatedSprite.OffsetTexture(0f);
                }

                Character.Anim.GetNode("body").GotoAndStop(SaveData.Body);

                // With no special weapon, the sidearm is drawn in the front arm at frame 1. With a
                // special weapon, the front arm switches to frame 2 to hold it, and the sidearm
                // moves to its own node.
                if (SaveData.Weapon_SpecialID == 0)
                {
                    Character.Anim.GetNode("special").Hide();
                    Character.Anim.GetNode("sidearm").Hide();
                    Character.Anim.GetNode("armfront").GotoAndStop(1);
                    Character.Anim.GetNode("armfront").GetNode("sidearm").GotoAndStop(SaveData.Weapon_SidearmID);
                    // Sidearm IDs of 5 and above can have a wire child, which is reset to its
                    // first frame. The ?. operator skips sidearms that have no wire.
                    if (SaveData.Weapon_SidearmID >= 5)
                    {
                        dynamic wire = Character.Anim.GetNode("armfront").GetNode("sidearm").GetNode("wire");
                        wire?.GotoAndStop(1);
                    }
                }
                else
                {
                    Character.Anim.GetNode("special").Hide();
                    Character.Anim.GetNode("sidearm").GotoAndStop(SaveData.Weapon_SidearmID);
                    if (SaveData.Weapon_SidearmID >= 5)
                    {
                        dynamic wire = Character.Anim.GetNode("sidearm").GetNode("wire");
                        wire?.GotoAndStop(1);
                    }
                    Character.Anim.GetNode("armfront").GotoAndStop(2);
                    Character.Anim.GetNode("armfront").GetNode("special").GotoAndStop(SaveData.Weapon_SpecialID);
                    // Weapon 17's launcher is placed at DynamiteLauncher.WeaponOffset divided by
                    // the texture scale. For example, an offset of (10, 4) at scale 2 becomes (5,
                    // 2).
                    if (SaveData.Weapon_SpecialID == 17 && Character.Anim.GetNode("armfront").GetNode("special").GetNode("launcher") != null)
                        Character.Anim.GetNode("armfront").GetNode("special").GetNode("launcher").Position = DynamiteLauncher.WeaponOffset * (1f / Character.Anim.Data.TextureScale);
                }

                Character.Anim.GetNode("armfront").GetNode("arm", true).GotoAndStop(SaveData.Body);
                Character.Anim.GetNode("armfront").Rotation = 45;
                Character.Anim.GetNode("armback").GotoAndStop(SaveData.Body);
                // If the front arm has a second hand, that hand is placed at the special weapon's
                // hand position, scaled the same way, and UpdateArmBack then adjusts the back arm.
                // Otherwise the back arm takes a fixed 45-degree pose, with ScaleX reset to 1.
                if (Character.Anim.GetNode("armfront").NodeExists("hand2"))
                {
                    dynamic hand = Character.Anim.GetNode("armfront").GetNode("hand2");
                    Vector2f handPos = GetWeaponHandPos(SaveData.Weapon_SpecialID);
                    hand.Position = handPos * (1f / Character.Anim.Data.TextureScale);
                    if (SaveData.Weapon_SpecialID == 16)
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

                // For bodies 1 and 21, a white BodyColour is left as it is. In every other case
                // the colour is recalculated: bodies 31 and 11 get a fixed orange, colourable
                // bodies use the saved RGB, and all others are white. The result is applied to the
                // body and both arms so that all three match.
                if (!((SaveData.Body == 1 || SaveData.Body == 21) && BodyColour == Color.White))
                {
                    if (SaveData.Body == 31 || SaveData.Body == 11) BodyColour = new Color(241, 114, 29);
                    else if (Rupert.BodyIsColourable(SaveData.Body)) BodyColour = new Color(SaveData.BodyR, SaveData.BodyG, SaveData.BodyB);
                    else BodyColour = Color.White;

                    Character.Anim.GetNode("body").SetBaseColor(BodyColour, false);
                    Character.Anim.GetNode("armback").SetBaseColor(BodyColour, false);
                    Character.Anim.GetNode("armfront").GetNode("arm", true).SetBaseColor(BodyColour, false);
                }

                Character.Anim.GetNode("melee").GotoAndStop(SaveData.Weapon_MeleeID);

                // In local co-op, the main menu's selectors show this same look, so the menu is
                // told to refresh for this save's ID.
                if (UI is MainMenu && (UI as MainMenu).LocalCoopMode) (UI as MainMenu).UpdateSelectorsCharacterLook(SaveData.ID);
            }
        }
    }
}
