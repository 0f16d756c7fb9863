/*
 * Death overlay that darkens the screen, drops three text sprites into the middle and, once the
 * player confirms, fades to black, restores player health and sends the game to a lobby level. The
 * constructor stacks a lower black layer, the three texts, an upper black layer, and then either a
 * control prompt or a waiting message. Update moves every animation toward its target. When the
 * lower layer first reaches its resting alpha the screen becomes Open, and only then does
 * OnControlUsed accept input on the server, raising both layers to opaque. Reaching full opacity
 * runs the respawn and removes the overlay.
 */
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Levels;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class DeathScreen : UserInterface
    {
        /// <summary>
        /// Lower layer, added before the texts so it darkens the game behind them.
        /// </summary>
        public SFML.Graphics.RectangleShape Grey;
        /// <summary>
        /// Upper layer, added after the texts so it covers them as it turns opaque.
        /// </summary>
        public SFML.Graphics.RectangleShape GreyAbove;
        /// <summary>
        /// Resting darkness for the lower layer; raised to 255 when the player confirms, which
        /// triggers the respawn in Update.
        /// </summary>
        private byte GreyAlphaTarget = 180;
        /// <summary>
        /// The upper layer stays transparent until confirmation, then rises with the lower one so
        /// the texts disappear into black.
        /// </summary>
        private byte GreyAboveAlphaTarget = 0;
        
        private ControlTutorial Prompt;

        private AnimatedSprite TextYou;
        private AnimatedSprite TextAre;
        private AnimatedSprite TextDead;

        private float TextYouTargetY;
        private float TextAreTargetY;
        private float TextDeadTargetY;

        /// <summary>
        /// False until Grey first reaches GreyAlphaTarget; it gates input and doubles the fade rate
        /// of both layers.
        /// </summary>
        private bool Open = false;

        /// <summary>
        /// Over-map respawn points; Update compares the character's distance to each when choosing
        /// the lobby level.
        /// </summary>
        public static Vector2f ChurchSpawnPos = new Vector2f(700, 798);
        public static Vector2f PubSpawnPos = new Vector2f(3685, 1385);

        public DeathScreen(Game game, bool showButtonPrompt = true) : base(game)
        {
            Grey = new SFML.Graphics.RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new SFML.Graphics.Color(0, 0, 0, 0);
            AddChild(Grey, true);

            TextYou = Graphics.GetAnimatedSprite(Game, "gui/menu/deathYou.xml");
            TextAre = Graphics.GetAnimatedSprite(Game, "gui/menu/deathAre.xml");
            TextDead = Graphics.GetAnimatedSprite(Game, "gui/menu/deathDead.xml");


            // The texts start above the screen at different heights, and Update moves them at
            // different rates, so they land one after another.
            TextYou.Position = new Vector2f(340, -400);
            TextAre.Position = new Vector2f(878, -600);
            TextDead.Position = new Vector2f(1510, -800);
            
            AddChild(TextYou, true);
            AddChild(TextAre, true);
            AddChild(TextDead, true);

            TextYouTargetY = Game.Size.Y / 2f;
            TextAreTargetY = Game.Size.Y / 2f;
            TextDeadTargetY = Game.Size.Y / 2f;

            GreyAbove = new SFML.Graphics.RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            GreyAbove.FillColor = new SFML.Graphics.Color(0, 0, 0, 0);
            AddChild(GreyAbove, true);

            if (showButtonPrompt)
            {
                // A copy is made so that removing 58 from it leaves the player's configured
                // control list unchanged.
                List<int> undo_set = new List<int>(Game.Config.PlayerControls[0].Control_AcceptUse);
                undo_set.Remove(58);

                Prompt = Game.ControlTutorials.AddTutorial(
                    undo_set,
                    Language.UI_DEAD_RESPAWN,
                    new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100),
                    this,
                    false,
                    true
                );
            }
            else
            {
                // Without a prompt, a centred message sits 30 pixels above the bottom edge.
                TextOutlined TextWait = new TextOutlined(Language.UI_DEAD_WAIT, Fonts.Default, 40, 3);
                TextWait.Position = new Vector2f((Game.Size.X - TextWait.GetLocalBounds().Width) / 2, Game.Size.Y - TextWait.GetLocalBounds().Height - 30);
                AddChild(TextWait, true);
            }
        }

        protected override void OnControlUsed(object key, bool value, int joystickID = -1)
        {
            // Only the server acts on the confirm control; other instances keep showing the
            // overlay.
            if (!Game.IsServer) return;

            // Acts on release (value false), only after the overlay is Open, for accept-use
            // controls that are not also chat controls; game speed is reset to 1 at the same time.
            if (Open && !value && (Config.IsControl(key, Game.Config.PlayerControls[0].Control_AcceptUse)) && !(Config.IsControl(key, Game.Config.PlayerControls[0].Control_Chat)))
            {
                GreyAlphaTarget = 255;
                GreyAboveAlphaTarget = 255;
                Game.GameSpeed = 1;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Rates 10, 8 and 6 make the first word settle fastest and the last slowest.
            if (TextYou.Y != TextYouTargetY) TextYou.Y = Utils.LinearInterpolate(TextYou.Y, TextYouTargetY, 10 * dt, true, 1f, true);
            if (TextAre.Y != TextAreTargetY) TextAre.Y = Utils.LinearInterpolate(TextAre.Y, TextAreTargetY, 8 * dt, true, 1f, true);
            if (TextDead.Y != TextDeadTargetY) TextDead.Y = Utils.LinearInterpolate(TextDead.Y, TextDeadTargetY, 6 * dt, true, 1f, true);
            // The fade rate is 5 before the screen is Open and 10 after. The else branch runs only
            // when alpha already equals the target, so the first time Grey reaches 180 the screen
            // opens.
            if (Grey.FillColor.A != GreyAlphaTarget) Grey.FillColor = new SFML.Graphics.Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, (Open ? 10 : 5) * dt, true, 1f, false));
            else if (!Open) Open = true;
            if (GreyAbove.FillColor.A != GreyAboveAlphaTarget) GreyAbove.FillColor = new SFML.Graphics.Color(0, 0, 0, (byte)Utils.LinearInterpolate(GreyAbove.FillColor.A, GreyAboveAlphaTarget, (Open ? 10 : 5) * dt, true, 1f, false));

            // Grey can reach 255 only after confirmation, because its target is 180 until then.
            if (Grey.FillColor.A == 255)
            {
                int shopLevel = 0;
                // Because && binds tighter than ||, the pub is chosen either when the character
                // exists, the bridge is repaired, the pub bed is unlocked and the pub is nearer
                // than the church, or whenever the current level is PUB_OUTSIDE.
                if (Game.Players[0].OverMapCharacter != null && Game.Players[0].Progress.RepairedBridge && Game.Players[0].Progress.UnlockedPubBed && Utils.Distance(Game.Players[0].OverMapCharacter.Position, PubSpawnPos) < Utils.Distance(Game.Players[0].OverMapCharacter.Position, ChurchSpawnPos) || Game.CurrentLevel == Game.LEVEL.PUB_OUTSIDE)
                {
                    shopLevel = 1;
                }

                // When the parliament level has spawned AI players, they are removed and the HUD
                // returns to single-player layout before the respawn.
                if (Game.CurrentLevel == Game.LEVEL.PARLIAMENT_BUILDING && (Game.Level as ParliamentBuilding).Wizard.SpawnedAIPlayers)
                {
                    (Game.Level as ParliamentBuilding).Wizard.SpawnedAIPlayers = false;
                    Game.Players[1].Character.Parent?.RemoveChild(Game.Players[1].Character);
                    Game.Players[2].Character.Parent?.RemoveChild(Game.Players[2].Character);
                    // Index 2 is removed before index 1; removing 1 first would shift the other
                    // player down into index 1.
                    Game.Players.RemoveAt(2);
                    Game.Players.RemoveAt(1);
                    Game.HUD.MovePlayerHUDReverse = true;
                    Game.HUD.BackToSinglePlayerHUD();
                }

                // Null players and players without a character are skipped; the rest get full
                // health.
                for (int p = 0; p < Game.Players.Count; p++)
                {
                    if (Game.Players[p] == null) continue;

                    if (Game.Players[p].Character != null) Game.Players[p].Character.Health = Game.Players[p].Character.HealthMax;
                }
                Game.UpdateStatBasedLeaderboards();
                
                // shopLevel 1 selects LOBBY_AREA and 0 selects LOBBY_AREA_SHOP.
                Game.Level.TransitionToLevel((Game.LEVEL)(shopLevel == 1 ? (int)Game.LEVEL.LOBBY_AREA : (int)Game.LEVEL.LOBBY_AREA_SHOP), new Vector2f(), true, false);
                // Removing the overlay stops its Update, so the respawn block runs only once.
                Parent?.RemoveChild(this);
            }
        }
    }
}
