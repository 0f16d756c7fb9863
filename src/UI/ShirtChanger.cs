/*
 * Runs a modal panel over a hub shop where one player previews body and colour changes on their
 * character and then pays for them or backs out. Setup snapshots the player's current body and
 * colour and builds the panel at zero scale, and each Update then animates it open. Button presses
 * arrive in OnFunction as the integer ids below, which change the preview, commit it, or close.
 * Closing with esc restores the snapshot; closing without it keeps the change. The panel removes
 * itself once the close animation ends.
 */
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using TALBETRA.UI.Components;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using Steamworks;
using SFML.Window;
using TALBETRA.Network;

namespace TALBETRA.UI
{
    partial class ShirtChanger : UserInterface
    {
        /// <summary>
        /// Function ids passed to AddButton and to the ColourSetter, and routed back through
        /// OnFunction.
        /// </summary>
        private const int CANCEL = 0;
        private const int ACCEPT = 1;
        private const int CHANGE_BODY_LEFT = 2;
        private const int CHANGE_BODY_RIGHT = 3;
        private const int TOGGLE_COLOUR_SETTER = 4;
        private const int COLOUR_SETTER = 5;

        private HubShop Shop;
        private int Price = 0;

        public int PlayerNo = -1;

        private Layer Main;
        private RectangleShape Back;
        private RectangleShape Grey;
        private Button Button_Accept;
        private Button Button_Cancel;
        private Button ChangeBodyLeft;
        private Button ChangeBodyRight;
        private Button ChangeBodyColour;
        private ColourSetter ColourSetter;

        AnimatedSprite Character;
        Color BodyColour;

        List<int> Bodies;
        int OriginalBody;
        Color OriginalBodyColour;
        public SaveData SaveData;

        bool Closing = false;

        byte GreyAlphaTarget = 140;
        float MainScaleTarget = 1.05f;
        float MainScaleSpeed = 20.0f;

        /// <summary>
        /// Takes the player number from the shop, resolves that player's joystick and main player
        /// number, stores the price charged on accept, and builds the panel.
        /// </summary>
        public ShirtChanger(Game Game, HubShop shop, int price) : base (Game)
        { 
            CloseOnEsc = true;

            Shop = shop;
            PlayerNo = Shop.PlayerNo;
            MainPlayerJoystickID = GetJoystickID(PlayerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);

            this.Price = price;

            SetupGraphics(false);
        }

        /// <summary>
        /// Returns at once while no player is set, so every later step can index
        /// Game.Players[PlayerNo].
        /// </summary>
        public override void SetupGraphics(bool recreated)
        {
            if (PlayerNo == -1)
                return;

            SaveData = Game.Players[PlayerNo].SaveData;

            // The body and colour snapshot that Close(true) restores and that ACCEPT compares
            // against to decide whether anything was bought.
            OriginalBody = (Game.Players[PlayerNo].Character as Rupert).CurrentBody;
            OriginalBodyColour = (Game.Players[PlayerNo].Character as Rupert).BodyColour;

            BodyColour = OriginalBodyColour;

            // Seven base bodies come first, from 1 to 7 (or 21 to 27 for female saves). Then one
            // body is added for each true unlock entry at 11+i (or 31+i). For example, a male save
            // with unlocks [true, false, true] gives 1 to 7, 11 and 13.
            Bodies = new List<int>();
            for (int i = 0; i < 7; ++i)
                Bodies.Add((SaveData.Female ? 21 : 1) + i);

            for (int i = 0; i < SaveData.BodyUnlocks.Count; ++i)
            {
                if (SaveData.BodyUnlocks[i])
                    Bodies.Add((SaveData.Female ? 31 : 11) + i);
            }

            // On a rebuild, the old children are cleared first so the panel's elements are not
            // added twice.
            if (recreated)
                Clear(false);

            if (Game.Started)
            {
                if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard)
                    Game.CursorVisible = true;
            }

            // A full-screen overlay starts fully transparent, and Update fades it toward
            // GreyAlphaTarget.
            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey, true, true);

            Back = new RectangleShape(new Vector2f(300, 200));
            Back.FillColor = new Color(15, 15, 15, 200);
            Back.OutlineColor = new Color(255, 255, 255, 200);
            Back.OutlineThickness = 4.0f;

            Main = new Layer();
            Main.Position = new Vector2f((Game.Size.X - Back.Size.X) / 2, (Game.Size.Y - Back.Size.Y) / 2);
            AddChild(Main, true, true);

            Main.AddChild(Back, true, true);

