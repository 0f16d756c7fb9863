/*
 * Places weapon racks in the level, each showing one weapon that a player can take by interacting
 * with the rack. SpawnFullRack builds a row of racks for one weapon category, and each rack's
 * constructor calls SetWeapon. SetWeapon rebuilds the rack's sprites, reads the unlock flag from
 * player save data and can send the change over the network. The Unlocked setter dims or restores
 * the weapon and decides whether the rack can be used. Entering or leaving a rack's range sets a
 * glow target, and Update fades the glow toward that target on each frame.
 */
using System;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Display;
using static TALBETRA.Utils;

namespace TALBETRA.Entities.Objects
{
    class WeaponRack : Interactable
    {
        /// <summary>
        /// The order of these arrays sets the left-to-right order in SpawnFullRack; the primary
        /// branch reads only the first nine entries.
        /// </summary>
        public static int[] PrimaryWeapons = new int[] { 8, 11, 14, 9, 12, 15, 10, 13, 16, 17 };
        public static int[] MeleeWeapons = new int[] { 1, 2, 3, 4, 10, 5, 6, 7, 8, 11, 12, 13 };

        public int Type;
        public int WeaponType;

        /// <summary>
        /// The setter uses Weapon and WeaponGlow, so it must only run after SetWeapon has created
        /// them.
        /// </summary>
        private bool _Unlocked = false;
        public bool Unlocked
        {
            get => _Unlocked;

            set
            {
                _Unlocked = value;

                // A locked rack tints the weapon black at alpha 180 and hides its glow; an
                // unlocked one shows the weapon untinted.
                if (!_Unlocked)
                {
                    Weapon.SetColor(new Color(0, 0, 0, 180));
                    WeaponGlow.Visible = false;
                }
                else
                {
                    Weapon.SetColor(Color.White);
                    WeaponGlow.Visible = true;
                }
            }
        }

        AnimatedSprite Weapon;
        AnimatedSprite WeaponGlow;

        /// <summary>
        /// 0 means no player is in range; otherwise it holds the player number plus one, as set by
        /// OnEnterRange.
        /// </summary>
        public int Selected = 0;
        public bool CanEdit = false;

        public DisplayObject WeaponContainer;

        public BaseWeaponRack BaseWeaponRack;
        public const int NET_SET_WEAPON = 21;
        /// <summary>
        /// The rack's index, sent as a byte with NET_SET_WEAPON; it is only sent when
        /// BaseWeaponRack is set.
        /// </summary>
        public int BaseWeaponRackNo = -1;

        public WeaponRack(Game game, int weaponType, int type) : base(game, null)
        {
            Game = game;

            IgnoreAllCollision = true;
            IgnoreEntityCollision = true;

            ControlPromptOffset.Y = -125;

            // This is 46 units wide and centred on the origin, which matches the 46-unit spacing
            // used by SpawnFullRack.
            Collision_Base = new RectangleShape(new Vector2f(46, 80)) { Position = new Vector2f(-23, -20) };

            SetWeapon(weaponType, type);
        }

