/*
 * Handles this character's death. OnDeath stops input feedback, drops weapons and clears throw
 * state. It then sets either a knockout pose or a hug-death pose, depending on whether an enemy is
 * on top, and hides the heal perk's HUD effects. On the server it also removes maggots and, in
 * survival mode, shows the round results. On the parliament level it checks whether a
 * player-controlled wizard has won. CallOnDeath runs the same path with no source and damage type
 * 0.
 */
using System;

using TALBETRA.Weapons;
using TALBETRA.Weapons.Melee;
using TALBETRA.Levels;


namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        protected override void OnDeath(Object sourceObject = null, uint damageType = 0)
        {
            StopJoystickVibrate();

            DemountGun();

            // The base death logic runs after the gun is demounted and before the weapon is
            // released and attack state is cleared.
            base.OnDeath(sourceObject, damageType);

            ReleaseWeapon();

            ToggleAimline(false);

            StopAttacking();
            // The chain bone saw gets its own Release call, but only when it is the current melee
            // weapon.
            if (Weapon_Melee is Weapons.Melee.ChainBoneSaw) (Weapon_Melee as Weapons.Melee.ChainBoneSaw).Release();

            WeaponStab = false;

            ThrowDynamite = false;
            ThrewDynamite = false;

            ThrowAnimFrame = 1;

            if (Game.IsServer)
                RemoveMaggots();

            // Reset hugger animation
            if (EnemyOnTop == null && Model.CurrentFrame != ANIM_HUGGER_PUSHOFF && Model.CurrentFrame != ANIM_HUGGER_PUSHOFF_DEATH)
            {
                // UpdateNodes must follow SetFrame so attached nodes match the new frame before
                // the weapon animation resets.
                Model.SetFrame(ANIM_KNOCKOUT);
                UpdateNodes();

                Weapon?.ResetAnimation();

                IgnoreEntityCollision = false;
            }
            else
            {
                // This branch is taken when an enemy is on top, or when the model is already in
                // either hugger push-off frame.
                Model.SetFrame(ANIM_HUGGER_HUG_DEATH);
                (EnemyOnTop as Hugger).CanTakeDamage = false;
                UpdateNodes();

                // Without antlers, the back and front antler nodes on the hugger head are hidden
                // for the death pose.
                if (!((EnemyOnTop as Hugger).Antlers))
                {
                    // Get hugger head
                    var huggerHead = Model.Anim.GetNode("hugger_head", true, 4);
                    if (huggerHead != null)
                    {
                        huggerHead.GetNode("antlerBack").Hide();
                    }

                    huggerHead = Model.Anim.GetNode("hugger_head", true, 4);
                    if (huggerHead != null)
                    {
                        huggerHead.GetNode("antlerFront").Hide();
                    }
                }

                CanBeKnockedBack = true;
            }

            if (HealOnMoveDirChange && Game.HUD != null)
            {
                HealOnMoveDirChange = false;

                if (Game.Player.Character == this)
                {
                    Game.HUD.HideHealPerkEffect();

                    // Bubbles are hidden here only in local play with more than one player.
                    if ((!Game.Multiplayer && Game.Players.Count > 1))
                        Game.Player.PlayerHUD.Health.HideBubbles();
                }
                else if (PlayerNo != -1 && Game.Players.Count > 1 && PlayerNo < Game.Players.Count)
                {
                    if (Game.Players[PlayerNo].PlayerHUD != null)
                        Game.Players[PlayerNo].PlayerHUD.Health.HideBubbles();
                }
            }

            if (Game.IsServer && (Game.AIManager != null && Game.AIManager.SurvivalMode))
            {
                Game.AIManager.ShowMayhemRoundResults();
            }

            // Wizard
            if (Game.Level is ParliamentBuilding && (Game.Level as ParliamentBuilding).Wizard != null &&
                (Game.Level as ParliamentBuilding).Wizard.PlayerControlling)
            {
                // Check if all non controlling players are dead
                var shouldKillWizard = false;

                // The flag is set by any player whose character is alive and not controlling
                // something. For example, with two players where one is dead and the other
                // controls the wizard, the flag stays false and the wizard wins at this position.
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character != null && !Game.Players[i].Character.IsDead() && !(Game.Players[i].Character as Rupert).ControllingSomething)
                    {
                        shouldKillWizard = true;
                    }
                }

                if (!shouldKillWizard)
                    (Game.Level as ParliamentBuilding).Wizard?.OnWizardWon(Position);
            }

            if (AI != null)
            {
                // AI characters stop colliding with entities after death, even after the knockout
                // branch has set this to false.
                IgnoreEntityCollision = true;
            }
        }

        public void CallOnDeath()
        {
            OnDeath(null, 0);
        }
    }
}
