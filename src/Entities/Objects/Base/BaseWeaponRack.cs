/*
 * A fixed two-cell base object that holds three weapon rack parts side by side, each carrying a
 * weapon type and a style type. A ghost placement only draws three still sprites and ignores
 * collision, while a real placement builds WeaponRack children from LoadedValues. LoadedValues is
 * the state shared by the save value, the network spawn data and construction: LoadSaveValue or
 * UnpackUpdateSpawn fill it before OnAdded reads it, and it is rebuilt from the parts before
 * packing. Alt-activating a part opens a WeaponRackEditor on the GUI layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.UI;

namespace TALBETRA.Entities.Objects.Base
{
    class BaseWeaponRack : BaseObject
    {
        public List<WeaponRack> Parts;
        public WeaponRackEditor EditorUI;

        /// <summary>
        /// Six entries, two per part. The even index becomes the second WeaponRack constructor
        /// argument and the odd index the third.
        /// </summary>
        private List<int> LoadedValues = new List<int>() { 1, 1, 1, 1, 1, 1 };

        public BaseWeaponRack(Game game)
            : base (game, null)
        {
            this.SpawnType = ObjectSpawnType.Base_WeaponRack;

            GridSize = new Vector2i(2, 1);
            UseNormalDepthSort = true;
            HealthMax = 500000U;
            Health = HealthMax;
            Moveable = false;
            CanBePushed = false;
            HasOwnColision = true;
            // The collision shape is sized from GridSize, so GridSize must be set before this
            // call.
            SetupCollision();
            Model = new DisplayObject();
            AddChild(Model);
            GridMovable = true;
        }
        public override void OnAdded()
        {
            base.OnAdded();
            if (Ghost)
            {
                // Ghost stuff
                HasOwnColision = false;
                IgnoreAllCollision = true;
                IgnoreEntityCollision = true;

                // The three sprites are spaced 46 pixels apart starting at x 14, matching the real
                // parts below.
                for (int i = 0; i < 3; i++)
                {
                    AnimatedSprite ghostRack = Graphics.GetAnimatedSprite(Game, "object/weaponRack.xml", false, true);
                    ghostRack.Position = new Vector2f((i * 46) + 14, 0);
                    ghostRack.GotoAndStop(1);
                    Model.AddChild(ghostRack);
                }
            }
            else
            {
                Parts = new List<WeaponRack>();
                for (int i = 0; i < 3; i++)
                {
                    int type = 0;
                    int weaponType = 8;
                    // Parts without a full pair in the list keep the defaults 0 and 8. For
                    // example, a four-value list leaves part 2 on the defaults.
                    if(LoadedValues != null && LoadedValues.Count > i * 2 + 1)
                    {
                        type = LoadedValues[i * 2];
                        weaponType = LoadedValues[i * 2 + 1];
                    }
                    WeaponRack weaponRack = new WeaponRack(Game, type, weaponType);
                    weaponRack.Position = new Vector2f((i * 46) + 14, 0f);
                    // CollOffset holds the rack's world position; GridMove refreshes it after each
                    // move.
                    weaponRack.CollOffset = Position;
                    weaponRack.Collision_Base.Size = new Vector2f(46f, 60f);
                    weaponRack.Collision_Base.Position = new Vector2f(-23f, -2f);
                    weaponRack.ActivatedAlt += OnActivatedAlt;
                    Model.AddChild(weaponRack);

                    Parts.Add(weaponRack);
                    weaponRack.CanEdit = true;
                    weaponRack.BaseWeaponRack = this;
                    // BaseWeaponRackNo matches the part's slot in Parts, which is the index that
                    // OBJEVENT_WEAPON_SWAP_STATE addresses.
                    weaponRack.BaseWeaponRackNo = i;
                }
            }
        }
        public override void OnRemoved()
        {
            base.OnRemoved();
            // Detaches any open editor so it does not stay on screen after the rack is gone.
            EditorUI?.Parent?.RemoveChild(EditorUI, false, true);
            EditorUI = null;
        }
        void SetupCollision()
        {
            // Builds a slanted quadrilateral. The top edge is 70 pixels per grid cell (140 here),
            // and the bottom edge is shifted left by 30 × 0.54 = 16.2 and down by 27.
            float triangleScale = 0.54f;
            Collision_Base = new ConvexShape(4);
            Collision_Base.SetPoint(0, new Vector2f());
            Collision_Base.SetPoint(1, new Vector2f(70f * GridSize.X, 0f));
            Collision_Base.SetPoint(2, new Vector2f((70f * GridSize.X) - (30f * triangleScale), 50f * triangleScale));
            Collision_Base.SetPoint(3, new Vector2f(-(30f * triangleScale), 50f * triangleScale));
        }
        /// <summary>
        /// Zero or less keeps the current list. Otherwise each part reads three digits: one digit
        /// minus one, then two digits. For example, "305" gives 2 and 5.
        /// </summary>
        public override void LoadSaveValue(int value)
        {
            if (value > 0)
            {
                LoadedValues = new List<int>();
                string valueString = value.ToString();
                for (int i = 0; i < 3; i++)
                {
                    LoadedValues.Add(int.Parse(valueString.Substring(i * 3, 1)) - 1);
                    LoadedValues.Add(int.Parse(valueString.Substring(i * 3 + 1, 2)));
                }
            }
        }
        public override int GetSaveValue()
        {
            int value = 0;

            string stringValue = "";

            for (int i = 0; i < Parts.Count; i++)
            {
                // Each part adds WeaponType + 1 as one digit and Type zero-padded to two digits.
                // WeaponType 2 with Type 5 gives "305", and three parts give a nine-digit number
                // that fits in an int.
                stringValue += (Parts[i].WeaponType + 1) + Parts[i].Type.ToString("00");
            }

            value = int.Parse(stringValue);

            return value;
        }
        void UpdateLoadedValues()
        {
            // The order here is WeaponType, then Type, per part.
            LoadedValues = new List<int>();
            for (int i = 0; i < Parts.Count; i++)
            {
                LoadedValues.Add(Parts[i].WeaponType);
                LoadedValues.Add(Parts[i].Type);
            }
        }

        public void OnActivatedAlt(object obj, InteractableEventArgs e)
        {
            if (e.Obj == null) return;
            // Closes any editor that is already shown, so only one stays attached.
            if (EditorUI?.Parent != null) EditorUI.Close(false);
            // obj is the activated WeaponRack part and e.Obj is the object that activated it. Both
            // are passed through dynamic.
            this.EditorUI = new WeaponRackEditor(Game, (obj as dynamic), (e.Obj as dynamic));
            // Places the editor at the base's position plus the part's local offset.
            EditorUI.RackPosition = Position + (obj as dynamic).Position;
            EditorUI.SelectWeapon((obj as dynamic).WeaponType, (obj as dynamic).Type);
            // After the editor is shown, the activating object is set so it cannot move.
            Game.Layer_GUI.AddChild(EditorUI, true, true);
            (e.Obj as dynamic).CanMove = false;
        }

        protected override void UpdateDamageFrame()
        {
            // Maps health onto frames 1 to 5. Full health gives floor(5 − 4) = 1, half health
            // gives 3, and zero health gives 5.
            int frame = (int)Math.Floor(5 - (4f * ((float)Health / (float)HealthMax)));

            // Only WeaponRack children of Model are updated; other children are skipped.
            for (int i = 0; i < (Model as dynamic).NumChildren; i++)
            {
                if ((Model as dynamic).GetChildAt(i) is WeaponRack)
                    ((Model as dynamic).GetChildAt(i) as WeaponRack).Model.GotoAndStop(frame);
            }
        }

        public override void FlashOnDamageHandler(bool triggerEnd = true)
        {
            base.FlashOnDamageHandler(triggerEnd);
            for (int i = 0; i < (Model as dynamic).NumChildren; i++)
            {
                if ((Model as dynamic).GetChildAt(i) is WeaponRack)
                    ((Model as dynamic).GetChildAt(i) as WeaponRack).SetColor(FlashOnDamageBright ? FlashOnDamageColor : Color.White);
            }
        }

        public override void SpawnDebris(uint damage, bool death = false)
        {
            base.SpawnDebris(damage, death);
            // The explosion starts at a random point inside the 140 by 50 footprint. On death it
            // uses 7 or 14 pieces, depending on LessZombieGibs; otherwise it uses ceil(damage /
            // 4000), so 10000 damage gives 3.
            Particle.Explosion(Position + new Vector2f(Utils.RandomInt(0, 70 * GridSize.X), Utils.RandomInt(0, 50 * GridSize.Y)), death ? (Game.Config.LessZombieGibs ? 7 : 14) : (int)Math.Ceiling((float)damage / 4000f), Game.Layer_OtherAbove, Game, Graphics.GetAnimatedSpriteData("object/building/woodDebris.xml"), Y + (50 * GridSize.Y),
             new MinMax(-50, 50), new MinMax(-1500, -500), new MinMax(-600, 600), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255, Utils.RandomInt(80, 100), 255, 1f, true, false, Game.Layer_Other);
        }

        public void RecheckUnlocked()
        {
            for (int i = 0; i < Parts.Count; i++)
            {
                Parts[i].RecheckUnlocked();
            }
        }

        public override void GridMove(Vector2i gridPos, bool flipped, Vector2f placeOffset, float placeRot, bool syncOverNetwork = true)
        {
            base.GridMove(gridPos, flipped, placeOffset, placeRot, syncOverNetwork);
            // The collision shape and each part's CollOffset are rebuilt for the new Position
            // before unlock state is rechecked.
            SetupCollision();
            for (int i = 0; i < Parts.Count; i++)
            {
                Parts[i].CollOffset = Position;
            }
            RecheckUnlocked();
        }

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Rebuilds the list from the live parts so the packed values match the current
            // weapons.
            UpdateLoadedValues();

            // Writes a byte count followed by Int32 values; UnpackUpdateSpawn reads them back in
            // the same order.
            buffer.Write((byte)LoadedValues.Count);
            for (int i = 0; i < LoadedValues.Count; i++)
            {
                buffer.Write(LoadedValues[i]);
            }
        }
        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            int valueCount = buffer.ReadByte();
            // A zero count leaves the existing LoadedValues in place.
            if (valueCount == 0) return;
            LoadedValues = new List<int>();

            for (int i = 0; i < valueCount; i++)
            {
                LoadedValues.Add(buffer.ReadInt32());
            }
        }

        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case (int)ObjectEvents.OBJEVENT_WEAPON_SWAP_STATE:
                    int index = args.ReadByte();
                    // Reads a part index and then two bytes for SetWeapon. An index outside Parts
                    // is ignored.
                    if (Parts.Count > index) Parts[index].SetWeapon(args.ReadByte(), args.ReadByte(), false);
                    break;
            }
        }
    }
}
