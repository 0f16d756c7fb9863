/*
 * Builds a side panel of survivor stat upgrade rows for a character customiser, slides it in from
 * past the right screen edge and slides it back out on close. The constructor fills a static list
 * of four buff definitions; SetupGraphics then adds the background, a hidden perk info hover and
 * up to four SurvivorStatBuffUI rows through AddStatBuff, each seeded with its current level from
 * SaveData. AddStatBuff chains each new row to the previous one for up/down navigation, and
 * SetupGraphics then links the rows left and right to the parent customiser's controls. Update
 * eases X toward TargetX every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SFML.Window;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.UI.Components
{
    /// <summary>
    /// Stat buff menu for survivors, manages StatBuffUIs
    /// </summary>
    class SurvivorPerkEditor : UserInterface
    {
        #region Properties & Fields
        /// <summary>
        /// Cast to CharacterCustomiser in the constructor with no check, so a parent of another
        /// type makes the constructor throw.
        /// </summary>
        UserInterface ParentUI;
        public int PlayerNo = 0;
        /// <summary>
        /// An ID of -1 makes SetupGraphics build nothing; otherwise it is handed to every stat row.
        /// </summary>
        int ID = -1;
        /// <summary>
        /// Position X eases toward this; it holds the laid-out position after construction and a
        /// point past the right edge after Close.
        /// </summary>
        public float TargetX = 0;
        bool Closing = false;
        SaveData SaveData;
        public PerkInfoHover PerkInfo = null;
        public HealthHearts HealthUI = null;
        bool HealthUpgrades = true;
        bool DamageUpgrades = true;
        List<SurvivorStatBuffUI> StatBuffUIs;
        /// <summary>
        /// Static, so every instance shares it and each constructor replaces it; SetupGraphics uses
        /// indices 0–1 for the health group and 2–3 for the damage group.
        /// </summary>
        public static List<StatBuffInfo> StatBuffList;
        #endregion

        #region Methods
        public SurvivorPerkEditor(UserInterface parentUI, SaveData saveData, int id, Vector2f pos = new Vector2f(), bool healthUpgrades = true, bool damageUpgrades = true)
            : base(parentUI.Game)
        {
            ParentUI = parentUI;
            ID = id;
            Position = pos;
            PlayerNo = (ParentUI as CharacterCustomiser).PlayerNo;
            SaveData = saveData;
            HealthUpgrades = healthUpgrades;
            DamageUpgrades = damageUpgrades;
            StatBuffList = new List<StatBuffInfo>()
            {
                new StatBuffInfo(Language.UI_STATBUFF_SURVIVOR1_NAME, Language.UI_STATBUFF_SURVIVOR1_DESC, "p2small", "Blue", 250, no: -1),
                new StatBuffInfo(Language.UI_STATBUFF_1_NAME, Language.UI_STATBUFF_1_DESC, "s1", "Blue", 100, 0),
                new StatBuffInfo(Language.UI_STATBUFF_4_NAME, Language.UI_STATBUFF_4_DESC, "s4", "Purple", 100, 3),
                new StatBuffInfo(Language.UI_STATBUFF_5_NAME, Language.UI_STATBUFF_5_DESC, "s5", "Orange", 100, 4)
            };
            // Must run after StatBuffList, SaveData and the upgrade flags are assigned, because it
            // reads all of them.
            SetupGraphics(false);
            // TargetX keeps the requested position, then X jumps 50 px past the right edge so
            // Update slides the panel in.
            TargetX = X;
            X = Game.Size.X + 50;
        }
        public override void SetupGraphics(bool recreated)
        {
            // Returning here also leaves StatBuffUIs and PerkInfo unset.
            if (ID == -1) return;
            base.SetupGraphics(recreated);

            //Background
            RectangleShape sh = new RectangleShape(new Vector2f(405f, 485f));
            sh.FillColor = new Color(15, 15, 15, 200);
            sh.OutlineColor = new Color(255, 255, 255, 200);
            sh.OutlineThickness = 4;
            AddChild(sh);

            //Perk info
            PerkInfo = new PerkInfoHover(this, PlayerNo, true);
            PerkInfo.DefaultScale = 0.9f;
            PerkInfo.Visible = false;
            AddChild(PerkInfo);

            //Add stats
            StatBuffUIs = new List<SurvivorStatBuffUI>();
            // With both flags true the rows are, in order, hearts, damage resistance, melee damage
            // and projectile damage.
            if (HealthUpgrades)
            {
                AddStatBuff(StatBuffList[0], SaveData.Hearts); 
                AddStatBuff(StatBuffList[1], SaveData.Perks.Stat_DamageResistance);
            }
            if (DamageUpgrades)
            {
                AddStatBuff(StatBuffList[2], SaveData.Perks.Stat_MeleeDamage);
                AddStatBuff(StatBuffList[3], SaveData.Perks.Stat_ProjectileDamage);
            }
            //hacky, but whateves
            if (ParentUI is CharacterCustomiser)
            {
                // Rows 0 and 1 are linked whichever flags were set, so at least two rows are
                // expected here.
                StatBuffUIs[0].ComponentLeft = (ParentUI as CharacterCustomiser).InputCharName;
                StatBuffUIs[1].ComponentLeft = (ParentUI as CharacterCustomiser).Button_Accept;
                (ParentUI as CharacterCustomiser).InputCharName.ComponentRight = StatBuffUIs[0];
                (ParentUI as CharacterCustomiser).ChangeHairColour.ComponentRight = StatBuffUIs[0];
                (ParentUI as CharacterCustomiser).ChangeBodyColour.ComponentRight = StatBuffUIs[1];
                (ParentUI as CharacterCustomiser).Button_Accept.ComponentRight = StatBuffUIs[1];
                // More than two rows exist only when both groups were added.
                if (StatBuffUIs.Count > 2)
                {
                    StatBuffUIs[2].ComponentLeft = (ParentUI as CharacterCustomiser).Button_Cancel;
                    StatBuffUIs[3].ComponentLeft = (ParentUI as CharacterCustomiser).Button_Cancel;
                    (ParentUI as CharacterCustomiser).Button_Cancel.ComponentRight = StatBuffUIs[2];
                    (ParentUI as CharacterCustomiser).ColourSetter.InputRed.ComponentRight = StatBuffUIs[2];
                    (ParentUI as CharacterCustomiser).ColourSetter.InputGreen.ComponentRight = StatBuffUIs[3];
                    (ParentUI as CharacterCustomiser).ColourSetter.InputBlue.ComponentRight = StatBuffUIs[3];
                }
                else (ParentUI as CharacterCustomiser).Button_Cancel.ComponentRight = StatBuffUIs[1];
            }
        }
        /// <summary>
        /// Only retargets the slide; Closing also raises Update's easing rate from 15 to 20.
        /// </summary>
        public override void Close(bool esc = false)
        {
            base.Close(esc);
            Closing = true;
            TargetX = Game.Size.X + 50;
        }

        /// <summary>
        /// Adds a new stat buff UI to this window
        /// </summary>
        public void AddStatBuff(StatBuffInfo info, int level = 0)
        {
            // The row receives ParentUI, not this panel, as its parent interface.
            SurvivorStatBuffUI statBuff = new SurvivorStatBuffUI(ParentUI, SaveData, info, ID, level);
            statBuff.TargetX = 15;
            // Rows start further right and lower the later they are added, e.g. the third row
            // (Count 2) starts at X = screen width + 300, Y = 13 + 230 = 243, then slides to X 15.
            statBuff.Position = new Vector2f(Game.Size.X + 150 * StatBuffUIs.Count, 13 + 115 * StatBuffUIs.Count);
            statBuff.OpenSpeed += (2 * StatBuffUIs.Count);

            // In local multiplayer only player 0's rows react to the mouse.
            if (Game.LocalMultiplayer && PlayerNo > 0) statBuff.MouseEnabled = false;
            if (StatBuffUIs.Count > 0)
            {
                statBuff.ComponentUp = StatBuffUIs[StatBuffUIs.Count - 1];
                StatBuffUIs[StatBuffUIs.Count - 1].ComponentDown = statBuff;
            }
            AddChild(statBuff);
            StatBuffUIs.Add(statBuff);
            // Besides being a display child, the row joins Components alongside the parent-level
            // navigation links set above.
            Components.Add(statBuff);
        }
        /// <summary>
        /// PerkInfo may still be null if SetupGraphics returned early, hence the null-conditional
        /// call.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            //Animate movement
            if (X != TargetX) X = Utils.LinearInterpolate(X, TargetX, (Closing ? 20 : 15) * dt);

            //Update perk info
            PerkInfo?.Update(dt);
        }
        #endregion
    }
}
