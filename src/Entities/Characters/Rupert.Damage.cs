/*
 * Rupert's damage handler decides whether a hit lands and how large it is, then passes the result
 * to the base class and gives player feedback. The order is fixed: early immunity returns, a
 * frontal block during certain attack frames, then a chain of multiplicative reductions, then a
 * paid near-death rescue. After that come base.Damage, controller vibration, the HUD notice and
 * the TookDamageThisRound flag. SELF_INFLICTED damage skips the blocks and every reduction, though
 * it still passes the two early immunity checks.
 */
using System;
using TALBETRA.Levels;
using XInputDotNetPure;
using System.Timers;
using static System.Math;
using System.Drawing.Imaging;
using TALBETRA.Display;

using static TALBETRA.DamageType;
using static TALBETRA.Game;

namespace TALBETRA.Entities.Characters
{
    internal partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// Returns Health after the hit, and an early return of Health means no damage was applied.
        /// Each reduction rounds up with Ceiling, so a non-zero hit never drops to 0. For example,
        /// 10 damage from a human player on difficulty -2 becomes 6, and facewear 13 against fire
        /// then gives ceil(6 × 0.25) = ceil(1.5) = 2.
        /// </summary>
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            if (RevivingSomeone)
                return Health;

            // With hat buff 36, explosive damage is ignored unless a Wizard caused it.
            if (damageType == EXPLOSIVE && HatBuff == 36 && !(sourceObject is Wizard))
                return Health;

            if (damageType != SELF_INFLICTED) {
                // Blocking only works on hits from a known source and never against heavy impact,
                // explosive or CONSTANT damage types.
                if (Attacking && damageType != HEAVY_IMPACT && damageType != EXPLOSIVE && !CONSTANT(damageType) && sourceObject != null) {
                    // The block needs the source on the side that matches ScaleX: at or right of
                    // Rupert when ScaleX is 1, at or left when it is -1.
                    if (ScaleX == 1 && (sourceObject as DisplayObject).X >= X || (ScaleX == -1 && (sourceObject as DisplayObject).X <= X)) {
                        // RUPERTBUFF: attack block
                        switch ((int)Model.CurrentFrame) {
                            case 5:
                                // A hit is blocked only while the current animation frame is
                                // within the listed range.
                                if (Model.Anim.CurrentFrame <= 18)
                                    return Health;
                                break;
                            case 6:
                                if (Model.Anim.CurrentFrame <= 18)
                                    return Health;
                                break;
                            // Frame 7 has no protection for its first animation frames; it blocks
                            // only from frame 8 through 28.
                            case 7:
                                if (Model.Anim.CurrentFrame >= 8 && Model.Anim.CurrentFrame <= 28)
                                    return Health;
                                break;
                            // Frames 24 and 26 share one window, and frames 25 and 27 share a
                            // shorter one.
                            case 24:
                            case 26:
                                if (Model.Anim.CurrentFrame <= 15)
                                    return Health;
                                break;
                            case 25:
                            case 27:
                                if (Model.Anim.CurrentFrame <= 12)
                                    return Health;
                                break;
                        }
                    }
                }

                // RUPERTBUFF: easy mode damage reducer
                if (Game.Difficulty <= -2)
                {
                    // This cut applies only outside Mayhem mode, only to characters without AI,
                    // and not on the Parliament Building level while its Wizard is
                    // player-controlled.
                    if (Game.Level.Mode != GameMode.Mayhem && AI == null && !(Game.CurrentLevel == LEVEL.PARLIAMENT_BUILDING && 
                                                                             (Game.Level as ParliamentBuilding).Wizard != null && 
                                                                             (Game.Level as ParliamentBuilding).Wizard.PlayerControlling))
                        amount = (uint)Ceiling(amount * 0.6f);
                }

                // RUPERTBUFF: damage resistance
                if (DamageResistanceMultiplier != 1.0f)
                    amount = (uint)Ceiling(amount * DamageResistanceMultiplier);

                // RUPERTBUFF: leap damage reduction
                if (Leaping && !Evade && IgnoreEntityCollision && damageType != DamageType.MAGGOT)
                    amount = (uint)Ceiling(amount * 0.6f);

                // RUPERTBUFF: hat buffs
                if (HatBuff == 11)
                {
                    // Projectile damage is halved with hat 11, so 7 becomes ceil(3.5) = 4.
                    if (damageType == DamageType.PROJECTILE)
                        amount = (uint)Ceiling(amount * 0.5f);
                }
                else if (HatBuff == 30)
                {
                    // This stacks with the general leap reduction above, so 10 damage becomes 6
                    // and then 4.
                    if (Leaping && !Evade && IgnoreEntityCollision)
                        amount = (uint)Ceiling(amount * 0.6f);
                }

                // RUPERTBUFF: facewear buffs
                switch (FacewearBuff)
                {
                    case 12:
                        if (damageType == DamageType.FIRE || damageType == DamageType.ACID)
                            amount = (uint)Ceiling(amount * 0.6f);
                        break;
                    case 13:
                        if (damageType == DamageType.FIRE || damageType == DamageType.ACID)
                            amount = (uint)Ceiling(amount * 0.25f);
                        else if (damageType == DamageType.MAGGOT)
                            amount = (uint)Ceiling(amount * 0.6f);
                        break;
                    case 21:
                        // Every damage type gets a 5% cut: 20 becomes 19, but 1 stays 1 because of
                        // Ceiling.
                        amount = (uint)Ceiling(amount * 0.95);
                        break;
                    case 24:
                        // Leap dmg reduction
                        if (Leaping && !Evade)
                            amount = (uint)Ceiling(amount * 0.7f);
                        break;
                }

                // RUPERTBUFF: Near-Death buff
                if (!ActivatedNearDeathBuff && (HatBuff == 33 || HatBuff == 34) && amount >= Health && PlayerNo >= 0)
                {
                    // Makes sure PlayerNo is a valid index before Players is read.
                    if (Game.Players.Count > PlayerNo)
                    {
                        if (HatBuff == 33 && Game.Players[PlayerNo].Money >= 50)
                        {
                            // After the money is taken, the HUD and save data are updated to the
                            // new balance.
                            Game.Players[PlayerNo].MoneyDec(50, true, false);
                            Game.HUD?.UpdatePlayersMoney(PlayerNo);
                            Game.Players[PlayerNo].SaveData.Money = Game.Players[PlayerNo].Money;

                            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.6f, 1.4f);
                            Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.4f, 1.4f);

                            // The heal includes the incoming amount, which offsets the damage
                            // base.Damage applies next. Once ActivatedNearDeathBuff is set, this
                            // method does not trigger the rescue again.
                            Heal(40000 + amount, true, true);
                            ActivatedNearDeathBuff = true;
                        }
                        else if (HatBuff == 34 && Game.Players[PlayerNo].Money >= 100)
                        {
                            Game.Players[PlayerNo].MoneyDec(100, true, false);
                            Game.HUD?.UpdatePlayersMoney(PlayerNo);
                            Game.Players[PlayerNo].SaveData.Money = Game.Players[PlayerNo].Money;

                            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.6f, 1.4f);
                            Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.4f, 1.4f);

