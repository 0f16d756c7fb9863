/*
 * Draws a row or grid of heart sprites as a health display, where each heart stands for
 * HEART_WORTH health and can be full, half or empty. SetHealthMax builds and lays out the hearts
 * and must run before SetHealth, which sets each heart's frame and picks the rightmost non-empty
 * heart. Update then makes that heart beat and fades the damage tint that OnDamage starts. Heal
 * effects are Bubble sprites placed on a separate child layer.
 */
using SFML.System;
using SFML.Window;
using System;
using System.Collections.Generic;
using TALBETRA.Effects;
using TALBETRA.Display;
using SFML.Graphics;

namespace TALBETRA.UI
{
    internal class HealthHearts : DisplayObject
    {
        protected Game Game;

        public List<AnimatedSprite> Hearts;
        /// <summary>
        /// A heart holds this much health, and half of it (10000) marks the boundary between the
        /// full and half frames.
        /// </summary>
        public const uint HEART_WORTH = 20000;

        public float ActualWidth = 0;

        public float HeartXGap = 85;
        public float HeartYGap = 85;

        /// <summary>
        /// -1 means no wrapping, so all hearts stay on one row.
        /// </summary>
        public int HeartsPerLine = -1;

        public float HeartSizeDefault = 1;
        public float HeartSizeMax = 1.1f;
        public float HeartSizeMin = 0.9f;

        private float HeartInc;
        private float HeartDir = 1;

        //0 = Red, 1 = Green, 2 = Pink, 3 = White, 4 = Rainbow
        public int HeartColour = 0;
        public Color HeartTintColor = Color.White;

        private DisplayObject HealLayer;
        private List<Bubble> Bubbles;

        /// <summary>
        /// Index of the heart that beats in Update, or -1 when none should beat. RightmostHealth is
        /// the health counted from that heart's start.
        /// </summary>
        int RightmostHeart = -1;
        uint RightmostHealth = 0;
        bool LastHeartIsAHalf = false;

        /// <summary>
        /// Grey level applied to the beating heart, from 120 after damage back up to 255.
        /// </summary>
        float DamageTint = 255;

        public HealthHearts(Game game, int heartColour = 0)
        {
            Game = game;
            HeartColour = heartColour;

            Hearts = new List<AnimatedSprite>();
            Bubbles = new List<Bubble>();

            HealLayer = new DisplayObject();
            AddChild(HealLayer);
        }

        public void SetHealth(uint health)
        {
            if (Hearts.Count == 0) return;

            // j starts past the last heart, so if no heart is empty it ends up as the last index
            // after the decrement below.
            int i = Hearts.Count;

            int j = i;
            do
            {
                i -= 1;

                // Counting down, heart i is full above its start plus 10000 and half above its
                // start. With three hearts and 30000 health, heart 2 is empty, heart 1 is half and
                // heart 0 is full. Since i falls, j ends at the lowest empty heart.
                if (health > (HEART_WORTH) * i + 10000)
                {
                    Hearts[i].GotoAndStop(1);
                }
                else if (health > (HEART_WORTH) * i)
                {
                    Hearts[i].GotoAndStop(2);
                }
                else
                {
                    Hearts[i].GotoAndStop(3);
                    j = i;
                }

                Hearts[i].SetColor(Color.White);

                UpdateHeartBack(i);

            } while (i > 0);

            // The heart just before the first empty one is the rightmost with health. In the 30000
            // example, j goes from 2 to 1.
            j = j > 0 ? j - 1 : j;

            if (j != RightmostHeart && RightmostHeart >= 0)
            {
                ResetHeartScale(RightmostHeart);
            }

            RightmostHeart = j;

            // Health left for that heart, for example 30000 - 20000 = 10000. At zero health,
            // nothing beats.
            RightmostHealth = health - (uint)(HEART_WORTH * RightmostHeart);

            if (RightmostHealth == 0) RightmostHeart = -1;
        }

