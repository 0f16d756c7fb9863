/*
 * Handles Rupert being knocked back and chooses his next melee combo attack, sending both to other
 * clients in multiplayer. KnockBack screens out ignored hits, lets the base class apply the push,
 * then calls KnockBackAnim to play a leap frame and lock movement and attacks.
 */
using Microsoft.CSharp.RuntimeBinder;
using SFML.System;

#nullable disable
namespace TALBETRA.Entities.Characters
{
  internal partial class Rupert : MeleeComboCharacter
  {
    public override void KnockBack(
      Vector2f amount,
      bool knockBackAnim = true,
      bool ignoreKnockBackMultiplier = false,
      bool syncOverNetwork = true)
    {
      // && binds tighter than ||, so a dead Rupert is only pushed when ignoreKnockBackMultiplier
      // is true.
      if (!CanBeKnockedBack || Model.CurrentFrame == 4 || Surfing || RevivingSomeone || IsDead() && !ignoreKnockBackMultiplier)
        return;
      // A dead body still moves but plays no leap.
      if (IsDead())
        knockBackAnim = false;
      base.KnockBack(amount, knockBackAnim, ignoreKnockBackMultiplier, true);
      if (!knockBackAnim)
        return;
      KnockBackAnim();
      // Only the owning client sends the event, with the velocity left by the base push.
      if (!Game.Multiplayer || BelongsToClient != Game.ClientNo)
        return;
      NetworkObjectEvent(26, (object) Velocity.X, (object) Velocity.Y);
    }

    private void KnockBackAnim()
    {
      if (UsingMountedGun)
        DemountGun();
      var leapDirection = 1f;
      // A push against his facing plays the back leap; for example ScaleX 1 and Velocity.X -50
      // choose ANIM_LEAP_BACK.
      if (ScaleX == 1.0 && Velocity.X < 0.0 || ScaleX == -1.0 && Velocity.X > 0.0)
      {
        Model.SetFrame(ANIM_LEAP_BACK);
        leapDirection = -ScaleX;
      }
      else
      {
        Model.SetFrame(ANIM_LEAP_FORWARD);
        leapDirection = ScaleX;
      }
      if (Model.Anim.CurrentFrame > 4)
        Model.Anim.GotoAndPlay(4);
      PlayingCharAnim = false;
      Leaping = true;
      StopAttacking();
      CanMove = false;
      IgnoreEntityCollision = true;
      // Without this perk he cannot evade during the leap.
      if (!Perks.p2_3_2)
        CanEvade = false;
    }

    protected override void AttackCombo()
    {
      if (FacewearBuff == 29)
      {
        CanMove = true;
        // 32 when standing, 33 when moving the way he faces, 34 when moving against it.
        CurrentAttack = !IsMoving() ? 32 : (ScaleX != 1f || Velocity.X >= 0f) && (Velocity.X <= 0f || ScaleX != -1f) ? 33 : 34;
        Weapon_WerewolfClaws?.ClearHitEntities();
      }
      else
      {
        CanMove = false;
        // Steps 7 to 5 and 5 to 6, moves 6 to 7 only on a random roll, and otherwise picks 5 or 6
        // at random.
        if (CurrentAttack == 7)
          CurrentAttack = 5;
        else if (CurrentAttack == 5)
          CurrentAttack = 6;
        else if (CurrentAttack == 6 && Utils.RandomInt(0, 4) == 0)
          CurrentAttack = 7;
        else
          CurrentAttack = Utils.RandomInt(0, 1) == 0 ? 5 : 6;
        if (Model.CurrentFrame != 7)
        {
          // Lunges forward, clamped to 300 either way: Velocity.X 100 facing right gives 400, then
          // 300.
          Velocity.X += 300f * this.ScaleX;
          if (Velocity.X > 300.0)
            Velocity.X = 300f;
          else if (Velocity.X < -300.0)
            Velocity.X = -300f;
        }
      }
      // Turns him round when the mouse, or the stick angle on a joystick, points behind him.
      if (Player && (!Game.TouchedJoystickLast && (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard) && (ScaleX == 1f && Game.MousePos.X - Game.Camera.X < X || ScaleX == -1f && Game.MousePos.X - Game.Camera.X > X) || Game.TouchedJoystickLast && Game.Players[PlayerNo].ControlType != ControlType.Keyboard && AimAngle != 0f && (ScaleX == 1f && (AimAngle < -150f || AimAngle > 150f) || ScaleX == -1f && AimAngle > -60f && AimAngle < 60f)))
        ScaleX = -ScaleX;
      if (Weapon_Melee != null)
        Weapon_Melee.ClearHitEntities();
      if (!Game.Multiplayer || !IsPlayer())
        return;
      NetworkObjectEvent(NET_ATTACK_COMBO, (object) (byte) CurrentAttack, (object) (ScaleX == 1.0));
    }
  }
}
