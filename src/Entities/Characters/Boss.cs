/*
 * Makes a boss take less damage when there are more players and in late base-defence waves, and
 * sends those damage reductions to clients in spawn packets. Records whether any player-controlled
 * Rupert ever damaged it, which decides a Steam achievement on death. During a finishing move it
 * takes over one character: SetFinishingChar hides and freezes it, UpdatePlayerNodes copies its
 * look and weapons onto the boss's "player_" animation nodes, and LetFinisherGo gives it back.
 * UpdatePlayerNodes and LetFinisherGo only make sense between those two calls, while FinishingChar
 * is set.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities.Objects.Base;
using System;
using Steamworks;

namespace TALBETRA.Entities.Characters
{
    internal class Boss : Character
    {
        /// <summary>
        /// A non-null value means a finishing move is in progress. SetFinishingChar ignores new
        /// captures until LetFinisherGo clears it.
        /// </summary>
        protected Character FinishingChar;

        /// <summary>
        /// Set in OnAdded from the player count. Damage applies it only when it is below 1.
        /// </summary>
        private float DamageResistanceMultiplier = 1f;
        /// <summary>
        /// Set in OnAdded from the base-defence wave number. It never goes below 0.1.
        /// </summary>
        private float DamageResistanceMultiplier2 = 1f;

        /// <summary>
        /// Set by Damage and read by OnDeath for the achievement check.
        /// </summary>
        private bool HitByPlayer = false;

        public Boss(Game game, object model = null) : base(game, model)
        {

        }

        // The finishing move has played: the finisher is shown and given back control
        protected void LetFinisherGo()
        {
            // Undoes each flag that SetFinishingChar cleared. The aimline call uses ?. so a
            // finisher that is not a Rupert is skipped here.
            FinishingChar.Model.Anim.GotoAndPlay(1);
            FinishingChar.Visible = true;
            FinishingChar.CanControl = true;
            FinishingChar.CanTakeDamage = true;
            FinishingChar.CanMove = true;
            (FinishingChar as Rupert)?.ToggleAimline(true);
            // Clearing this lets SetFinishingChar accept a new character and makes
            // UpdatePlayerNodes return early.
            FinishingChar = null;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // 0.25 less per extra player, counting at most three extras. For example, 3 players
            // give 1 - 0.25*2 = 0.5, and 6 players are capped at 1 - 0.75 = 0.25.
            if (Game.LocalMultiplayer || Game.Multiplayer)
                DamageResistanceMultiplier = 1f - 0.25f * Math.Min(Game.Players.Count - 1, 3);

            if (Game.Level.Mode == Levels.GameMode.BaseDefence && (Game.Level as Levels.BaseDefenceLevel).WaveSpawner != null && (Game.Level as Levels.BaseDefenceLevel).WaveSpawner.Wave > 100)
            {
                // For example, wave 300 gives (300-100)/100 = 2, so the multiplier is 1 - 2/8 =
                // 0.75. From wave 900 up, Min caps the term at 1 and Max raises the result to 0.1.
                float Multiplier = ((Game.Level as Levels.BaseDefenceLevel).WaveSpawner.Wave - 100) / 100f;

                DamageResistanceMultiplier2 = Math.Max(1f - (Math.Min(Multiplier / 8f, 1f)), 0.1f);
            }

            // If any player's save shows SpentMoney, the flag is spread. In local multiplayer
            // every player's save gets it; online only the local Game.Player's save does. The loop
            // stops at the first match.
            if (Game.Difficulty >= Difficulty.Medium)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.SaveData?.Progress != null && Game.Players[i].SaveData.Progress.SpentMoney)
                    {
                        if (Game.LocalMultiplayer)
                        {
                            for (int ic = 0; ic < Game.Players.Count; ic++)
                                Game.Players[ic].SaveData.Progress.SpentMoney = true;
                        }

                        else
                        {
                            Game.Player.SaveData.Progress.SpentMoney = true;
                        }

                        break;
                    }
                }
            }
        }

        protected virtual void SetFinishingChar(Character obj)
        {
            // A second capture during an active finish is ignored, so the first character stays
            // hidden until it is released.
            if (FinishingChar != null)
                return;

            FinishingChar = obj;
            obj.Visible = false;
            obj.CanTakeDamage = false;
            obj.Model.SetFrame(1);
            obj.CanMove = false;
            obj.CanControl = false;
            obj.StopMoving();
            (obj as Rupert).Leaping = false;
            obj.StopAttacking();
            obj.Velocity = new Vector2f(0, 0);
            obj.IgnoreEntityCollision = false;
            obj.IgnoreProjectileCollision = false;
            obj.Model.GotoAndStop(1);
            obj.Model.Anim.GotoAndStop(1);
            (FinishingChar as Rupert).ToggleAimline(false);
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // Only a Rupert with PlayerNo >= 0 counts, so damage from other sources leaves the
            // achievement possible.
            if (!HitByPlayer && sourceObject is Rupert && (sourceObject as Rupert).PlayerNo >= 0)
                HitByPlayer = true;

            // Amounts of 0 or 1 pass through unscaled. Each step rounds up, so a larger hit never
            // drops below 1. For example, 100 with multipliers of 0.5 and 0.75 gives 50, then
            // ceil(37.5) = 38, and a saw hit then halves that to 19.
            if (amount > 1)
            {
                if (DamageResistanceMultiplier < 1)
                    amount = (uint)Math.Ceiling(amount * DamageResistanceMultiplier);

                if (DamageResistanceMultiplier2 < 1)
                    amount = (uint)Math.Ceiling(amount * DamageResistanceMultiplier2);

                if (damageType == DamageType.SAW)
                    amount = (uint)Math.Ceiling(amount / 2f);
            }

            return base.Damage(amount, damageType, sourceObject, hitObject);
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            // The achievement is granted only when the boss dies in base defence with no player
            // hit. GetAchievement must succeed and report it as not yet earned, and StoreStats
            // then saves the change.
            if (Game.Level.Mode == Levels.GameMode.BaseDefence && !HitByPlayer && Game.SteamworksEnabled && SteamUserStats.GetAchievement("BD_SIT_OUT", out bool achieved) && !achieved)
            {
                SteamUserStats.SetAchievement("BD_SIT_OUT");
                SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// preset is the prefix of the boss animation node names, "player_" by default. Runs only
        /// while a finisher is captured.
        /// </summary>
        protected void UpdatePlayerNodes(string preset = "player_")
        {
            if (FinishingChar == null)
                return;

            AnimatedSprite head = Model.Anim.GetNode(preset + "head", true);

            if (head != null)
            {
                // Checked in order: hat 28 first, then certain facewear ids, each of which swaps
                // in its own head frame. Any other case shows the finisher's own head frame with
                // its hair on the "h" node.
                if ((FinishingChar as Rupert).CurrentHat == 28)
                    head.GotoAndStop(46);
                else if ((FinishingChar as Rupert).CurrentFaceWear == 18)
                    head.GotoAndStop(42);
                else if ((FinishingChar as Rupert).CurrentFaceWear == 20)
                {
                    head.GotoAndStop(43);

                    var hood = head.GetNode("hood", false, 10, false);
                    if (hood != null)
                        hood.SetBaseColor((FinishingChar as Rupert).FaceWearColour);
                }
                else if ((FinishingChar as Rupert).CurrentFaceWear == 21)
                    head.GotoAndStop(44);
                else if ((FinishingChar as Rupert).CurrentFaceWear == 22)
                    head.GotoAndStop(45);
                else if ((FinishingChar as Rupert).CurrentFaceWear == 29)
                {
                    head.GotoAndStop(47);
                    head.GetNode("huggerMask", false, 10, false).GotoAndStop((FinishingChar as Rupert).CurrentHair);
                }
                else if ((FinishingChar as Rupert).CurrentFaceWear == 30)
                {
                    head.GotoAndStop(48);
                    head.GetNode("spitterMask", false, 10, false).GotoAndStop(1);
                }
                else if ((FinishingChar as Rupert).CurrentFaceWear == 31)
                    head.GotoAndStop(49);
                else
                {
                    head.GotoAndStop((FinishingChar as Rupert).CurrentHead);
                    head.GetNode("h", true, 20, false)?.GotoAndStop((FinishingChar as Rupert).CurrentHair);
                }

                // Hat 28 is skipped because the head frame above already shows it. Front and back
                // hat nodes get the same frame and, where the hat allows it, the same colour.
                if ((FinishingChar as Rupert).CurrentHat != 0 && (FinishingChar as Rupert).CurrentHat != 28)
                {
                    head.GetNode("hat", false, 10, false)?.Show();
                    head.GetNode("hat", false, 10, false)?.GotoAndStop((FinishingChar as Rupert).CurrentHat);
                    head.GetNode("hatBack", false, 10, false)?.Show();
                    head.GetNode("hatBack", false, 10, false)?.GotoAndStop((FinishingChar as Rupert).CurrentHat);
                    if (Rupert.HatIsColourable((FinishingChar as Rupert).CurrentHat))
                    {
                        head.GetNode("hat", false, 10, false)?.SetColor((FinishingChar as Rupert).HatColour);
                        head.GetNode("hatBack", false, 10, false)?.SetColor((FinishingChar as Rupert).HatColour);
                    }
                }
                else
                {
                    head.GetNode("hat", false, 10, false)?.Hide();
                    head.GetNode("hatBack", false, 10, false)?.Hide();
                }

                // Facewear is shown only when it is set and FacewearCanBeSeen allows it. Otherwise
                // the node is hidden.
                if ((FinishingChar as Rupert).CurrentFaceWear != 0 && (FinishingChar as Rupert).FacewearCanBeSeen())
                {
                    head.GetNode("facewear", false, 10, false)?.Show();
                    head.GetNode("facewear", false, 10, false)?.GotoAndStop((FinishingChar as Rupert).CurrentFaceWear);
                    if (Rupert.FacewearIsColourable((FinishingChar as Rupert).CurrentFaceWear))
                        head.GetNode("facewear", false, 10, false)?.SetColor((FinishingChar as Rupert).FaceWearColour);
                }
                else
                    head.GetNode("facewear", false, 10, false)?.Hide();

                AnimatedSprite headA = head.GetNode("h", true, 40, true);
                if (headA != null)
                {
                    // Hat 36 shifts the hair texture by the texture height minus the hat's origin
                    // Y, plus 12. Checking TextureOffset keeps the shift from being applied again
                    // on later calls, and any other hat resets it to 0.
                    if (headA.TextureOffset == 0f && (FinishingChar as Rupert).CurrentHat == 36)
                        headA.OffsetTexture((int)(headA.Sprite.TextureRect.Height - head.GetNode("hat", false, 10, false).SpriteOriginTexture.Y + 12));
                    else if (headA.TextureOffset != 0 && (FinishingChar as Rupert).CurrentHat != 36)
                        headA.OffsetTexture(0);
                }
            }

            // The "is var x && x != null" pattern skips nodes this boss's model does not have.
            if (Model.Anim.GetNode(preset + "melee") is var melee && melee != null)
                melee.GotoAndStop((FinishingChar as Rupert).Weapon_Melee.Frame);

            if (Model.Anim.NodeExists(preset + "sidearm"))
            {
                // The sidearm is shown only when ScaleX is 1 and the finisher's sidearm frame is
                // nonzero. Otherwise it is hidden.
                if (ScaleX == 1f && (FinishingChar as Rupert).Weapon_Sidearm.Frame != 0)
                {
                    Model.Anim.GetNode(preset + "sidearm").GotoAndStop((FinishingChar as Rupert).Weapon_Sidearm.Frame);

                    // For sidearm id 5, the "wire" child is reset to frame 1.
                    if ((FinishingChar as Rupert).Weapon_SidearmID == 5)
                    {
                        var spool = Model.Anim.GetNode(preset + "sidearm").GetNode("wire");
                        if (spool != null)
                            spool.GotoAndStop(1);
                    }

                    Model.Anim.GetNode(preset + "sidearm").Show();
                }

                else
                    Model.Anim.GetNode(preset + "sidearm")?.Hide();
            }

            if ((FinishingChar as Rupert).Weapon_Special != null)
            {
                
                Model.Anim.GetNode(preset + "special")?.GotoAndStop((FinishingChar as Rupert).Weapon_Special.Frame);
                Model.Anim.GetNode(preset + "special")?.Show();
            }
                
            else
                Model.Anim.GetNode(preset + "special")?.Hide();

            if (Model.Anim.GetNode(preset + "body") is var body && body != null)
                body.GotoAndStop((FinishingChar as Rupert).CurrentBody);

            if (Model.Anim.GetNode(preset + "armfront", true) is var armF && armF != null)
                armF.GotoAndStop((FinishingChar as Rupert).CurrentBody);

            if (Model.Anim.GetNode(preset + "armback") is var armB && armB != null)
                armB.GotoAndStop((FinishingChar as Rupert).CurrentBody);

            // A white body colour leaves the nodes' current base colour as it is.
            if ((FinishingChar as Rupert).BodyColour != Color.White)
            {
                Model.Anim.GetNode(preset + "body")?.SetBaseColor((FinishingChar as Rupert).BodyColour, false);
                Model.Anim.GetNode(preset + "armfront", true)?.SetBaseColor((FinishingChar as Rupert).BodyColour, false);
                Model.Anim.GetNode(preset + "armback")?.SetBaseColor((FinishingChar as Rupert).BodyColour, false);
            }
        }

        /// <summary>
        /// Damages everything within range of Position + posOffset, testing each target as a circle
        /// of radius 110. With hitEnemies false only BaseObjects are hit, measured at their
        /// GetCenter offset. With true only Zombies are hit, measured at their position. All hits
        /// deal explosive damage, and the method returns whether any target was hit.
        /// </summary>
        public bool Shockwave(Vector2f posOffset, uint damage = 20000, float range = 50f, bool hitEnemies = false)
        {
            bool Hit = false;

            for (int i = 0; i < Game.Level.CollisionList.Count; i++)
            {
                Entity entity = Game.Level.CollisionList[i];

                if (((hitEnemies || entity is BaseObject) && (!hitEnemies || entity is Zombie)) && (entity as PhysicalEntity).CanTakeDamage && (entity as PhysicalEntity).Collision_Body != null && Collision.CircleCircleCollision(Position + posOffset, range, entity.Position + ((hitEnemies) ? new Vector2f() : (entity as BaseObject).GetCenter()), 110f))
                {
                    (entity as PhysicalEntity).Damage(damage, DamageType.EXPLOSIVE, this, null);
                    Hit = true;
                }
            }

            return Hit;
        }

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Each multiplier goes as a flag plus a float, and the float is written only when it
            // is below 1. UnpackUpdateSpawn must read these after the base data, in this same
            // order.
            buffer.Write(DamageResistanceMultiplier < 1f);

            if (DamageResistanceMultiplier < 1f)
                buffer.Write(DamageResistanceMultiplier);

            buffer.Write(DamageResistanceMultiplier2 < 1f);

            if (DamageResistanceMultiplier2 < 1f)
                buffer.Write(DamageResistanceMultiplier2);
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // A main boss that is already dead when it spawns on a client lights up the exits
            // straight away.
            if (MainBoss && IsDead())
                Game.Level?.LightUpExits();

            // When the flag is false the local default of 1 stays, which matches a sender value of
            // 1 or more.
            if (buffer.ReadBoolean())
                DamageResistanceMultiplier = buffer.ReadFloat();

            if (buffer.ReadBoolean())
                DamageResistanceMultiplier2 = buffer.ReadFloat();
        }
    }
}
