/*
 * Builds a church level: the constructor loads the layered art, sets the movement bounds and
 * collision shapes, and places an exit trigger, a shop trigger, decor and an animated priest. When
 * the level is added on the server during an unforced Xmas event, it spawns eight crates if every
 * player with save data has cut the vines and has not yet had today's award. The first of those
 * crates to die stamps today's day and year into each player's save data. Once players spawn,
 * three weapon racks are added if player 0 has perk p1. Trigger action 1 leads to the churchyard,
 * and action 3 opens the priest's shop.
 */
using System;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.UI;
using TALBETRA.Entities;
using TALBETRA.Entities.Objects;
using TALBETRA.Display;

namespace TALBETRA.Levels
{
    class Church : GeneralLevel
    {
        /// <summary>
        /// Ensures only the first Xmas crate death writes the award date; nothing here resets it,
        /// so it holds for the life of this level instance.
        /// </summary>
        private bool OpenedADailyCrate = false;
        public Church(Game Game) : base(Game)
        {
            ID = 20; CustomMusic = true;
            SetSky("level/Church/Sky.xml");
            SetBackground("level/Church/Background.xml");
            SetFloor("level/Church/Floor.xml");
            SetForeground("level/Church/Foreground.xml");
            Offset_Background = 0; ParallaxVal_Background = 0.55f;
            ParallaxVal_Sky = 0.8f;
            Background.Y = -10;

            // The height is Game.Size.Y minus the top offset, so the rectangle's bottom edge sits
            // at Game.Size.Y; with a height of 1080, it spans y 405 to 1080.
            Boundaries = new FloatRect(0, 405, 2890, Game.Size.Y-405);
            // The data is laid out as a vertex count followed by that many x,y pairs, repeated;
            // the first entry, 3, 0,390, 424,390, 0,1054, is a triangle, and the next, starting
            // with 4, is a quad.
            AddConvexShapes(new int[] { 3, 0, 390, 424, 390, 0, 1054,
                                        4, 2450, 390, 2874, 390, 2874, 694,
                                        2649, 694, 4, 2737, 872, 2890, 872, 2890,
                                        1074, 2782, 980, 4, 352, 476, 453, 477, 392,
                                        554, 303, 554, 5, 878, 507, 980, 507, 923,
                                        582, 844, 582, 844, 557, 4, 51, 976, 141,
                                        976, 80, 1053, 0, 1053, 4, 2438, 493, 2540,
                                        493, 2590, 571, 2493, 571, 4, 2888, 963, 2888,
                                        1090, 2816, 1090, 2728, 963, 5, 765, 901, 867,
                                        901, 810, 975, 730, 975, 730, 954, 5, 1016, 887,
                                        1117, 887, 1062, 961, 981, 961, 981, 937, 5,
                                        1265, 888, 1369, 888, 1319, 962, 1233, 962, 1233,
                                        938, 5, 1518, 895, 1620, 895, 1565, 969, 1484, 969,
                                        1484, 945, 5, 1763, 901, 1865, 901, 1809, 975, 1728,
                                        975, 1728, 951, 5, 2001, 893, 2100, 893, 2045,
                                        967, 1963, 967, 1963, 942, 5, 1625, 509, 1727, 509,
                                        1672, 584, 1591, 584, 1591, 559, 5, 1378, 515, 1479,
                                        515, 1424, 590, 1343, 590, 1343, 565, 5, 1127, 506,
                                        1229, 506, 1174, 581, 1093, 581, 1093, 562, 4, 2036,
                                        400, 2364, 400, 2339, 465, 2012, 465, 4, 1880, 580,
                                        2240, 580, 2213, 616, 1880, 616, 4, 547, 400, 728,
                                        400, 699, 465, 547, 465, 4,  2111, 610, 2160, 610,
                                        2160, 648, 2111, 648});

            // Action 1 marks the exit strip at the right edge, x 2835 to 2874; OnTriggerEnter
            // turns it into the churchyard transition.
            Trigger exitTrigger = this.AddTrigger(1, new float[] { 2835, 694, 2874, 694, 2874, 870, 2835, 870 });
            // Action 3 is the shop trigger, centred on the priest's x of 2134; OnTriggerActivate
            // handles it.
            Trigger interactableTrigger = this.AddInteractableTrigger(3, new Vector2f(2134, 485), new float[] { 2088, 589, 2188, 589, 2188, 672, 2088, 672 });
            // Client-side triggers skip the multiplayer ownership early return in
            // OnTriggerActivate, so any client's player can open the shop here.
            interactableTrigger.ClientSide = true;
            this.LitUpExitRightExpand = 0;
            this.LitUpExitRightWidth = 284;
            this.LitUpExitRightWidthBottom = 188;
            this.LightUpExits(exitTrigger, exitTrigger);

            Display.DisplayObject DisplayObject = this.AddInlineObject("level/Church/DoorCover.xml", 0, 868);

            // churchLight sprites get an extra scale factor inside AddDecor on top of the shared
            // 0.8.
            AddDecor("churchLight", 1, new Vector2f(638, 538), 1);
            AddDecor("churchLight", 1, new Vector2f(1454, 538), 1);
            AddDecor("churchLight", 1, new Vector2f(2225, 508), 1);
            AddDecor("churchLight", 1, new Vector2f(340, 835), 1);
            AddDecor("churchLight", 1, new Vector2f(1156, 828), 1);
            AddDecor("churchLight", 1, new Vector2f(1780, 900), 1);

            AddDecor("churchBench", 2, new Vector2f(390, 520), 1);
            AddDecor("churchBench", 1, new Vector2f(78, 1021), 1);
            AddDecor("churchBench", 1, new Vector2f(915, 548), 1);
            AddDecor("churchBench", 2, new Vector2f(1165, 549), 1);
            AddDecor("churchBench", 1, new Vector2f(1417, 556), 1);
            AddDecor("churchBench", 1, new Vector2f(1666, 549), 1);

            AddDecor("churchBench", 1, new Vector2f(805, 940), 1);
            AddDecor("churchBench", 1, new Vector2f(1054, 930), 1);
            AddDecor("churchBench", 2, new Vector2f(1306, 932), 1);
            AddDecor("churchBench", 2, new Vector2f(1556, 939), 1);
            AddDecor("churchBench", 1, new Vector2f(1801, 945), 1);
            AddDecor("churchBench", 2, new Vector2f(2038, 934), 1);

            // A scaleX of -1 is multiplied into the x scale in AddDecor, which mirrors these
            // benches horizontally.
            AddDecor("churchBench", 1, new Vector2f(2504, 537), -1);
            AddDecor("churchBench", 2, new Vector2f(2792, 1016), -1);

            AddDecor("churchBenchSide", 1, new Vector2f(648, 430), 1);
            AddDecor("churchBenchSide", 1, new Vector2f(2120, 429), 1);
            AddDecor("churchBenchSide", 1, new Vector2f(2296, 429), 1);
            AddDecor("churchBenchSide", 1, new Vector2f(1980, 581), 1);
            AddDecor("churchBenchSide", 1, new Vector2f(2160, 581), 1);

            var Priest = Graphics.GetAnimatedSprite(Game, "character/priest/priest.xml", true, true);
            Priest.Position = new Vector2f(2134, 643);
            Priest.Anim.GetNode("head", false, 10, false).GetNode("smoke").SetColor(new Color(255, 255, 255, 140));
            // Doubling the frame length plays the smoke at half speed; the alpha of 140 above
            // makes it partly see-through.
            Priest.Anim.GetNode("head", false, 10, false).GetNode("smoke").FrameLength *= 2;
            Layer_Objects.AddChild(Priest, true, true);

            // The walls are the only sprite added between setting up and clearing the decal layer,
            // so that setup applies to them alone.
            SetupDecalLayer(false, true);
            Layer_Background.AddChild(Graphics.GetAnimatedSprite(Game, "level/Church/Walls.xml", false, true), true, true);
            ClearDecalLayer();
        }

