/*
 * Covers several of Rupert's behaviours: digging the nearest reachable hole in the treasure
 * minigame, showing a one-time dodge tutorial the first time a player catches fire, and switching
 * build mode together with its per-player HUD panel. It also holds the spawn and per-update
 * network serialization. Each Unpack method reads fields in exactly the order its Pack counterpart
 * writes them, including the flag bools that say whether optional fields follow. Any added field
 * must be written and read at the same position on both sides.
 */
using TALBETRA.Display;
using TALBETRA.Levels;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Melee;
using TALBETRA.UI;
using SFML.System;
using SFML.Graphics;
using System;
using TALBETRA.UI.Components;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// When syncOverNetwork is false, the hole search and the network event are skipped, and
        /// only the digging state and animation are applied.
        /// </summary>
        public void DigHole(bool syncOverNetwork = true)
        {
            if (syncOverNetwork)
            {
                // The probe point sits 42 units ahead of the character, multiplied by ScaleX so it
                // mirrors when the scale is negative.
                Vector2f Test = Position + new Vector2f(42 * ScaleX, 0);
                ClosestHole = null;
                Vector2f Distance = new Vector2f();

                foreach (Hole Hole in Game.Level.Holes)
                {
                    // Once one-shovel mode is on, holes at Step 3 or beyond are ignored.
                    if (OneShovelHoles && Hole.Step >= 3)
                        continue;

                    Vector2f CheckDistance = new Vector2f(Math.Abs(Test.X - Hole.X), Math.Abs(Test.Y - Hole.Y));

                    // Squared lengths are compared, so no square root is needed; the first
                    // candidate is always taken.
                    if (ClosestHole == null || CheckDistance.X * CheckDistance.X + CheckDistance.Y * CheckDistance.Y < Distance.X * Distance.X + Distance.Y * Distance.Y)
                    {
                        ClosestHole = Hole;
                        Distance = CheckDistance;
                    }
                }

                // Reach limits are asymmetric: a hole 39 across and 30 down passes, but 40 across
                // or 31 down fails.
                if (ClosestHole == null || Distance.X >= 40 || Distance.Y > 30)
                    return;

                // Places the character so that the 42-unit probe offset lands on the hole, raised
                // 5 units.
                DigTargetPos = ClosestHole.Position - new Vector2f(42 * ScaleX, 5);
                NetworkObjectEvent(33);
            }

            // Movement and shooting stay locked while digging, and Dug starts cleared for this
            // dig.
            CanMove = false;
            Shoot = false;
            Dug = false;

            Model.GotoAndStop(21);
            Model.Anim.GotoAndPlay(1);

            // From 30 down to 13 remaining, the frame length comes from the remaining time divided
            // by 30. At 12 or less it is fixed at the fastest value.
            if (Game.Level.MiniGameTreasureTime <= 30)
            {
                if (Game.Level.MiniGameTreasureTime <= 12)
                {
                    Model.Anim.FrameLength = 0.0066666673f;
                }
                else
                {
                    Model.Anim.FrameLength = 0.016666668f * (Game.Level.MiniGameTreasureTime / 30);
                }

                // Nothing in this method clears OneShovelHoles, so once set at 20 or less it stays
                // on.
                if (Game.Level.MiniGameTreasureTime <= 20)
                    OneShovelHoles = true;
            }
        }

        public override void SetOnFire(bool value = true, int time = 5, Entity sourceObject = null)
        {
            base.SetOnFire(value, time, sourceObject);

            // EvadeFireTutorial ensures the dodge prompt appears at most once per character. It
            // uses the evade binding from the first controls entry and sits centred 100 pixels
            // above the bottom of the screen.
            if (!EvadeFireTutorial && IsPlayer())
            {
                EvadeFireTutorial = true;
                ControlTutorial Tutorial = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0].Control_Evade, Language.UI_TUT_DODGE);
                Tutorial.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100);
                Game.ControlTutorials.RemoveTutorialMessagesIn(8);

                // Bounds and null checks guard the save write, so characters without save data
                // still get the prompt.
                if (Game.Players.Count > PlayerNo && Game.Players[PlayerNo]?.SaveData != null)
                    Game.Players[PlayerNo].SaveData.Progress.Tutorial_EvadeFire = true;
            }
        }

        public void SetBuildMode(bool value, bool syncOverNetwork = true)
        {
            // Setting the current state again does nothing and sends no network event.
            if (InBuildMode == value)
                return;

            if (!InBuildMode)
            {
                // Entering requires save data with upgrade bu01 or bu16. Otherwise it returns
                // silently without syncing.
                if (GetPlayer()?.SaveData?.BuildUpgrades == null || (!GetPlayer().SaveData.BuildUpgrades.bu01 && !GetPlayer().SaveData.BuildUpgrades.bu16))
                    return;

                if (BuildModeAnim == null)
                    BuildModeAnim = new BuildModePlayerAnim(this);

                // An existing animation object is reused but reset each time build mode is
                // entered.
                BuildModeAnim.Reset();

                InBuildMode = true;

                // Weapons are released and attack flags cleared so no attack carries on into build
                // mode.
                Weapon?.Release(true);
                Weapon?.ResetAnimationBase();

                if (Weapon_Melee is ChainBoneSaw)
                    (Weapon_Melee as ChainBoneSaw).Release();

                Attack = false;
                Attacking = false;
                Shoot = false;

                // Only a local player gets a HUD panel, which restores that player's last selected
                // item and increments the shared counter.
                if (IsPlayer() && BuildMode == null)
                {
                    Game.HUD.BuildMode[PlayerNo] = new BuildMode(Game, this);
                    Game.HUD.BuildMode[PlayerNo].SelectedItem = Game.HUD.BuildPrevSelectedItem[PlayerNo];
                    Game.Layer_GUI.AddChild(Game.HUD.BuildMode[PlayerNo]);
                    BuildMode = Game.HUD.BuildMode[PlayerNo];
                    Game.HUD.PlayersInBuildMode++;
                }
            }
            else
            {
                InBuildMode = false;

                if (IsPlayer() && BuildMode != null)
                {
                    // Saves the selection so the next entry can restore it.
                    Game.HUD.BuildPrevSelectedItem[PlayerNo] = BuildMode.SelectedItem;
                    Game.HUD.BuildMode[PlayerNo]?.Close();
                    Game.HUD.BuildMode[PlayerNo] = null;
                    BuildMode = null;
                    Game.HUD.PlayersInBuildMode--;

                    // Remaining panels are renumbered in list order, and only the first gets
                    // visible UI. For example, panels [null, A, B] give A index 0 and visible, and
                    // B index 1 and hidden.
                    int v = 0;
                    for (int p = 0; p < Game.HUD.BuildMode.Count; p++)
                    {
                        if (Game.HUD.BuildMode[p] != null)
                        {
                            Game.HUD.BuildMode[p].SetUIVisible((v == 0), v);
                            v++;
                        }
                    }
                }
            }

            if (syncOverNetwork)
                NetworkObjectEvent(NET_BUILD_MODE_SET, InBuildMode);
        }

        public void ToggleBuildMode() => SetBuildMode(!InBuildMode);

        #region Networking

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Byte casts keep only the low 8 bits, so these values must stay within 0 to 255.
            buffer.Write((byte)Weapon_SpecialID);
            buffer.Write((byte)CurrentHat);
            buffer.Write((byte)CurrentFaceWear);

            buffer.Write(Leaping);
            buffer.Write(UsingShovel);
            buffer.Write((byte)MaggotCount);

            buffer.Write(InBuildMode && BuildModeAnim != null);
            if (InBuildMode && BuildModeAnim != null)
            {
                buffer.Write((byte)BuildModeAnim.CurrentObj);
                buffer.Write((byte)BuildModeAnim.CurrentObjFrame);
            }
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Nodes are updated before the fields are read.
            UpdateNodes();

            int SpecialID = buffer.ReadByte();
            // The special weapon is only rebuilt when it differs, which avoids a needless reset.
            if (SpecialID != Weapon_SpecialID)
                ChangeSpecialWeapon(SpecialID, false, false);

            CurrentHat = buffer.ReadByte();
            CurrentFaceWear = buffer.ReadByte();
            Leaping = buffer.ReadBoolean();

            // A false flag does not stop shovel use; only true calls UseShovel.
            if (buffer.ReadBoolean())
                UseShovel(false);

            MaggotCount = buffer.ReadByte();

            // A false flag leaves InBuildMode as it was, since it is never cleared here.
            if (buffer.ReadBoolean())
            {
                if (BuildModeAnim == null)
                    BuildModeAnim = new BuildModePlayerAnim(this);

                InBuildMode = true;

                BuildModeAnim.CurrentObj = buffer.ReadByte();
                BuildModeAnim.CurrentObjFrame = buffer.ReadByte();
            }
        }

        public override void PackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            buffer.Write(CanMove);
            buffer.Write(Attack);

            buffer.Write(AimAngle);
            buffer.Write(AimAngleOffsetTarget);

            buffer.Write((byte)CurrentWeapon);

            // The reader branches on these flags, not on its own weapon or level mode, so both
            // sides stay aligned even if they disagree.
            buffer.Write(Weapon_Melee != null && Weapon_Melee.AnimType == 2);
            if (Weapon_Melee != null && Weapon_Melee.AnimType == 2)
            {
                buffer.Write(Attack);

                buffer.Write(CurrentWeapon == 13 || CurrentWeapon == 14);
                if (CurrentWeapon == 13 || CurrentWeapon == 14)
                    buffer.Write(Shoot);
            }

            buffer.Write(Game.Level.Mode == GameMode.Surfing);
            if (Game.Level.Mode == GameMode.Surfing)
                buffer.Write(SurfJumpVelocity);
        }

        public override bool UnpackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            // If the base rejects the update, nothing further is read.
            if (!base.UnpackUpdate(buffer))
                return false;

            CanMove = buffer.ReadBoolean();
            Attack = buffer.ReadBoolean();

            AimAngle = buffer.ReadFloat();
            AimAngleOffsetTarget = buffer.ReadFloat();

            CurrentWeapon = buffer.ReadByte();

            // Hat and facewear values come from spawn data and are pushed to that player's HUD on
            // every update.
            if (PlayerNo != -1 && Game.Players.Count > PlayerNo && Game.Players[PlayerNo] != null && Game.Players[PlayerNo].PlayerHUD != null)
            {
                Game.Players[PlayerNo].PlayerHUD.SetHat(CurrentHat, HatColour);
                Game.Players[PlayerNo].PlayerHUD.SetFacewear(CurrentFaceWear, FaceWearColour);
            }

            if (buffer.ReadBoolean())
            {
                // When the melee flag is set, this second read overwrites the Attack value read
                // above.
                Attack = buffer.ReadBoolean();

                if (buffer.ReadBoolean())
                    Shoot = buffer.ReadBoolean();
            }

            if (buffer.ReadBoolean())
                SurfJumpVelocity = buffer.ReadFloat();

            return true;
        }
        #endregion
    }
}
