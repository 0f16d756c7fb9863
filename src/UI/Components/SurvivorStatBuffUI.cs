/*
 * A shop button for one survivor upgrade: it shows a box, an icon, a name and ten bars for the
 * bought ranks, and buying spends the player's money to raise the rank by one. Select shows the
 * parent SurvivorPerkEditor's PerkInfo panel and marks the next bar, and Unselect hides both
 * again. Activate charges the player, updates the money shown in the customiser HUD, the game HUD
 * and the save data, then adds a heart or stores the perk rank, and sends network event 101.
 * Update slides the button toward TargetX.
 */
using System;
using System.Collections.Generic;
using SFML.System;
using SFML.Window;
using SFML.Graphics;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Levels;
using TALBETRA.Entities;
using TALBETRA.Network;
using TALBETRA.Entities.Characters;
using System.Linq;
using Sentry;

namespace TALBETRA.UI.Components
{
    internal class SurvivorStatBuffUI : Button
    {
        public StatBuffInfo Info;
        public int Level;
        private UserInterface ParentUI;
        public SaveData SaveData;
        public AnimatedSprite Back;
        public AnimatedSprite Icon;
        public AnimatedSprite FrameGlow;
        public AnimatedSprite IconOver;
        TextOutlined TextName;
        public float TargetX = 0;
        public float OpenSpeed = 10;
        List<AnimatedSprite> Bars;

        public SurvivorStatBuffUI(UserInterface parentUI, SaveData saveData, StatBuffInfo info, int id, int level) : base(parentUI, id, info.No)
        {
            ParentUI = parentUI;
            this.SaveData = saveData;
            Info = info;
            Level = level;

            Back = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "gui/menu/shop/box" + info.BackColor + "Smaller.xml");
            AddChild(Back);

            Icon = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "gui/menu/shop/icons/" + info.Icon + ".xml");
            AddChild(Icon);

