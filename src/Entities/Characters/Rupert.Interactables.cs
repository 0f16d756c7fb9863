/*
 * Tracks the interactable objects near this character and picks the one that the use and alt-use
 * actions reach, or whether a separate trigger takes them instead. It also fires HUD item hotkeys
 * and handles the side effects of healing. NearbyInteractables is kept sorted by distance so that
 * entry 0 is the target. NearbyInteractableTriggerClosest marks when the trigger is nearer than
 * that entry, and then list entries are ignored. Heal scales the amount, plays effects, clears
 * perk and buff state, and then hands the amount to base.Heal.
 */
using System;
using System.Collections.Generic;

using SFML;
using SFML.Graphics;
using SFML.System;
using SFML.Window;

using TALBETRA.Effects;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        public void UseKey()
        {
            // Clears the held flag and sets the release flag for the use control.
            UseControlDown = false;
            UseControlRelease = true;
        }

        public void CancelKey()
        {
            CancelControlDown = false;
            CancelControlRelease = true;
        }

        private void UseInteractable()
        {
            // When the trigger is nearer, these list actions do nothing and the trigger handles
            // the input.
            if (NearbyInteractableTriggerClosest || NearbyInteractables.Count == 0)
                return;

            if(NearbyInteractables[0] != null && NearbyInteractables[0].CanBeUsed(this))
                NearbyInteractables[0].Activate(this);
        }

        private void UseInteractableAlt()
        {
            if (NearbyInteractableTriggerClosest || NearbyInteractables.Count == 0)
                return;

            if (NearbyInteractables[0] != null && NearbyInteractables[0].CanBeUsed(this))
                NearbyInteractables[0].ActivateAlt(this);
        }

        public bool AddInteractable(Interactable obj)
        {
            // A duplicate add does not re-sort and reports whether that object is already the
            // closest.
            int index = NearbyInteractables.IndexOf(obj);

            if (index != -1)
                return index == 0;

            NearbyInteractables.Add(obj);

            // A new entry needs a sort even when the character has not moved.
            NearbyInteractablesLastSortPos = new Vector2f(float.NaN, float.NaN);
            SortInteractables();

            // Tells the caller whether the new object became the use target.
            return NearbyInteractables[0] == obj;
        }

        public void RemoveInteractable(Interactable obj)
        {
            NearbyInteractables.Remove(obj);

            if (NearbyInteractables.Count == 0)
                NearbyInteractableTriggerClosest = false;
        }

        public void SetInteractableTrigger(InteractableTrigger trigger)
        {
            NearbyInteractableTrigger = trigger;

            // Compares against the current head of the list without re-sorting, and the trigger
            // wins outright when the list is empty.
            NearbyInteractableTriggerClosest = NearbyInteractableTrigger != null && (NearbyInteractables.Count == 0 || Utils.Distance(Position, NearbyInteractableTrigger.Center) < Utils.Distance(Position, NearbyInteractables[0]));
        }


        private void SortInteractables()
        {
            // Vector2f equality compares components, and NaN never equals itself, so the NaN
            // position set by AddInteractable always fails this check and forces a sort.
            if (NearbyInteractables.Count == 0 || NearbyInteractablesLastSortPos == Position)
                return;

            NearbyInteractableTriggerClosest = NearbyInteractableTrigger != null;

            NearbyInteractables.Sort((a, b) => {
                // An unusable object is measured as if it were 10000 units further along X, so it
                // sorts behind usable ones. For example, a locked object 50 units away ranks after
                // a usable one 300 units away. Distances are taken to Position plus CollOffset.
                float distanceA = Utils.Distance(Position, (a.CanBeUsed(this) ? a.Position : new Vector2f(a.X + 10000, a.Y)) + a.CollOffset);
                float distanceB = Utils.Distance(Position, (b.CanBeUsed(this) ? b.Position : new Vector2f(b.X + 10000, b.Y)) + b.CollOffset);
                return distanceA.CompareTo(distanceB);
            });
            // Indexing entry 0 is fine here because an empty list has already returned above.
            NearbyInteractableTriggerClosest = NearbyInteractableTrigger != null && Utils.Distance(Position, NearbyInteractableTrigger.Center) < Utils.Distance(Position, NearbyInteractables[0]);

            NearbyInteractablesLastSortPos = Position;

            // The trigger's prompt is refreshed because the closest target may have changed.
            if (NearbyInteractableTrigger != null)
                NearbyInteractableTrigger.UpdateControlPrompt();
        }

        public bool ClosestInteractable(Entity entity)
        {
            // An entity counts as closest only while the trigger is not nearer.
            return !NearbyInteractableTriggerClosest && NearbyInteractables.Count != 0 && NearbyInteractables[0] == entity;
        }

        public bool CanInteracteWithTrigger(InteractableTrigger trigger)
        {
            return NearbyInteractableTrigger == trigger && NearbyInteractableTriggerClosest;
        }


        private void ActivateItem(int item)
        {
            // A negative index means no item is selected.
            if (item <= -1)
                return;

            // Single-player and networked games share one HUD item list. Local multiplayer uses
            // the list of the player at PlayerNo.
            if (Game.Players.Count == 1 || Game.Multiplayer)
            {
                if (item >= Game.HUD.Items.Count || Game.HUD.Items[item] == null)
                    return;

                Game.HUD.Items[item].Button.Activate(-1);

                // Items that do not stay checked after activation are unselected again.
                if (!Game.HUD.Items[item].Button.Checked)
                    Game.HUD.Items[item].Button.Unselect(-1);
            }
            else
            {
                if (item >= Game.HUD.Players[PlayerNo].Items.Count || Game.HUD.Players[PlayerNo].Items[item] == null)
                    return;

                Game.HUD.Players[PlayerNo].Items[item].Button.Activate(-1);

                if (!Game.HUD.Players[PlayerNo].Items[item].Button.Checked)
                    Game.HUD.Players[PlayerNo].Items[item].Button.Unselect(-1);
            }
        }

        public override uint Heal(uint amount, bool syncOverNetwork = true, bool effect = true)
        {
            if (effect && Health < HealthMax)
                FlashOnDamageStart(DamageType.HEAL);

            if (syncOverNetwork)
            {
                // Scaling applies only when syncOverNetwork is true and rounds up. For example, 10
                // with hat buff 21 gives ceil(12.5) = 13.
                if (HatBuff == 21)
                    amount = (uint)Math.Ceiling(amount * 1.25f);
                else if (HatBuff == 20)
                    amount = (uint)Math.Ceiling(amount * 1.05f);
            }

            // Health here is the value before base.Heal runs, so the HUD and bubble effects are
            // skipped when health is already full.
            if (Health != HealthMax)
            {
                if (PlayerNo != -1)
                    Game.HUD.OnHeal(PlayerNo);

                if (effect)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        Bubble perkGlow = new Bubble(Game, "gui/icon/perkglow.xml", Position + new Vector2f(0, -60), 180f, 1.4f, new Vector2f(50, 80));
                        perkGlow.StartRemoval();

                        if (Utils.RandomInt(0, 1) == 0)
                            Game.Layer_OtherAbove.AddChild(perkGlow, true, true);
                        else
                            Game.Layer_Other.AddChild(perkGlow, true, true);
                    }
                }
            }

            // This also reads health from before the heal, so the heal-on-move perk ends on a heal
            // that arrives at full health.
            if (HealOnMoveDirChange && Health >= HealthMax && PlayerNo != -1)
            {
                HealOnMoveDirChange = false;

                if (Game.Player.Character == this)
                {
                    Game.HUD.HideHealPerkEffect();

                    if (!Game.Multiplayer && Game.Players.Count > 1)
                        Game.Player.PlayerHUD.Health.HideBubbles();
                }
                else
                    if (Game.Players.Count > 1)
                        Game.Players[PlayerNo].PlayerHUD.Health.HideBubbles();
            }

            // Undoes the near-death bonus by applying -0.5 to each weapon slot that is present.
            if (NearDeathDamageBuff && Game.Level.Mode == GameMode.BaseDefence)
            {
                NearDeathDamageBuff = false;

                Weapon_Melee?.ApplyDamageBuff(-0.5f);
                Weapon_Sidearm?.ApplyDamageBuff(-0.5f);
                Weapon_Special?.ApplyDamageBuff(-0.5f);
                Weapon_Dynamite?.ApplyDamageBuff(-0.5f);
            }

            base.Heal(amount, syncOverNetwork, effect);

            // This check runs after base.Heal, so it sees the healed value.
            if (ActivatedNearDeathBuff && Game.Level.Mode == GameMode.BaseDefence && Health == HealthMax)
                ActivatedNearDeathBuff = false;

            // Returns the resulting health, not the amount healed.
            return Health;
        }
    }
}
