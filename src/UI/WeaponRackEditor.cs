/*
 * Lets a player choose the weapon a weapon rack displays. It darkens the screen, hides the rack's
 * own weapons, and lays out one item per primary, melee and sidearm slot in a single left-right
 * navigation chain inside a container that follows the rack. Opening freezes the player; Close
 * restores control, applies the chosen item to the rack and sets scale and alpha targets to zero.
 * Update then shrinks the container and removes the editor when its scale reaches zero. Accept or
 * shoot controls, a mouse release for keyboard players, and Escape close it; the mouse wheel moves
 * the selection.
 */
using System;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.UI.Components;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;

namespace TALBETRA.UI
{
    internal class WeaponRackEditor : UserInterface
    {
        public WeaponRack WeaponRack;
        public Rupert Player;
        /// <summary>
        /// Offset added to the camera position every Update to place the container.
        /// </summary>
        public Vector2f RackPosition;

        public static float GAP = 40f;

        DisplayObject Container;

        RectangleShape Grey;
        byte GreyAlphaTarget = 140;

        /// <summary>
        /// Index into Components of the chosen item; -1 means nothing is applied on Close.
        /// </summary>
        public int SelectedID = -1;
        /// <summary>
        /// 1 while open, 0 after Close; scrolling is ignored once it is 0.
        /// </summary>
        public float ScaleTarget = 1.0f;

        public WeaponRackEditor(Game Game, WeaponRack rack, Rupert player)
            : base(Game)
        {
            CloseOnEsc = true;

            WeaponRack = rack;
            Player = player;
            // Clients use control slot 0; otherwise the player's own number selects the control
            // config read in OnControlUsed.
            MainPlayerNo = !(!Game.Multiplayer || Game.IsServer) ? 0 : Player.PlayerNo;
            MainPlayerJoystickID = GetJoystickID(Player.PlayerNo);

            // The rack's own weapons are hidden while editing and shown again in Close.
            if (WeaponRack != null)
                WeaponRack.WeaponContainer.Visible = false;

            // Runs after Player and WeaponRack are assigned, since building the items reads both.
            SetupGraphics();
        }