        public static void SpawnFullRack(Game Game, int WeaponType, Vector2f pos)
        {
            // WeaponType 0 is primary, 1 is melee and 2 is sidearm. This matches how SetWeapon and
            // OnActivated pick the unlock arrays and change methods.
            if(WeaponType == 0)
            {
                float extra = 0;
                for(int i = 0; i < 9; i++)
                {
                    // Adds a 6-unit gap after each group of three. For example, i=3 gives x =
                    // 3*46+6 = 144 and i=6 gives 6*46+12 = 288.
                    if (i != 0 && i % 3 == 0)
                        extra += 6;

                    var Rack = new WeaponRack(Game, WeaponType, PrimaryWeapons[i]) { Position = pos + new Vector2f(i * 46 + extra, 0) };
                    Game.Layer_Objects.AddChild(Rack);
                }
            }
            else if(WeaponType == 1)
            {
                for (int i = 0; i < MeleeWeapons.Length; i++)
                {
                    var Rack = new WeaponRack(Game, WeaponType, MeleeWeapons[i]) { Position = pos + new Vector2f(i * 46, 0) };
                    Game.Layer_Objects.AddChild(Rack);
                }
            }
            else if (WeaponType == 2)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Sidearm racks use the types 1 to 5 directly instead of reading them from a
                    // table.
                    var Rack = new WeaponRack(Game, WeaponType, 1 + i) { Position = pos + new Vector2f(i * 46, 0) };
                    Game.Layer_Objects.AddChild(Rack);
                }
            }
        }

        public void SetWeapon(int weaponType, int type, bool networkSync = false)
        {
            // Removing the old model and container lets SetWeapon run again on the same rack
            // without stacking sprites.
            if (Model != null)
                RemoveChild(Model);

            if (WeaponContainer != null)
                RemoveChild(WeaponContainer);

            Type = type;
            WeaponType = weaponType;

            Model = Graphics.GetAnimatedSprite(Game, weaponType == 2 ? "object/weaponRack2.xml" : "object/weaponRack.xml");
            Model.GotoAndStop(1);
            AddChild(Model);

            WeaponContainer = new DisplayObject();

            if (weaponType == 0)
            {
                WeaponGlow = Graphics.GetAnimatedSprite(Game, "object/primaryWeaponsGlow.xml");
                // Each sprite sheet stops on the frame numbered by type, so type must be a valid
                // frame in the chosen sheet.
                WeaponGlow.GotoAndStop(type);

                Weapon = Graphics.GetAnimatedSprite(Game, "object/primaryWeapons.xml");
                Weapon.GotoAndStop(type);

                WeaponContainer.Rotation = -90;
                WeaponContainer.Position = new Vector2f(4, -50);

                // Type 8 is moved 16 units down. Type 17 has its sparks node hidden when the
                // launcher and stick nodes exist.
                if (type == 8)
                    WeaponContainer.Y += 16;
                else if (type == 17)
                {
                    var bone = Weapon.GetNode("launcher", false, 10, false);
                    var stick = bone?.GetNode("stick");
                    if (stick != null)
                        stick.GetNode("sparks").Hide();
                }
            }
            else if (weaponType == 1)
            {
                WeaponGlow = Graphics.GetAnimatedSprite(Game, "object/meleeWeaponsGlow.xml");
                WeaponGlow.GotoAndStop(type);

                Weapon = Graphics.GetAnimatedSprite(Game, "object/meleeWeapons.xml");
                Weapon.GotoAndStop(type);

                // For type 12, both the chain and the centre nodes are frozen on frame 1, if they
                // exist.
                if(type == 12)
                {
                    var bone = Weapon.GetNode("chainBoneSaw", false, 10, false);
                    var chain = bone?.GetNode("chain");
                    if (chain != null)
                        chain.GotoAndStop(1);

                    bone = Weapon.GetNode("chainBoneSaw", false, 10, false);
                    var center = bone?.GetNode("chainBoneSawCenter");
                    if (center != null)
                        center.GotoAndStop(1);
                }

                WeaponContainer.Rotation = 15;
                WeaponContainer.Position = new Vector2f(-4, -23);
            }
            else
            {
                WeaponGlow = Graphics.GetAnimatedSprite(Game, "object/secondaryWeaponsGlow.xml");
                WeaponGlow.GotoAndStop(type);

                Weapon = Graphics.GetAnimatedSprite(Game, "object/secondaryWeapons.xml");
                Weapon.GotoAndStop(type);

                if (type == 5)
                {
                    var  bone = Weapon.GetNode("wire", false, 10, false);
                    if (bone != null)
                        bone.GotoAndStop(1);
                }

                WeaponContainer.Rotation = -90;
                WeaponContainer.Position = new Vector2f(-5, -30);
            }

            WeaponContainer.AddChild(WeaponGlow);
            WeaponContainer.AddChild(Weapon);
            AddChild(WeaponContainer);

            // The glow starts fully transparent; Select and Update raise its alpha later.
            WeaponGlow.SetBaseColor(new Color(255, 255, 255, 0));

            // When Type is 0, no save data is read, so Unlocked keeps its previous value.
            if(Type > 0)
            {
                if (Game.LocalMultiplayer)
                {
                    // The weapon counts as unlocked if any player with save data has it. The loop
                    // stops at the first match. If no player matches, the value from the last
                    // player checked remains.
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if(Game.Players[i]?.SaveData != null)
                        {
                            // Primary unlock flags are indexed from type 8 (type 8 is index 0);
                            // melee and sidearm flags are indexed from type 1.
                            if (weaponType == 0)
                                Unlocked = Game.Players[i].SaveData.WeaponUnlocks_Primary[Type - 8];
                            else if (weaponType == 1)
                                Unlocked = Game.Players[i].SaveData.WeaponUnlocks_Melee[Type - 1];
                            else
                                Unlocked = Game.Players[i].SaveData.WeaponUnlocks_Sidearm[Type - 1];

                            if (Unlocked)
                                break;
                        }
                    }
                }
                else
                {
                    // Uses Game.Player when it is set. Otherwise it uses Players[ClientNo], as
                    // long as ClientNo is between 1 and Players.Count minus 1.
                    var p = (Game.Player == null && Game.ClientNo > 0 && Game.ClientNo < Game.Players.Count) ? Game.Players[Game.ClientNo] : Game.Player;
                    if(p?.SaveData != null)
                    {
                        if (weaponType == 0)
                            Unlocked = p.SaveData.WeaponUnlocks_Primary[Type - 8];
                        else if (weaponType == 1)
                            Unlocked = p.SaveData.WeaponUnlocks_Melee[Type - 1];
                        else
                            Unlocked = p.SaveData.WeaponUnlocks_Sidearm[Type - 1];
                    }
                }
            }

            // A locked rack is disabled, so it cannot be activated.
            Enabled = Unlocked;

            if (networkSync && BaseWeaponRack != null)
                BaseWeaponRack.NetworkObjectEvent(NET_SET_WEAPON, (byte)BaseWeaponRackNo, (byte)weaponType, (byte)type);
        }

        /// <summary>
        /// Recomputes the unlock state for the current Type and WeaponType with the same rules as
        /// SetWeapon, for use after save data changes. Outside local multiplayer it reads
        /// Game.Player's save data directly.
        /// </summary>
        public void RecheckUnlocked()
        {
            if (Game.LocalMultiplayer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.SaveData != null)
                    {
                        if (WeaponType == 0)
                            Unlocked = Game.Players[i].SaveData.WeaponUnlocks_Primary[Type - 8];
                        else if (WeaponType == 1)
                            Unlocked = Game.Players[i].SaveData.WeaponUnlocks_Melee[Type - 1];
                        else
                            Unlocked = Game.Players[i].SaveData.WeaponUnlocks_Sidearm[Type - 1];

                        if (Unlocked)
                            break;
                    }
                }
            }
            else
            {
                if (WeaponType == 0)
                    Unlocked = Game.Player.SaveData.WeaponUnlocks_Primary[Type - 8];
                else if (WeaponType == 1)
                    Unlocked = Game.Player.SaveData.WeaponUnlocks_Melee[Type - 1];
                else
                    Unlocked = Game.Player.SaveData.WeaponUnlocks_Sidearm[Type - 1];
            }

            Enabled = Unlocked;
        }

        public override void OnActivated(object obj = null)
        {
            // Only a Rupert can take a weapon; any other activator is ignored.
            if (!(obj is Rupert)) return;

            var r = obj as Rupert;
            if (WeaponType == 0) r.ChangeSpecialWeapon(Type, true, true);
            else if (WeaponType == 1) r.ChangeMeleeWeapon(Type, true);
            else if (WeaponType == 2) r.ChangeSidearm(Type, true);
        }

        protected override void OnEnterRange(int playerNo)
        {
            base.OnEnterRange(playerNo);
            // Adds one to the player number so that 0 can mean no selection; an unknown player
            // (-1) leaves the selection unchanged.
            if(playerNo != -1 )Select(playerNo + 1);
            // The edit help is shown on entering range and hidden again in OnExitRange, but only
            // while CanEdit is true.
            if(CanEdit) Game.HUD?.ToggleEditHelp(true);
        }

        protected override void OnExitRange()
        {
            base.OnExitRange();
            Select(0);
            if(CanEdit) Game.HUD?.ToggleEditHelp(false);
        }

        byte GlowTargetAlpha = 0;
        float GlowAlpha = 0;

        public void Select(int playerNo)
        {
            Selected = playerNo;

            // In local multiplayer the glow takes the selecting player's colour; otherwise it
            // keeps its current colour.
            if(Game.LocalMultiplayer && playerNo != 0)
                WeaponGlow.SetBaseColor(Player.GetColor(playerNo, 255));

            GlowTargetAlpha = (byte)(playerNo != 0 ? 255 : 0);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            
            if(WeaponGlow != null)
            {
                if (GlowAlpha != GlowTargetAlpha)
                {
                    // Each frame moves GlowAlpha toward the target with a factor of 15*dt, for
                    // example 0.25 at dt = 1/60. The byte cast drops the fraction before the alpha
                    // is applied.
                    GlowAlpha = LinearInterpolate(GlowAlpha, GlowTargetAlpha, 15 * dt);
                    WeaponGlow.SetBaseAlpha((byte)GlowAlpha);
                }
            }
        }
    }
}