        /*
        Important: If health max is not a multiple of 20000 (the worth in health of a single heart) there will be discrepancies
        between the health display and the actual amount of health the player has.  This is intentional and basically means a
        heart is either full or empty.
        */
        public void SetHealthMax(uint healthMax, bool clear = false)
        {
            // Rounds up, so 50000 gives three hearts, the last of them a half.
            int heartsMax = (int)Math.Ceiling(healthMax / (float)HEART_WORTH);

            if (clear)
            {
                Hearts.Clear();
                Clear();
                AddChild(HealLayer);
            }

            // Shrinking rebuilds every heart from scratch, and the recursive call then takes the
            // append path.
            if (heartsMax < Hearts.Count)
            {
                Hearts.Clear();
                Clear();
                AddChild(HealLayer);
                SetHealthMax(healthMax);
                return;
            }

            // This counts from the existing hearts, so appended hearts continue the row.
            // currentLine continues from the existing rows.
            int heartsPerLine = HeartsPerLine > 0 ? Hearts.Count % HeartsPerLine : Hearts.Count;
            int currentLine = HeartsPerLine > 0 ? Hearts.Count / HeartsPerLine : 0;
            for (int i = Hearts.Count; i < heartsMax; i++)
            {
                String path = "gui/hud/heart.xml";
                switch (HeartColour)
                {
                    case 1:
                        path = "gui/hud/heartGreen.xml";
                        break;
                    case 2:
                        path = "gui/hud/heartPink.xml";
                        break;
                    case 3:
                        path = "gui/hud/heartWhite.xml";
                        break;
                    case 4:
                        path = "gui/hud/heartRainbow.xml";
                        break;
                }

                AnimatedSprite heart = Graphics.GetAnimatedSprite(Game, path);

                // Starts a new row once the current row holds HeartsPerLine hearts.
                if ((HeartsPerLine != -1) && (heartsPerLine >= HeartsPerLine))
                {
                    heartsPerLine = 0;
                    currentLine++;
                }

                heart.X = HeartXGap * heartsPerLine;
                heart.Y = HeartYGap * currentLine;

                heartsPerLine++;

                heart.GotoAndStop(1);

                heart.SetScale(HeartSizeDefault);

                if (HeartTintColor != Color.White)
                    heart.SetColor(HeartTintColor);

                AddChild(heart);

                Hearts.Add(heart);
            }

            ActualWidth = (float)Math.Min(HeartsPerLine - 1, Hearts.Count - 1) * HeartXGap;

            RightmostHeart = Hearts.Count - 1;
            // For 50000 max with three hearts this is 10000, which flags the last heart's "empty"
            // background as a half, and UpdateHeartBack later keeps it that way.
            RightmostHealth = healthMax - (uint)(HEART_WORTH * RightmostHeart);

            LastHeartIsAHalf = RightmostHealth == 10000 ? true : false;

            if (Hearts[RightmostHeart].NodeExists("empty"))
            {
                Hearts[RightmostHeart].GetNode("empty").GotoAndStop(LastHeartIsAHalf ? 2 : 1);
            }
        }

        /// <summary>
        /// Call once per frame with dt in seconds. It does nothing until SetHealth or SetHealthMax
        /// has set a rightmost heart.
        /// </summary>
        public void Update(float dt)
        {
            if (RightmostHeart == -1) return;

            // Reduces the heart's health to its position within the current half, so a heart with
            // 15000 health beats as 5000 out of 10000.
            if (RightmostHealth > 10000)
                HeartBeatAnimation(RightmostHeart, RightmostHealth - 10000, 10000, dt);
            else
                HeartBeatAnimation(RightmostHeart, RightmostHealth, 10000, dt);

            if (DamageTint < 255)
            {
                // Adds 640 per second, so a tint at 120 is back to 255 after about 0.21 seconds.
                if (DamageTint + 640 * dt >= 255) DamageTint = 255;
                else
                    DamageTint += 640 * dt;

                Hearts[RightmostHeart].SetColor(new Color((byte)DamageTint, (byte)DamageTint, (byte)DamageTint));
            }
        }

        void UpdateHeartBack(int i)
        {
            if (!Hearts[i].NodeExists("empty")) return;

            if ((LastHeartIsAHalf) && (i == Hearts.Count - 1))
            {
                Hearts[i].GetNode("empty").GotoAndStop(2);
            }
            else
            {
                Hearts[i].GetNode("empty").GotoAndStop(1);
            }
        }