        public override void Init()
        {
            base.Init();

            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        public override void Deinit()
        {
            base.Deinit();

            Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
        }

        protected override void OnNewWindow(object sender, EventArgs e)
        {
            base.OnNewWindow(sender, e);
            // Mouse handlers were attached to the previous window object, so they are
            // re-subscribed on the new one.
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        public override void SetupGraphics(bool recreated = false)
        {
            if (Player == null)
                return;

            base.SetupGraphics(recreated);

            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey);

            Container = new DisplayObject();
            AddChild(Container);


            AnimatedSprite rack = Graphics.GetAnimatedSprite(Game, "object/weaponRack.xml", false, true);
            rack.SetAlpha(180);
            Container.AddChild(rack);

            // Each item receives Components.Count as its index before being added, so its index
            // matches its position, which Close uses through SelectedID. Linking each item to the
            // previous one chains primary, melee and sidearm items into one row.
            for (int i = 0; i < WeaponRack.PrimaryWeapons.Length; i++)
            {
                // Primary unlocks are indexed by weapon ID minus 8; weapon 9 reads slot 1. Melee
                // uses ID minus 1.
                WeaponRackEditorItem it = new WeaponRackEditorItem(this, Components.Count, 0, WeaponRack.PrimaryWeapons[i], Player.GetPlayer().SaveData.WeaponUnlocks_Primary[WeaponRack.PrimaryWeapons[i] - 8]);
                if (Components.Count > 0)
                {
                    it.ComponentLeft = Components[Components.Count - 1];
                    Components[Components.Count - 1].ComponentRight = it;
                }
                Container.AddChild(it);
                Components.Add(it);
            }
            for (int i = 0; i < WeaponRack.MeleeWeapons.Length; i++)
            {
                WeaponRackEditorItem it = new WeaponRackEditorItem(this, Components.Count, 1, WeaponRack.MeleeWeapons[i], Player.GetPlayer().SaveData.WeaponUnlocks_Melee[WeaponRack.MeleeWeapons[i] - 1]);
                if (Components.Count > 0)
                {
                    it.ComponentLeft = Components[Components.Count - 1];
                    Components[Components.Count - 1].ComponentRight = it;
                }
                Container.AddChild(it);
                Components.Add(it);
            }
            // Always five sidearm items, IDs 1 to 5 mapped to unlock slots 0 to 4.
            for (int i = 0; i < 5; i++)
            {
                WeaponRackEditorItem it = new WeaponRackEditorItem(this, Components.Count, 2, i + 1, Player.GetPlayer().SaveData.WeaponUnlocks_Sidearm[i]);
                if (Components.Count > 0)
                {
                    it.ComponentLeft = Components[Components.Count - 1];
                    Components[Components.Count - 1].ComponentRight = it;
                }
                Container.AddChild(it);
                Components.Add(it);
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // Positions the container at once and stops the player's movement and attacks while
            // the editor is open.
            Container.Position = RackPosition + Game.Camera.Position;
            Player.CanMove = false;
            Player.CanControl = false;
            Player.StopMoving();
            Player.StopAttacking();
            Player.Shoot = false;
        }

        public void SelectWeapon(int weaponType, int type)
        {
            // Linear search for the item whose WeaponType and Type both match; with no match,
            // index stays 0 and the first item is selected.
            int index = 0;
            for (int i = 0; i < Components.Count; i++)
            {
                if (!((Components[i] as WeaponRackEditorItem).WeaponType == weaponType && (Components[i] as WeaponRackEditorItem).Type == type)) continue;

                index = i;
                break;
            }

            Components[index].Select();
            Selection = Components[index];
            SelectionDefault = Components[index];
        }

        public override void Close(bool esc = false)
        {
            base.Close(esc);

            if (Player != null)
            {
                Player.CancelControlRelease = false;
                Player.CanMove = true;
                Player.CanControl = true;
            }

            if (WeaponRack != null)
            {
                WeaponRack.WeaponContainer.Visible = true;

                // The rack adopts the selected item's weapon before the exit animation starts.
                if (SelectedID != -1)
                {
                    WeaponRackEditorItem ss = Components[SelectedID] as WeaponRackEditorItem;
                    WeaponRack.SetWeapon(ss.WeaponType, ss.Type);
                }
            }

            for (int i = 0; i < Components.Count; i++)
            {
                if (!(Components[i] is WeaponRackEditorItem))
                    continue;

                (Components[i] as WeaponRackEditorItem).TargetX = 0;
            }

            GreyAlphaTarget = 0;
            ScaleTarget = 0;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            Container.Position = RackPosition + Game.Camera.Position;

            if (Container.Scale.X != ScaleTarget)
            {
                // Shrinking runs at rate 20 and growing at 10. The editor detaches once the scale
                // is exactly 0, skipping the grey fade for that frame.
                Container.SetScale(Utils.LinearInterpolate(Container.ScaleX, ScaleTarget, (ScaleTarget == 0 ? 20 : 10) * dt, true, 0.001f, true));
                if (ScaleTarget == 0 && Container.Scale.X == 0)
                {
                    Parent?.RemoveChild(this);
                    return;
                }
            }

            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8.0f * dt, true, 1.0f, false));
        }

        public void Scroll(float amount)
        {
            if (ScaleTarget == 0)
                return;
            
            // Positive amounts pass 3 to MoveSelection; zero or negative pass 2.
            MoveSelection(amount > 0 ? 3 : 2);
        }

        void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
        {
            if (!ComponentsEnabled || ScaleTarget == 0)
                return;

            // Only the sign of the scaled delta matters to Scroll.
            Scroll(e.Delta * 20);
        }

        void OnMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button release closes the editor for a keyboard player or when there is no
            // player.
            if (Player == null || Player.UseKeyboard)
                Close();
        }

        protected override void OnControlUsed(object key, bool value, int joystickID = -1)
        {
            base.OnControlUsed(key, value, joystickID);

            // Either the accept or the shoot control from the MainPlayerNo config closes the
            // editor.
            if (Config.IsControl(key, Game.Config.PlayerControls[MainPlayerNo].Control_AcceptUse) || Config.IsControl(key, Game.Config.PlayerControls[MainPlayerNo].Control_Shoot))
                Close();
        }
    }
}
