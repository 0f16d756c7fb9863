/*
 * Puts Rupert into a leap or an evade (dodge roll). Both lock movement, change collision flags,
 * set velocity from a force and a direction, and play the same whoosh scaled by position. An evade
 * also puts out fire, stops attacks, blocks damage, sends its direction to other clients and
 * counts dodge rolls toward an unlock. StopMoving clears the Leap and Evade flags after the base
 * reset.
 */
using TALBETRA;
using TALBETRA.Network;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {

        void DoLeap(float dir, int frame = -1, bool moveUp = false, bool moveDown = false)
        {
            if (frame != -1)
                Model.SetFrame(frame);
            Leaping = true;
            IgnoreProjectileCollision = true;
            CanMove = false;
            IgnoreEntityCollision = true;
            Attacking = false;
            // Weapons 13 and 14 keep the Attack flag through a leap.
            if (CurrentWeapon != 13 && CurrentWeapon != 14)
                Attack = false;
            // Leaps started on frames 24–27, 35 or 36 turn Attacking back on after the reset
            // above, so this check must come after it.
            if (Model.CurrentFrame >= 24 && Model.CurrentFrame <= 27 || Model.CurrentFrame == 35 || Model.CurrentFrame == 36)
                Attacking = true;
            if (moveUp)
                Velocity.Y = -(LeapForce * Game.YSpeedMod);
            else if (moveDown)
                Velocity.Y = LeapForce * Game.YSpeedMod;
            // A dir of 0 leaves horizontal velocity as it was.
            if (dir != 0)
                Velocity.X = LeapForce * dir;
            Audio.PlaySound("misc/sfx_woosh_1.wav", 0, -1, 0.6f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1);
        }

        public void DoEvade(int dir = 0, bool syncOverNetwork = true)
        {
            Model.SetFrame(4);
            CanTakeDamage = false;
            if (!CollideWhileEvading)
                IgnoreEntityCollision = true;

            if (OnFire)
                SetOnFire(false, 5);

            ToggleAimline(false);
            Leaping = false;
            IgnoreProjectileCollision = false;
            StopAttacking();
            CanMove = false;
            if (MoveUp)
                Velocity.Y = -(EvadeForce * Game.YSpeedMod);
            else if (MoveDown)
                Velocity.Y = EvadeForce * Game.YSpeedMod;

            // Held input wins over current velocity. Holding both left and right, or neither with
            // zero X velocity, leaves velocity, facing and dir unchanged, so 0 is sent.
            if (dir == 0)
            {
                if (!MoveRight && (MoveLeft || Velocity.X < 0))
                {
                    Velocity.X = -EvadeForce;
                    ScaleX = -1;
                    dir = -1;
                }
                else if (!MoveLeft && (MoveRight || Velocity.X > 0))
                {
                    Velocity.X = EvadeForce;
                    ScaleX = 1;
                    dir = 1;
                }
            }
            else
            {
                ScaleX = dir;
                Velocity.X = EvadeForce * dir;
            }

            // Only the owning client sends the event. Dir is shifted by one so that -1, 0 and 1 go
            // out as bytes 0, 1 and 2.
            if (syncOverNetwork && Game.Multiplayer && BelongsToClient == Game.ClientNo)
                NetworkObjectEvent(25, new object[] { (byte)(dir + 1) });
            if (Game.IsServer)
                RemoveMaggots(Utils.RandomInt(3, 6));

            Audio.PlaySound("misc/sfx_woosh_1.wav", 0, -1, 0.6f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1);

            if (IsPlayer())
            {
                Game.Players[PlayerNo].Stats.DodgeRolls++;
                // The check passes on every roll from 2500 on, so the unlock and achievement are
                // set again each time.
                if (Game.Players[PlayerNo].Stats.DodgeRolls >= 2500)
                {
                    Game.Players[PlayerNo].SaveData.FacewearUnlocks[1] = true;
                    if (TALBETRA.Game.SteamworksEnabled) {
                        Steamworks.SteamUserStats.SetAchievement("UNLOCK_DARKAVIATOR");
                        Steamworks.SteamUserStats.StoreStats();
                    }
                }
                if (Game.EvadeTutorialTimer != -1)
                    Game.EvadeTutorialTimer = -1;
            }
        }
        public override void StopMoving()
        {
            base.StopMoving();
            Leap = false;
            Evade = false;
        }
    }
}
