/*
 * Runs a side-scrolling surfing minigame. The camera scrolls right on its own, and the server
 * spawns ramps, crate rows, snowmen, zombie groups and coin rows just past the right edge of the
 * view. It also culls objects that fall behind, sending removals to clients for networked ones.
 * Each frame, Update moves paired left/right copies of the background, floor, foreground and sky,
 * and leapfrogs two decal render textures 4000 units apart so both appear to loop forever. When
 * the leading Rupert reaches CourseLength, the round ends: the server computes bonus coins, shows
 * and broadcasts the results, and a timer moves to the overmap. OnAdded, OnPlayersSpawned and
 * SetupDecalLayer must all run before Update, which reads the floor, background and decal fields
 * they set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Levels;
using TALBETRA.Network;
using TALBETRA.UI;
using TALBETRA.UI.Components;

namespace TALBETRA.Levels
{
    /// <summary>
    /// Level state falls into three groups: course progress and scoring, the distance-based spawn
    /// schedule, and left/right object pairs that are swapped as the view passes them.
    /// </summary>
    class SurfLevel : GeneralLevel
    {
        /// <summary>
        /// Coins per zombie hit when the round ends, as ceil(TotalZombieHits * 1 * multiplier); 12
        /// hits gives 12 coins.
        /// </summary>
        public const float ZombieHitMulti = 1f;
        /// <summary>
        /// Coins per unit of air time when the round ends, as ceil(TotalAirTime * 4); an air time
        /// of 3.1 gives ceil(12.4) = 13 coins.
        /// </summary>
        public const float AirTimeMulti = 4f;

        /// <summary>
        /// X position the leading player must reach to end the round. It is also the divisor for
        /// the HUD progress bar, so X = 20000 shows 0.25.
        /// </summary>
        public float CourseLength = 80000f;

        /// <summary>
        /// MoveSpeed is the camera's current scroll rate per second. Update eases it toward
        /// MoveSpeedTarget, which is recomputed each frame from MoveSpeedDefault or a faster rate,
        /// scaled by the leader's surf boost.
        /// </summary>
        public float MoveSpeed = 750f, MoveSpeedTarget = 750f, MoveSpeedDefault = 750f;

        /// <summary>
        /// Set once when the leader passes CourseLength. It stops further spawning and keeps the
        /// end-of-round block from running again.
        /// </summary>
        public bool Ended = false;

        /// <summary>
        /// Snapshot of the local player's money, subtracted at round end to get the coins picked up
        /// during the course.
        /// </summary>
        public int CoinsStart = 0;

        /// <summary>
        /// This class reads it only at round end, through AirTimeMulti, to compute the air-time
        /// bonus.
        /// </summary>
        public float TotalAirTime = 0f;

        /// <summary>
        /// Read at round end through ZombieHitMulti to compute the zombie bonus.
        /// </summary>
        public int TotalZombieHits = 0;

        /// <summary>
        /// When true, a non-ramp spawn places a Snowman instead of crates whenever a random roll
        /// comes up zero.
        /// </summary>
        public bool SpawnSnowman = false;

        /// <summary>
        /// Refreshed at the start of every Update by GetLeadingPlayer. Camera speed, spawn lanes
        /// and the end check all read it.
        /// </summary>
        private Rupert LeadingPlayer;

        /// <summary>
        /// CamX is the progress position the spawn schedule compares against. The two thresholds
        /// both start at 0, so the first server Update spawns an object group and a coin set at
        /// once.
        /// </summary>
        float CamX = 0f,
            SpawnNextObjectAtCamX = 0f,
            SpawnNextCoinSetAtX = 0f;

        /// <summary>
        /// Toggles between object spawns. When false it becomes true without spawning, so two
        /// object spawns in a row never both lack zombies.
        /// </summary>
        bool SpawnZombiesNext = false;

        /// <summary>
        /// Counts consecutive ramps. While it is above zero, another ramp is more likely. After the
        /// fifth ramp in a row it resets and the next gap is drawn from a wider range.
        /// </summary>
        int RampsInARowCount = 0;

        #region BackgroundLoop
        /// <summary>
        /// Each looping layer has a Left and a Right reference to two instances. Update moves them
        /// and swaps the references when the left one scrolls fully out of view.
        /// </summary>
        protected DisplayObject BackgroundLeft, BackgroundRight, Floor2, FloorLeft, FloorRight, Sky2, SkyLeft, SkyRight;

        /// <summary>
        /// The offsets grow by one loop width at each swap, so the parallax formula in Update keeps
        /// placing the recycled copy seamlessly. SkyWidth holds the sky width after the 1.25 scale
        /// applied in OnPlayersSpawned.
        /// </summary>
        protected float BackgroundCurrentOffset = 0f, BackgroundWidthActual = 0f, SkyCurrentOffset = 0f, ForegroundCurrentOffset = 0f, SkyWidth;

        /// <summary>
        /// On ultrawide screens OnAdded appends two copies beside the background, so one loop unit
        /// is three widths; a 1920-wide background loops every 5760.
        /// </summary>
        public virtual float BackgroundWidth() => Ultrawide() ? BackgroundWidthActual * 3f : BackgroundWidthActual;

        protected DisplayObject Foreground2, ForegroundLeft, ForegroundRight;
        #endregion

        /// <summary>
        /// Sprites that display the two decal strips. They sit 4000 units apart and trade places as
        /// the view advances.
        /// </summary>
        Sprite DecalsSpriteLeft, DecalsSpriteRight;
        
        /// <summary>
        /// Flipped each time the decal sprites are swapped, so DecalsLeft and DecalsRight follow
        /// the same exchange as DecalsSpriteLeft and DecalsSpriteRight.
        /// </summary>
        bool FlipRenderTextures = false;
        RenderTexture DecalsLeft => FlipRenderTextures == true ? Game.RenderTexture2 : Game.RenderTexture1;
        RenderTexture DecalsRight => FlipRenderTextures == true ? Game.RenderTexture1 : Game.RenderTexture2;

        /// <summary>
        /// Title popup shown on entry. Its Removed event triggers the HUD surfing progress bar.
        /// </summary>
        GraphicPopup MiniGameTitlePopup;

        /// <summary>
        /// Results panel created at round end. It is removed when the transition fade finishes, or
        /// in OnRemoved.
        /// </summary>
        RoundResultsSurfing RoundResults;
        /// <summary>
        /// Fires once, eight seconds after the round ends, to leave for the overmap.
        /// </summary>
        Timer ResultsShowTimer;

        /// <summary>
        /// BlackBarBottom lives on the GUI layer and covers the screen space lost to the 0.8 zoom.
        /// BlackBarTop lives on the background layer and is moved with the camera in Update.
        /// </summary>
        RectangleShape BlackBarBottom, BlackBarTop;

        /// <summary>
        /// CustomMusic is set here, and OnAdded starts the surf track itself.
        /// </summary>
        public SurfLevel(Game game) : base(game)
        {
            CustomMusic = true;


            Mode = GameMode.Surfing;
        }

        /// <summary>
        /// Builds the ultrawide copies of the looping layers, shows the title popup and the
        /// one-time jump tutorial, starts the music and preloads the surf object graphics that
        /// OnRemoved later releases.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();

            // The single-copy width is captured only if nothing set it already, and before the
            // copies below are appended to Background.
            if (BackgroundWidthActual == 0f && Background.Width > 0f)
                BackgroundWidthActual = Background.Width;

            #region BackgroundLoop
            // On ultrawide screens each looping layer gets two extra copies as children, spanning
            // three widths, so a single left/right pair still covers the wider view.
            if (Ultrawide())
            {
                for (int c = 0; c < 2; c++)
                {
                    // Setup copy Floor
                    AnimatedSprite anim = new AnimatedSprite(Game, (Floor as AnimatedSprite).Data);
                    // Copies sit one and two widths to the right of the original; a 2000-wide
                    // floor gets children at 2000 and 4000.
                    anim.X = (Floor.Width) * (c + 1);
                    // The nested sprite at child index 0 is duplicated with its position, so each
                    // copy carries the same overlay as the original.
                    if (Floor.NumChildren > 1 && Floor.GetChildAt(0) is AnimatedSprite)
                    {
                        AnimatedSprite anim2 = new AnimatedSprite(Game, (Floor.GetChildAt(0) as AnimatedSprite).Data);
                        anim2.Position = (Floor.GetChildAt(0) as AnimatedSprite).Position;
                        anim.AddChild(anim2);
                    }
                    Floor.AddChild(anim);

                    anim = new AnimatedSprite(Game, (Floor2 as AnimatedSprite).Data);
                    anim.X = (Floor2.Width) * (c + 1);
                    if (Floor2.NumChildren > 1 && Floor2.GetChildAt(0) is AnimatedSprite)
                    {
                        AnimatedSprite anim2 = new AnimatedSprite(Game, (Floor2.GetChildAt(0) as AnimatedSprite).Data);
                        anim2.Position = (Floor2.GetChildAt(0) as AnimatedSprite).Position;
                        anim.AddChild(anim2);
                    }
                    Floor2.AddChild(anim);
                }

                // Setup right floor instance
                FloorRight.X = FloorLeft.X + (FloorLeft.Width * 3f);

                // BeachSurf levels keep their background as a single copy.
                if (!(this is BeachSurf))
                {
                    // Setup copy Background
                    for (int c = 0; c < 2; c++)
                    {
                        AnimatedSprite anim = new AnimatedSprite(Game, (Background as AnimatedSprite).Data);
                        // Spacing uses the captured single width rather than Background.Width,
                        // since Background grows as children are appended.
                        anim.X = (BackgroundWidthActual) * (c + 1);
                        // The child at index 1 is copied along with its position, horizontal scale
                        // and tint, so mirrored or tinted overlays match the original.
                        if (Background.NumChildren > 1 && Background.GetChildAt(1) is AnimatedSprite)
                        {
                            AnimatedSprite anim2 = new AnimatedSprite(Game, (Background.GetChildAt(1) as AnimatedSprite).Data);
                            anim2.Position = (Background.GetChildAt(1) as AnimatedSprite).Position;
                            anim2.ScaleX = (Background.GetChildAt(1) as AnimatedSprite).ScaleX;
                            (anim2 as DisplayObject).SetColor((Background.GetChildAt(1) as AnimatedSprite).TintColor);
                            anim.AddChild(anim2);
                        }
                        Background.AddChild(anim);

                        anim = new AnimatedSprite(Game, (Background2 as AnimatedSprite).Data);
                        anim.X = (BackgroundWidthActual) * (c + 1);
                        if (Background2.NumChildren > 1 && Background2.GetChildAt(1) is AnimatedSprite)
                        {
                            AnimatedSprite anim2 = new AnimatedSprite(Game, (Background2.GetChildAt(1) as AnimatedSprite).Data);
                            anim2.Position = (Background2.GetChildAt(1) as AnimatedSprite).Position;
                            anim2.ScaleX = (Background2.GetChildAt(1) as AnimatedSprite).ScaleX;
                            (anim2 as DisplayObject).SetColor((Background2.GetChildAt(1) as AnimatedSprite).TintColor);
                            anim.AddChild(anim2);
                        }
                        Background2.AddChild(anim);
                    }

                    // Setup right background instance
                    Background2.X = Background2.Width * 3f;
                }

                // The foreground is optional, so its copies are made only when one exists.
                if (Foreground != null)
                {
                    // Setup copy Foreground
                    for (int c = 0; c < 2; c++)
                    {
                        AnimatedSprite anim = new AnimatedSprite(Game, (Foreground as AnimatedSprite).Data);
                        anim.X = (Foreground.Width) * (c + 1);
                        Foreground.AddChild(anim);

                        anim = new AnimatedSprite(Game, (Foreground2 as AnimatedSprite).Data);
                        anim.X = (Foreground2.Width) * (c + 1);
                        Foreground2.AddChild(anim);

                        // Places the second foreground instance three widths right, just after the
                        // original and its two copies.
                        Foreground2.X = Foreground2.Width * 3f;
                    }
                }

                // Setup copy Sky
                float w = 0f;
                bool flip = false;
                // Without Sky2, copies alternate between mirrored and normal and step by the width
                // minus 6, so neighbours overlap slightly; a 1000-wide sky steps by 994.
                float skyBaseWidth = Sky.Width - (Sky2 == null ? 6 : 0);
                // Copies are added until they cover the screen width. With a step of 994 on a
                // 3440-wide screen, copies land at 994, 1988 and 2982, then the loop stops because
                // 3976 is not below 3440.
                while (w + skyBaseWidth < Game.Size.X)
                {
                    w += skyBaseWidth;

                    // The flip toggles only when there is no Sky2. A mirrored copy is offset by
                    // one step so it fills the same slot as an unmirrored one.
                    if (Sky2 == null)
                        flip = !flip;
                    AnimatedSprite anim = new AnimatedSprite(Game, (Sky as AnimatedSprite).Data);
                    anim.ScaleX = (flip == true ? -1 : 1);
                    anim.X = w + (flip == true ? skyBaseWidth : 0);
                    Sky.AddChild(anim);

                    if (Sky2 != null)
                    {
                        // Sky2 gets matching copies built from Sky's data. Since flip stays false
                        // when Sky2 exists, these are never mirrored.
                        anim = new AnimatedSprite(Game, (Sky as AnimatedSprite).Data);
                        anim.ScaleX = (flip == true ? -1 : 1);
                        anim.X = w + (flip == true ? skyBaseWidth : 0);
                        Sky2.AddChild(anim);
                    }
                }

            }

            #endregion

            // Centered horizontally, 200 px from the top. When it is removed, OnTitlePopupRemoved
            // shows the surfing progress bar.
            MiniGameTitlePopup = new GraphicPopup(Game, "gui/text/surfing.xml", 4f, true);
            MiniGameTitlePopup.Position = new Vector2f(Game.Size.X / 2, 200f);
            Game.Layer_GUI.AddChild(MiniGameTitlePopup);
            MiniGameTitlePopup.Removed += OnTitlePopupRemoved;

            // The jump tutorial appears only until the save flag is set, and the null-conditional
            // chain skips it when no save progress is loaded.
            if (Game?.Player?.SaveData?.Progress != null)
            {
                if (!Game.Player.SaveData.Progress.Tutorial_SurfJump)
                {
                    ControlTutorial tutorial = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0].Control_Evade, Language.UI_TUT_JUMP, default(Vector2f));
                    tutorial.ScaleTarget = 0.75f;
                    tutorial.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 70);
                    Game.ControlTutorials.RemoveTutorialMessagesIn(10);

                    // In local multiplayer every player's flag is set, so none of them sees the
                    // tutorial again.
                    if (Game.LocalMultiplayer)
                    {
                        for (int c = 0; c < Game.Players.Count; c++)
                            Game.Players[c].SaveData.Progress.Tutorial_SurfJump = true;
                    }
                    else
                        Game.Player.SaveData.Progress.Tutorial_SurfJump = true;
                }
            }

            // Starts the surf track, which the constructor's CustomMusic setting leaves to this
            // level.
            Audio.PlayMusic(Assets.Music_Surf);

            #region Preload Object Graphic Assets
            // Preloads the four surfing object graphics that the spawners use. OnRemoved releases
            // the same four paths.
            Graphics.GetAnimatedSpriteData("object/surfing/box.xml");
            Graphics.GetAnimatedSpriteData("object/surfing/boxDebris.xml");
            Graphics.GetAnimatedSpriteData("object/surfing/barrelSide.xml");
            Graphics.GetAnimatedSpriteData("object/surfing/ramp.xml");
            #endregion
        }

        /// <summary>
        /// Undoes what the entry methods set up: camera zoom, the bottom black bar, the results
        /// timer and panel, the title popup, the HUD progress bar and the preloaded graphics.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();

            if (Game.Camera != null)
                Game.Camera.Zoom = 1f;

            if (BlackBarBottom != null)
                Game.Layer_GUI.RemoveChild(BlackBarBottom);
            DecalsSpriteLeft = null;
            DecalsSpriteRight = null;

            // Stopping and unsubscribing keeps a pending tick from starting a level transition
            // after this level has gone.
            if (ResultsShowTimer != null)
            {
                ResultsShowTimer.Stop();
                ResultsShowTimer.Elapsed -= ResultsShowTimerHandler;
            }
            ResultsShowTimer = null;

            if (RoundResults != null)
                Game.Layer_GUI.RemoveChild(RoundResults);
            RoundResults = null;

            // The handler is detached before removal so OnTitlePopupRemoved does not show the
            // progress bar after the level has been left.
            if (MiniGameTitlePopup != null && MiniGameTitlePopup.Parent != null)
            {
                MiniGameTitlePopup.Removed -= OnTitlePopupRemoved;
                MiniGameTitlePopup.Parent.RemoveChild(MiniGameTitlePopup);
            }
            MiniGameTitlePopup = null;

            if (Game.HUD != null)
                Game.HUD.ShowSurfingProgress(false);

            #region Remove Object Graphic Assets
            Graphics.RemoveAnimatedSpriteData("object/surfing/box.xml");
            Graphics.RemoveAnimatedSpriteData("object/surfing/boxDebris.xml");
            Graphics.RemoveAnimatedSpriteData("object/surfing/barrelSide.xml");
            Graphics.RemoveAnimatedSpriteData("object/surfing/ramp.xml");
            #endregion
        }

        /// <summary>
        /// Runs when the title popup leaves the display tree, and only then is the surfing progress
        /// bar shown.
        /// </summary>
        void OnTitlePopupRemoved(object sender, EventArgs e)
        {
            MiniGameTitlePopup = null;
            Game.HUD?.ShowSurfingProgress();
        }

        /// <summary>
        /// Positions each surfing player, zooms the camera out, adds the letterbox bars and scales
        /// the sky for the loop in Update.
        /// </summary>
        public override void OnPlayersSpawned()
        {
            base.OnPlayersSpawned();

            // The round's collected coins are counted from here
            CoinsStart = Game.Player.Money;

            // sign runs 0, 1, -1, 2, 3, ... to stagger players. Player 0 stands at X 1200 with no
            // Y shift, player 1 at 1140 and +80, player 2 at 1260 and -80, player 3 at 1080 and
            // +160.
            int sign = 0;
            for (int c = 0; c < Game.Players.Count; c++)
            {
                if (!(Game.Players[c]?.Character is Rupert))
                    continue;

                (Game.Players[c].Character as Rupert).X = 1200 - 60 * sign;
                (Game.Players[c].Character as Rupert).Y += 80 * sign;
                (Game.Players[c].Character as Rupert).Surf(true);

                if (sign == 1)
                    sign = -1;
                else if (sign == -1)
                    sign = 2;
                else
                    sign++;
            }

            // At 0.8 zoom the bottom bar is (height - height*0.8)/2 tall; on a 1080-high screen
            // that is 108 px, placed at Y 972.
            Game.Camera.Zoom = 0.8f;

            // The sky is enlarged by 1.25, and SkyWidth stores the scaled width that the sky loop
            // in Update steps by.
            Sky.SetScale(1.25f);
            Sky2?.SetScale(1.25f);
            SkyWidth = Sky.Width * 1.25f;

            BlackBarBottom = new RectangleShape(new Vector2f(Game.Size.X, ((float)Game.Size.Y - ((float)Game.Size.Y * Game.Camera.Zoom)) / 2));
            BlackBarBottom.Position = new Vector2f(0f, Game.Size.Y - BlackBarBottom.Size.Y);
            BlackBarBottom.FillColor = Color.Black;
            Game.Layer_GUI.AddChildAt(BlackBarBottom, 0);

            // A 200-high bar just above Y 0 on the background layer. Update keeps it at the
            // camera's X so it covers the area above the level.
            BlackBarTop = new RectangleShape(new Vector2f(Game.Camera.Width, 200));
            BlackBarTop.Position = new Vector2f(0f, -BlackBarTop.Size.Y);
            BlackBarTop.FillColor = Color.Black;
            Layer_Background.AddChild(BlackBarTop);

            // Refreshes the crosshair through the HUD with the configured style and both flags
            // false.
            if (Game.HUD != null)
                Game.HUD.ToggleCrosshair(Game.Config.Crosshair, false, false);
        }

        /// <summary>
        /// Per frame: pick the leader, scroll the camera, let the server cull old objects, run the
        /// base update, let the server spawn ahead, move the looping layers and decal strips, then
        /// check for the finish.
        /// </summary>
        public override void Update(float dt)
        {
            LeadingPlayer = GetLeadingPlayer();

            // When not in online multiplayer, the camera stops following its targets and is moved
            // directly by MoveSpeed.
            if (!Game.Multiplayer)
            {
                if (Game.Camera.Target != null || Game.Camera.Targets.Count != 0)
                    Game.Camera.Stop();

                if (!LeadingPlayer.IsDead())
                {
                    // Set movement speed
                    if (AllPlayersFarRight(Game.Multiplayer == true ? LeadingPlayer.X : -Game.Camera.X))
                        MoveSpeedTarget = 1250f * LeadingPlayer.SurfCurrentBoost;
                    else
                        MoveSpeedTarget = MoveSpeedDefault * LeadingPlayer.SurfCurrentBoost;

                    // If moving this frame would put any alive player more than 80 units behind
                    // the view's left edge, the target falls back to the default speed.
                    if (Game.Multiplayer)
                    {
                        for (int c = 0; c < Game.Players.Count; c++)
                        {
                            if (Game.Players[c] == null || Game.Players[c].Character == null || Game.Players[c].Character.IsDead())
                                continue;

                            if (-(Game.Camera.X - (MoveSpeedTarget * dt)) > Game.Players[c].Character.X + 80)
                            {
                                MoveSpeedTarget = MoveSpeedDefault;
                                break;
                            }
                        }
                    }

                    // The speed eases at 800 per second, so going from 750 to 1250 takes about
                    // 0.625 s.
                    if (MoveSpeed != MoveSpeedTarget)
                        MoveSpeed = Utils.StepTo(MoveSpeed, MoveSpeedTarget, 800f * dt);

                    Game.Camera.MoveX(MoveSpeed * dt);
                }
            }

            // Only the server culls, so clients learn of removals through the messages sent below.
            if (Game.IsServer)
            {
                // The cull line defaults to 200 units left of the view. Online, it is 1300 behind
                // the rearmost alive player; a rearmost X of 5000 culls everything left of 3700.
                float destoryX = -Game.Camera.X - 200;

                if (Game.Multiplayer)
                {
                    float x = -1;

                    for (int c = 0; c < Game.Players.Count; c++)
                    {
                        if (Game.Players[c] == null || Game.Players[c].Character == null || Game.Players[c].Character.IsDead())
                            continue;

                        // -1 is a sentinel for "no alive player found yet", and it leaves the
                        // default cull line in place.
                        if (x == -1 || Game.Players[c].Character.X < x)
                           x = Game.Players[c].Character.X;
                    }

                    if (x != -1)
                         destoryX = x - 1300;
                }

                // Destroy objects behind the player
                for (int c = 0; c < Layer_Objects.NumChildren; c++)
                {
                    // Rupert characters are never culled, however far behind they are.
                    if (Game.Layer_Objects.GetChildAt(c).X < destoryX && !(Game.Layer_Objects.GetChildAt(c) is Rupert) == true)
                    {
                        // remove object remotely if this is an object that is was spawned remotely
                        if (Game.IsServer && Game.Layer_Objects.GetChildAt(c) is Entity && (Game.Layer_Objects.GetChildAt(c) as Entity).NetworkID != -1)
                        {
                            List<Client> clients = Game.Conn.GetClients();
                            if (clients.Count > 0)
                            {
                                NetBuffer data = new NetBuffer();
                                data.Write((byte)OutgoingMessageType.Object_RemoveRemote);
                                data.Write((short)(Game.Layer_Objects.GetChildAt(c) as Entity).NetworkID);
                                Game.Conn.SendMessageTo(data, clients);
                            }
                        }

                        // Decrementing the index after the removal keeps the child that shifted
                        // into this slot from being skipped.
                        Game.Layer_Objects.RemoveChildAt(c);
                        c--;
                    }
                }
            }

            // Let TALBETRA_Base.Update handle our updating
            base.Update(dt);

            // Handle objects and other surf level specific stuff
            if (Game.IsServer && !Ended)
            {
                // Spawning is measured from the view's left edge. Online, when the leader is not
                // the host's own character, the leader's X is used, so objects keep appearing
                // ahead of the front-runner.
                CamX = -Game.Camera.X;
                if (Game.Multiplayer && LeadingPlayer != null && LeadingPlayer != Game.Player.Character)
                    CamX = LeadingPlayer.X;

                // spawn ramp or boxes
                if (CamX >= SpawnNextObjectAtCamX)
                {
                    // Decides whether the coming object sits in the leader's lane. During a ramp
                    // streak the roll favours staying near the player.
                    bool rampNearPlayer = (RampsInARowCount == 0 ? Utils.RandomInt(0, 2) == 0 : Utils.RandomInt(0, 9) != 0);

                    // Chooses between a ramp and the crate/snowman branch. Once a ramp streak has
                    // started, the roll strongly favours another ramp.
                    if (RampsInARowCount == 0 ? Utils.RandomInt(0, 2) == 0 : Utils.RandomInt(0, 5) != 0)
                    {
                        Ramp ramp = Spawning.Spawn(ObjectSpawnType.Object_Ramp, Game);
                        // A zero roll makes this a large ramp, which is placed with a larger
                        // bottom margin below.
                        ramp.Setup(Utils.RandomInt(0, 3) == 0);

                        if (ramp.LargeRamp)
                        {
                            // New objects appear 500 units past the right edge of the view; with
                            // CamX 10000 and a 1920-wide camera that is X 12420. Lane placements
                            // are clamped so they never sit above Boundaries.Top.
                            ramp.Position = new Vector2f(CamX + Game.Camera.Width + 500, rampNearPlayer ? LeadingPlayer.Y + ramp.CenterYOffset : Boundaries.Top + Utils.RandomInt(0, Boundaries.Height - 250));
                            if (rampNearPlayer && ramp.Y < Boundaries.Top)
                                ramp.Y = Boundaries.Top;
                        }
                        else
                        {
                            ramp.Position = new Vector2f(CamX + Game.Camera.Width + 500, rampNearPlayer ? LeadingPlayer.Y + ramp.CenterYOffset + Utils.RandomInt(-20, 20) : Boundaries.Top + Utils.RandomInt(0, Boundaries.Height - 100));
                            if (rampNearPlayer && ramp.Y < Boundaries.Top)
                                ramp.Y = Boundaries.Top;
                        }

                        Game.Layer_Objects.AddChild(ramp);

                        // The ramp is added locally first, then announced to clients with its
                        // spawn type.
                        Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_Ramp, ramp);

                        // After the fifth consecutive ramp the streak resets and the gap is drawn
                        // from the wider 420-2000 range. Inside a streak the gap comes from
                        // 1200-1800.
                        RampsInARowCount++;
                        if (RampsInARowCount > 4)
                        {
                            RampsInARowCount = 0;
                            SpawnNextObjectAtCamX = CamX + Utils.RandomInt(420, 2000);
                        }
                        else
                            SpawnNextObjectAtCamX = CamX + Utils.RandomInt(1200, 1800);
                    }
                    else
                    {
                        // A crate or snowman breaks any ramp streak.
                        RampsInARowCount = 0;


                        // The lane is 21 units above the leader plus a small jitter, or a random
                        // height within bounds, clamped so it never sits above Boundaries.Top.
                        float spawnY = (rampNearPlayer ? LeadingPlayer.Y - 21 + Utils.RandomInt(-20, 20) : Boundaries.Top + Utils.RandomInt(0, Boundaries.Height - 100));
                        if (rampNearPlayer && spawnY < Boundaries.Top)
                            spawnY = Boundaries.Top;

                        if (SpawnSnowman == true && Utils.RandomInt(0, 17) == 0)
                        {
                            Snowman crate = Spawning.Spawn(ObjectSpawnType.Snowman, Game);
                            crate.Position = new Vector2f(CamX + Game.Camera.Width + 500, spawnY);

                            Game.Layer_Objects.AddChild(crate);

                            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Snowman, crate);
                        }
                        else
                        {
                            // spawn crates
                            SpawnRowOfCrates(Utils.RandomInt(1, 6), new Vector2f(CamX + Game.Camera.Width + 500, spawnY));

                            // A second crate row sometimes appears, moved toward the nearer edge
                            // and clamped. With Top 100 and Height 600, a first row at 130 gives a
                            // second row clamped to 100. That is only 30 apart, so the second row
                            // is skipped.
                            if (Utils.RandomInt(0, 4) == 0)
                            {
                                float diff = spawnY < Game.Level.Boundaries.Top + Game.Level.Boundaries.Height / 2 ? -1 : 1;
                                float addY = spawnY + (Utils.RandomInt(55, Game.Level.Boundaries.Height / 2) * diff);

                                if (addY < Boundaries.Top) addY = Boundaries.Top;
                                else if (addY > Boundaries.Top + (Boundaries.Height - 100)) addY = Boundaries.Top + (Boundaries.Height - 100);

                                if (Math.Abs(addY - spawnY) > 55)
                                    SpawnRowOfCrates(Utils.RandomInt(1, 6), new Vector2f(CamX + Game.Camera.Width + 500, addY));
                            }
                        }
                        // The next object spawn point is drawn from the 420-2000 range.
                        SpawnNextObjectAtCamX = CamX + Utils.RandomInt(420, 2000);
                    }

                    #region Spawn zombies
                    if (SpawnZombiesNext)
                    {
                        SpawnZombiesNext = Utils.RandomInt(0, 3) != 0;

                        // A group of zombies starts 240 units past the right edge, and each
                        // following zombie stands 30 to 80 units further right.
                        int num = Utils.RandomInt(2, 18);
                        float spawnX = CamX + Game.Camera.Width + 240;
                        for (int c = 0; c < num; c++)
                        {
                            // Each zombie spawns off-field at (-500, -500) and is then placed by
                            // the retry loop.
                            Character zombie = Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, new Vector2f(-500, -500), true) as Character;
                            bool reset = false;
                            int resetCount = 0;
                            // Placement is re-rolled up to three times while the zombie overlaps a
                            // collision entity that is neither a pickup nor a character. The
                            // fourth position is kept even if it still overlaps.
                            do
                            {
                                reset = false;
                                zombie.Position = new Vector2f(spawnX, Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10));

                                for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                                {
                                    if (!(Game.Level.CollisionList[i] is CollisionEntity && !(Game.Level.CollisionList[i] is Pickup)) || Game.Level.CollisionList[i] is Character)
                                        continue;

                                    if ((Game.Level.CollisionList[i] as CollisionEntity).IsCollidingWithBody(zombie, false, default(Vector2f)))
                                    {
                                        if (resetCount <= 2)
                                        {
                                            reset = true;
                                            resetCount++;
                                        }
                                        break;
                                    }
                                }
                            } while (reset);

                            spawnX += Utils.RandomInt(30, 80);

                            // Level bounds and collision are switched on only after placement, so
                            // the off-field spawn point is not pushed back into the level.
                            zombie.IgnoreLevelBoundaries = false;
                            zombie.IgnoreLevelCollision = false;
                            // Facing and model frame are randomized. On a nonzero roll the
                            // zombie's target is cleared and searching disabled, leaving it idle
                            // until something else changes its AI.
                            if (Utils.RandomInt(0, 1) == 0)
                                zombie.ScaleX = -1;
                            zombie.Model.SetFrame(Utils.RandomInt(1, 2));
                            if (Utils.RandomInt(0, 3) != 0)
                            {
                                zombie.AI.SetTarget(null);
                                zombie.AI.SearchForTarget = false;
                            }
                        }
                    }
                    else
                        SpawnZombiesNext = true;
                    #endregion
                }

                // spawn coins
                if (CamX >= SpawnNextCoinSetAtX)
                {
                    // Coins go either in the leader's lane, clamped 20 from the top and 40 from
                    // the bottom, or at a random height within the same margins.
                    bool basePlayerY = Utils.RandomInt(0, 2) == 0;
                    float baseY = (basePlayerY == true ? LeadingPlayer.Y : Boundaries.Top + Utils.RandomInt(20, Boundaries.Height - 40));

                    if (basePlayerY == true)
                    {
                        if (baseY < Boundaries.Top + 20)
                            baseY = Boundaries.Top + 20;
                        else if (baseY > Boundaries.Top + (Boundaries.Height - 40))
                            baseY = Boundaries.Top + (Boundaries.Height - 40);
                    }

                    // A set has 5 to 15 columns, sometimes doubled into two rows, and the next set
                    // is scheduled 3000 to 7000 units ahead.
                    SpawnRowOfCoins(Utils.RandomInt(5, 15), new Vector2f(CamX + Game.Camera.Width + 500, baseY), (Utils.RandomInt(0, 6) == 0 ? 2 : 1));
                    SpawnNextCoinSetAtX = CamX + Utils.RandomInt(3000, 7000);
                }
            }

            #region BackgroundLoop
            //
            // Background scrolling (Borrowed from some old code
            //

            // First, move existing, on-screen background elements, then check to see if they've completely left the frame to the left
            BackgroundLeft.X = BackgroundCurrentOffset + (-Game.Camera.X * 0.5f);
            // The right copy always sits one loop width after the left one. The left one moves at
            // half the camera's speed, plus the accumulated offset.
            BackgroundRight.X = BackgroundLeft.X + BackgroundWidth();
            // With a 2000 loop width, the left copy's right edge passes the view's left edge L
            // once 0.5L + 2000 < L, that is when L > 4000. After the swap the offset becomes 2000,
            // so the recycled copy is placed directly after the other.
            if (BackgroundLeft.X + BackgroundWidth() < -Game.Camera.X)
            {
                // Set the object that's on the right side to the left-most position offscreen where it won't be visible by the camera while it is being moved (this is the +backgroundWidth()*3 portion)
                BackgroundLeft.X = BackgroundRight.X + BackgroundWidth();
                // Make the left object the object contained on the right
                DisplayObject temp = BackgroundRight;
                BackgroundRight = BackgroundLeft;
                // Make the right object the earlier object we set to be the left object
                BackgroundLeft = temp;
                // Manage tracking current X so our calculations remain correct
                BackgroundCurrentOffset += BackgroundWidth();
            }
            //
            // Treat Floor like the other background bits
            //
            if (FloorLeft.X + FloorLeft.Width * (Ultrawide() ? 3 : 1) < -Game.Camera.X)
            {
                // The floor is not moved per frame, so it scrolls with the world. It only jumps,
                // when swapped, to just past the right copy.
                FloorLeft.X = FloorRight.X + FloorRight.Width * (Ultrawide() ? 3 : 1);
                DisplayObject temp = FloorRight;
                FloorRight = FloorLeft;
                FloorLeft = temp;
            }

            // And for Foreground (if it exists)
            if (Foreground != null)
            {
                // Same leapfrog as the background, but at the foreground parallax rate, with the
                // offset growing by the width of the copy that was moved.
                ForegroundLeft.X = ForegroundCurrentOffset + (-Game.Camera.X * ParallaxVal_Foreground);
                ForegroundRight.X = ForegroundLeft.X + ForegroundLeft.Width * (Ultrawide() ? 3 : 1);
                if (ForegroundLeft.X + ForegroundLeft.Width * (Ultrawide() ? 3 : 1) < -Game.Camera.X)
                {
                    ForegroundLeft.X = ForegroundRight.X + ForegroundRight.Width * (Ultrawide() ? 3 : 1);
                    DisplayObject temp = ForegroundRight;
                    ForegroundRight = ForegroundLeft;
                    ForegroundLeft = temp;
                    ForegroundCurrentOffset += temp.Width * (Ultrawide() ? 3 : 1);
                }
            }
            #endregion
            //
            // Decals rotation scrolling
            // Clear the texture, set current back sprite to be infront 
            if (DecalsSpriteLeft.Position.X + 4000 < -Game.Camera.X)
            {
                // When the left strip lies fully more than 4000 behind the view, its texture is
                // cleared and the sprite jumps to 4000 past the right strip. With strips at 0 and
                // 4000 and the view past 4000, the left one moves to 8000, losing its old decals.
                DecalsLeft.Clear(new Color(0, 0, 0, 0));
                DecalsSpriteLeft.Position = new Vector2f(DecalsSpriteRight.Position.X + 4000, DecalsSpriteLeft.Position.Y);
                Sprite temp = DecalsSpriteRight;
                DecalsSpriteRight = DecalsSpriteLeft;
                DecalsSpriteLeft = temp;
                // The texture roles are flipped together with the sprites, so DecalsLeft keeps
                // following DecalsSpriteLeft.
                FlipRenderTextures = !FlipRenderTextures;
            }

            // Background loop for sky.
            if (Sky2 != null)
            {
                // Scroll with parralax
                SkyLeft.X = SkyCurrentOffset + (-Game.Camera.X * ParallaxVal_Sky);
                // The sky loop width is SkyWidth, doubled on ultrawide screens, and the sky moves
                // at the sky parallax rate.
                SkyRight.X = SkyLeft.X + (Ultrawide() ? SkyWidth * 2f : SkyWidth);
                if (SkyLeft.X + (Ultrawide() ? SkyWidth * 2f : SkyWidth) < -Game.Camera.X)
                {
                    // Set the object that's on the right side to the left-most position offscreen where it won't be visible by the camera while it is being moved (this is the +backgroundWidth()*3 portion)
                    SkyLeft.X = SkyRight.X + (Ultrawide() ? SkyWidth * 2f : SkyWidth);
                    // Make the left object the object contained on the right
                    DisplayObject temp = SkyRight;
                    SkyRight = SkyLeft;
                    // Make the right object the earlier object we set to be the left object
                    SkyLeft = temp;
                    // Manage tracking current X so our calculations remain correct
                    SkyCurrentOffset += (Ultrawide() ? SkyWidth * 2f : SkyWidth);
                }
            }

            // Keeps the top bar aligned with the camera's left edge.
            if (BlackBarTop != null)
                BlackBarTop.Position = new Vector2f(-Game.Camera.X, -BlackBarTop.Size.Y);

            // After the finish, spawning and the end check are skipped, and so are the HUD
            // progress updates.
            if (Ended == true)
                return;

            // End level if end reached
            if (LeadingPlayer != null && LeadingPlayer.X >= CourseLength)
            {
                // Set first, so this block runs once even on hosts and clients, where the results
                // code differs.
                Ended = true;

                if (Game.HUD != null)
                    Game.HUD.ShowSurfingProgress(false);

                if (Game.IsServer)
                {
                    // Collected coins come from the local player's money since spawn. Money 1230
                    // with a start of 1000 gives 230; 12 hits give 12 coins; 3.1 air time gives
                    // 13.
                    int collectedCoins = Game.Player.Money - CoinsStart;
                    int zombieCoins = (int)Math.Ceiling(TotalZombieHits * 1f * ZombieHitMulti);
                    int airTimeCoins = (int)Math.Ceiling(TotalAirTime * AirTimeMulti);
                    RoundResults = new RoundResultsSurfing(Game, collectedCoins, zombieCoins, airTimeCoins, 8);
                    Game.Layer_GUI.AddChild(RoundResults);

                    if (Game.IsServer && Game.Multiplayer)
                    {
                        List<Client> clients = Game.Conn.GetClients();
                        if (clients.Count > 0)
                        {
                            NetBuffer data = new NetBuffer();
                            // The message has a type byte, a count byte of 3, then three 16-bit
                            // values in the order collected, zombie, air time, and the receiving
                            // side has to read them in that order.
                            data.Write((byte)OutgoingMessageType.MiniGame_SurfAndDestroy_RoundResults);
                            data.Write((byte)3);
                            data.Write((short)collectedCoins);
                            data.Write((short)zombieCoins);
                            data.Write((short)airTimeCoins);
                            Game.Conn.SendMessageTo(data, clients);
                        }
                    }

                    for (int c = 0; c < Game.Players.Count; c++)
                    {
                        if (Game.Players[c] == null)
                            continue;

                        // Each player is credited only the zombie and air-time bonuses, since
                        // collected coins are already in their money.
                        Game.Players[c].MoneyInc(zombieCoins + airTimeCoins);
                        Game.HUD.UpdatePlayersMoney(c);
                    }
                }

                // Rounds are counted toward the PithHelmet unlock only while the hat is still
                // locked. The tenth round unlocks it and, with Steamworks, sets and stores the
                // achievement.
                for (int c = 0; c < Game.Players.Count; c++)
                {
                    if (Game.Players[c] != null && Game.Players[c].SaveData != null && Game.Players[c].Character != null && Game.Players[c].Character.IsPlayer())
                    {
                        if (!Game.Players[c].SaveData.HatUnlocks[(byte)HatUnlocks.PithHelmet])
                        {
                            Game.Players[c].SaveData.Stats.MiniGamesPlayed++;
                            if (Game.Players[c].SaveData.Stats.MiniGamesPlayed >= 10)
                            {
                                Game.Players[c].SaveData.HatUnlocks[(byte)HatUnlocks.PithHelmet] = true;
                                if (Game.SteamworksEnabled == true)
                                {
                                    Steamworks.SteamUserStats.SetAchievement("UNLOCK_PITHHELMET");
                                    Steamworks.SteamUserStats.StoreStats();
                                }
                            }
                        }
                    }
                }

                // The Steam stat is incremented only when reading it succeeds.
                if (Game.SteamworksEnabled == true)
                {
                    if (Steamworks.SteamUserStats.GetStat("minigame_surfing", out int stat))
                    {
                        stat++;
                        Steamworks.SteamUserStats.SetStat("minigame_surfing", stat);
                    }
                }

                // After 8000 ms the handler moves to the overmap.
                ResultsShowTimer = new Timer(1000 * 8);
                ResultsShowTimer.Elapsed += ResultsShowTimerHandler;
                ResultsShowTimer.Start();
            }
            else if (Game.HUD != null && LeadingPlayer != null)
                Game.HUD.UpdateSurfingProgress(LeadingPlayer.X / CourseLength);
        }

        /// <summary>
        /// A System.Timers.Timer repeats by default, so the handler detaches itself and clears the
        /// field before starting the transition, which keeps it from transitioning twice.
        /// </summary>
        public void ResultsShowTimerHandler(object sender, ElapsedEventArgs e)
        {
            if (ResultsShowTimer != null)
                ResultsShowTimer.Elapsed -= ResultsShowTimerHandler;
            ResultsShowTimer = null;

            TransitionToLevel(Game.LEVEL.OVERMAP);
        }

        /// <summary>
        /// The results panel stays on screen until the fade finishes, then it is removed before the
        /// base transition continues.
        /// </summary>
        protected override void OnLevelTransitionFadeEnd(object sender, EventArgs e)
        {
            Game.Layer_GUI.RemoveChild(RoundResults);
            RoundResults = null;

            base.OnLevelTransitionFadeEnd(sender, e);
        }

        /// <summary>
        /// Crates are spaced 78 units apart. The first and last always appear, and inner ones may
        /// be skipped at random; 4 crates from X 1000 use 1000, 1078, 1156 and 1234.
        /// </summary>
        public void SpawnRowOfCrates(int amount, Vector2f startPos)
        {

            for (int c = 0; c < amount; c++)
            {
                // random chance of no crate spawning for non edge crates
                if (!(c == 0 || c == amount - 1) && Utils.RandomInt(0, 3) == 0)
                    continue;

                SimpleCrate crate = Spawning.Spawn(ObjectSpawnType.Object_SimpleCrate, Game);
                crate.Position = startPos + new Vector2f(78 * c, 0);

                Game.Layer_Objects.AddChild(crate);

                Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_SimpleCrate, crate);
            }
        }

        /// <summary>
        /// All coins in a set share one starting animation frame, so they spin in sync. Columns are
        /// 60 apart and extra rows are 40 below.
        /// </summary>
        public void SpawnRowOfCoins(int amount, Vector2f startPos, int rows = 1)
        {
            int frame = Utils.RandomInt(1, 48);

            int nextOffsetY = 0,
                offsetMulti = 0,
                offsetMultiCooldown = 0;

            // A straight set keeps every column at the same height; other sets drift up or down.
            bool straight = Utils.RandomInt(0, 4) == 0;

            for (int c = 0; c < amount; c++)
            {
                for (int c2 = 0; c2 < rows; c2++)
                {
                    Coin coin = Spawning.Spawn(ObjectSpawnType.Pickup_Coin, Game);
                    coin.Model.GotoAndPlay(frame);
                    coin.Position = startPos + new Vector2f(60 * c, nextOffsetY + (40 * c2));
                    Game.Layer_Objects.AddChild(coin);

                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_Coin, coin);
                }

                // A drift of -1, 0 or +1 moves later columns by 20 each. It can change only after
                // a two-column cooldown, and only for inner columns. A drift of +1 chosen at
                // column 2 puts column 3 at 0, column 4 at +20 and column 5 at +40.
                if (!straight)
                {
                    if (offsetMulti != 0)
                        nextOffsetY += offsetMulti * 20;

                    if (offsetMultiCooldown >= 2 && c > 1 && c < amount - 1 && Utils.RandomInt(0, 3) == 0)
                    {
                        offsetMulti = Utils.RandomInt(-1, 1);
                        offsetMultiCooldown = 0;
                    }
                    else
                        offsetMultiCooldown++;

                    // A drift that would rise above the level's top snaps back to the starting
                    // height. Downward drift is not limited here.
                    if (startPos.Y + nextOffsetY < Game.Level.Boundaries.Top)
                        nextOffsetY = 0;
                }
            }
        }

        /// <summary>
        /// Checks whether players stand at or past baseX plus half the camera width. In
        /// single-player mode with multiplayer false, only the local character is checked.
        /// Otherwise every alive player must pass, and with no alive players the result is true.
        /// </summary>
        public bool AllPlayersFarRight(float baseX, bool multiplayer = true)
        {
            float customCamX = baseX + Game.Camera.Width * 0.5f;

            if (!multiplayer && !Game.LocalMultiplayer)
                return Game.Player.Character.X >= customCamX;

            for (int c = 0; c < Game.Players.Count; c++)
            {
                if (Game.Players[c] == null || Game.Players[c].Character == null || Game.Players[c].Character.IsDead())
                    continue;

                if (Game.Players[c].Character.X < customCamX)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// With multiplayer false outside local multiplayer, the local character is returned
        /// directly, cast to Rupert.
        /// </summary>
        public Rupert GetLeadingPlayer(bool multiplayer = true)
        {
            if (!multiplayer && !Game.LocalMultiplayer)
                return Game.Player.Character as Rupert;

            Rupert leading = null;

            for (int c = 0; c < Game.Players.Count; c++)
            {
                if (!(Game.Players[c]?.Character is Rupert))
                    continue;

                // A character replaces the current leader only if it is further right and alive,
                // but the first Rupert is always taken even when dead. The result is null only if
                // no player has a Rupert (an online guest is still a MapRupert while it loads in).
                if (leading == null || Game.Players[c].Character.X > leading.X && !Game.Players[c].Character.IsDead())
                    leading = Game.Players[c].Character as Rupert;
            }

            return leading;
        }

        // We need to adjust the decal rendering process a little for scrolling backgrounds.
        public override void SetupDecalLayer(bool clear = true, bool addToLayer = true)
        {
            // Two render textures are requested before the base setup runs. The sprites are then
            // placed as adjacent strips, the left one at the level's left boundary and the right
            // one at X 4000, with texture roles reset.
            DecalsUseTwoRenderTextures = true;
            Game.RenderTexturesClearNextFrame = true;

            base.SetupDecalLayer(clear, true);

            Game.RenderTexture1Sprite.Position = new Vector2f(Boundaries.Left, Boundaries.Top);
            Game.RenderTexture2Sprite.Position = new Vector2f(4000f, Boundaries.Top);
            FlipRenderTextures = false;
            DecalsSpriteLeft = Game.RenderTexture1Sprite;
            DecalsSpriteRight = Game.RenderTexture2Sprite;
        }


        /// <summary>
        /// The decal is drawn into both strips at their texture-local positions, and its position
        /// is restored at the end. With a texture scale of 0.5, the left strip at 4000 and a decal
        /// at 7900, it lands at 1950 on the left texture and at -50 on the right, so the part
        /// crossing the seam shows on both.
        /// </summary>
        public override void AddDecal(DisplayObject obj)
        {
            Vector2f temp = obj.Position;
            obj.Scale *= Game.RenderTextureScale;
            obj.Position = (obj.Position - DecalsSpriteLeft.Position) * Game.RenderTextureScale;
            DecalsLeft.Draw(obj);
            DecalsLeft.Display();
            obj.X -= 4000f * Game.RenderTextureScale;
            DecalsRight.Draw(obj);
            DecalsRight.Display();
            obj.Position = temp;
        }
    }
}
