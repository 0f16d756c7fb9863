/*
 * Builds one slot of a sideways-scrolling weapon rack: the constructor picks a sprite sheet by
 * WeaponType (0 primary, 1 melee, anything else secondary), shows frame Type, and puts a glow
 * sprite and the weapon into a rotated, offset container. Selecting an item records its ID on the
 * owning WeaponRackEditor and gives every rack item a new TargetX relative to it. Update then
 * eases each item's X toward that target, fades the glow toward its target alpha, and shrinks
 * items by their distance from the centre.
 */
using System;
using System.Linq;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA;

namespace TALBETRA.UI
{
    class WeaponRackEditorItem : TALBETRA.UI.Components.Button
    {
        public int Type;
        public int WeaponType;

        private TALBETRA.Display.DisplayObject WeaponContainer;
        private TALBETRA.Display.AnimatedSprite Weapon;
        private TALBETRA.Display.AnimatedSprite WeaponGlow;

        /// <summary>
        /// Horizontal position Update eases X toward; set by whichever item is selected.
        /// </summary>
        public float TargetX = 0;
        public float ScaleTarget = 0.6f;
        /// <summary>
        /// Glow alpha Update fades toward: 255 while selected, 0 otherwise.
        /// </summary>
        private byte GlowTargetAlpha = 0;
        private byte GlowAlpha = 0;

        public WeaponRackEditorItem(UserInterface ui, int id, int weaponType, int type, bool owned = false)
        : base(ui, id)
        {
            WeaponType = weaponType;
            Type = type;
            // Unowned items are disabled and later drawn darkened with no glow.
            this.Enabled = owned;
            this.MouseEnabled = false;

            this.Sprite = new TALBETRA.Display.DisplayObject();
            this.AddChild(this.Sprite, true, true);

            this.WeaponContainer = new TALBETRA.Display.DisplayObject();
            this.Sprite.AddChild(this.WeaponContainer, true, true);

            string resource = "";
            string resourceGlow = "";

            switch(this.WeaponType)
            {
                case 0:
                    resource = "object/primaryWeapons.xml";
                    resourceGlow = "object/primaryWeaponsGlow.xml";
                    this.WeaponContainer.Rotation = -90;
                    this.WeaponContainer.Position = new Vector2f(4, -50);
                    // Type 8 primary weapons sit 16 units lower than other primaries.
                    if(this.Type == 8)
                        this.WeaponContainer.Y += 16;
                    break;

                case 1:
                    resource = "object/meleeWeapons.xml";
                    resourceGlow = "object/meleeWeaponsGlow.xml";

                    if(this.WeaponType == 12)
                    {
                        var cbody = this.Weapon.GetNode("chainBoneSaw");
                        if(cbody != null)
                            cbody.GetNode("chain")?.GotoAndStop(1);

                        var ccenter = this.Weapon.GetNode("chainBoneSaw");
                        if(ccenter != null)
                            ccenter.GetNode("chainBoneSawCenter")?.GotoAndStop(1);
                    }
                    
                    this.WeaponContainer.Rotation = 15;
                    this.WeaponContainer.Position = new Vector2f(-4, -23);
                    break;
                
                default:
                    resource = "object/secondaryWeapons.xml";
                    resourceGlow = "object/secondaryWeaponsGlow.xml";

                    //make wire always visible
                    if(this.WeaponType == 5)
                    {
                        var wire = this.Weapon.GetNode("wire");
                        wire?.GotoAndStop(1);
                    }

                    this.WeaponContainer.Rotation = -90;
                    this.WeaponContainer.Position = new Vector2f(-5, -30);
                    break;
            }

            this.WeaponGlow = TALBETRA.Display.Graphics.GetAnimatedSprite(this.Game, resourceGlow);
            this.WeaponGlow.GotoAndStop(this.Type);
            // Glow starts fully transparent so it only shows once Update fades it in after
            // selection.
            this.WeaponGlow.SetColor(new Color(255, 255, 255, 0));
            this.WeaponContainer.AddChild(this.WeaponGlow, true, true);

            this.Weapon = TALBETRA.Display.Graphics.GetAnimatedSprite(this.Game, resource);
            this.Weapon.GotoAndStop(this.Type);
            this.WeaponContainer.AddChild(this.Weapon, true, true);

            if(Type == 17)
            {
                // For Type 17 the sparks under the launcher's stick node are hidden.
                var sticky = Weapon.GetNode("launcher")?.GetNode("stick");
                sticky?.GetNode("sparks").Hide();
            }

            if(!this.Enabled)
            {
                this.Weapon.SetColor(new Color(0,0,0,180));
                this.WeaponGlow.Visible = false;
            }
        }

        /**
         * Select this button
         * Optional Args:
         *      joystickID - ID of the joystick making the selection (esp. to detect A button presses)
        */
        public override void Select(int joystickID = -1)
        {
            base.Select(joystickID);

            (this.UI as WeaponRackEditor).SelectedID = this.ID;

            // Every component of the editor is cast to WeaponRackEditorItem, and ID is used as a
            // position in Components: with ID 2, the item at index 0 gets TargetX -2*GAP and the
            // selected item gets 0, centring it.
            for(var b = 0; b < (this.UI as WeaponRackEditor).Components.Count; b++)
            {
                (((this.UI as WeaponRackEditor).Components[b]) as WeaponRackEditorItem).TargetX = WeaponRackEditor.GAP * (b - ID);
            }

            GlowTargetAlpha = 255;
        }
        
        /**
         * Deselect this button
         * Optional Args:
         *      joystickID - ID of joystick making unselection (esp. to detect joystick hovering away)
        */
        public override void Unselect(int joystickID = -1)
        {
            base.Unselect(joystickID);
            GlowTargetAlpha = 0;
        }

        /**
         * Updates this button
         * Optional Args:
         *      dt - delta time
        */
        public override void Update(float dt)
        {
            base.Update(dt);

            if(this.X != this.TargetX)
                this.X = Utils.LinearInterpolate(this.X, this.TargetX, ((this.UI as WeaponRackEditor).ScaleTarget == 0 ? 14 : 6) * dt, true, 1, true);

            if(this.WeaponGlow != null && this.GlowAlpha != this.GlowTargetAlpha)
            {
                // Interpolating between two byte values keeps the result within 0..255 before the
                // cast back to byte.
                this.GlowAlpha = (byte)Utils.LinearInterpolate(this.GlowAlpha, this.GlowTargetAlpha, 20*dt, true, 1, true);
                this.WeaponGlow.SetColor(new Color(255, 255, 255, this.GlowAlpha));
            }

            // Scale falls linearly from 1 at the centre to 0.5 at 100 units away and stays at 0.5
            // beyond; for example X = 40 gives 1 - 40/100*0.5 = 0.8.
            if(Math.Abs(this.X) >= 100)
                this.ScaleTarget = 0.5f;
            else
                this.ScaleTarget = 1 - Math.Abs(this.X)/100 * 0.5f;

            // Only ScaleX is compared, so SetScale is called with a single value for the whole
            // item.
            if(this.ScaleX != this.ScaleTarget)
                this.SetScale(Utils.LinearInterpolate(this.ScaleX, this.ScaleTarget, 25 * dt, true, 0.001f, true));
        }
    }
}