            Button_Cancel = AddButton("gui/button/simpleCross.xml", CANCEL, Main);
            Button_Cancel.Position = new Vector2f(Back.Size.X + 2, Back.Size.Y);

            Button_Accept = AddButton("gui/button/simpleTick.xml", ACCEPT, Main);
            Button_Accept.Position = new Vector2f(Back.Size.X + 2, Back.Size.Y - 50);

            ChangeBodyLeft = AddButton("gui/button/arrow.xml", CHANGE_BODY_LEFT, Main);
            // A negative X scale mirrors the shared arrow graphic so that it points left.
            ChangeBodyLeft.ScaleX = -1.0f;
            ChangeBodyLeft.Position = new Vector2f(75, Back.Size.Y / 2);

            ChangeBodyRight = AddButton("gui/button/arrow.xml", CHANGE_BODY_RIGHT, Main);
            ChangeBodyRight.Position = new Vector2f(Back.Size.X - 75, ChangeBodyLeft.Y);

            ChangeBodyColour = AddButton("gui/button/colour.xml", TOGGLE_COLOUR_SETTER, Main);
            ChangeBodyColour.Position = new Vector2f(Back.Size.X - 30, ChangeBodyRight.Y);
            // The colour button, and below it the colour setter, are shown and enabled only when
            // the current save body is colourable.
            ChangeBodyColour.Visible = Rupert.BodyIsColourable(SaveData.Body);
            ChangeBodyColour.Enabled = ChangeBodyColour.Visible;

            ColourSetter = new ColourSetter(this, COLOUR_SETTER, OriginalBodyColour);
            ColourSetter.Position = new Vector2f((Back.Size.X - 310) / 2, 250);
            ColourSetter.AddPresets(new Color[] { new Color(226, 215, 183), new Color(95, 122, 152), new Color(131, 96, 55), new Color(102, 80, 61), new Color(213, 99, 74), new Color(189, 189, 189), new Color(120, 119, 210), new Color(255, 211, 88) });
            ColourSetter.Visible = ChangeBodyColour.Visible;
            ColourSetter.ComponentsEnabled = ColourSetter.Visible;
            Main.AddChild(ColourSetter, true, true);

            Character = Graphics.GetAnimatedSprite(Game, "character/rupert/rupert.xml", true, true);
            Character.GotoAndStop(1);
            UpdateCharacter();
            Character.Position = new Vector2f(Back.Size.X / 2 - 10, Back.Size.Y - 25);
            Main.AddChild(Character, true, true);

            SelectionDefault = ChangeBodyLeft;

            // These links set the joypad or keyboard navigation between buttons, with Cancel
            // leading down into the colour setter and the setter's red controls leading back up.
            Button_Accept.ComponentDown = Button_Cancel;
            Button_Accept.ComponentLeft = ChangeBodyColour;
            Button_Accept.ComponentUp = ChangeBodyRight;
            Button_Cancel.ComponentUp = Button_Accept;
            Button_Cancel.ComponentLeft = ChangeBodyColour;
            Button_Cancel.ComponentDown = ColourSetter.InputRed;
            ChangeBodyLeft.ComponentRight = ChangeBodyRight;
            ChangeBodyRight.ComponentLeft = ChangeBodyLeft;
            ChangeBodyRight.ComponentRight = ChangeBodyColour;
            ChangeBodyColour.ComponentLeft = ChangeBodyRight;
            ChangeBodyColour.ComponentRight = Button_Accept;
            ChangeBodyLeft.ComponentDown = Button_Accept;
            ChangeBodyRight.ComponentDown = Button_Accept;
            ChangeBodyColour.ComponentDown = Button_Accept;

            ColourSetter.SliderRed.ComponentUp = ChangeBodyColour;
            ColourSetter.InputRed.ComponentUp = ChangeBodyColour;

            if (!Game.NavigatedUIWithMouseLast)
                ChangeBodyLeft.Select(GetJoystickID(PlayerNo));

            // The panel starts at zero scale so that Update can grow it open.
            Main.SetScale(0.00f);