        public override void OnAdded()
        {
            base.OnAdded();
            Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 0.75f, 0.6f);

            // Runs only on the server, and only when the Xmas event is active and not forced.
            if(this.Game.IsServer && this.Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && !this.Game.CurrentSpecialEventForced)
            {
                bool Qualifies = true;
                for(int i = 0; i < this.Game.Players.Count; i++)
                {
                    // Empty slots and players without save data are skipped, so they never block
                    // the award; if every slot is skipped, Qualifies stays true.
                    if (this.Game.Players[i] == null || this.Game.Players[i].SaveData == null) continue;
                    // Disqualifies a player who has not cut the vines or was already awarded on
                    // this day or later in the same year. For example, a last award on day 359 of
                    // this year when today is 359 fails, but day 359 of last year passes.
                    if (!this.Game.Players[i].SaveData.Progress.CutVines || (this.Game.Players[i].SaveData.LastDailyAwardDate >= DateTime.Now.DayOfYear && this.Game.Players[i].SaveData.LastDailyAwardDateYear == DateTime.Now.Year))
                    {
                        Qualifies = false;
                        break;
                    }
                }
                if (Qualifies == false) return;
                // Four type-6 crates with Multiplier 2, placed at x 2200, 2320, 2440 and 2560 with
                // a random vertical offset around y 1000.
                for (int i = 0; i < 4; i++)
                {
                    Crate Crate = new Crate(this.Game, 6);
                    Crate.Position = new Vector2f(2200 + 120 * i, 1000 + Utils.RandomInt(-20, 20));
                    Crate.Multiplier = 2;
                    Layer_Objects.AddChild(Crate);
                    Crate.Death += OnXmasCrateDeath;
                }
                // A second row of four type-13 crates at the same x positions, around y 900.
                for (int i = 0; i < 4; i++)
                {
                    Crate Crate = new Crate(this.Game, 13);
                    Crate.Position = new Vector2f(2200 + 120 * i, 900 + Utils.RandomInt(-20, 20));
                    Layer_Objects.AddChild(Crate);
                    Crate.Death += OnXmasCrateDeath;
                }
            }
        }

