/*
 * Draws one player's scoreboard row: a name in the player's colour, the score right-aligned to the
 * origin, and a mode icon. A rising score makes the icon shake for 0.4 seconds before it eases
 * upright. The row glides vertically toward TargetY.
 */
using System;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Entities;
using TALBETRA.UI;
using TALBETRA.Levels;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class PlayerScore : Entities.Entity
    {
        public int No;
        public TextOutlined TextName;
	    public TextOutlined TextScore;
	    public AnimatedSprite Icon;
        public float Score = 0;
	    float ShakeIcon = 1;
        float IconRotTarget = 0;
        public float TargetY = 0;
        public bool ScoreIsFloat = false;
        public float LastSyncedScore = 0;
          
	    public PlayerScore(Game Game, int no ,string name, GameMode mode, int font = -1)  : base(Game, null, true)
	    {
		    No = no;
            Name = name;
            TextName = new TextOutlined(name, Fonts.GetFont(font), 26, 2, new Vector2f(0, 2));
            TextName.Color = Entities.Player.GetColor(no + 1, 255);
            AddChild(TextName, true, true);
            FloatRect Bounds = TextName.GetLocalBounds();
            // Right-aligns the name so it ends 135 pixels left of the origin, leaving room for the
            // score.
            TextName.Position = new Vector2f(-(135 + Bounds.Width), 0);

            TextScore = new TextOutlined("0", Fonts.ComicBook, 26, 2, new Vector2f(0, 2));
            AddChild(TextScore, true, true);

            Icon = Graphics.GetAnimatedSprite(Game, (mode == GameMode.Mayhem ? "gui/hud/skull.xml" : "gui/icon/smallSurfing.xml"), true, true);
            AddChild(Icon, true, true);
            // The icon sits 20 pixels left of the name's left edge, centred on the text height.
            Icon.Position = new Vector2f(TextName.X - 20, (int)(Bounds.Height / 2));
            ScoreIsFloat = mode == GameMode.Surfing;

            SetScore(0);
	    }

	    public void SetScore(float no)
	    {
            // Only an increase starts a shake, with a random starting tilt of about -25 to 20
            // degrees.
            if (no > Score)
            {
                ShakeIcon = 0;
                IconRotTarget = (Utils.RandomInt(-250, 200) / 10f);
                Icon.Rotation = IconRotTarget;
            }

		    Score = no;
            if (ScoreIsFloat)
                TextScore.DisplayedString = ((int)Math.Ceiling(Score)).ToString();
            else
                TextScore.DisplayedString = Score.ToString();

		    FloatRect Bounds = TextScore.GetLocalBounds();
		    // Right-aligns the score to end 10 pixels left of the origin.
		    TextScore.Position = new Vector2f(-Bounds.Width - 10, 0);
	    }

	    public void IncScore(int amount =  1)
	    {
		    SetScore(Score + amount);
	    }

        public override void Update(float dt)
        {
            base.Update(dt);

            // While under 0.4 seconds, a new tilt is picked each time the icon reaches the old
            // one; after that the target returns to 0.
            if(ShakeIcon < 0.4f)
            {
                if(Icon.Rotation == IconRotTarget)
                    IconRotTarget = (Utils.RandomInt(-250, 200) / 10f);

                ShakeIcon += dt;

                if(ShakeIcon >= 0.4f)
                    IconRotTarget = 0;
            }

            if (Icon.Rotation != IconRotTarget)
                Icon.Rotation = Utils.LinearRotateTowards(Icon.Rotation, IconRotTarget, 50 * dt, 0.002f);

            if (Y != TargetY)
                Y = Utils.LinearInterpolate(Y, TargetY, 20 * dt);
        }
    }
}