            IconOver = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "gui/menu/shop/iconsBright/" + info.Icon + ".xml");
            FrameGlow = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "gui/menu/shop/boxFrameGlowSmaller.xml");
            IconOver.AddChildAt(FrameGlow, 0);
            IconOver.Visible = false;
            AddChild(IconOver);
            TextName = new TextOutlined(info.Name, Fonts.Default, 24, 2, new Vector2f(0, 2));
            TextName.Position = new Vector2f(130, 6);
            TextName.Color = Color.White;
            TextName.OutlineColour = Color.Black;
            var w = TextName.Text.GetGlobalBounds().Width;
            // Shrinks the font two points at a time until the name is at most 252 pixels wide, for
            // example 24, then 22, then 20.
            while(w > 252)
            {
                TextName.CharacterSize -= 2;
                w = TextName.Text.GetGlobalBounds().Width;
            }

            AddChild(TextName);

            Bars = new List<AnimatedSprite>();
            // Ten bars, 24 pixels apart from x 125, use frame 3 for owned ranks and frame 1 for
            // the rest; at Level 4, bars 0 to 3 are filled.
            for (int i = 0; i < 10; i++)
            {
                var bar = TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "gui/menu/shop/upgradeBar.xml");
                bar.Position = new Vector2f(125 + (24 * i), 40);
                bar.GotoAndStop(Level > i ? 3 : 1);
                AddChild(bar);
                Bars.Add(bar);
            }
            

            // The clickable area is 370 by 115 and is offset by the button's global position.
            HitRect = new FloatRect(0, 0, 370, 115);
            HitRectAddGlobalPos = true;
            // No activation sound here, because Activate plays either the negative sound or the
            // purchase sound itself.
            SFX_Activate = "";
        }
        public void SetLevel(int level)
        {
            Level = level;

            for (int i = 0; i < 10; i++)
            {
                Bars[i].GotoAndStop(level > i ? 3 : 1);
            }
        }
        public override void Select(int joystickID = -1)
        {
            if (!Enabled) return;

            base.Select(joystickID);
            IconOver.Visible = true;

            // Bars[Level] is the rank that would be bought next, so frame 2 previews it; at Level
            // 10 there is no such bar. When the window's height-to-width ratio is above 0.6, the
            // info panel goes to y 500 under the button, otherwise to its right.
            if (Level < 10 && Level > -1)
                Bars[Level].GotoAndStop(2);

            (Parent as SurvivorPerkEditor).PerkInfo.Show((float)Game.Size.Y / (float)Game.Size.X > 0.6f ? new Vector2f(TargetX + 5, 500) : new Vector2f(TargetX + 390, Y - 10),
                Info.Name, Info.Description, 
                Level < 10 && Enabled && !(Game.Players[(UI as CharacterCustomiser).PlayerNo].Money < Info.PricePerRank),
                !(Parent as SurvivorPerkEditor).PerkInfo.Visible, false, Info.PricePerRank);
        }
        public override void Unselect(int joystickID = -1)
        {
            if (!Enabled) return;

            base.Unselect(joystickID);
            IconOver.Visible = false;

            // Puts the previewed next bar back to its empty frame.
            if (Level < 10)
                Bars[Level].GotoAndStop(1);

            (Parent as SurvivorPerkEditor).PerkInfo.Hide();
        }
        public override void Activate(int joystickID = -1)
        {
            if (!Enabled) return;
            base.Activate(joystickID);

            // A purchase is refused when all ten ranks are owned or the player has less money than
            // PricePerRank.
            if (Level >= 10 || Game.Players[(UI as CharacterCustomiser).PlayerNo].Money < Info.PricePerRank)
            {
                Audio.PlaySound("gui/SFX_MenuNegative.ogg", 2, 2, 0.05f);
                return;
            }

            // The money is taken first and the new balance is then copied to the customiser HUD,
            // the game HUD and, below, the player's save data.
            Game.Players[(UI as CharacterCustomiser).PlayerNo].MoneyDec(Info.PricePerRank, true, false);
            (ParentUI as CharacterCustomiser).PlayerHUD.SetMoney(Game.Players[(UI as CharacterCustomiser).PlayerNo].Money);

            if (Game.HUD != null)
                Game.HUD.UpdatePlayersMoney((UI as CharacterCustomiser).PlayerNo);

            SetLevel(Level + 1);

            Game.Players[(UI as CharacterCustomiser).PlayerNo].SaveData.Money = Game.Players[(UI as CharacterCustomiser).PlayerNo].Money;

            if(Info.No == -1)
            {
                // An Info.No of -1 is the heart upgrade: hearts are capped at 10 and max health is
                // 20000 per heart, so 3 hearts give 60000. A living player is also healed by one
                // heart's worth.
                SaveData.Hearts = Math.Min(SaveData.Hearts + 1, 10);
                (ParentUI as CharacterCustomiser).Player.HealthMax = (uint)(20000 * SaveData.Hearts);
                if ((Parent as SurvivorPerkEditor).HealthUI != null)
                    (Parent as SurvivorPerkEditor).HealthUI.SetHealthMax((ParentUI as CharacterCustomiser).Player.HealthMax, true);
                if((ParentUI as CharacterCustomiser).Player is BaseSurvivor)
                    ((ParentUI as CharacterCustomiser).Player as BaseSurvivor).Manager.HealthUILastPos = new Vector2f();
                (ParentUI as CharacterCustomiser).Player.NetworkObjectEvent(101, true, (byte)SaveData.Hearts);

                if (!(ParentUI as CharacterCustomiser).Player.IsDead())
                    (ParentUI as CharacterCustomiser).Player.Heal(20000);
            }else
            { 
                // For other perks, the new rank goes into the save data and is sent with flag
                // false, the perk number and the rank; the heart path sends true and the heart
                // count.
                SaveData.Perks.SetStat(Info.No, Level);
                (ParentUI as CharacterCustomiser).Player.NetworkObjectEvent(101, false, (byte)Info.No, (byte)Level);
            }

            if(Game.Level is BaseDefenceLevel)
                (Game.Level as BaseDefenceLevel).CheckSurvivorUpgradeAchiev();

            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.4f);
            // If the pointer is still over the button, the new next rank is previewed.
            if (Over && Level < 10)
                Bars[Level].GotoAndStop(2);
        }
        public override void Update(float dt)
        {
            base.Update(dt);

            // X moves toward TargetX each frame, by a step that grows with OpenSpeed times dt.
            if(X != TargetX)
                X = Utils.LinearInterpolate(X, TargetX, OpenSpeed * dt);
        }
    }
}
