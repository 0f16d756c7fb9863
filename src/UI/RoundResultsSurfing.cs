using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    ///<summary>Represents a user interface for displaying surfing minigame round results.</summary>
    class RoundResultsSurfing : UserInterface
    {
        ///<summary>The title for this minigame.</summary>
        GraphicPopup Title;
        ///<summary>The cleared text appearing under the title.</summary>
        GraphicPopup Cleared;
        ///<summary>The results graphic.</summary>
        DisplayObject Results;
        ///<summary>Display object containing text of the score list.</summary>
        DisplayObject ResultsText;
        ///<summary>Display object containing the numbers for the score list.</summary>
        DisplayObject ResultsNumber;
        ///<summary>List of all numbers to interpolate.</summary>
        List<NumberCountUp> Numbers;
        ///<summary>The length of time this scoreboard will show for at the end. -1 = Forever.</summary>
        float ShowTime;
        ///<summary>The text until the time needs to be animated on-board.</summary>
        TextOutlined ShowTimeText;
        ///<summary>Destination the time text must interp to.</summary>
        float ShowTimeTargetY;
        ///<summary>Greyout background.</summary>
        RectangleShape Grey;
        ///<summary>Grey interpolation destination.</summary>
        byte GreyAlphaTarget = 130;
        ///<summary>Stores the target X position for the Results list interpolation.</summary>
        float ResultsTextTargetX = -340;
        ///<summary>Stores the target X position for the Results list interpolation.</summary>
        float ResultsNumberTargetX = 340;
        ///<summary>A new surfing round results screen.</summary>
        public RoundResultsSurfing(Game Game, int coins = 0, int zombieHits = 0, int airTime = 0, int showTime = 0) : base(Game)
        {
            //Grey out
            Grey = new RectangleShape(new Vector2f((float)Game.Size.X, (float)Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey, true, true);

            //Title
            Title = new GraphicPopup(Game, "gui/text/surfing.xml", 4, false, 1, 0.5f, 0, 255, 10, 0);
            Title.Position = new Vector2f(Game.Size.X / 2, 200);
            AddChild(Title, true, true);

            //Cleared text
            Cleared = new GraphicPopup(Game, "gui/text/cleared.xml", 4, false, 0.8f, 0.3f, 0, 255, 10, 0);
            Cleared.Position = new Vector2f(Game.Size.X / 2, 275);
            AddChild(Cleared, true, true);

            //Results
            Results = new DisplayObject();
            AddChild(Results, true, true);

            //Results numbers and text
            ResultsText = new DisplayObject();
            ResultsNumber = new DisplayObject();
            Numbers = new List<NumberCountUp>();

            //Language contains weird fonts?
            if (Language.LANGUAGE_NAME == "日本語")
            {
                ResultsTextTargetX = -450;
                ResultsNumberTargetX = 450;
            }

            //Add dos to results
            Results.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2 - 120);
            // The labels start one screen width left and the numbers one screen width right, then
            // slide in toward their targets in Update.
            ResultsText.Position = new Vector2f(-(long)Game.Size.X, 0);
            ResultsNumber.Position = new Vector2f(Game.Size.X, 0);
            Results.AddChild(ResultsText, true, true);
            Results.AddChild(ResultsNumber, true, true);

            //Add result prompts
            TextOutlined c = new TextOutlined(Language.UI_MINIGAME_RESULT_COINS, Fonts.Default, 50, 3, new Vector2f(0, 3));
            // Each label's Y (10, 80, 150, 325) matches the number with the same Y in the other
            // column, so rows line up.
            c.Position = new Vector2f(0, 10);
            ResultsText.AddChild(c, true, true);
            TextOutlined z = new TextOutlined(Language.UI_MINIGAME_RESULT_ZOMBIEHIT, Fonts.Default, 50, 3, new Vector2f(0, 3));
            z.Position = new Vector2f(0, 80);
            ResultsText.AddChild(z, true, true);
            TextOutlined a = new TextOutlined(Language.UI_MINIGAME_RESULT_RAMPAIR, Fonts.Default, 50, 3, new Vector2f(0, 3));
            a.Position = new Vector2f(0, 150);
            ResultsText.AddChild(a, true, true);
            TextOutlined t = new TextOutlined(Language.UI_MINIGAME_RESULT_TOTAL, Fonts.Default, 55, 3, new Vector2f(0, 3));
            t.Position = new Vector2f(0, 325);
            ResultsText.AddChild(t, true, true);

            //Add result values
            NumberCountUp nc = new NumberCountUp(coins, Fonts.ComicBook, 55, 3, new Vector2f(0, 3));
            nc.Position = new Vector2f(0, 10);
            ResultsNumber.AddChild(nc, true, true);
            Numbers.Add(nc);
            NumberCountUp nz = new NumberCountUp(zombieHits, Fonts.ComicBook, 55, 3, new Vector2f(0, 3));
            nz.Position = new Vector2f(0, 80);
            ResultsNumber.AddChild(nz, true, true);
            Numbers.Add(nz);
            NumberCountUp na = new NumberCountUp(airTime, Fonts.ComicBook, 55, 3, new Vector2f(0, 3));
            na.Position = new Vector2f(0, 150);
            ResultsNumber.AddChild(na, true, true);
            Numbers.Add(na);
            // The total is the plain sum of the three values. For example 12 coins, 3 hits and 5
            // air time give 20.
            NumberCountUp nt = new NumberCountUp(coins + zombieHits + airTime, Fonts.ComicBook, 55, 3, new Vector2f(0, 3));
            nt.Position = new Vector2f(0, 325);
            ResultsNumber.AddChild(nt, true, true);
            Numbers.Add(nt);

            //Add time
            ShowTime = showTime;
            ShowTimeText = new TextOutlined("0.00", Fonts.ComicBook, 30, 3, new Vector2f(0, 3));
            ShowTimeText.Color = new Color(102, 204, 255);
            FloatRect bounds = ShowTimeText.GetLocalBounds();
            // The timer starts 200 pixels below the screen and rises to sit 10 pixels above the
            // bottom edge. Its width is measured from "0.00", so it is centred for that text.
            ShowTimeText.Position = new Vector2f((Game.Size.X - bounds.Width) / 2, Game.Size.Y + 200);
            ShowTimeTargetY = Game.Size.Y - bounds.Height - 10;
            AddChild(ShowTimeText, true, true);
        }
        public override void OnRemoved()
        {
            base.OnRemoved();

            //Remove score HUD if exists
            if (Game.HUD != null) Game.HUD.RemovePlayerScores();
        }
        public override void Update(float dt)
        {
            base.Update(dt);

            //Interpolate UI to grey off background
            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt, true, 1));

            //Update count up numbers
            foreach (NumberCountUp c in Numbers) c.Update(dt);

            //Interpolate score, text
            if (ResultsText.X != ResultsTextTargetX)
                ResultsText.X = Utils.LinearInterpolate(ResultsText.X, ResultsTextTargetX, 8 * dt, true, 1, true);
            if (ResultsNumber.X != ResultsNumberTargetX)
                ResultsNumber.X = Utils.LinearInterpolate(ResultsNumber.X, ResultsNumberTargetX, 8 * dt, true, 1, true);

            //Update time
            if (ShowTime > 0)
            {
                ShowTime = Math.Max(ShowTime - dt, 0);
                // Truncates to two decimals: 3.4567 seconds shows as 3.45.
                ShowTimeText.DisplayedString = ((int)(ShowTime * 100) / 100f).ToString();
            }

            //Update time position
            if (ShowTimeText.Y != ShowTimeTargetY)
                ShowTimeText.Y = Utils.LinearInterpolate(ShowTimeText.Y, ShowTimeTargetY, 8 * dt, true, 1, true);
        }
    }
}