        /// <summary>
        /// Each crate is subscribed to this handler, and the flag makes only the first death write
        /// the dates; later deaths just unsubscribe.
        /// </summary>
        void OnXmasCrateDeath(object sender, DeathEventArgs e)
        {
            if (!OpenedADailyCrate)
            {
                OpenedADailyCrate = true;
                for(int i = 0; i < this.Game.Players.Count; i++)
                {
                    if (this.Game.Players[i] == null || this.Game.Players[i].SaveData == null) continue;
                    this.Game.Players[i].SaveData.LastDailyAwardDate = DateTime.Now.DayOfYear;
                    this.Game.Players[i].SaveData.LastDailyAwardDateYear = DateTime.Now.Year;
                }
            }
            (sender as Crate).Death -= OnXmasCrateDeath;
        }

        public override void OnPlayersSpawned()
        {
            base.OnPlayersSpawned();
            ShowStartTutorials();
            // Only player 0's perks decide whether the racks appear, whatever the other players
            // have.
            if (this.Game.Players[0] != null && this.Game.Players[0].SaveData != null && this.Game.Players[0].Perks.p1)
            {
                WeaponRack.SpawnFullRack(this.Game, 0, new Vector2f(1430, 650));
                WeaponRack.SpawnFullRack(this.Game, 1, new Vector2f(760, 650));
                WeaponRack.SpawnFullRack(this.Game, 2, new Vector2f(430, 650));

                // Three quads, each four pixels tall and under one rack spawned above; their x
                // ranges are 740 to 1300, 1407 to 1832 and 400 to 646.
                this.AddConvexShapes(new int[] { 4, 740, 644, 1300, 644, 1295, 678, 731, 678, 4, 1407, 644, 1832, 644, 1824, 678, 1398, 678, 4, 400, 644, 646, 644, 637, 678, 400, 678});
            }
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);
            // In multiplayer, triggers that are not client-side react only to entities whose
            // BelongsToClient is 0.
            if (!trigger.ClientSide && this.Game.Multiplayer && obj.BelongsToClient != 0) return;
            if (trigger.Action == 1)
                this.TransitionToLevel(Game.LEVEL.CHURCH_YARD, new Vector2f(150, 756), true, true);
        }

        public override void OnTriggerActivate(Entity obj, Trigger trigger)
        {
            base.OnTriggerActivate(obj, trigger);
            if (!trigger.ClientSide && this.Game.Multiplayer && obj.BelongsToClient != 0) return;
            if (trigger.Action == 3)
            {
                // The null check on HubShop stops a second shop from opening while one is up; the
                // shop is opened only for a Rupert that can currently move.
                if (this.Game.HubShop == null && obj is Entities.Characters.Rupert && (obj as Entities.Characters.Rupert).CanMove)
                {
                    // The opened shop is stored on Game.HubShop, which makes the null check above
                    // fail until something clears it.
                    this.Game.HubShop = new HubShop(this.Game, (obj as Entities.Characters.Rupert).PlayerNo, 1, Language.DIALOG_PRIEST, 0);
                    this.Game.Layer_GUI.AddChild(this.Game.HubShop);
                    this.Game.HUD.UnselectInventory();
                }
            }
        }

        /// <summary>
        /// Loads object/decor/&lt;sprite&gt;.xml and freezes it on the given frame. The base scale
        /// is 0.8, with scaleX flipping or stretching only x. churchLight is multiplied again by 4
        /// on GraphicPack 1, or else by 2, so with scaleX 1 a light ends up at 3.2 or 1.6.
        /// </summary>
        void AddDecor(string sprite, int frame, Vector2f position, float scaleX = 1)
        {
            var Decor = Graphics.GetAnimatedSprite(this.Game, "object/decor/" + sprite + ".xml");
            Decor.GotoAndStop(frame);
            Decor.Position = position;
            Decor.SetScale(0.8f * scaleX, 0.8f);
            if (sprite == "churchLight") Decor.Scale *= (this.Game.Config.GraphicPack == 1 ? 4 : 2);
            Layer_Objects.AddChild(Decor, true, true);
        }
    }
}