            // In local multiplayer, mouse input on each Button in Components is turned off for any
            // player other than player 0.
            if (Game.LocalMultiplayer && PlayerNo > 0)
            {
                for (int i = 0; i < Components.Count; ++i)
                {
                    if (Components[i] is Button)
                        (Components[i] as Button).MouseEnabled = false;
                }
            }
        }

        /// <summary>
        /// The default selection applies only when no colour setter exists, when it is hidden, or
        /// when nothing inside it is selected, so focus in the setter is not taken away.
        /// </summary>
        protected override bool SelectionDefaultOnlyIf()
        {
            return ColourSetter == null || !ColourSetter.Visible || ColourSetter.Selection == null;
        }

        public override void Close(bool esc = false)
        {
            base.Close(esc);

            // Esc or Cancel puts both the live character and the save data back to the snapshot
            // taken at setup.
            if (esc)
            {
                if (Game.Players[PlayerNo] != null)
                {
                    (Game.Players[PlayerNo].Character as Rupert).CurrentBody = OriginalBody;
                    (Game.Players[PlayerNo].Character as Rupert).BodyColour = OriginalBodyColour;
                }

                SaveData.Body = OriginalBody;
                SaveData.BodyR = OriginalBodyColour.R;
                SaveData.BodyG = OriginalBodyColour.G;
                SaveData.BodyB = OriginalBodyColour.B;
            }

            Closing = true;

            // Both targets are set to zero so that Update plays the close animation; the shop gets
            // input back right away.
            MainScaleTarget = 0.0f;
            GreyAlphaTarget = 0;

            Shop.ComponentsEnabled = true;
            ComponentsEnabled = false;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            
            // The overlay alpha eases toward its target at a rate of 8*dt.
            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8.0f * dt));

            // Opening overshoots to a 1.05 scale at speed 20. The else branch runs only once
            // ScaleX has exactly reached that target, and it then settles the panel to 1.0 at
            // speed 25. Closing always uses speed 30.
            if (Main.ScaleX != MainScaleTarget)
            {
                if (Closing)
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, 30.0f * dt, true, 0.005f));
                else
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, MainScaleSpeed * dt, true, 0.005f));

                // The panel is re-centred for its current scale. For example, at scale 0.5 the
                // 300-wide back is 150 wide, so X is (Game.Size.X - 150) / 2.
                Main.Position = new Vector2f((Game.Size.X - Back.Size.X * Main.ScaleX) / 2, (Game.Size.Y - Back.Size.Y * Main.ScaleY) / 2);
            }
            else if (MainScaleTarget == 1.05f)
            {
                MainScaleTarget = 1.0f;
                MainScaleSpeed = 25.0f;
            }

            if (Closing)
            {
                // The panel is removed only after the overlay is fully clear and the panel has
                // shrunk to nothing. The shop's reference is cleared so that it can open a new
                // one.
                if (Grey.FillColor.A == 0 && Main.ScaleX <= 0)
                {
                    Parent.RemoveChild(this);
                    Shop.ShirtChanger = null;
                }
            }
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch (id)
            {
                case CANCEL:
                    Close(true);
                    break;
                case ACCEPT:
                    // Bodies 11 and 31 are always given this fixed colour on accept, whatever
                    // colour was picked.
                    if (SaveData.Body == 31 || SaveData.Body == 11)
                        SetBodyColour(new Color(241, 114, 29), false);

                    // Only a change in body or RGB counts as a purchase, and alpha is ignored.
                    // With no change, the panel closes through the revert path and nothing is
                    // charged.
                    if (SaveData.Body != OriginalBody || 
                        (BodyColour.R != OriginalBodyColour.R || BodyColour.G != OriginalBodyColour.G || BodyColour.B != OriginalBodyColour.B))
                    {
                        (Game.Players[PlayerNo].Character as Rupert).NetworkObjectEvent(43, new object[] { (byte)SaveData.Body, BodyColour.R, BodyColour.G, BodyColour.B});
                        Shop.TakeMoney(Price);

                        int boughtShirtAmount;
                        // The Steam stat is raised by one only when Steamworks is enabled and the
                        // current value could be read.
                        if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_shirt", out boughtShirtAmount))
                            SteamUserStats.SetStat("bought_shirt", boughtShirtAmount + 1);

                        // Closes without esc, so the new body and colour are kept.
                        Close();
                    }
                    else
                        Close(true);
                    break;
                case CHANGE_BODY_LEFT:
                    ChangeBody(-1);
                    break;
                case CHANGE_BODY_RIGHT:
                    ChangeBody(1);
                    break;
                case TOGGLE_COLOUR_SETTER:
                    ToggleColourSetter();
                    break;
                case COLOUR_SETTER:
                    // A Color argument from the setter is applied to the preview at once. Any
                    // other argument is passed back to the ColourSetter to handle.
                    if (args[0] is Color)
                        SetBodyColour((Color)args[0], true);
                    else
                        ColourSetter.OnFunction(id, joystickID, args);
                    break;
                default:
                    break;
            }
        }
    }
}