                            Heal(40000 + amount, true, true);
                            // Hat 34 costs more and also boosts every weapon Rupert holds; weapons
                            // that are null are skipped.
                            Weapon_Melee?.ApplyDamageBuff(0.5f);
                            Weapon_Sidearm?.ApplyDamageBuff(0.5f);
                            Weapon_Special?.ApplyDamageBuff(0.5f);
                            Weapon_Dynamite?.ApplyDamageBuff(0.5f);
                            NearDeathDamageBuff = true;
                            ActivatedNearDeathBuff = true;
                        }
                    }
                }
            }

            // The base class applies the final amount, and self-inflicted damage arrives here
            // unchanged.
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Vibration needs Rupert alive, a local player (or single-player), a non-keyboard
            // control type, a connected gamepad and vibration turned on in settings. Player 0 must
            // also have used the joystick last.
            if (!IsDead() && (!Game.Multiplayer || this == Game.Player.Character) &&
                PlayerNo != -1 && Game.Players[PlayerNo].ControlType != ControlType.Keyboard &&
                !(PlayerNo == 0 && !Game.TouchedJoystickLast) && Game.Config.JoyVibrateOnDamage && JoystickId() >= 0 &&
                GamePad.GetState((PlayerIndex)JoystickId()).IsConnected)
            {
                // The timer is created once with a 200 ms interval and reused, and each hit
                // restarts it.
                if (JoystickVibrateTimer == null)
                {
                    JoystickVibrateTimer = new Timer(200);
                    JoystickVibrateTimer.Elapsed += JoystickVibrateTimerElapsed;
                }
               
                JoystickVibrateTimer.Start();
                // The motor on the source's side vibrates at 0.2. A source that is not an Entity
                // makes both motors buzz weakly at 0.08.
                if (!(sourceObject is Entity))
                    GamePad.SetVibration((PlayerIndex)JoystickId(), 0.08f, 0.08f);
                else if ((sourceObject as Entity).X > X)
                    GamePad.SetVibration((PlayerIndex)JoystickId(), 0, 0.2f);
                else
                    GamePad.SetVibration((PlayerIndex)JoystickId(), 0.2f, 0);
            }

            // The HUD is told about the hit even when the vibration conditions above failed.
            if (IsPlayer() && PlayerNo != -1)
                Game.HUD.OnDamage(PlayerNo);

            // The flag is set on every path that reaches base.Damage, including self-inflicted and
            // fully reduced hits.
            TookDamageThisRound = true;
            return Health;
        }
    }
}
