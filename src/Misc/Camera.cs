/*
 * Scrolls the game world to follow one or more targets, either by shifting and clamping the Stage
 * layer inside Boundaries or, in two-target split-screen mode, by steering two SFML views. Update
 * chooses a target point T each frame, then either eases Stage.X/Stage.Y toward centring T or lets
 * MoveView interpolate View1 and View2 toward it. DrawSplitScreen must run after the main scene is
 * drawn; it renders View2 into an off-screen texture, blanks the half that View1 covers, and
 * overlays the result. Zoom is stored as the Stage scale, and Width, Height, X and Y convert
 * between screen pixels and world units with ZoomScale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Effects;

namespace TALBETRA.Misc
{
    class Camera
    {
        protected Game Game;
        protected Layer Stage;
        /// <summary>
        /// When non-empty, Targets drive the camera and Target is ignored; with split-screen on and
        /// exactly two entries, each gets its own view.
        /// </summary>
        public List<Transformable> Targets = new List<Transformable>();
        /// <summary>
        /// Followed only while Targets is empty; when it is null, the single-view branch of Update
        /// returns without moving anything.
        /// </summary>
        public Transformable Target;
        public FloatRect Boundaries;
        /// <summary>
        /// While true, easing runs at half speed; it is cleared the first time the camera is
        /// clamped against a boundary.
        /// </summary>
        public bool SmoothCatchUp = false;

        public bool SplitScreenEnabled = false;
        public bool SplitView = true;
        /// <summary>
        /// Point steered toward this frame; Update sets it before MoveView reads it, and Left and
        /// Right are measured around it.
        /// </summary>
        public Vector2f T;

        private View View1;
        private View View2;
        private RenderTexture View2Texture;
        private Sprite View2Sprite;
        /// <summary>
        /// Half-screen rectangle drawn over the second view to erase the half that View1 shows; its
        /// 2 px black outline marks the seam.
        /// </summary>
        private RectangleShape Eraser;

        /// <summary>
        /// Overwritten in the constructor with the configured camera speed divided by 100.
        /// </summary>
        public float SpeedMod = 8;
        private float DeltaX = 0;
        private float DeltaY = 0;

        public Camera(Game game, Layer stage)
        {
            Game = game;
            Stage = stage;

            SpeedMod = Game.Config.CameraSpeed / 100f;

            Boundaries = new FloatRect();

            View1 = new View(Game.Window.GetView());
            View2 = new View(Game.Window.GetView());

            // Full-window texture that the second view is rendered into before being drawn over
            // the window.
            View2Texture = new RenderTexture(Game.Size.X, Game.Size.Y);
            View2Sprite = new Sprite();

            Eraser = new RectangleShape(new Vector2f(Game.Size.X / 2, Game.Size.Y));
            Eraser.OutlineColor = Color.Black;
            Eraser.FillColor = Color.Transparent;
            Eraser.OutlineThickness = 2;
        }

        public virtual void Update(float dt)
        {
            if(SplitScreenEnabled && Targets.Count == 2)
            {
                // View1 aims at the first target shifted toward the second by at most a quarter of
                // the screen width.
                T = ViewPosition(Targets[0].Position, Targets[1].Position);
                MoveView(View1, dt);

                // Split is decided after View1 moves; for example, with Width 1280 the screen
                // splits once the clamped targets are more than 640 apart.
                SplitView = ShouldSplit(Targets[0].Position, Targets[1].Position);
                if(SplitView)
                {
                    T = ViewPosition(Targets[1].Position, Targets[0].Position);
                    MoveView(View2, dt);
                }
                else
                {
                    // While unsplit, View2 copies View1 so a later split starts from the shared
                    // centre.
                    View2.Center = View1.Center;
                }

                Game.Window.SetView(View1);

                // In this mode scrolling is done by the views, so the layer offset is held at
                // zero.
                Stage.X = 0;
            }
            else
            {
                if(Targets.Count > 0)
                {
                    T = new Vector2f();
                    for(int i = 0; i < Targets.Count; i++) T += Targets[i].Position;
                    T = new Vector2f(T.X / Targets.Count, T.Y / Targets.Count);

                    int AliveCount = 0;
                    Vector2f AliveTotalPos = new Vector2f();
                    for(int i = 0; i < Targets.Count; i++)
                    {
                        // A target counts unless it is dead and also lies outside the screen-wide
                        // band around the average, inset 100 px per side; every target must be a
                        // PhysicalEntity here or the cast throws.
                        if((Targets[i].Position.X > T.X - Game.Size.X / 2f + 100 &&
                            Targets[i].Position.X < T.X + Game.Size.X / 2f - 100) ||
                            !((PhysicalEntity)Targets[i]).IsDead())
                        {
                            AliveTotalPos += Targets[i].Position;
                            AliveCount++;
                        }
                    }

                    // The filtered average is used only when some but not all targets count; if
                    // none count, the plain average is kept.
                    if (AliveCount > 0 && AliveCount < Targets.Count) T = new Vector2f(AliveTotalPos.X / AliveCount, AliveTotalPos.Y / AliveCount);
                }
                else
                {
                    if (Target == null) return;
                    T = Target.Position;
                }

                // A Boundaries.Width of 0 means no right-hand limit, so horizontal following still
                // runs.
                if(Width < Boundaries.Width || Boundaries.Width == 0)
                {
                    // The gap between the screen centre and T's on-screen position in world units,
                    // scaled by speed and frame time; for example, Zoom 1, Width 1280, T.X 1000,
                    // Stage.X 0, SpeedMod 8, dt 0.016 gives (640 − 1000) × 0.128 ≈ −46.
                    DeltaX = (Width / 2 - (T.X + (Stage.X * (1 / Zoom)))) * SpeedMod * dt;

                    var PostPosX = Stage.X + (SmoothCatchUp ? DeltaX / 2 : DeltaX);

                    // Stage.X is the negated scroll, so any value above −Boundaries.Left would
                    // show space left of the level.
                    if(PostPosX > -Boundaries.Left)
                    {
                        Stage.X = -Boundaries.Left;
                        SmoothCatchUp = false;
                    }
                    else if (Boundaries.Width != 0 && PostPosX < -(Boundaries.Width - Width) * Zoom)
                    {
                        Stage.X = -(Boundaries.Width - Width) * Zoom;
                        SmoothCatchUp = false;
                    }
                    else Stage.X = PostPosX;
                }
                else if(Width > Boundaries.Width && Game.UIBounds.Left > 0) Stage.X = (Width - Boundaries.Width) / 2;

                // Vertical follow snaps to the top or bottom near the edges; in between it closes
                // a quarter of the gap per call, not scaled by dt or SpeedMod.
                if(Height < Boundaries.Height)
                {
                    if (T.Y <= Height / 2) Stage.Y = 0;
                    else if (T.Y >= Boundaries.Height - Height / 2) Stage.Y = -(Boundaries.Height - Height) * Zoom;
                    else
                    {
                        DeltaY = Height / 2 - (T.Y + (Stage.Y * (1 / Zoom)));
                        Stage.Y += DeltaY / 4;
                    }
                }
            }
        }

        /// <summary>
        /// Interpolates the view centre from its current value toward T at a rate of SpeedMod × dt,
        /// halved while SmoothCatchUp is set, then clamps it so the view stays inside Boundaries;
        /// the centre is pinned to mid-screen vertically when the level is not taller than the
        /// view.
        /// </summary>
        private void MoveView(View view, float dt)
        {
            Vector2f viewCenter = view.Center;
            bool caught = false;

            if (Width < Boundaries.Width || Boundaries.Width == 0)
            {
                float xMoved = Utils.LinearInterpolate(viewCenter.X, T.X, (SmoothCatchUp ? SpeedMod / 2 : SpeedMod) * dt);

                if (xMoved <= Boundaries.Left + Width / 2)
                {
                    viewCenter.X = Boundaries.Left + Width / 2;
                    caught = true;
                }
                else if (Boundaries.Width != 0 && xMoved >= Boundaries.Left + Boundaries.Width - Width / 2)
                {
                    viewCenter.X = Boundaries.Left + Boundaries.Width - Width / 2;
                    caught = true;
                }
                else viewCenter.X = xMoved;
            }

            if (Height < Boundaries.Height)
            {
                float yMoved = Utils.LinearInterpolate(viewCenter.Y, T.Y, (SmoothCatchUp ? SpeedMod / 2 : SpeedMod) * dt);
                if (yMoved <= Boundaries.Top + Height / 2)
                {
                    viewCenter.Y = Boundaries.Top + Height / 2;
                    caught = true;
                }
                else if (Boundaries.Height != 0 && yMoved >= Boundaries.Top + Boundaries.Height - Height / 2)
                {
                    viewCenter.Y = Boundaries.Top + Boundaries.Height - Height / 2;
                    caught = true;
                }
                else viewCenter.Y = yMoved;
            }
            else viewCenter.Y = (float)Game.Size.Y / 2;

            // Reaching any edge ends the slow catch-up.
            if (caught) SmoothCatchUp = false;

            view.Center = viewCenter;
        }

        /// <summary>
        /// Follows a single target by emptying Targets; snapTo jumps there immediately, and smooth
        /// makes the following moves run at half speed until an edge is hit.
        /// </summary>
        public void Follow(Transformable target, bool snapTo = true, bool smooth = false)
        {
            if (target != null)
            {
                Target = target;
                Targets.Clear();

                if (snapTo) SetFocus(Target.Position);

                SmoothCatchUp = smooth;
            }
        }

        /// <summary>
        /// Replaces the list, so the next Update averages these targets.
        /// </summary>
        public void Follow(params Transformable[] targets)
        {
            Targets = targets.ToList();
        }

        /// <summary>
        /// Appends without clearing first and skips null players or players with no Character, so
        /// calling it twice adds duplicates.
        /// </summary>
        public void Follow(List<Player> players)
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] == null || players[i].Character == null) continue;
                Targets.Add(players[i].Character);
            }
        }

        public void Stop()
        {
            Target = null;
            Targets.Clear();
        }

        /// <summary>
        /// Places Stage at once so that pos is centred, clamped to the level edges; a level
        /// narrower than the view is centred horizontally when UIBounds.Left is positive.
        /// </summary>
        public void SetFocus(Vector2f pos)
        {
            if (Width < Boundaries.Width)
            {
                if (pos.X <= Boundaries.Left + Width / 2)
                    Stage.X = -Boundaries.Left;
                else if (pos.X >= Boundaries.Width - Width / 2)
                    Stage.X = -Boundaries.Width + Width;
                else
                    Stage.X = -pos.X + Width / 2;
            }
            else if (Width > Boundaries.Width && Game.UIBounds.Left > 0) Stage.X = (Width - Boundaries.Width) / 2;
            else Stage.X = -Boundaries.Left;

            if (Height < Boundaries.Height)
            {
                if (pos.Y <= Height / 2) Stage.Y = 0;
                else if (pos.Y >= Boundaries.Height - Height / 2) Stage.Y = -Boundaries.Height + Height;
                else Stage.Y = -pos.Y + Height / 2;
            }
            else Stage.Y = 0;
        }

        public void MoveX(float amount)
        {
            // Stage offsets are in scaled pixels, so world amounts are multiplied by Zoom; a
            // positive amount moves the stage left, scrolling the view right.
            Stage.X -= amount * Zoom;
        }
        public void MoveY(float amount)
        {
            Stage.Y -= amount * Zoom;
        }

        public bool InView(Vector2f pos)
        {
            FloatRect view = View();
            return (pos.X >= view.Left && pos.X <= view.Left + view.Width && pos.Y >= view.Top && pos.Y <= view.Top + view.Height);
        }

        public float ZoomScale()
        {
            return Zoom == 1 ? 1 : 1 / Zoom;
        }

        /// <summary>
        /// Setting the zoom also recentres vertically; for example, Game height 720 and zoom 0.5
        /// give Stage.Y = (720 − 360) / 2 = 180.
        /// </summary>
        public float Zoom
        {
            get { return Stage.ScaleX; }
            set {
                Stage.ScaleX = value;
                Stage.ScaleY = value;

                if (Width > Boundaries.Width) Stage.X = 0;
                Stage.Y = ((float)Game.Size.Y - ((float)Game.Size.Y * value)) / 2;
            }
        }

        public Vector2f Position
        {
            get { return Stage.Position; }
            set { Stage.Position = value; }
        }

        public float X
        {
            // Converts the scaled stage offset back into world units.
            get { return Stage.X * ZoomScale(); }
            set { Stage.X = value; }
        }

        public float Y
        {
            get { return Stage.Y * ZoomScale(); }
            set { Stage.Y = value; }
        }

        public float Width
        {
            // Visible world width; for example, a window 1280 wide at Zoom 2 shows 640 world
            // units.
            get { return Game.Size.X * ZoomScale(); }
            private set { return; }
        }

        public float Height
        {
            get { return Game.Size.Y * ZoomScale(); }
            private set { return; }
        }

        public float Left
        {
            // Left and Right are measured around T, not around the drawn view.
            get { return T.X - Width / 2; }
            private set { return; }
        }

        public float Right
        {
            get { return T.X + Width / 2; }
            private set { return; }
        }

        public FloatRect View()
        {
            // X and Y already apply ZoomScale once.
            return new FloatRect(-X, -Y, Width, Height);
        }

        /// <summary>
        /// Each position is first kept at least a quarter of the width inside the boundaries, so
        /// targets pressed against an edge don't force a split.
        /// </summary>
        public bool ShouldSplit(Vector2f pos, Vector2f pos2)
        {
            var p1 = LimitToBoundCenter(pos);
            var p2 = LimitToBoundCenter(pos2);
            return Math.Abs(p1.X - p2.X) > Width / 2;
        }

        /// <summary>
        /// Starts at pos and moves toward pos2 by half the gap, capped at a quarter of the screen;
        /// for example, screen 1280, pos.X 100, pos2.X 1000 gives an offset of 450, capped to 320,
        /// so res.X is 420.
        /// </summary>
        private Vector2f ViewPosition(Vector2f pos, Vector2f pos2, bool limit = false)
        {
            Vector2f res = pos;
            float MAX_OFFSET = Game.Size.X / 4f;
            var Off = (pos2 - pos) / 2;
            if (Off.X > MAX_OFFSET) Off.X = MAX_OFFSET;
            else if (Off.X < -MAX_OFFSET) Off.X = -MAX_OFFSET;
            res += Off;

            if(limit)
            {
                if (Width < Boundaries.Width || Boundaries.Width == 0)
                {
                    if (res.X <= Boundaries.Left + Width / 2)
                        res.X = Boundaries.Left + Width / 2;
                    else if (Boundaries.Width != 0 && res.X >= Boundaries.Left + Boundaries.Width - Width / 2)
                        res.X = Boundaries.Left + Boundaries.Width - Width / 2;
                }

                res.Y = (float)Game.Size.Y / 2;
            }

            return res;
        }

        private Vector2f LimitToBoundCenter(Vector2f pos)
        {
            if (pos.X <= Boundaries.Left + Width / 4)
                pos.X = Boundaries.Left + Width / 4;
            else if (Boundaries.Width != 0 && pos.X >= Boundaries.Left + Boundaries.Width - Width / 4)
                pos.X = Boundaries.Left + Boundaries.Width - Width / 4;

            return pos;
        }

        /// <summary>
        /// Does nothing unless the last Update chose to split; the Eraser goes on the left half
        /// when the second target is to the right, so View2 fills the right side.
        /// </summary>
        public void DrawSplitScreen()
        {
            if (!SplitView || Targets.Count < 2) return;
            View2Texture.Clear();
            View2Texture.SetView(View2);
            View2Texture.Draw(Stage);

            if (Targets[1].Position.X > Targets[0].Position.X) Eraser.Position = Game.Window.MapPixelToCoords(new Vector2i(0, 0), View2);
            else Eraser.Position = Game.Window.MapPixelToCoords(new Vector2i((int)Game.Size.X / 2, 0), View2);
            // BlendMode.None writes the rectangle's pixels as they are, so its transparent fill
            // clears that half to alpha 0 instead of blending over it.
            View2Texture.Draw(Eraser, new RenderStates(BlendMode.None));

            View2Texture.Display();

            View2Sprite.Texture = View2Texture.Texture;
            Game.Window.Draw(View2Sprite);
        }
    }
}
