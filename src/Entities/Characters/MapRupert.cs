/*
 * Drives a player's character on the overworld map: it picks one of four facings from movement or
 * from the character it trails, keeps layered head, hair and body sprite frames in step with saved
 * appearance, and runs a pulsing gas sprite that trails it. Each Update first pulls a follower
 * toward its leader, then runs the base update and chooses a facing. In local multiplayer it may
 * hand party leadership to this character and rebuild the follower chain, before holding or
 * playing the walk animation and updating nodes and gas. Key releases open or close the perk shop
 * and move, use or hotkey HUD item buttons, on the shared HUD or this player's own panel. Facing,
 * mirroring, play state and items in use go over the network, and numbered network events update
 * money, inventory, items in use and heart count.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    class MapRupert : Character
    {
        // Values
        public int Orientation = 1;
        /// <summary>
        /// Frame numbers that UpdateNodes gives the head, hair and body nodes; ReadSave may replace
        /// the head frame with a facewear or hat frame.
        /// </summary>
        public int CurrentHead = 1;
        public int CurrentHair = 1;
        public int CurrentBody = 1;

        /// <summary>
        /// White means untinted, because UpdateNodes only applies a colour that differs from white.
        /// </summary>
        public Color BodyColour = Color.White;
        public Color FacewearColor = Color.White;
        /// <summary>
        /// Character trailed at 40 units; null means free movement.
        /// </summary>
        private Character Following;
        /// <summary>
        /// Position at the end of the last Update while following, since the follow lerp moves
        /// Position directly rather than through Velocity.
        /// </summary>
        private Vector2f LastFollowPos;
        private Vector2f LastPos;

        // RepellentGas
        private AnimatedSprite RepellentGas;
        /// <summary>
        /// In the pulsing cycle this alternates between 1 and a random value from 0.60 to 0.90.
        /// </summary>
        private float RepellentGasTargetScale = 1;
        /// <summary>
        /// Easing rate multiplier; the value 1 also switches scaling to a fixed step of 0.25 per
        /// second.
        /// </summary>
        private float RepellentGasTargetScaleSpeed = 4;
        /// <summary>
        /// Kept as a float so small per-frame steps accumulate; cast to a byte when applied.
        /// </summary>
        private float RepellentGasAlpha = 0;
        /// <summary>
        /// 92 is the resting alpha; once it is reached, the target wanders to a random 80 to 120
        /// and back, and a target of 0 ends that cycle.
        /// </summary>
        private float RepellentGasAlphaTarget = 92;

        // Constants
        private const int ANIM_RIGHT = 1;
        /// <summary>
        /// Sprite frame numbers matching SetOrientation: frame 1 sideways, 2 down, 3 up.
        /// </summary>
        private const int ANIM_DOWN = 2;
        private const int ANIM_UP = 3;

        /************************************************************************/
        /* PUBLIC METHODS                                                       */
        /************************************************************************/
        public MapRupert(Game game, SaveData saveData) : base(game, Graphics.GetAnimatedSprite(game, "character/map/guy/guy.xml", true, true))
        {
            // Both boxes are anchored at bottom centre: a 40 by 60 body above the feet and a 40 by
            // 20 strip at the feet.
            this.Collision_Body = new RectangleShape(new Vector2f(40, 60)) { Origin = new Vector2f(20, 60) };
            this.Collision_Base = new RectangleShape(new Vector2f(40, 20)) { Origin = new Vector2f(20, 20) };
            this.SpeedMax = 200;
            this.Acc = 1000;
            this.Friction = 2000;
            // Each heart is 20000 health, so 3 hearts give 60000; with no save data the maximum is
            // 10000.
            this.HealthMax = (UInt32)((saveData != null) ? saveData.Hearts * 20000 : 10000);
            this.Health = this.HealthMax;
            this.IgnoreEntityCollision = true;
            this.LastFollowPos = this.Position;
            this.LastPos = this.Position;
            this.RemotePositionSnapDist = 100;

            // Without save data the appearance defaults of 1 stay.
            if (saveData != null)
                this.ReadSave(saveData);

            // A sprite that starts out playing is stopped on frame 2, the down-facing pose.
            if (Model.Playing)
                Model.GotoAndStop(2);
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // Applies the saved appearance before the first Update.
            UpdateNodes();

            // A position within 50 of the origin on both axes, such as (0,0), counts as unplaced
            // and moves to (700, 798).
            if (Position.X <= 50 && Position.Y <= 50)
                Position = new Vector2f(700, 798);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // The gas sprite lives on a level layer rather than under this character, so it is
            // detached here; clearing the field makes the next ShowRepellentGas build a new
            // sprite.
            if (RepellentGas != null && RepellentGas.Parent != null)
                RepellentGas.Parent.RemoveChild(RepellentGas, false, true);

            RepellentGas = null;
        }

        public void ReadSave(SaveData saveData)
        {
            if (saveData == null)
                return;

            this.SetOrientation(saveData.MapOrien);
            CurrentHead = saveData.Head;
            CurrentHair = saveData.Hair;
            CurrentBody = saveData.Body;

            BodyColour = new Color(saveData.BodyR, saveData.BodyG, saveData.BodyB);

            // Listed facewear values replace the head frame from the save, while 19 and unlisted
            // values keep saveData.Head. Only facewear 20 carries a colour, which UpdateNodes uses
            // to tint the hood on head frame 43.
            switch (saveData.Facewear)
            {
                case 18: CurrentHead = 42; break;
                case 20: CurrentHead = 43; FacewearColor = new Color(saveData.FacewearR, saveData.FacewearG, saveData.FacewearB); break;
                case 21: CurrentHead = 44; break;
                case 22: CurrentHead = 45; break;
                case 29: CurrentHead = 47; break;
                case 30: CurrentHead = 48; break;
                case 31: CurrentHead = 49; break;
                case 19: break;
            }

            // Checked after facewear, so hat 28 wins over any facewear head frame.
            if (saveData.Hat == 28)
                CurrentHead = 46;
        }

        public override void Update(float dt)
        {
            if (this.Following != null)
            {
                // The target is 40 units from the leader on the line joining them: for a leader at
                // (0,0) and this at (100,0) it is (40,0), approached at 10*dt per frame.
                this.Position = Utils.Lerp(this.Position, this.Following.Position + Utils.NormaliseVector2f(this.Position - this.Following.Position) * 40, 10 * dt, true, 1, true);

                // Facing values used by SetOrientation: 3 draws frame 1 unmirrored, 2 draws frame
                // 1 mirrored, 1 draws frame 2 and 0 draws frame 3.
                float fAngle = (float)Utils.GetAngle(this.Position, this.Following.Position, true);
                // The angle from this character to the leader picks the facing. Angles of exactly
                // ±45 or ±135 match no branch and keep the previous facing.
                if (fAngle > -45 && fAngle < 45)
                    this.SetOrientation(3);
                else if (fAngle > 45 && fAngle < 135)
                    this.SetOrientation(1);
                else if (fAngle < -45 && fAngle > -135)
                    this.SetOrientation(0);
                else if (fAngle > 135 || fAngle < -135)
                    this.SetOrientation(2);
            }

            base.Update(dt);

            if (this.CanMove)
            {
                if (this.DefaultVelocityApplication)
                {
                    // Diagonal movement keeps the current axis. Moving with X>0 and Y>0 while
                    // showing frame 2 skips this block and stays facing down through the next one.
                    if (Velocity.X != 0 && (Velocity.Y == 0 || this.Model.CurrentFrame == ANIM_RIGHT))
                    {
                        if (this.Velocity.X > 0)
                            this.SetOrientation(3);
                        else if (this.Velocity.X < 0)
                            this.SetOrientation(2);
                    }
                    // After the block above selects sideways frame 1, this check fails for
                    // diagonal movement, so only one axis sets the facing per frame.
                    if (this.Velocity.X == 0 || this.Model.CurrentFrame == ANIM_DOWN || this.Model.CurrentFrame == ANIM_UP)
                    {
                        if (this.Velocity.Y > 0)
                            this.SetOrientation(1);
                        else if (this.Velocity.Y < 0)
                            this.SetOrientation(0);
                    }
                }
                // If movement axes are being used instead...
                else if (this.MoveAxis)
                {
                    // MoveAngle is in radians; converted to degrees, it uses the same buckets as
                    // the follow facing.
                    float fAngle = (float)Utils.ToDegrees(this.MoveAngle);
                    if (fAngle > -45 && fAngle < 45)
                        this.SetOrientation(3);
                    else if (fAngle > 45 && fAngle < 135)
                        this.SetOrientation(1);
                    else if (fAngle < -45 && fAngle > -135)
                        this.SetOrientation(0);
                    else if (fAngle > 135 || fAngle < -135)
                        this.SetOrientation(2);
                }
            }
            else if (this.Game.LocalMultiplayer && (this.Game.OverworldLevel as OverMap).PartyLeader != this && (!(this.Game.OverworldLevel as OverMap).PartyLeader.IsTryingToMove() || this == this.Game.Player.Character) && this.IsTryingToMove())
            {
                // Leadership passes here in local multiplayer when this character is not the
                // leader and is trying to move, and either the leader is idle or this is the main
                // player's character. The old leader is frozen, and this one stops following and
                // may move.
                Character PartyLeaderOld = (this.Game.OverworldLevel as OverMap).PartyLeader;

                PartyLeaderOld.CanMove = false;
                (this.Game.OverworldLevel as OverMap).PartyLeader = this;
                this.Follow(null);
                this.CanMove = true;

                // Every other player character that is a MapRupert joins the chain, which can
                // include the old leader.
                List<MapRupert> FollowerList = new List<MapRupert>();

                for (int i = 0; i < this.Game.Players.Count; i++)
                {
                    if (this.Game.Players[i] != null && this.Game.Players[i].Character is MapRupert && this.Game.Players[i].Character != this)
                        FollowerList.Add((this.Game.Players[i].Character as MapRupert));
                }

                // Sorted nearest first; with others at 50 and 120, the nearer follows this
                // character and the farther follows the nearer, forming one line.
                FollowerList.Sort((a, b) => Utils.Distance(this.Position, a.Position).CompareTo(Utils.Distance(this.Position, b.Position)));

                for (int i = 0; i < FollowerList.Count; i++)
                    FollowerList[i].Follow((i == 0) ? this : FollowerList[i - 1]);
            }

            // With zero velocity, the current frame is held unless a follower's position changed
            // since last frame; otherwise the walk cycle plays.
            if (Velocity.X == 0 && Velocity.Y == 0 && (Following == null || LastFollowPos == Position))
                Model.Anim.GotoAndStop(Model.Anim.CurrentFrame);
            else
                Model.Anim.Play();

            UpdateNodes();

            // Updated after the check above, so the next frame compares against this frame's
            // position.
            if (Following != null)
                LastFollowPos = Position;

            if (RepellentGas != null)
            {
                // Follow
                if (RepellentGas.Position != Position)
                {
                    // A gap of 100 or more snaps the gas onto the character; smaller gaps ease in
                    // at 14*dt.
                    if (Utils.Distance(RepellentGas.Position, Position) >= 100)
                        RepellentGas.Position = Position;
                    else
                        RepellentGas.Position = Utils.Lerp(RepellentGas.Position, Position, 14 * dt, true, 1, true);
                }

                // Scale
                if (RepellentGas.ScaleX != RepellentGasTargetScale)
                {
                    if (RepellentGasTargetScaleSpeed == 1)
                        RepellentGas.SetScale(Utils.StepTo(RepellentGas.ScaleX, RepellentGasTargetScale, (0.25f) * dt));
                    else
                        RepellentGas.SetScale(Utils.LinearInterpolate(RepellentGas.ScaleX, RepellentGasTargetScale, RepellentGasTargetScaleSpeed * dt, true, 0.002f, true));

                    // Reaching a nonzero target switches to fixed-step pulsing, and the next
                    // target alternates between 1 and a random 0.60 to 0.90.
                    if (RepellentGas.ScaleX == RepellentGasTargetScale && RepellentGasTargetScale != 0)
                    {
                        RepellentGasTargetScaleSpeed = 1;

                        if (RepellentGasTargetScale == 1)
                            RepellentGasTargetScale = Utils.RandomInt(60, 90) / 100f;
                        else
                            RepellentGasTargetScale = 1;
                    }
                }

                // Alpha
                if (RepellentGasAlpha != RepellentGasAlphaTarget)
                {
                    // Fading out to 0 runs five times faster than other alpha changes.
                    RepellentGasAlpha = Utils.LinearInterpolate(RepellentGasAlpha, RepellentGasAlphaTarget, ((RepellentGasAlphaTarget == 0) ? 5 : 1) * dt, true, 1, true);
                    RepellentGas.SetAlpha((Byte)RepellentGasAlpha, true);

                    // A met nonzero target swaps between 92 and a random 80 to 120; a target of 0
                    // stays, so hidden gas remains faded out.
                    if (RepellentGasAlpha == RepellentGasAlphaTarget && RepellentGasAlphaTarget != 0)
                    {
                        if (RepellentGasAlphaTarget == 92)
                            RepellentGasAlphaTarget = Utils.RandomInt(80, 120);
                        else
                            RepellentGasAlphaTarget = 92;
                    }
                }
            }
        }

        public void UpdateNodes()
        {
            // The head frame selects plain, facewear or hat heads; the hair child "h" and, on head
            // 47, the "hugger" child both take the hair frame.
            Model.Anim.GetNode("head").GotoAndStop(CurrentHead);

            // Children are reached through dynamic and may be missing, so each one is null-checked
            // before use.
            dynamic s = Model.Anim.GetNode("head").GetNode("h", true, 20);

            if (s != null)
                s.GotoAndStop(CurrentHair);

            Model.Anim.GetNode("body", true, 2).GotoAndStop(CurrentBody);

            // Tints only bodies that Rupert.BodyIsColourable accepts, and skips white as the
            // untinted default.
            if (Rupert.BodyIsColourable(CurrentBody) && BodyColour != Color.White)
                Model.Anim.GetNode("body", true, 2).SetBaseColor(BodyColour, false);

            // Head 43 is the frame set by facewear 20, the only facewear with a colour.
            if (CurrentHead == 43 && FacewearColor != Color.White)
            {
                s = Model.Anim.GetNode("head").GetNode("hood");

                if (s != null)
                    s.SetBaseColor(FacewearColor);
            }

            if (CurrentHead == 47)
            {
                s = Model.Anim.GetNode("head").GetNode("hugger");

                if (s != null)
                    s.GotoAndStop(CurrentHair);
            }
        }

        /// <summary>
        /// Mirroring through ScaleX lets one sideways frame serve both sideways facings. Values
        /// outside 0 to 3 are stored but change nothing shown, and PackUpdate still sends them.
        /// </summary>
        public void SetOrientation(int orientation)
        {
            this.Orientation = orientation;

            switch (this.Orientation)
            {
                case 1: Model.SetFrame(2); ScaleX = 1; break;
                case 0: Model.SetFrame(3); ScaleX = 1; break;
                case 2: Model.SetFrame(1); ScaleX = -1; break;
                case 3: Model.SetFrame(1); ScaleX = 1; break;
            }
        }

        /************************************************************************/
        /* INPUT                                                                */
        /************************************************************************/
        protected override void Controls(Object key, Boolean value)
        {
            // In-game controls only!
            if (this.Game.CurrentLevel != Game.LEVEL.OVERMAP)
                return;

            // Forward input to base for movement
            base.Controls(key, value);

            // Something with perk shop
            if (this.PlayerNo != -1 && value == false && Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_PerkShop))
            {
                // Acts on key release, and only for a player with a number other than -1. The
                // control set is the player's own in local multiplayer and set 0 otherwise.
                if (this.Game.PerkShop == null)
                {
                    // This return also skips the HUD handling below for this key.
                    if (!this.Game.Running)
                        return;

                    // Open perk shop
                    this.Game.PerkShop = new PerkShop(this.Game, this.PlayerNo);
                    // While the shop is up, HUD components, movement and control are off, and the
                    // item keys below are ignored because they require PerkShop to be null.
                    this.Game.Layer_GUI2.AddChild(this.Game.PerkShop, true, true);

                    // Disable HUD
                    this.Game.HUD.ComponentsEnabled = false;

                    // Disable movement
                    this.CanMove = false;
                    this.CanControl = false;

                    // Stop moving
                    this.StopMoving();
                    this.StopAttacking();
                }
                else if (this.Game.Multiplayer || this.Game.PerkShop.PlayerNo == this.PlayerNo)
                {
                    // In networked multiplayer any player's release closes the shop; in local play
                    // only the player who opened it can close it.
                    this.Game.PerkShop.Close(false);
                }
            }

            // Something about HUD stuff
            if (this.Game.Running && this.Game.PerkShop == null && this.Game.HUD != null)
            {
                // InventoryScroll Switching
                if (value == false)
                {
                    // InventoryScroll Left
                    if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_ItemLeft))
                    {
                        // Single Player or multiplayer
                        if (this.Game.Players.Count == 1 || this.Game.Multiplayer)
                        {
                            // With nothing selected, the last used item's left neighbour is
                            // selected, or the item itself at the left end; otherwise the
                            // selection moves one left. The shared HUD takes -1 where the local
                            // branch passes a joystick id.
                            if (this.Game.HUD.Selection == null)
                            {
                                if (this.Game.HUD.LastUsedItem != null)
                                {
                                    if (this.Game.HUD.LastUsedItem?.ComponentLeft != null)
                                        this.Game.HUD.LastUsedItem?.ComponentLeft?.Select(-1);
                                    else
                                        this.Game.HUD.LastUsedItem?.Select(-1);
                                }
                            }
                            else if (this.Game.HUD.Selection.ComponentLeft != null)
                                this.Game.HUD.Selection.ComponentLeft?.Select(-1);
                        }
                        else
                        {
                            // Local multiplayer works on this player's own HUD panel and passes
                            // the player's JoystickId.
                            if (this.Game.HUD.Players[this.PlayerNo].SelectedItem == null)
                            {
                                if (this.Game.HUD.Players[this.PlayerNo].LastUsedItem != null)
                                {
                                    if (this.Game.HUD.Players[this.PlayerNo].LastUsedItem.ComponentLeft != null)
                                        this.Game.HUD.Players[this.PlayerNo].LastUsedItem?.ComponentLeft?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                                    else
                                        this.Game.HUD.Players[this.PlayerNo].LastUsedItem?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                                }
                            }
                            else if (this.Game.HUD.Players[this.PlayerNo].SelectedItem.ComponentLeft != null)
                                this.Game.HUD.Players[this.PlayerNo].SelectedItem.ComponentLeft?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                        }
                    }

                    // InventoryScroll Right
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_ItemRight))
                    {
                        // Single Player or multiplayer
                        if (this.Game.Players.Count == 1 || this.Game.Multiplayer)
                        {
                            // Mirrors the left case using ComponentRight.
                            if (this.Game.HUD.Selection == null)
                            {
                                if (this.Game.HUD.LastUsedItem != null)
                                {
                                    if (this.Game.HUD.LastUsedItem?.ComponentRight != null)
                                        this.Game.HUD.LastUsedItem?.ComponentRight?.Select(-1);
                                    else
                                        this.Game.HUD.LastUsedItem?.Select(-1);
                                }
                            }
                            else if (this.Game.HUD.Selection.ComponentRight != null)
                                this.Game.HUD.Selection.ComponentRight?.Select(-1);
                        }
                        // Local multiplayer
                        else
                        {
                            if (this.Game.HUD.Players[this.PlayerNo].SelectedItem == null)
                            {
                                if (this.Game.HUD.Players[this.PlayerNo].LastUsedItem != null)
                                {
                                    if (this.Game.HUD.Players[this.PlayerNo].LastUsedItem?.ComponentRight != null)
                                        this.Game.HUD.Players[this.PlayerNo].LastUsedItem?.ComponentRight?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                                    else
                                        this.Game.HUD.Players[this.PlayerNo].LastUsedItem?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                                }
                            }
                            else if (this.Game.HUD.Players[this.PlayerNo].SelectedItem.ComponentRight != null)
                                this.Game.HUD.Players[this.PlayerNo].SelectedItem.ComponentRight?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                        }
                    }

                    // Use InventoryScroll Item
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_ItemUse))
                    {
                        // Use is ignored while A or B is held on this player's joystick.
                        if (this.Game.HUD == null || this.Game.Controller.GetDownStatus(Controller.B, this.Game.Players[this.PlayerNo].JoystickId) || this.Game.Controller.GetDownStatus(Controller.A, this.Game.Players[this.PlayerNo].JoystickId))
                            return;

                        // Single Player or multiplayer
                        if (this.Game.Players.Count == 1 || this.Game.Multiplayer)
                        {
                            // Nothing with active menu
                            if (this.Game.HUD.Selection == null)
                            {
                                // With nothing selected, a use press only reselects the last used
                                // item; a later press activates it.
                                this.Game.HUD.LastUsedItem?.Select(-1);
                                return;
                            }
                        }
                        else
                        {
                            if (this.Game.HUD.Players[this.PlayerNo].SelectedItem == null)
                            {
                                this.Game.HUD.Players[this.PlayerNo]?.LastUsedItem?.Select(this.Game.Players[this.PlayerNo].JoystickId);
                                return;
                            }
                        }


                        // Use actual items
                        // Single Player or multiplayer
                        if (this.Game.Players.Count == 1 || this.Game.Multiplayer)
                        {
                            // Activates the selection, records it as last used so later left,
                            // right or use presses start from it, then clears the highlight; the
                            // cast assumes the selection is a Button.
                            if (this.Game.HUD.Selection != null)
                            {
                                this.Game.HUD.Selection?.Activate(-1);
                                this.Game.HUD.LastUsedItem = (Button)this.Game.HUD.Selection;
                                this.Game.HUD.Selection?.Unselect(-1);
                            }
                        }
                        // Local multiplayer
                        else
                        {
                            // Same sequence on this player's own panel.
                            if (this.Game.HUD.Players[this.PlayerNo].SelectedItem != null)
                            {
                                this.Game.HUD.Players[this.PlayerNo].SelectedItem?.Activate(this.Game.Players[this.PlayerNo].JoystickId);
                                this.Game.HUD.Players[this.PlayerNo].LastUsedItem = this.Game.HUD.Players[this.PlayerNo].SelectedItem;
                                this.Game.HUD.Players[this.PlayerNo].SelectedItem?.Unselect(this.Game.Players[this.PlayerNo].JoystickId);
                            }
                        }
                    }

                    // InventoryScroll Hotbar
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_Item1))
                        this.ActivateItem(0);
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_Item2))
                        this.ActivateItem(1);
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_Item3))
                        this.ActivateItem(2);
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_Item4))
                        this.ActivateItem(3);
                    else if (Config.IsControl(key, this.Game.Config.PlayerControls[(this.Game.LocalMultiplayer) ? this.PlayerNo : 0].Control_Item5))
                        this.ActivateItem(4);
                }
            }
        }

        /// <summary>
        /// Hotbar slots 0 to 4. A negative index, an index past the list or an empty slot does
        /// nothing. Both branches activate with -1, and a button left checked keeps its selection.
        /// </summary>
        private void ActivateItem(int item)
        {
            if (item <= -1)
                return;

            // Single player or multiplayer
            if (this.Game.Players.Count == 1 || this.Game.Multiplayer)
            {
                if (item >= this.Game.HUD.Items.Count || this.Game.HUD.Items[item] == null)
                    return;

                // Activate item
                this.Game.HUD.Items[item].Button.Activate(-1);

                // Un-hover item
                if (!this.Game.HUD.Items[item].Button.Checked)
                    this.Game.HUD.Items[item].Button.Unselect(-1);
            }
            else
            {
                if (item >= this.Game.HUD.Players[this.PlayerNo].Items.Count || this.Game.HUD.Players[this.PlayerNo].Items[item] == null)
                    return;

                // Activate item
                this.Game.HUD.Players[this.PlayerNo].Items[item].Button.Activate(-1);

                // Un-hover item
                if (!this.Game.HUD.Players[this.PlayerNo].Items[item].Button.Checked)
                    this.Game.HUD.Players[this.PlayerNo].Items[item].Button.Unselect(-1);
            }
        }

        /************************************************************************/
        /* FOLLOWING                                                            */
        /************************************************************************/
        public void Follow(Character character)
        {
            // With null, Update stops pulling this character and stops taking its facing from a
            // leader.
            this.Following = character;
        }
        public void SnapFollow()
        {
            // Same target as the follow step in Update, but with a factor of 1 in place of 10*dt.
            if (this.Following != null)
                this.Position = Utils.Lerp(this.Position, this.Following.Position + Utils.NormaliseVector2f(this.Position - this.Following.Position) * 40, 1, true, 1, true);
        }

        /************************************************************************/
        /* REPELLENT GAS                                                        */
        /************************************************************************/
        public void ShowRepellentGas()
        {
            // Built once and reused. It starts invisible at scale 0.01, raised 36 units, so it
            // grows and fades in.
            if (RepellentGas == null)
            {
                RepellentGas = Graphics.GetAnimatedSprite(this.Game, "effect/repellentGas.xml", true, true);
                RepellentGas.Model.Y = -36;
                RepellentGas.Position = Position;
                RepellentGas.SetAlpha(0, true);
                RepellentGas.SetScale(0.01f);
            }

            // Attached only on the overmap and only when not already attached, so repeated calls
            // do not add it twice.
            if (RepellentGas.Parent == null && this.Game.CurrentLevel == Game.LEVEL.OVERMAP)
                this.Game.Layer_OtherAbove.AddChild(RepellentGas, true, true);

            // Grows at rate 4 toward 1 and fades in to the resting 92; pulsing begins once scale 1
            // is met.
            RepellentGasTargetScale = 1;
            RepellentGasTargetScaleSpeed = 4f;

            RepellentGasAlphaTarget = 92;
        }

        public void HideRepellentGas()
        {
            // Shrinks at twice the showing rate while alpha fades at the faster fade-out rate; the
            // sprite stays attached until OnRemoved.
            RepellentGasTargetScale = 0.01f;
            RepellentGasTargetScaleSpeed = 8f;

            RepellentGasAlphaTarget = 0;
        }

        /************************************************************************/
        /* PACKING                                                              */
        /************************************************************************/
        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Writes the frame byte, a mirrored flag, then one flag per ItemsInUse entry with no
            // count. Both sides must hold lists of the same length.
            buffer.Write((byte)Model.CurrentFrame);
            buffer.Write(ScaleX == -1);

            for (int i = 0; i < this.Game.Players[PlayerNo].ItemsInUse.Count; i++)
                buffer.Write(this.Game.Players[PlayerNo].ItemsInUse[i]);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Reads in the order PackUpdateSpawn writes, and applies the frame directly without
            // changing Orientation.
            Model.GotoAndStop((int)buffer.ReadByte());
            ScaleX = (buffer.ReadBoolean()) ? -1 : 1;

            for (int i = 0; i < this.Game.Players[PlayerNo].ItemsInUse.Count; i++)
                this.Game.Players[PlayerNo].ItemsInUse[i] = buffer.ReadBoolean();
        }

        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);
            // Sends the facing byte and whether the walk animation is playing.
            buffer.Write((byte)Orientation);
            buffer.Write(Model.Anim.Playing);
        }

        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // If the base rejects the update, the extra fields are left unread.
            if (!base.UnpackUpdate(buffer))
                return false;

            Int32 orientation = buffer.ReadByte();

            // Applied only when the facing changes.
            if (this.Orientation != orientation)
                this.SetOrientation(orientation);

            // Copies the sender's play-or-hold choice from Update.
            if (buffer.ReadBoolean())
                Model.Anim.Play();
            else
                Model.Anim.GotoAndStop(Model.Anim.CurrentFrame);

            return true;
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Each case reads its payload in the order shown; no-op and unlisted ids read nothing.
            switch (eventID)
            {
                case 40:
                    // 40: money as Int32, followed by a HUD money refresh.
                    this.Game.Players[PlayerNo].Money = args.ReadInt32();
                    this.Game.HUD.UpdatePlayersMoney(PlayerNo);
                    break;
                case 55:
                    // 55: flags the save's progress as having spent money, when both exist.
                    if (this.Game.Players[PlayerNo].SaveData?.Progress != null)
                        this.Game.Players[PlayerNo].SaveData.Progress.SpentMoney = true;
                    break;
                case 41:
                    // 41: item id byte and quantity Int32 for UpdateInventory; a quantity of 0 or
                    // less also clears the in-use mark before the inventory redraw.
                    int itemID = args.ReadByte();
                    Int32 qty = args.ReadInt32();
                    this.Game.Players[PlayerNo].UpdateInventory(itemID, qty, false);

                    if (qty <= 0)
                        this.Game.HUD.UpdatePlayersItemInUse(PlayerNo, itemID, false);

                    this.Game.HUD.UpdatePlayersInventory(PlayerNo);
                    break;
                case 42:
                    // 42: item id byte then in-use flag; C# evaluates arguments left to right, so
                    // the byte is read first.
                    this.Game.HUD.UpdatePlayersItemInUse(PlayerNo, args.ReadByte(), args.ReadBoolean());
                    break;
                case 37:
                    // 37: heart count byte. Maximum health becomes 20000 per heart, so 4 hearts
                    // give 80000; current Health is left unchanged.
                    int heartCount = args.ReadByte();

                    HealthMax = (UInt32)((heartCount) * 20000);

                    if (this.PlayerNo != -1  && this.Game.Players[this.PlayerNo] != null)
                    {
                        if (this.Game.Players[this.PlayerNo].SaveData != null)
                            this.Game.Players[this.PlayerNo].SaveData.Hearts = heartCount;

                        if (this.Game.Players[this.PlayerNo].PlayerHUD != null)
                            this.Game.Players[PlayerNo].PlayerHUD.Health.SetHealthMax(HealthMax, false);
                    }
                    break;
                // 38 and 39 are accepted and ignored.
                case 38: break;
                case 39: break;
            }
        }
    }
}
