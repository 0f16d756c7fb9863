/*
 * Builds and runs the hospital level: the constructor loads sky, background, floor, door and prop
 * sprites, sets parallax, level bounds, collision shapes, the front-door exit trigger and the
 * player spawn, and creates a looping flame sound at zero volume. SetupFires and SetupLevelAI are
 * separate public calls that place the fires and configure enemy spawning and a navigation graph.
 * Every fire passes through SpawnFire, which acts only on the server, parents the fire to a layer,
 * records it in Fires and raises a target volume from the fire count; OnFireRemoved lowers that
 * target as fires go away. Update eases the flame sound toward the target each frame, and
 * OnRemoved stops the sound and releases the hospital's sprite data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SFML.Window;
using SFML.System;
using SFML.Audio;
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.AI;
using TALBETRA.Effects;

namespace TALBETRA.Levels
{
    class Hospital : GeneralLevel
    {

        #region Vars
        // Actions of the hospital's triggers; the front door is the exit back to the map.
        new enum Triggers
        {
            /// <summary>
            /// Must match the action passed to AddTrigger in the constructor and the case in
            /// OnTriggerEnter; both cast this member to int.
            /// </summary>
            EXIT_FRONTDOOR = 1
        }

        public Surgeon SurgeonBoss;
        /// <summary>
        /// Live fires spawned through SpawnFire; its Count alone drives the flame volume target, so
        /// entries must be removed when their fire is removed.
        /// </summary>
        public List<Fire> Fires = new List<Fire>();
        public Sound SoundEffect_Flames;
        /// <summary>
        /// Volume that Update steps the flame sound toward; SpawnFire and OnFireRemoved recompute
        /// it, and Update never sets it.
        /// </summary>
        public float SoundEffect_FlamesVolumeTarget = 0;

        /// <summary>
        /// Static, so one list of level-space points is shared by every Hospital instance.
        /// </summary>
        public static List<Vector2f> FireLines = new List<Vector2f>
        {
            new Vector2f(3952, 546), new Vector2f(3651, 546),
            new Vector2f(3964, 960), new Vector2f(3891, 960),
            new Vector2f(3879, 1054), new Vector2f(3510, 424), new Vector2f(3775, 1055), new Vector2f(3415, 424),
            new Vector2f(3675, 1054), new Vector2f(3339, 422), new Vector2f(3585, 1056), new Vector2f(3256, 421),
            new Vector2f(3490, 1057), new Vector2f(3171, 421), new Vector2f(3399, 1057), new Vector2f(3089, 420),
            new Vector2f(3304, 1059), new Vector2f(3007, 419), new Vector2f(3212, 1061), new Vector2f(2920, 420),
            new Vector2f(3116, 1062), new Vector2f(2831, 418), new Vector2f(3012, 1063), new Vector2f(2738, 419),
            new Vector2f(2902, 1066), new Vector2f(2645, 418), new Vector2f(2800, 1064), new Vector2f(2542, 419),
            new Vector2f(2686, 1064), new Vector2f(2438, 416), new Vector2f(2593, 1062), new Vector2f(2341, 416),
            new Vector2f(2499, 1059), new Vector2f(2237, 420), new Vector2f(2397, 1062), new Vector2f(2121, 421),
            new Vector2f(2286, 1055),
            new Vector2f(2223, 930), new Vector2f(2178, 816), new Vector2f(2130, 715), new Vector2f(2104, 610), new Vector2f(2057, 506),
            new Vector2f(2194, 1057), new Vector2f(2132, 935), new Vector2f(2080, 815), new Vector2f(2027, 715), new Vector2f(2003, 610), new Vector2f(1949, 503),
            new Vector2f(2106, 1044), new Vector2f(2046, 932), new Vector2f(1989, 816), new Vector2f(1934, 721), new Vector2f(1912, 607), new Vector2f(1864, 504),
            new Vector2f(2072, 1056), new Vector2f(2000, 924), new Vector2f(1950, 843), new Vector2f(1882, 716), new Vector2f(1830, 622), new Vector2f(1767, 509),
            new Vector2f(2005, 1056), new Vector2f(1955, 956), new Vector2f(1898, 846), new Vector2f(1848, 746)
        };
        #endregion

        #region OnLoad Functions
        public Hospital(Game game) : base(game)
        {
            SetSky("level/GrassyHills/Sky.xml");
            SetBackground("level/City/Background.xml");

            SetFloor("level/Hospital/Floor.xml");
            Offset_Background = 0;
            ParallaxVal_Background = 0.5f;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 1f;

            // The middle and bottom door parts go in through AddInlineObject, while the top part
            // is built by hand so it can be put on Layer_OtherAbove instead.
            AddInlineObject("level/Hospital/FrontDoorMid.xml", 1871, 632);
            AddInlineObject("level/Hospital/FrontDoorBot.xml", 1996, 840);
            var frontDoorTop = Graphics.GetAnimatedSprite(Game, "level/Hospital/FrontDoorTop.xml");
            frontDoorTop.X = 1728;
            Layer_OtherAbove.AddChild(frontDoorTop, true, true);

            AddInlineObject("level/Hospital/DoorCover1.xml", 0, 591);
            AddInlineObject("level/Hospital/DoorCover2.xml", 0, 998);

            var doorBackCover = AddInlineObject("level/Hospital/DoorCoverBack.xml", 0, 410);
            // Kept in a field so SetupFires can hand it to SpawnFire as the parent layer for fires
            // that belong on this cover.
            DoorBackCover = doorBackCover;

            var ledsign = Graphics.GetAnimatedSprite(Game, "object/level/signNoDynamite.xml");
            // This position is relative to doorBackCover, because the sign is added as its child
            // on the next line.
            ledsign.Position = new Vector2f(1838, -27);
            doorBackCover.AddChild(ledsign, true, true);

            var door2 = Graphics.GetAnimatedSprite(Game, "level/Hospital/DoorBacking.xml");
            door2.Position = new Vector2f(2340, 408);
            Layer_Background.AddChild(door2, true, true);
            var door3 = Graphics.GetAnimatedSprite(Game, "level/Hospital/DoorBacking.xml");
            door3.Position = new Vector2f(2762, 408);
            Layer_Background.AddChild(door3, true, true);
            var door4 = Graphics.GetAnimatedSprite(Game, "level/Hospital/DoorBacking.xml");
            door4.Position = new Vector2f(3178, 408);
            Layer_Background.AddChild(door4, true, true);


            var table = Graphics.GetAnimatedSprite(Game, "level/Hospital/SurgeryTable.xml");
            table.Position = new Vector2f(2800, 734);
            Layer_Objects.AddChild(table, true, true);

            // Left edge 0, width 3970, top at y 408; the height Game.Size.Y - 408 puts the bottom
            // edge at Game.Size.Y.
            Boundaries = new FloatRect(0, 408, 3970, Game.Size.Y - 408);

            // The flat array reads as a vertex count followed by that many x, y pairs: each 4 is
            // followed by eight numbers and the single 3 by six, so adding a shape means keeping
            // the count in step with its pairs.
            AddConvexShapes(new int[] {
                4, 1718, 386, 2031, 386, 2071, 488, 1778, 488,
                4, 1865, 630, 2106, 630, 2135, 695, 1902, 695,
                4, 1990, 842, 2197, 842, 2223, 908, 2027, 908,
                4, 2122, 1050, 2183, 1050, 2183, 1080, 2133, 1080,
                4, 3550, 380, 4000, 380, 4000, 507, 3627, 507,
                4, 3673, 590, 4000, 590, 4000, 914, 3866, 914,
                3, 3916, 996, 3971, 996, 3970, 1080,
                4, 2802, 735, 3119, 735, 3140, 793, 2830, 793
            });

            // A 30-unit-wide strip at the left edge, x 0 to 30 and y 612 to 888, given as four
            // corner pairs.
            AddTrigger((int)Triggers.EXIT_FRONTDOOR, new float[] { 0, 612, 30, 612, 30, 888, 0, 888 });

            SetupDecalLayer(true, true);
            Layer_Background.AddChild(Graphics.GetAnimatedSprite(Game, "level/Hospital/Walls.xml", true, true), true, true);
            ClearDecalLayer();

            CustomMusic = true;

            // Inside the strip above the exit trigger's top at 612 but to the right of its 30-unit
            // width, so the player does not start inside the exit.
            PlayerSpawnPos = new Vector2f(100, 800);

            // Created looping at volume 0 so it is silent until SpawnFire raises the target and
            // Update fades it in.
            SoundEffect_Flames = new Sound(Audio.GetSoundBuffer("weapons/SFX_FlameLoop.wav"));
            SoundEffect_Flames.Loop = true;
            SoundEffect_Flames.Volume = 0;
        }
        public override void OnRemoved()
        {
            // Base clean-up runs first, before the sound is stopped and sprite data released.
            base.OnRemoved();

            if (SoundEffect_Flames != null)
            {
                SoundEffect_Flames.Stop();
                // Nulling the sound makes the null check in Update skip it after removal.
                SoundEffect_Flames = null;
            }


            // Releases the cached data for the hospital sprite files loaded in the constructor;
            // the sky and background files are not in this list.
            Graphics.RemoveAnimatedSpriteData("level/Hospital/Floor.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/Walls.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/FrontDoorMid.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/FrontDoorBot.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/FrontDoorTop.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/DoorCover1.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/DoorCover2.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/DoorCoverBack.xml");
            Graphics.RemoveAnimatedSpriteData("object/level/signNoDynamite.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/DoorBacking.xml");
            Graphics.RemoveAnimatedSpriteData("level/Hospital/SurgeryTable.xml");
        }
        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            switch (trigger.Action)
            {
                case (int)Triggers.EXIT_FRONTDOOR:

                    // When FreeToLeaveLevel returns false nothing happens, and the check runs
                    // again the next time an entity enters the trigger.
                    if (FreeToLeaveLevel())
                    {
                        TransitionToLevel(Game.LEVEL.OVERMAP);
                    }
                    break;
            }
        }
        #endregion

        #region Neater
        /// <summary>
        /// Coordinates are in level space even for fires given a layer, because SpawnFire subtracts
        /// that layer's position; all calls here keep lifeTime 0 and partOfLevel true, so each
        /// fire's LifeSpanTimer is set to -1.
        /// </summary>
        public void SetupFires()
        {
            // Tools Room
            SpawnFire(new Vector2f(1723, 423));

            // Reception
            SpawnFire(new Vector2f(2177, 298), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(2015, 380), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(1999, 408), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(1942, 354), 0, true, DoorBackCover);
            // This fire alone is parented to Layer_OtherAbove rather than to the door cover or the
            // objects layer.
            SpawnFire(new Vector2f(1808, 171), 0, true, Layer_OtherAbove);

            // Door Fires
            SpawnFire(new Vector2f(1872, 650));

            // Top line
            SpawnFire(new Vector2f(1653, 418));
            SpawnFire(new Vector2f(1575, 431));
            SpawnFire(new Vector2f(1742, 472));
            SpawnFire(new Vector2f(1653, 453));
            SpawnFire(new Vector2f(1465, 427));
            SpawnFire(new Vector2f(1526, 409));
            SpawnFire(new Vector2f(1376, 412));
            SpawnFire(new Vector2f(1278, 419));
            SpawnFire(new Vector2f(1188, 424));
            SpawnFire(new Vector2f(1090, 428));
            SpawnFire(new Vector2f(1010, 424));
            SpawnFire(new Vector2f(1332, 440));
            SpawnFire(new Vector2f(1138, 444));

            // Bottom Line
            SpawnFire(new Vector2f(2099, 1075));
            SpawnFire(new Vector2f(2021, 1079));
            SpawnFire(new Vector2f(1899, 1075));
            SpawnFire(new Vector2f(1753, 1067));
            SpawnFire(new Vector2f(1637, 1068));
            SpawnFire(new Vector2f(1503, 1074));
            SpawnFire(new Vector2f(1810, 1058));
            SpawnFire(new Vector2f(1582, 1064));
            SpawnFire(new Vector2f(1688, 1051));
            SpawnFire(new Vector2f(2210, 1073));
            SpawnFire(new Vector2f(2270, 1063));
            SpawnFire(new Vector2f(2342, 1055));

            // Be carefull
            SpawnFire(new Vector2f(2223, 871));
            SpawnFire(new Vector2f(2106, 619));

            // Random spots
            SpawnFire(new Vector2f(2089, 172), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(2168, 319), 0, true, DoorBackCover);

            SpawnFire(new Vector2f(3445, 224), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(3190, 96 ), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(3114, 137), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(3157, 179), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(3594, 354), 0, true, DoorBackCover);
            SpawnFire(new Vector2f(3605, 487));
            SpawnFire(new Vector2f(3710, 658));
            SpawnFire(new Vector2f(3774, 746));

            // Red
            SpawnFire(new Vector2f(3375, 1079));
            SpawnFire(new Vector2f(2729, 1079));
            SpawnFire(new Vector2f(3729, 1077));
            SpawnFire(new Vector2f(3426, 1050));
            SpawnFire(new Vector2f(2942, 422));
            SpawnFire(new Vector2f(1423, 1065));
            SpawnFire(new Vector2f(1343, 1061));
            SpawnFire(new Vector2f(1382, 1021));
            SpawnFire(new Vector2f(947, 460));
            SpawnFire(new Vector2f(846, 424));
            SpawnFire(new Vector2f(1279, 1001));
            SpawnFire(new Vector2f(1203, 1064));
            
        }

        public void SetupLevelAI()
        {
            // Enemies here are set to respect level collision rather than ignore it.
            Game.AIManager.EnemiesIgnoreLevelCollision = false;
            Game.AIManager.SpawnRight = false;
            // Each area pairs two rectangles with a vector. In the paired entries the vector's
            // sign points from the first rectangle toward the second: the area at x 2163 uses +120
            // to reach the rectangle at 2290, and the area at 2410 uses -120 to reach the same
            // one.
            Game.AIManager.SpawnAreas = new List<SpawnArea>
            {
                new SpawnArea(new FloatRect(3800, 520, 100, 57), new FloatRect(3550, 520, 100 - 50, 57), new Vector2f(0, 0)),
                new SpawnArea(new FloatRect(4100, 930, 100, 57), new FloatRect(3850, 930, 100-50, 57), new Vector2f(0,0)),

                new SpawnArea(new FloatRect(2163, 165, 40, 200), new FloatRect(2290, 425, 24, 50), new Vector2f(120, 0)),
                new SpawnArea(new FloatRect(2410, 165, 40, 200), new FloatRect(2290, 425, 24, 50), new Vector2f(-120, 0)),

                new SpawnArea(new FloatRect(2586, 165, 40, 200), new FloatRect(2706, 425, 24, 50), new Vector2f(120, 0)),
                new SpawnArea(new FloatRect(2858, 165, 40, 200), new FloatRect(2706, 425, 24, 50), new Vector2f(-120, 0)),

                new SpawnArea(new FloatRect(3006, 165, 40, 200), new FloatRect(3136, 425, 24, 50), new Vector2f(120, 0)),
                new SpawnArea(new FloatRect(3295, 165, 40, 200), new FloatRect(3136, 425, 24, 50), new Vector2f(-120, 0))
                
            };

            // Links below are made by list index, so inserting or reordering nodes here silently
            // rewires the graph.
            NavNodes = new List<NavNode>()
            {
                new NavNode(new Vector2f(1742, 548)),
                new NavNode(new Vector2f(2139, 548)),
                new NavNode(new Vector2f(2241, 759)),
                new NavNode(new Vector2f(1858, 759)),
                new NavNode(new Vector2f(1986, 984)),
                new NavNode(new Vector2f(2358, 984)),
                
                new NavNode(new Vector2f(2668, 657)),
                new NavNode(new Vector2f(2761, 860)),
                new NavNode(new Vector2f(3273, 860)),
                new NavNode(new Vector2f(3187, 657)),
                new NavNode(new Vector2f(3575, 548)),
                new NavNode(new Vector2f(3821, 958)),
                new NavNode(new Vector2f(2991, 860)),
                
                new NavNode(new Vector2f(2940, 657)),
                new NavNode(new Vector2f(3233, 767)),
                new NavNode(new Vector2f(2719, 767))
            };

            // Nodes 12 to 15 never call ConnectTo themselves; they are only named as targets of
            // earlier nodes.
            NavNodes[0].ConnectTo(NavNodes[1], NavNodes[3]);
            NavNodes[1].ConnectTo(NavNodes[2], NavNodes[6], NavNodes[10], NavNodes[15], NavNodes[13], NavNodes[9]);
            NavNodes[2].ConnectTo(NavNodes[5], NavNodes[3], NavNodes[6], NavNodes[7], NavNodes[15]);
            NavNodes[3].ConnectTo(NavNodes[4]);
            NavNodes[4].ConnectTo(NavNodes[5]);
            NavNodes[5].ConnectTo(NavNodes[7], NavNodes[11], NavNodes[15], NavNodes[12], NavNodes[8]);
            NavNodes[6].ConnectTo(NavNodes[13], NavNodes[15], NavNodes[10]);
            NavNodes[7].ConnectTo(NavNodes[12], NavNodes[15], NavNodes[11]);
            NavNodes[8].ConnectTo(NavNodes[11], NavNodes[10], NavNodes[12],  NavNodes[14]);
            NavNodes[9].ConnectTo(NavNodes[10], NavNodes[11], NavNodes[13], NavNodes[14]);
            NavNodes[10].ConnectTo(NavNodes[11], NavNodes[14], NavNodes[13]);
            NavNodes[11].ConnectTo(NavNodes[14], NavNodes[12]);
            
        }
        #endregion

        /// <summary>
        /// Set once in the constructor from the back door-cover object and then used only as a
        /// parent layer for fires.
        /// </summary>
        DisplayObject DoorBackCover;

   
        #region Fires
        public void SpawnFire(Vector2f pos, int lifeTime = 0, bool partOfLevel = true, DisplayObject layer = null)
        {
            // On any instance that is not the server the call does nothing, so no fire is created,
            // counted or sent.
            if (!Game.IsServer) return;
            var fire = new Fire(Game);
            fire.Position = pos;

            if (layer != null)
            {
                // Converts the level point into the parent's local space; with a layer at (0,
                // 410), the point (2177, 298) becomes (2177, -112).
                fire.Position -= layer.Position;
                layer.AddChild(fire, true, true);
            }
            else
            {
                Layer_Objects.AddChild(fire, true, true);
            }

            // The model and its "flame" node start on the same random frame, so they stay in step
            // with each other while separate fires do not all animate together.
            int RandomFrame = Utils.RandomInt(1, 24);
            fire.Model.GotoAndPlay(RandomFrame);
            fire.Model.GetNode("flame").GotoAndPlay(RandomFrame);

            // Subscribing here is what lets OnFireRemoved drop the fire from Fires and lower the
            // volume when it is removed.
            fire.Removed += OnFireRemoved;
            Fires.Add(fire);

            fire.LifeSpan = lifeTime;
            // Fires flagged as part of the level get a timer of -1, while others start their timer
            // at the given lifeTime.
            if (partOfLevel)
                fire.LifeSpanTimer = -1;
            else
                fire.LifeSpanTimer = lifeTime;

            // With G = Audio.GetVolume(0) * MasterVolume / 100, the target is G / 100 * Count / 4,
            // capped at G. With G = 40 and 10 fires it is 0.4 * 2.5 = 1; the cap is reached only
            // at 400 fires, whatever G is.
            SoundEffect_FlamesVolumeTarget = Math.Min((Audio.GetVolume(0) * (Audio.MasterVolume / 100f) / 100f) * (Fires.Count / 4f), Audio.GetVolume(0) * (Audio.MasterVolume / 100f));
            // Play fire sound
            if (SoundEffect_Flames.CPointer != IntPtr.Zero && SoundEffect_Flames.Status != SoundStatus.Playing)
                SoundEffect_Flames.Play();

            // Send Spawn Message
            if (Game.Multiplayer)
            {
                // Only the server reaches this point, so in multiplayer the server's spawn message
                // is what announces each fire.
                Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Fire, fire);
            }
        }
        private void OnFireRemoved(object sender, EventArgs e)
        {
            var fire = sender as Fire;
            // Unsubscribing first keeps the handler from holding onto a fire that is being
            // dropped.
            fire.Removed -= OnFireRemoved;
            Fires.Remove(fire);
            if (Fires.Count == 0)
            {
                // The sound is not stopped here; it keeps looping while Update fades it to 0, and
                // the next SpawnFire raises it again.
                SoundEffect_FlamesVolumeTarget = 0;
            }
            else
            {
                // Same formula as in SpawnFire, recomputed with the smaller count so the volume
                // falls as fires go out.
                SoundEffect_FlamesVolumeTarget = Math.Min((Audio.GetVolume(0) * (Audio.MasterVolume / 100f) / 100f) * (Fires.Count / 4f), Audio.GetVolume(0) * (Audio.MasterVolume / 100f));
                
            }
        }
        #endregion
        public override void Update(float dt)
        {
            base.Update(dt);

            // The null check matters because OnRemoved nulls the sound.
            if (SoundEffect_Flames != null)
            {
                // The step size 10 * dt scales with frame time, giving 0.16 for a 16 ms frame, so
                // the fade takes the same wall time at any frame rate.
                if (SoundEffect_Flames.Volume != SoundEffect_FlamesVolumeTarget)
                    SoundEffect_Flames.Volume = Utils.StepTo(SoundEffect_Flames.Volume, SoundEffect_FlamesVolumeTarget, 10 * dt);
            }
        }
    }
}
