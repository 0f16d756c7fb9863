/*
 * Handles name-entry easter eggs in the character customiser and builds its side panels: a player
 * HUD, equipment and perk editors gated by build upgrades, and a grey overlay. Typing a recognised
 * name forces a gender and head index, and one name also sets a body and unlocks it in save data.
 * AddPlayerHUD must run before SetPlayerNo can fill the HUD, because SetPlayerNo does nothing
 * while PlayerHUD is null. When a HUD exists, ToggleOverGrey inserts the overlay at the HUD
 * backing's child index, so the backing and HUD draw above the grey.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI {
    partial class CharacterCustomiser : UserInterface {
        /// <summary>
        /// Runs on each text change and matches the trimmed, lower-cased name, so case and
        /// surrounding spaces don't matter.
        /// </summary>
        void OnCharNameChanged(object source, TextChangedEventArgs e) {
            // Every recognised name has at least seven characters, so shorter raw input exits
            // before any string work.
            if (InputCharName.DisplayedString.Length < 7)
                return;

            string toTest = InputCharName.DisplayedString.Trim().ToLowerInvariant();

            // Checked again after trimming, since surrounding spaces can lift the raw length to
            // seven or more.
            if (toTest.Length < 7)
                return;

            // Each match applies its settings and returns; any other name leaves the current
            // choices untouched.
            switch (toTest) {
                case "grumparin":
                    SetGender(false);
                    SetHead(61);
                    return;

                case "grumpdan":
                    SetGender(false);
                    SetHead(62);
                    return;

                case "grumpross":
                    SetGender(false);
                    SetHead(63);
                    return;

                case "grumpbarry":
                    SetGender(false);
                    SetHead(64);
                    return;

                case "grumpbrian":
                    SetGender(false);
                    SetHead(65);
                    return;

                case "cmdrholly":
                    SetGender(true);
                    SetHead(66);
                    return;

                case "kkgsuzy":
                    SetGender(true);
                    SetHead(67);
                    return;

                case "dexbonus":
                    SetGender(true);
                    SetHead(68);
                    SetBody(31, new Color(241, 114, 29));
                    // The bodies list is rebuilt only when the unlock flag actually changes, so
                    // retyping the name doesn't rebuild it.
                    if (!SaveData.BodyUnlocks[0]) {
                        SaveData.BodyUnlocks[0] = true;
                        SetupBodiesList();
                    }
                    return;

                case "jessecox":
                    SetGender(false);
                    SetHead(69);
                    return;

                case "totalbiscuit":
                    SetGender(false);
                    SetHead(70);
                    return;

                case "markiplier":
                    SetGender(false);
                    SetHead(71);
                    return;

                case "pewdiepie":
                    SetGender(false);
                    SetHead(72);
                    return;

                case "jacksepticeye":
                    SetGender(false);
                    SetHead(73);
                    return;

                case "projared":
                    SetGender(false);
                    SetHead(74);
                    return;

                case "completionist":
                    SetGender(false);
                    SetHead(75);
                    return;

                case "finishist":
                    SetGender(false);
                    SetHead(76);
                    return;
            }
        }

        public void AddPlayerHUD() {
            PlayerHUDBack = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/playerInfoBack.xml", true, true);
            // Centred 178 pixels left of the screen midpoint, and placed 125 pixels below the
            // bottom edge, out of view.
            PlayerHUDBack.Position = new Vector2f(Game.Size.X / 2f - 178, (Game.Size.Y + 125f));
            AddChild(PlayerHUDBack, true, true);

            PlayerHUD = new PlayerHUD(Game, "", 10, false, PlayerNo, -1);
            PlayerHUD.Position = PlayerHUDBack.Position + new Vector2f(50, 10);
            // The Y the HUD is meant to reach, 115 pixels above the bottom edge.
            PlayerHUDYTarget = Game.Size.Y - 115;

            PlayerHUD.KillStreakTracker.Visible = false;
            // Fills name, money and profile now that PlayerHUD exists.
            SetPlayerNo(PlayerNo);
            AddChild(PlayerHUD, true, true);
        }

        public void SetPlayerNo(int playerNo) {
            PlayerNo = playerNo;

            // A PlayerNo of -1 means no player, and the count check keeps the index in range.
            if (PlayerHUD != null && PlayerNo != -1 && PlayerNo < Game.Players.Count) {
                if (Game.Players[PlayerNo] == null) return;
                PlayerHUD.PlayerName.DisplayedString = Game.Players[PlayerNo].Name;
                PlayerHUD.PlayerName.Font = Fonts.GetFont(Game.Players[PlayerNo].NameFont);
                var bounds = PlayerHUD.PlayerName.GetGlobalBounds();
                // Shrinks the font two points at a time until the name is under 160 pixels wide; a
                // 190-pixel name at size 30 goes to 28, 26 and so on until it fits.
                while (bounds.Width >= 160) {
                    PlayerHUD.PlayerName.CharacterSize -= 2;
                    bounds = PlayerHUD.PlayerName.GetGlobalBounds();
                }
                PlayerHUD.SetMoney(Game.Players[PlayerNo].Money);
                // The profile is refreshed only when the icon has a head node.
                if (PlayerHUD.Icon == null) return;
                if (PlayerHUD.Icon.NodeExists("head", true))
                    PlayerHUD.UpdateProfile(PlayerNo); 
            }
        }

        public void AddSurvivorEquipEditor() {
            // Without build upgrades, or with a null player entry, no editor is created.
            if (Game.Players[PlayerNo]?.SaveData.BuildUpgrades == null) return;
            // Placed at the top-left of the centred Back panel, shifted 160 pixels left.
            SurvivorEquipEditor = new SurvivorEquipEditor(this, 13, new Vector2f((Game.Size.X - Back.Size.X) / 2f, (Game.Size.Y - Back.Size.Y) / 2f) + new Vector2f(-160, 0));
            AddChild(SurvivorEquipEditor, true, true);
        }

        public void AddSurvivorPerkEditor(HealthHearts healthUI) {
            // The perk editor needs at least one of bu18 or bu31, and both flags are passed on to
            // it.
            if (Game.Players[PlayerNo]?.SaveData.BuildUpgrades == null ||
                (!Game.Players[PlayerNo].SaveData.BuildUpgrades.bu18 && !Game.Players[PlayerNo].SaveData.BuildUpgrades.bu31))
                return;
            SurvivorPerkEditor = new SurvivorPerkEditor(this, SaveData, 14, new Vector2f((Game.Size.X - Back.Size.X) / 2f, (Game.Size.Y - Back.Size.Y) / 2f) + new Vector2f(338, -70), Game.Players[PlayerNo].SaveData.BuildUpgrades.bu18, Game.Players[PlayerNo].SaveData.BuildUpgrades.bu31);
            SurvivorPerkEditor.HealthUI = healthUI;
            AddChild(SurvivorPerkEditor, true, true);
        }

        public void ToggleOverGrey(bool show) {
            // Created once, on the first show, fully transparent.
            if (OverGrey == null & show) {
                OverGrey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y)) {
                    FillColor = new Color(0, 0, 0, 0)
                };
                if (PlayerHUD != null)
                    AddChildAt(OverGrey, GetChildIndex(PlayerHUDBack), true);
                else
                    AddChild(OverGrey, true, true);
            }
            // The alpha target is 140 of 255 when shown and 0 when hidden; the rectangle stays a
            // child after hiding.
            OverGreyAlphaTarget = (byte)(show ? 140 : 0);
        }
    }
}
