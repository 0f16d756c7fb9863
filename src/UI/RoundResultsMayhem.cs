/*
 * End-of-round results overlay for the mayhem mode. It darkens the screen, shows title popups that
 * shrink and stay, and slides in a table of players sorted by kills with a money bonus per player.
 * The constructor builds every element at an off-screen or transparent start, and Update moves
 * each one toward its target. In offline single player it also shows three hat-unlock slots.
 * Calling UnlockItems queues slot indices, which Update reveals one at a time with an effect and
 * sound. A countdown text rises from below and counts ShowTime down.
 */
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.UI.Components;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.UI
{
    class RoundResultsMayhem : UserInterface
    {
        private GraphicPopup Title;
        private GraphicPopup Cleared;
        private DisplayObject Results;
        private DisplayObject ResultsText;
        private DisplayObject ResultsNumber;
        private List<NumberCountUp> Numbers;

        private float ShowTime;
        private TextOutlined ShowTimeText;
        private float ShowTimeTargetY;

        private SFML.Graphics.RectangleShape Grey;
        /// <summary>
        /// The screen darkens only partly, so the game stays visible behind the results.
        /// </summary>
        private byte GreyAlphaTarget = 130;

        /// <summary>
        /// Resting x offsets of the name column and number column, relative to Results, which is
        /// centred horizontally.
        /// </summary>
        private float ResultsTextTargetX = -340;
        private float ResultsNumberTargetX = 260;

        private DisplayObject Unlocks;
        private List<AnimatedSprite> ItemUnlockBorders;
        private List<TextOutlined> ItemUnlockText;

        /// <summary>
        /// Slot indices still to be revealed; this is the caller's list, emptied from the front as
        /// Update reveals each slot.
        /// </summary>
        private List<byte> UnlockOrder;
        private float UnlockDelay = 0f;

        public RoundResultsMayhem(Game Game, List<uint> playerKills, int showTime = 0, float bonusAmount = -1) : base(Game)
        {
            Grey = new SFML.Graphics.RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new SFML.Graphics.Color(0, 0, 0, 0);
            AddChild(Grey, true);

            // fade is false, so the title shrinks from scale 1 to 0.5 and then stays.
            Title = new GraphicPopup(Game, "gui/text/mayhem.xml", 4f, false, 1f, 0.5f, 0f, 255, 10, 0);
            Title.Position = new Vector2f(Game.Size.X / 2, 200);
            AddChild(Title, true);

            Cleared = new GraphicPopup(Game, "gui/text/cleared.xml", 4f, false, 0.8f, 0.3f, 0f, 255, 10, 0);
            Cleared.Position = new Vector2f(Game.Size.X / 2, 275);
            AddChild(Cleared, true);

            Results = new DisplayObject();
            AddChild(Results, true);

            ResultsText = new DisplayObject();
            ResultsNumber = new DisplayObject();

            Numbers = new List<NumberCountUp>();

            Results.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2 - 120);
            // The name column starts a full screen width to the left and the numbers a screen
            // width to the right; both slide to their targets in Update.
            ResultsText.Position = new Vector2f(-Game.Size.X, 0);
            ResultsNumber.Position = new Vector2f(Game.Size.X, 0);

            Results.AddChild(ResultsText, true);
            Results.AddChild(ResultsNumber, true);

            int y = 10;
            int totalKills = 0;
            int totalBonusScore = 0;

            TextOutlined TextKills = new TextOutlined(Language.UI_MINIGAME_RESULT_KILLS, Fonts.Default, 50, 3, new Vector2f(0, 3));
            // Headers are right-aligned: the kills header ends at x 0 and the money header at x
            // 275 within the number column.
            TextKills.Position = new Vector2f(-TextKills.GetLocalBounds().Width, y);
            ResultsNumber.AddChild(TextKills, true);
            y += 75;

            TextOutlined TextMoney = new TextOutlined(Language.UI_MINIGAME_RESULT_MONEY, Fonts.Default, 50, 3, new Vector2f(0, 3));
            TextMoney.Position = new Vector2f(275 - TextMoney.GetLocalBounds().Width, TextKills.Y);
            ResultsNumber.AddChild(TextMoney, true);
            
            List<Score> scores = new List<Score>();
            string playerName;
            
            // Slots with a player use that player's name. Slots beyond the player list, or with a
            // null player, are skipped if they have zero kills; otherwise they are labelled with
            // the 1-based slot number in place of ^.
            for (int i = 0; i < playerKills.Count; i++)
            {
                playerName = "";
                if (i < Game.Players.Count && Game.Players[i] != null) playerName = Game.Players[i].Name;
                else
                {
                    if (playerKills[i] == 0) continue;
                    playerName = Language.UI_PLAYER_NO.Replace("^", (i + 1).ToString());
                }
                
                scores.Add(new Score(i, playerName, (int)playerKills[i]));
            }

            // Sorted by descending No, so the highest kill count is listed first.
            scores.Sort(delegate (Score a, Score b) { return b.No.CompareTo(a.No); });
            
            for (int i = 0; i < scores.Count; i++)
            {
                TextOutlined playerText = new TextOutlined(scores[i].Name, Fonts.GetBestFitFont(scores[i].Name), 50, 3, new Vector2f(0, 3));
                playerText.Y = y;
                playerText.Color = Player.GetColor(scores[i].ID + 1);
                ResultsText.AddChild(playerText, true);

                NumberCountUp playerNumber = new NumberCountUp(scores[i].No, Fonts.ComicBook, 55, 3, new Vector2f(0, 3));
                playerNumber.Y = y;
                playerNumber.Color = playerText.Color;
                ResultsNumber.AddChild(playerNumber, true);
                Numbers.Add(playerNumber);

                // The bonus is the kill count times bonusAmount, rounded up: for example, 12 kills
                // at 0.3 gives ceil(3.6) = 4. The 275 matches the x where the money header ends.
                NumberCountUp playerBonus = new NumberCountUp((int)Math.Ceiling(((float)scores[i].No * bonusAmount)), Fonts.ComicBook, 55, 3, new Vector2f(0, 3), 275);
                playerBonus.Y = y;
                playerBonus.Color = playerText.Color;
                ResultsNumber.AddChild(playerBonus, true);
                Numbers.Add(playerBonus);

                totalKills += scores[i].No;
                totalBonusScore += (int)Math.Ceiling(((float)scores[i].No * bonusAmount));

                // Rows are 70 apart, starting 75 below the header row.
                y += 70;
            }

            // A totals row appears only with more than one player, one extra row below the last
            // player.
            if (Game.Players.Count > 1)
            {
                TextOutlined TextTotal = new TextOutlined(Language.UI_MINIGAME_RESULT_TOTAL, Fonts.Default, 55, 3, new Vector2f(0, 3));
                TextTotal.Y = y + 70;
                ResultsText.AddChild(TextTotal, true);
                
                NumberCountUp Total = new NumberCountUp(totalKills, Fonts.ComicBook, 55, 3, new Vector2f(0, 3));
                Total.Y = TextTotal.Y;
                ResultsNumber.AddChild(Total, true);
                Numbers.Add(Total);

                NumberCountUp Bonus = new NumberCountUp(totalBonusScore, Fonts.ComicBook, 55, 3, new Vector2f(0, 3), 275);
                Bonus.Y = TextTotal.Y;
                ResultsNumber.AddChild(Bonus, true);
                Numbers.Add(Bonus);
            }

            // The unlock slots exist only offline in single player; otherwise Unlocks and both
            // lists stay null, so UnlockItems must not be used then.
            if (!Game.LocalMultiplayer && !Game.Multiplayer)
            {
                ItemUnlockBorders = new List<AnimatedSprite>();
                ItemUnlockText = new List<TextOutlined>();

                Unlocks = new DisplayObject();
                Unlocks.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 180);
                AddChild(Unlocks, true);

                for (int i = 0; i < 3; i++)
                {
                    AnimatedSprite itemBack = Graphics.GetAnimatedSprite(Game, "gui/hud/itemBack.xml", false, false);
                    itemBack.GotoAndStop(1);
                    itemBack.X = -24;
                    // Slots sit at x -204, -24 and 156, centred on Unlocks with 180 between them.
                    if (i == 0) itemBack.X -= 180;
                    else if (i == 2) itemBack.X += 180;
                    Unlocks.AddChild(itemBack, true);

                    // The slot is already shown as unlocked if saved hat unlock 26, 27 or 28 is
                    // set for slot 0, 1 or 2.
                    bool unlocked = Game.Player?.SaveData != null && Game.Player.SaveData.HatUnlocks[26 + i];

                    AnimatedSprite itemOver = Graphics.GetAnimatedSprite(Game, "gui/hud/itemOver.xml", false, false);
                    itemOver.Position = itemBack.Position;
                    itemOver.GotoAndStop(2);
                    itemOver.SetColor(new SFML.Graphics.Color(255, 223, 0), true);
                    if (!unlocked) itemOver.Visible = false;
                    Unlocks.AddChild(itemOver, true);

                    // Borders and texts are stored by slot index so UnlockItem can highlight them
                    // later.
                    ItemUnlockBorders.Add(itemOver);

                    AnimatedSprite itemSprite = Graphics.GetAnimatedSprite(Game, "gui/icon/hatUnlocks.xml", false, false);
                    itemSprite.GotoAndStop(i + 1);
                    itemSprite.Position = itemBack.Position;
                    Unlocks.AddChild(itemSprite, true);

                    // Slots are labelled with kill thresholds of 500, 1,000 and 2,000.
                    string killCount = "500";
                    if (i == 1) killCount = "1,000";
                    else if (i == 2) killCount = "2,000";
                    TextOutlined itemText = new TextOutlined(Language.UI_KILLS.Replace("^", killCount), Fonts.Default, 20, 2, new Vector2f(0, 2));
                    itemText.Position = itemBack.Position + new Vector2f(-(itemText.GetLocalBounds().Width / 2) + 24, 52);
                    if (unlocked) itemText.Text.FillColor = new SFML.Graphics.Color(255, 223, 0);
                    Unlocks.AddChild(itemText, true);

                    ItemUnlockText.Add(itemText);
                }
            }

            ShowTime = showTime;
            
            ShowTimeText = new TextOutlined("0.00", Fonts.ComicBook, 30, 3, new Vector2f(0, 3));
            ShowTimeText.Color = new SFML.Graphics.Color(102, 204, 255);
            SFML.Graphics.FloatRect textBounds = ShowTimeText.GetLocalBounds();
            // The countdown starts 200 pixels below the screen and rises to 10 pixels above the
            // bottom edge.
            ShowTimeText.Position = new Vector2f((Game.Size.X - textBounds.Width) / 2, Game.Size.Y + 200);
            ShowTimeTargetY = Game.Size.Y - textBounds.Height - 10;
            
            AddChild(ShowTimeText, true);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            // Clears the HUD's player score display when the results screen is removed.
            if (Game.HUD != null) Game.HUD.RemovePlayerScores();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Grey.FillColor.A != GreyAlphaTarget) Grey.FillColor = new SFML.Graphics.Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8f * dt, true, 1f, false));

            // Count-up numbers are updated here directly.
            foreach (NumberCountUp number in Numbers) number.Update(dt);

            if (ResultsText.X != ResultsTextTargetX) ResultsText.X = Utils.LinearInterpolate(ResultsText.X, ResultsTextTargetX, 8f * dt, true, 1f, true);
            if (ResultsNumber.X != ResultsNumberTargetX) ResultsNumber.X = Utils.LinearInterpolate(ResultsNumber.X, ResultsNumberTargetX, 8f * dt, true, 1f, true);

            if (ShowTime > 0)
            {
                ShowTime = Math.Max(ShowTime - dt, 0);
                // Truncates to two decimals: 3.456 becomes 345, then 3.45.
                ShowTimeText.DisplayedString = ((int)(ShowTime * 100) / 100f).ToString();
            }

            if (ShowTimeText.Y != ShowTimeTargetY) ShowTimeText.Y = Utils.LinearInterpolate(ShowTimeText.Y, ShowTimeTargetY, 8f * dt, true, 1f, true);
            
            // Once started, UnlockDelay stays positive until the queue empties, so slots appear
            // every 0.4 s after the first.
            if (UnlockOrder != null && UnlockOrder.Count > 0)
            {
                if (UnlockDelay > 0)
                {
                    UnlockDelay -= dt;

                    if (UnlockDelay <= 0)
                    {
                        UnlockDelay = 0.4f;

                        UnlockItem(UnlockOrder[0]);
                        UnlockOrder.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// The first slot is revealed 0.5 seconds after this call.
        /// </summary>
        public void UnlockItems(List<byte> items)
        {
            UnlockOrder = items;
            UnlockDelay = 0.5f;
        }
        
        /// <summary>
        /// i must be 0 to 2, since it indexes the three slot lists built in the constructor.
        /// </summary>
        public void UnlockItem(int i)
        {
            AnimatedSprite impact = Graphics.GetAnimatedSprite(Game, "effect/meleeHit1.xml");
            impact.RemoveOnAnimationFinish = true;
            impact.Rotation = Utils.RandomInt(0, 359);
            // The 24-pixel offset moves the effect from the slot's top-left corner to its centre.
            impact.Position = ItemUnlockBorders[i].Position + new Vector2f(24, 24);
            
            AnimatedSprite blast = Graphics.GetAnimatedSprite(Game, "effect/impact1.xml");
            blast.RemoveOnAnimationFinish = true;
            blast.Rotation = Utils.RandomInt(0, 359);
            blast.Position = impact.Position;
            
            // Both effects are inserted at the front of the child list, before the slot sprites,
            // and remove themselves when their animation finishes.
            Unlocks.AddChildAt(blast, 0, true);
            Unlocks.AddChildAt(impact, 0, true);
            
            ItemUnlockBorders[i].Visible = true;
            ItemUnlockText[i].Text.FillColor = new SFML.Graphics.Color(255, 223, 0);

            // The last argument rises by 0.1 per slot (1.1, 1.2, 1.3), so each reveal sounds
            // different.
            Audio.PlaySound("sfx_critical_hit.wav", 2, -1, 0.7f, 1.1f + (0.1f * i));
        }
    }
}