        /// <summary>
        /// Scales the heart between HeartSizeMin and HeartSizeMax. HeartDir is shared by all hearts
        /// and flips at either limit.
        /// </summary>
        void HeartBeatAnimation(int heartID, uint health, uint healthMax, float dt)
        {
            if (Hearts.Count <= heartID) return;

            AnimatedSprite heart = Hearts[heartID];

            // Less health means a faster beat. 5000 of 10000 gives 1.2 scale per second, while a
            // full half gets the floor of 0.004.
            HeartInc = Math.Max((healthMax - health) * 0.00024f, 0.004f) * dt;

            if (HeartDir == 1)
            {
                heart.ScaleX = Math.Min(heart.ScaleX + HeartInc, HeartSizeMax);
                heart.ScaleY = Math.Min(heart.ScaleY + HeartInc, HeartSizeMax);

                // Only ScaleX is checked, and the clamp makes it exactly equal to the limit when
                // the limit is reached.
                if (heart.ScaleX == HeartSizeMax) HeartDir = -1;
            }
            else
            {
                heart.ScaleX = Math.Max(heart.ScaleX - HeartInc, HeartSizeMin);
                heart.ScaleY = Math.Max(heart.ScaleY - HeartInc, HeartSizeMin);

                if (heart.ScaleX == HeartSizeMin) HeartDir = 1;
            }
        }

        void ResetHeartScale(int heartID)
        {
            if (heartID == -1 || Hearts.Count == 0) return;

            Hearts[heartID].SetScale(HeartSizeDefault);
        }

        /// <summary>
        /// Darkens the beating heart at once, and Update fades it back. SetHealth also resets every
        /// heart to white.
        /// </summary>
        public void OnDamage()
        {
            DamageTint = 120;
            if (RightmostHeart != -1)
            {
                Hearts[RightmostHeart].SetColor(new Color((byte)DamageTint, (byte)DamageTint, (byte)DamageTint));
            }
        }

        /// <summary>
        /// A one-off burst of 8 bubbles on the beating heart, each already set to remove itself.
        /// They are not kept in Bubbles.
        /// </summary>
        public void OnHeal()
        {
            if (RightmostHeart == -1) return;

            for (int i = 0; i < 8; i++)
            {
                Bubble b = new Bubble(Game, "gui/icon/perkglow.xml", Hearts[RightmostHeart].Position, 255, HeartSizeDefault * 1.4f, HeartSizeDefault != 0.5f ? new Vector2f() : new Vector2f(25, 25));

                HealLayer.AddChild(b);

                b.StartRemoval();
            }
        }

        /// <summary>
        /// Adds up the width plus gap of the hearts in the first row only.
        /// </summary>
        public float GetWidth()
        {
            float width = 0;

            for (int i = 0; i < Hearts.Count; i++)
            {
                if ((HeartsPerLine != -1) && (i >= HeartsPerLine)) break;

                width += Hearts[i].Width + HeartXGap;
            }

            return width;
        }

        /// <summary>
        /// Adds six lasting bubbles per heart, which stay in Bubbles until HideBubbles.
        /// </summary>
        public void ShowHealPerk()
        {
            // Any call that added bubbles leaves at least six, so repeated calls do not stack
            // them.
            if (Bubbles.Count >= 6) return;

            for (int i = 0; i < Hearts.Count; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    Bubble b = new Bubble(Game, "gui/icon/perkglow.xml", Hearts[i].Position, 160, HeartSizeDefault * 1.4f, HeartSizeDefault != 0.5f ? new Vector2f() : new Vector2f(25, 25));

                    HealLayer.AddChild(b);

                    Bubbles.Add(b);
                }
            }
        }

        /// <summary>
        /// Starts removal for every stored bubble and forgets them, so ShowHealPerk can add them
        /// again.
        /// </summary>
        public void HideBubbles()
        {
            if (Bubbles.Count == 0) return;

            foreach (Bubble b in Bubbles)
                b.StartRemoval();

            Bubbles.Clear();
        }

        /// <summary>
        /// Rebuilds every heart in the given colour, then applies the current health to them.
        /// </summary>
        public void ResetAndRedraw(uint healthMax, uint health, int heartColour)
        {
            HeartColour = heartColour;
            // Clear runs before SetHealthMax, so the new colour applies to every heart. This drops
            // the HealLayer child added in the constructor, so it is added back.
            Hearts.Clear();
            Clear();
            AddChild(HealLayer);
            SetHealthMax(healthMax);
            SetHealth(health);
        }
    }
}
