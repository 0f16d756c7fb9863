/*
 * Stands in for a training dummy on a base. While it is a ghost, or while a player is in build
 * mode, it shows a still preview sprite. Once placed on the server, it spawns a separate Dummy
 * into the objects layer, sends that spawn over the network and drops the preview. Flip and
 * dynamite state are packed into one save integer. Using it as Rupert with at least six dynamite
 * straps the dynamite onto the dummy, and the base removes itself when its dummy dies.
 */
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Objects.Base
{
    class BaseDummy : BaseObject
    {
        public Dummy Dummy;
        public AnimatedSprite Sprite;
        /// <summary>
        /// Mirrors both the preview sprite and the spawned dummy by setting ScaleX to -1.
        /// </summary>
        bool Flip = false;
        bool DynamiteStrapped = false;

        public BaseDummy(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Base_Dummy;
            FloorObject = true;

            HealthMax = 60000;
            Health = HealthMax;
            CanTakeDamage = false;

            IgnoreAllCollision = true;

            Model = new DisplayObject();
            AddChild(Model);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // The preview sprite is created only here, so Sprite stays null in other cases and
            // later code reaches it through null checks.
            if (Ghost || ((Game.Level as BaseDefenceLevel).PlayersInBuildMode) > 0)
            {
                Sprite = Graphics.GetAnimatedSprite(Game, "character/dummy/dummy.xml", true);
                Sprite.GotoAndStop(1);
                Sprite.Anim.GetNode("head").GotoAndStop(1);
                Sprite.Anim.GetNode("body").GotoAndStop(1);
                Sprite.Anim.GetNode("armfront").GotoAndStop(1);
                Sprite.Anim.GetNode("armback").GotoAndStop(1);
                Sprite.Position = new Vector2f(20, 25);
                Model.AddChild(Sprite);

                if (Flip)
                    Sprite.ScaleX = -1;
            }

            if (!Ghost)
            {
                // Without dynamite the base offers an interaction, and points the override at this
                // object so that InteractableCanBeUsedAtAll below decides whether it can be used.
                if (!DynamiteStrapped)
                { 
                    AddInteractable();
                    Interactable.CanBeUsedAtAllOverride = this;
                }
                else
                    Dummy?.AddDynamite();
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            if (Dummy != null)
            {
                // Detaches the dummy without deleting it and clears the reference, so the base
                // keeps no link to a dummy that is no longer in the scene.
                Dummy.Parent?.RemoveChild(Dummy, false);
                Dummy = null;
            }
        }

        public override void OnPlaced(bool fromSave)
        {
            base.OnPlaced(fromSave);

            // SpawnDummy returns early on clients or when a dummy already exists, so Dummy can
            // still be null here; the preview sprite is then discarded because the spawned dummy
            // replaces it.
            SpawnDummy();
            if (DynamiteStrapped)
                Dummy?.AddDynamite();

            Sprite?.Parent?.RemoveChild(Sprite, false);
            Sprite = null;
        }

        /// <summary>
        /// Decodes the value written by GetSaveValue: 0 or less keeps the defaults, 10 or more sets
        /// dynamite, and exactly 1 or 11 sets flip. For example, 11 gives a flipped dummy with
        /// dynamite.
        /// </summary>
        public override void LoadSaveValue(int value)
        {
            if (value <= 0)
                return;

            if (value >= 10)
                DynamiteStrapped = true;
            if (value == 1 || value == 11)
                Flip = true;
        }

        public override int GetSaveValue()
        {
            int value = 0;

            value += (Flip) ? 1 : 0;
            // Reads dynamite from the live dummy rather than from the DynamiteStrapped field, so a
            // dummy strapped through Activated is saved as 10, or 11 when flipped.
            value += (Dummy != null && Dummy.DynamiteStrapped) ? 10 : 0;

            return value;
        }

        public void SpawnDummy()
        {
            if (Dummy != null || !Game.IsServer)
                return;

            // The offset (20, 25) matches the preview sprite position, and the dummy takes the
            // base's current Health.
            Dummy = new Dummy(Game)
            {
                Manager = this,
                Health = Health,
                Team = 1,
                Position = Position + new Vector2f(20, 25),
                ScaleX = (Flip) ? -1 : 1
            };

            Dummy.Death += Dummy_Death;

            Game.Layer_Objects.AddChild(Dummy);
            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_Dummy, Dummy);
        }

        public void SetFlip(bool value)
        {
            Flip = value;
            if (Sprite != null)
                Sprite.ScaleX = (value) ? -1 : 1;
        }

        /// <summary>
        /// Unsubscribes, then removes the base itself, so the base does not stay behind once its
        /// dummy is dead.
        /// </summary>
        public void Dummy_Death(object sender, DeathEventArgs e)
        {
            if (Dummy != null)
            { 
                Dummy.Death -= Dummy_Death;
                Dummy = null;
            }

            Parent?.RemoveChild(this, false);
        }

        protected override void Activated(object sender, InteractableEventArgs e)
        {
            base.Activated(sender, e);

            if (e.Obj is Characters.Rupert)
            {
                // Costs six dynamite, and the weapon is toggled away when that leaves none; for
                // example, 7 ammo leaves 1 and the weapon is kept.
                if ((e.Obj as Characters.Rupert).Weapon_Dynamite.Ammo >= 6)
                {
                    (e.Obj as Characters.Rupert).Weapon_Dynamite.DecAmmo(6);
                    if ((e.Obj as Characters.Rupert).Weapon_Dynamite.Ammo == 0)
                        (e.Obj as Characters.Rupert).ToggleWeapon();
                    Dummy.AddDynamite(true);
                    RemoveInteractable();
                }
                else
                {
                    // Shows floating red text such as "4/6" with a dynamite icon above the dummy
                    // to show how much of the six the player has.
                    TextParticle text = new TextParticle(Game, string.Format("{0}/6", (e.Obj as Characters.Rupert).Weapon_Dynamite.Ammo),
                        Dummy.Y - 10, -250, Utils.RandomInt(-25, 25), 500, "", new SFML.Graphics.Color(), new SFML.Graphics.Color(255, 100, 100), 28);

                    text.Position = new Vector2f(Dummy.X, text.GroundY);

                    text.GravityMod = 0.25f;
                    AnimatedSprite icon = Graphics.GetAnimatedSprite(Game, "gui/icon/dynamite.xml", false, true);
                    icon.GotoAndStop(3);
                    icon.SetScale(0.75f);
                    icon.Position = text.Text.Position + new Vector2f(-28, (text.Text.GetLocalBounds().Height / 2) - 18);
                    icon.SetAlpha(220, true);
                    text.Model.AddChild(icon);
                    Game.Layer_OtherAbove.AddChild(text);
                }
            }
        }

        public override bool InteractableCanBeUsedAtAll(Player player)
        {
            // Requires the player's build upgrade bu22; a null player or missing save data gives
            // false.
            return player?.SaveData?.BuildUpgrades != null && player.SaveData.BuildUpgrades.bu22;
        }
    }
}
