/*
 * Implements a 2x2 placeable shop building that opens a shop menu when a player character who can
 * move interacts with it. When added, it spawns a companion bot one grid row below itself, keeps
 * the bot in that position on grid moves and copies its own damage frame onto the bot. A bartender
 * sprite is a child of the model: on a fresh placement it plays an intro in reverse before
 * switching to a looping idle. A randomly timed timer then replays an arm animation. Removal,
 * death and picking the shop up for a move detach the bartender to the object layer, where it is
 * removed once its animation finishes.
 */
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Objects.Base
{
    class BaseShop : BaseObject
    {
        private Display.AnimatedSprite Bartender;
        private System.Timers.Timer BartenderAnimTimer;
        /// <summary>
        /// Alternates the timer: at 0 the next arm swing comes quickly, at 1 a long pause follows,
        /// so the arm swings twice in quick succession and then rests.
        /// </summary>
        private int BartenderCleanCount = 0;

        public BaseShop(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/building/shop.xml"))
        {
            SpawnType = ObjectSpawnType.Base_Shop;
            Model.GotoAndStop(1);
            // The 2x2 grid size also sets the area used for debris in SpawnDebris.
            GridSize = new Vector2i(2, 2);
            HealthMax = 800000;
            Health = HealthMax;
            GridMovable = true;
        }
        #region Events
        #region Base Events
        public override void OnAdded()
        {
            base.OnAdded();
            // Create robot
            BaseShopBot BaseShopBot = new BaseShopBot(Game);
            // Places the bot one row below the shop; GridMove keeps this same offset.
            BaseShopBot.GridPos = new Vector2i(GridPos.X, GridPos.Y + 1);
            BaseShopBot.Health = Health;
            ConnectObjects(BaseShopBot);
            // The bot stays hidden while the placement animation plays.
            if (PlaceAnimation)
                BaseShopBot.Visible = false;
            Game.Layer_Objects.AddChild(BaseShopBot, true);
            // Ghost instances get no interactable, so only a real shop can open the shop menu.
            if (!Ghost)
            {
                AddInteractable();
                Interactable.ControlPromptOffset = Position + new Vector2f(15, -138);
            }
        }
        public override void OnPlaced(bool fromSave = false)
        {
            base.OnPlaced(fromSave);
            Bartender = Graphics.GetAnimatedSprite(Game, "character/bartender/bartender.xml");
            Bartender.Position = new Vector2f(15, 40);
            // On a fresh placement the intro runs from the last frame backwards, and
            // Bartender_AnimationFinished then switches to the idle loop. A shop restored from a
            // save skips the intro.
            if (!fromSave)
            {
                Bartender.GotoAndStop(2);
                Bartender.Anim.PlayInReverse = true;
                Bartender.Anim.Looping = false;
                Bartender.Anim.GotoAndPlay(Bartender.Anim.TotalFrames);
                Bartender.Anim.AnimationFinished += Bartender_AnimationFinished;
            }
            else
                SetupBartender();
            // Inserted at index 0, making it the first of the model's children.
            Model.AddChildAt(Bartender, 0);
        }

        public override void DoPlaceAnimation(Vector2f position, float rotation)
        {
            // Detaches and drops the current bartender and its timer before the base replays the
            // placement animation, so no stale handler or timer stays tied to it.
            if (Bartender != null)
                Bartender.Anim.AnimationFinished -= Bartender_AnimationFinished;
            if (Bartender?.Parent != null)
                Bartender.Parent.RemoveChild(Bartender);
            if (BartenderAnimTimer != null)
                BartenderAnimTimer.Stop();
            BartenderAnimTimer = null;
            Bartender = null;
            base.DoPlaceAnimation(position, rotation);
        }
        public override void OnRemoved()
        {
            base.OnRemoved();
            // Only real shops in a base defence level count toward the level's shop total.
            if (!Ghost && Game.Level is BaseDefenceLevel)
                ((Game.Level as BaseDefenceLevel).ShopCount)--;
        }
        public override bool ManuallyRemove(bool syncOverNetwork = true)
        {
            // The bartender is detached only when the base removal actually succeeded.
            if (!base.ManuallyRemove(syncOverNetwork))
                return false;
            RemoveBartender();
            return true;
        }
        public override void GridMove(Vector2i gridPos, bool flipped, Vector2f placeOffset, float placeRot, bool syncOverNetwork)
        {
            base.GridMove(gridPos, flipped, placeOffset, placeRot, syncOverNetwork);
            if (ConnectedObject != null)
                ConnectedObject.GridPos = new Vector2i(GridPos.X, GridPos.Y + 1);
        }
        public override void SetMoving(bool moving)
        {
            // Repeated calls with the same state return early, which avoids tearing down or
            // rebuilding the bartender twice.
            if (Moving == moving)
                return;
            base.SetMoving(moving);
            if (moving)
                RemoveBartender();
            else
            {
                // When the shop is set down, the bartender left on the object layer by
                // RemoveBartender is removed without finishing its exit animation. OnPlaced then
                // creates a fresh one, which plays the intro again.
                if (Bartender != null)
                    Bartender.Anim.AnimationFinished -= Bartender_AnimationFinished;
                if (Bartender?.Parent != null)
                    Bartender.Parent.RemoveChild(Bartender);
                OnPlaced();
            }
        }
        #endregion
        #region Override Events
        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            // The bartender is detached before the base death handling runs.
            RemoveBartender();
            base.OnDeath(sourceObject, damageType);
        }
        protected override void Activated(object sender, InteractableEventArgs e)
        {
            base.Activated(sender, e);
            // Only one shop UI can exist at a time, and only a Rupert who can move may open it.
            if (Game.HubShop == null && e.Obj is Rupert && (e.Obj as Rupert).CanMove)
            {
                Game.HubShop = new UI.HubShop(Game, (e.Obj as Rupert).PlayerNo, 6, Language.DIALOG_BARKEEP, 2);
                Game.Layer_GUI.AddChild(Game.HubShop, true);
            }
        }
        #endregion
        #endregion
        #region Bartender Anim
        private void Bartender_AnimationFinished(object sender, EventArgs e)
        {
            if (Bartender == null)
                return;
            // A reversed animation means the intro has just ended, so the bartender switches to
            // the idle loop. Otherwise this is the exit animation started by RemoveBartender, and
            // the sprite deletes itself.
            if (Bartender.Anim.PlayInReverse)
            {
                Bartender.Anim.AnimationFinished -= Bartender_AnimationFinished;
                Bartender.Anim.Looping = true;
                Bartender.Anim.PlayInReverse = false;
                SetupBartender();
            }
            else
            {
                Bartender.Anim.AnimationFinished -= Bartender_AnimationFinished;
                Bartender?.Parent?.RemoveChild(Bartender);
                Bartender = null;
            }
        }
        private void SetupBartender()
        {
            Bartender.GotoAndStop(1);
            dynamic HeadNode = Bartender.Anim.GetNode("head");
            HeadNode.GetNode("smoke").SetColor(new Color(255, 255, 255, 140));
            dynamic HandNode = HeadNode.GetNode("smoke");
            HandNode.FrameLength *= 2;
            dynamic ArmNode = Bartender.Anim.GetNode("armbackhand");
            ArmNode.Looping = false;
            ArmNode.GotoAndStop(1);
            // The first arm swing comes after a random 1 to 6 seconds.
            BartenderAnimTimer = new System.Timers.Timer(Utils.RandomInt(1000, 6000));
            BartenderAnimTimer.Elapsed += BartenderAnimTimerHandler;
            BartenderAnimTimer.Start();
        }
        private void RemoveBartender()
        {
            if (BartenderAnimTimer != null)
            {
                BartenderAnimTimer.Stop();
                BartenderAnimTimer.Elapsed -= BartenderAnimTimerHandler;
                BartenderAnimTimer = null;
            }
            if (Bartender?.Parent != null)
            {
                Bartender.Parent.RemoveChild(Bartender, true, false);
                // The bartender now lives on the object layer, so its local offset (15, 40) is
                // converted to a world position by adding the shop's position.
                Bartender.Position = Position + new Vector2f(15, 40);
                Bartender.GotoAndStop(2);
                Bartender.Anim.Looping = false;
                Bartender.Anim.AnimationFinished += Bartender_AnimationFinished;
                Game.Layer_Objects.AddChild(Bartender, true);
            }
        }
        private void BartenderAnimTimerHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so it can fire after
            // RemoveBartender has cleared the timer; this guard stops it from acting.
            if (BartenderAnimTimer == null)
                return;
            // Update Interval
            if (BartenderCleanCount == 0)
            {
                BartenderAnimTimer.Interval = Utils.RandomInt(650, 1000);
                BartenderCleanCount++;
            }
            else
            {
                BartenderAnimTimer.Interval = Utils.RandomInt(1250, 6000);
                BartenderCleanCount = 0;
            }
            BartenderAnimTimer.Start();
            // Play arm anim
            dynamic ArmNode = Bartender?.Anim?.GetNode("armbackhand");
            if (ArmNode == null)
                return;
            ArmNode.GotoAndPlay(1);
        }
        #endregion
        #region Objects

        protected override void UpdateDamageFrame()
        {
            // Maps health to frames 1 to 5: full health gives 5 - 4 = 1, half health gives 5 - 2 =
            // 3, a quarter gives 4 and zero gives 5. The bot shows the same frame.
            int Frame = (int)Math.Floor(5f - 4 * ((float) Health / (float) HealthMax));
            Model.GotoAndStop(Frame);
            ConnectedObject?.Model.GotoAndStop(Frame);
        }

        public override void SpawnDebris(uint damage, bool death = false)
        {
            base.SpawnDebris(damage, death);
            // Debris starts at a random point within 70 px per grid column and 50 px per grid row.
            // On death, 28 pieces are spawned, or 14 with LessZombieGibs. Otherwise the count is
            // damage / 5000 rounded up; for example, 12000 damage gives 3.
            Particle.Explosion(Position + new Vector2f(Utils.RandomInt(0, 70 * GridSize.X), Utils.RandomInt(0, 50 * GridSize.Y)),
                death ? Game.Config.LessZombieGibs ? 14 : 28 : (int)Math.Ceiling(damage / 5000f),
                Game.Layer_OtherAbove, Game, Graphics.GetAnimatedSpriteData("object/building/woodDebris.xml"),
                Y + 50 * GridSize.Y, new MinMax(-50, 50), new MinMax(-1500, -500), new MinMax(-600, 600), 500f,
                true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255f, Utils.RandomInt(80, 100), 255, 1f,
                true, false, Game.Layer_Other, null);
        }

        #endregion
    }
}
