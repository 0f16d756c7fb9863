/*
 * Runs the in-game chat: a fading scrollback text box, an input line that slides up from below the
 * screen, and speech bubbles that float over characters. The chat control calls StartMessage,
 * which raises the input, captures the keyboard and shows a "..." typing bubble. Submitting goes
 * to SendMessage, which writes the line locally and either sends it to the other clients or, with
 * no other clients, matches it against a few typed commands, then calls EndMessage. Update eases
 * the input toward InputYDestination and moves the text box with it. ChatBubbles tracks every live
 * bubble so a new one can push older bubbles on the same entity upward.
 */
using System;
using System.Collections.Generic;
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using TALBETRA.UI.Components;
using TALBETRA.Entities;
using Lidgren.Network;
using TALBETRA.Network;
using Steamworks;

namespace TALBETRA.UI
{
    internal class Chat : UserInterface
    {
        TextBox TextBox;
        InputTextBox Input;

        /// <summary>
        /// InputUpY and InputDownY are the input's Y when open and when parked just below the
        /// screen. InputYDestination holds whichever of the two Update is easing toward. TextBoxY
        /// is the text box's Y while the input is hidden.
        /// </summary>
        float InputYDestination, InputUpY, InputDownY, TextBoxY;

        List<ChatBubble> ChatBubbles;
        /// <summary>
        /// Indexed by player number and sized to Game.Config.MaxPlayers in the constructor; a slot
        /// stays null until that player first starts typing.
        /// </summary>
        List<ChatBubble> PlayerTypingBubbles;

        public bool TypingMessage = false;
        /// <summary>
        /// Seconds since the last typing-stopped network event. It starts at 1 so the first
        /// indicator is sent at once, and Update counts it up only until it reaches the 0.5-second
        /// threshold checked in TogglePlayerTypingBubble.
        /// </summary>
        float PlayerTypingLastSentNetEvent = 1;

        public Chat(Game game)
            : base(game)
        {
            CloseOnEsc = false;
            ControllerEmulateArrowKeys = false;

            // Setup text box
            TextBox = new TextBox(this, "", Fonts.Default, 40, 2, (int)(this.Game.UIBounds.Width * 0.6f), (int)this.Game.Size.Y);
            this.Components.Add(TextBox);

            // Puts the text box's bottom 6 pixels above the screen's bottom; Update later shifts
            // it by however far the input has risen.
            TextBoxY = this.Game.Size.Y - TextBox.Height - 6;
            TextBox.Y = TextBoxY;

            TextBox.VerticalAlign = TextBox.Align.Bottom;

            TextBox.MaxLines = 9;
            TextBox.FadeLinesAfter = 20;
            TextBox.MaxLineLength = -1;
            TextBox.LimitToWidth = true;

            TextBox.OutlineOffset = new Vector2f(0, 1.5f);

            TextBox.UseBestFitFonts = true;

            AddChild(TextBox);


            // Setup input
            Input = new InputTextBox(this, "", Fonts.Default, 45, this.Game.UIBounds.Width);
            // When open, the input's bottom sits on the screen's bottom; when closed it is exactly
            // one input height lower, fully off screen.
            InputUpY = (int)this.Game.Size.Y - Input.Height;
            InputDownY = (int)this.Game.Size.Y;
            InputYDestination = InputDownY;
            Input.SetPosition(0, InputDownY);

            Input.Text.Y = 0;

            Input.Name = "Chat";
            Input.MaxLength = 120;

            Input.StyleActive.BackColour = new Color(255, 255, 255, 180);
            Input.StyleActive.BackOutlineColour = new Color(0, 0, 0, 100);

            Input.Style.BackColour = Input.StyleActive.BackColour;
            Input.Style.BackOutlineColour = Input.StyleActive.BackOutlineColour;

            Input.UpdateStyle();

            Input.Visible = false;

            // Enter sends the message, each typed character plays a key sound, and losing focus
            // ends the message but keeps its text.
            Input.SubmitPressed += SendMessage;
            Input.TextChanged += OnInput;
            Input.Deselected += OnDeselected;

            this.Components.Add(Input);
            AddChild(Input);


            // Setup speech bubbles
            ChatBubbles = new List<ChatBubble>();
            PlayerTypingBubbles = new List<ChatBubble>();

            // Fills one null slot per possible player so TogglePlayerTypingBubble can index by
            // player number without growing the list.
            for (var i = 0; i < Game.Config.MaxPlayers; i++)
                PlayerTypingBubbles.Add(null);
        }

        public override void Init()
        {
            base.Init();

            this.Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        public override void Deinit()
        {
            base.Deinit();

            this.Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
        }

        protected override void OnNewWindow(object sender, EventArgs e)
        {
            base.OnNewWindow(sender, e);

            // Re-subscribes so the mouse handler is attached to the current window; Init
            // subscribes the first time and Deinit removes it.
            this.Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        public override void SetupGraphics(bool recreated)
        {
            base.SetupGraphics(recreated);

            // Keeps the chat on the UI bounds' left edge and re-applies the full-width input and
            // 60%-width text box after a resize. The null checks allow a call before the
            // components exist.
            X = Game.UIBounds.Left;

            if (Input != null)
                Input.Width = Game.UIBounds.Width;

            if (TextBox != null)
                TextBox.Width = (int)(Game.UIBounds.Width * 0.6f);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Input != null)
            {
                if (Input.Y != InputYDestination)
                {
                    // Moves Input.Y a step toward its destination. Once a closing slide lands
                    // exactly on InputDownY, the input is hidden.
                    Input.Y = Utils.LinearInterpolate(Input.Y, InputYDestination, 0.4f, true, 1, true);

                    if (InputYDestination == InputDownY && Input.Y == InputDownY)
                        Input.Visible = false;


                    // Example: on a 720-high screen with an input 50 high, fully raised to 670,
                    // the text box moves up 50 from TextBoxY, so the history stays just above the
                    // input.
                    TextBox.Y = TextBoxY + (Input.Y - Game.Size.Y);
                }
            }

            // Stops counting once the 0.5-second throttle is met.
            if (Game.Multiplayer && PlayerTypingLastSentNetEvent < 0.5f)
                PlayerTypingLastSentNetEvent += dt;
        }

        protected override void OnKeyPressed(object sender, KeyEventArgs e)
        {
            base.OnKeyPressed(sender, e);

            if (!Game.Running) return;

            switch (e.Code)
            {
                case Keyboard.Key.Home:
                    if (!TypingMessage)
                    {
                        // Home shows the oldest history with all lines unfaded. End unfades, then
                        // re-applies the fade and jumps to the newest lines. Both only act while
                        // no message is being typed.
                        TextBox.UnFadeLines();
                        TextBox.Home();
                    }

                    break;

                case Keyboard.Key.End:
                    if (!TypingMessage)
                    {
                        TextBox.UnFadeLines();
                        TextBox.FadeLines();
                        TextBox.End();
                    }

                    break;

                case Keyboard.Key.BackSpace:
                    // The backspace sound plays only while typing and only when there is text to
                    // delete.
                    if (TypingMessage && Input.DisplayedString.Length > 0)
                        Audio.PlaySound("gui/typewriter/typerwiter_1950S_spacebar.wav", 2);

                    break;
            }
        }

        protected override void OnControlUsed(object key, bool value, int joystickID = -1)
        {
            // Controls are ignored while the game isn't running, a menu is open or either shop is
            // up; in those cases even the base handler doesn't see them.
            if (!Game.Running || Game.InMenu || Game.HubShop != null || Game.PerkShop != null) return;

            base.OnControlUsed(key, value, -1);

            // Only the keyboard (-1) and the first joystick (0) reach chat actions, and those
            // actions run only when value is false.
            if (joystickID > 0) return;

            if (value) return;


            if (Config.IsControl(key, Game.Config.PlayerControls[0].Control_Chat))
            {
                if (Game.Running && Game.PauseMenu == null && Game.HubShop == null && Game.PerkShop == null)
                {
                    // The local player's character is stopped before the input opens.
                    Game.Player.Character.StopMoving();

                    StartMessage();
                    if (!((Keyboard.Key)key == Keyboard.Key.Return))
                        Input.IgnoreNextReturn = false;
                }
            }
            else if (Config.IsControl(key, Game.Config.PlayerControls[0].Control_ChatPageUp))
            {
                TextBox.UnFadeLines();
                TextBox.ScrollUp();
            }
            else if (Config.IsControl(key, Game.Config.PlayerControls[0].Control_ChatPageDown))
            {
                TextBox.UnFadeLines();

                // StartIndex 0 means the view is already at the newest lines, so scrolling down
                // from there re-applies the fade.
                if (TextBox.StartIndex == 0)
                    TextBox.FadeLines();

                TextBox.ScrollDown();
            }
        }

        protected override void OnKeyReleased(object sender, KeyEventArgs e)
        {
            base.OnKeyReleased(sender, e);

            // The input stays Visible while it slides shut after a message ends; a key release in
            // that time clears CapturingKeyboard again, as the mouse handler below also does.
            if (Input.Visible && !TypingMessage)
                CapturingKeyboard = false;
        }

        private void OnMouseButtonReleased(object sender, EventArgs e)
        {
            if (Input.Visible && !TypingMessage)
                CapturingKeyboard = false;
        }


        public void StartMessage()
        {
            // A second call while already typing is ignored, so neither the sound nor a second
            // typing bubble repeats.
            if (TypingMessage) return;

            TypingMessage = true;
            CapturingKeyboard = true;

            TextBox.UnFadeLines(true);

            InputYDestination = InputUpY;
            Input.Visible = true;
            Input.Focus();

            Audio.PlaySound("gui/typewriter/typerwiter_1950S_carriage_return.wav", 2);

            // Shows this client's "..." bubble and, in multiplayer, may tell the other clients,
            // subject to the throttle.
            TogglePlayerTypingBubble(Game.ClientNo, true, false, true);
        }

        public void EndMessage(bool rememberMessage = false, bool wasSent = false)
        {
            // Calling this while not typing does nothing, so OnDeselected after a send has no
            // effect.
            if (!TypingMessage) return;

            TypingMessage = false;
            CapturingKeyboard = false;

            TextBox.FadeLines();

            InputYDestination = InputDownY;

            // The carriage-return sound plays when the draft is kept or was blank. A sent message
            // has already played the bell through WriteMessage, and its text is still in the input
            // at this point.
            if (rememberMessage || Input.DisplayedString.Trim() == "")
                Audio.PlaySound("gui/typewriter/typerwiter_1950S_carriage_return.wav", 2);

            // A draft kept after losing focus is shown again at the next StartMessage.
            if (!rememberMessage)
                Input.DisplayedString = "";

            // With wasSent true, the other bubbles keep their raised offset and no typing-stopped
            // event is broadcast.
            TogglePlayerTypingBubble(Game.ClientNo, false, wasSent, true);
        }


        /// <summary>
        /// Shows or fades one player's "..." bubble. Showing skips player -1, players out of range
        /// and players with no character. It creates the bubble through AddSpeechBubble when the
        /// slot is empty or its bubble has been detached; otherwise it cancels the fade and raises
        /// that player's other bubbles by the bubble's height minus 5. Hiding fades the bubble and,
        /// unless a message was sent, lowers them by the same amount.
        /// </summary>
        public void TogglePlayerTypingBubble(int player, bool show, bool msgWasSent = false, bool networkSync = true)
        {
            if (show)
            {
                if (player == -1 || player >= Game.Players.Count || Game.Players[player] == null || Game.Players[player].Character == null) return;

                // A null Parent means the old bubble has been detached from the scene, so a new
                // one is created instead of reusing it.
                if (PlayerTypingBubbles[player] == null || PlayerTypingBubbles[player].Parent == null)
                {
                    PlayerTypingBubbles[player] = AddSpeechBubble("...", Game.Players[player].Character, -1);
                    PlayerTypingBubbles[player].FadeSpeed = 14;
                }
                else
                {
                    PlayerTypingBubbles[player].StopFading();

                    for (var i = ChatBubbles.Count - 1; i >= 0; i--)
                    {
                        if (ChatBubbles[i] != PlayerTypingBubbles[player] && ChatBubbles[i].FollowEntity == Game.Players[player].Character)
                            ChatBubbles[i].OffsetYTarget += PlayerTypingBubbles[player].Height - 5;
                    }
                }
            }
            else
            {
                if (PlayerTypingBubbles[player] == null) return;

                PlayerTypingBubbles[player].Fade();

                if (!msgWasSent)
                {
                    for (var i = ChatBubbles.Count - 1; i >= 0; i--)
                    {
                        if (ChatBubbles[i] != PlayerTypingBubbles[player] && ChatBubbles[i].FollowEntity == Game.Players[player].Character)
                            ChatBubbles[i].OffsetYTarget -= PlayerTypingBubbles[player].Height - 5;
                    }
                }
            }

            // Only a hide resets the timer, so any show or hide within 0.5 seconds after that is
            // not broadcast. Example: a hide at t=0 is sent and resets the timer to 0; a show at
            // t=0.3 is skipped; a show at t=0.6 is sent.
            if (Game.Multiplayer && networkSync && !msgWasSent && PlayerTypingLastSentNetEvent >= 0.5f)
            {
                NetBuffer nb = Game.Conn.CreateMessage(DataMessageType.ChatTypingIndicate);
                nb.Write(show);
                Game.Conn.SendMessageToAllInLevel(nb, EP2PSend.k_EP2PSendReliable);

                if (!show)
                    PlayerTypingLastSentNetEvent = 0;
            }
        }

        public void SendMessage(object sender = null, EventArgs e = null)
        {
            if (!TypingMessage) return;

            string message = Input.DisplayedString.Trim();

            // A blank or whitespace-only submit just closes the input and clears the draft.
            if (message.Equals(""))
            {
                EndMessage();
                return;
            }

            Console.WriteLine("Me: {0}", message);

            WriteMessage(message, Game.Player);

            // When other clients are connected, the message goes to every client except this one.
            // Otherwise the text is matched case-insensitively against the commands below, and any
            // other text stays local chat.
            if (Game.Multiplayer && Game.Conn.Clients.Count > 1)
            {
                NetBuffer nb = Game.Conn.CreateMessage(DataMessageType.Chat);
                nb.Write(message);

                Game.Conn.SendMessageTo(nb, Game.Conn.GetClients(false, Game.Conn.Client));
            }
            else
            {
                switch (message.ToLowerInvariant())
                {
                    // Sets BodyUnlocks[0] for each player who lacks it and posts one line per
                    // grant.
                    case "dexbonus":
                        for (var i = 0; i < Game.Players.Count; i++)
                        {
                            if (!Game.Players[i].SaveData.BodyUnlocks[0])
                            {
                                Game.Players[i].SaveData.BodyUnlocks[0] = true;
                                WriteMessage("^3" + Game.Players[i].Name + " unlocked the Fox Kigurumi!");
                            }
                        }
                        break;

                    case "<3cupid<3":
                        // Works during a Valentine event that wasn't forced, or at any time once
                        // player 0 holds SpecialUnlocks[0]; && binds tighter than ||.
                        if (Game.CurrentSpecialEvent == Game.SpecialEvent.Valentine && !Game.CurrentSpecialEventForced || Game.Players[0].SaveData.SpecialUnlocks[0])
                        {
                            byte originalHeartColour = Game.Players[0].SaveData.HeartColour;

                            for (var i = 0; i < Game.Players.Count; i++)
                            {
                                // All players follow player 0's colour from before the loop: if it
                                // was 2, every player goes to 0; otherwise every player goes to 2.
                                Game.Players[i].SaveData.HeartColour = (byte)(originalHeartColour == 2 ? 0 : 2);

                                // In local multiplayer each player's own HUD hearts are redrawn;
                                // otherwise only the single HUD health display is redrawn from
                                // player 0.
                                if (Game.LocalMultiplayer)
                                    Game.HUD.Players[i].Health.ResetAndRedraw(Game.Players[i].Character.HealthMax, Game.Players[i].Character.Health, Game.Players[i].SaveData.HeartColour);
                                else
                                    Game.HUD.Health.ResetAndRedraw(Game.Players[0].Character.HealthMax, Game.Players[0].Character.Health, Game.Players[0].SaveData.HeartColour);

                                if (!Game.Players[i].SaveData.SpecialUnlocks[0])
                                {
                                    Game.Players[i].SaveData.SpecialUnlocks[0] = true;
                                    WriteMessage("^3" + Game.Players[i].Name + " unlocked Pink Heart toggle chat command (<3cupid<3)");
                                }
                            }
                        }
                        break;

                    case "<3wizard<3":
                        byte originalHeartColour2 = Game.Players[0].SaveData.HeartColour;

                        for (var i = 0; i < Game.Players.Count; i++)
                        {
                            // The loop stops at the first player without WonFinalBattleAsBoss, so
                            // later players keep their colour, and if player 0 lacks it nothing
                            // changes.
                            if (!Game.Players[i].Progress.WonFinalBattleAsBoss)
                                break;

                            Game.Players[i].SaveData.HeartColour = (byte)(originalHeartColour2 == 1 ? 0 : 1);

                            if (Game.LocalMultiplayer)
                                Game.HUD.Players[i].Health.ResetAndRedraw(Game.Players[i].Character.HealthMax, Game.Players[i].Character.Health, Game.Players[i].SaveData.HeartColour);
                            else
                                Game.HUD.Health.ResetAndRedraw(Game.Players[0].Character.HealthMax, Game.Players[i].Character.Health, Game.Players[0].SaveData.HeartColour);
                        }
                        break;

                    case "<3white<3":
                        byte originalHeartColour3 = Game.Players[0].SaveData.HeartColour;

                        for (var i = 0; i < Game.Players.Count; i++)
                        {
                            if (!Game.Players[i].Progress.WonFinalBattleAsBoss)
                                break;

                            Game.Players[i].SaveData.HeartColour = (byte)(originalHeartColour3 == 3 ? 0 : 3);

                            if (Game.LocalMultiplayer)
                                Game.HUD.Players[i].Health.ResetAndRedraw(Game.Players[i].Character.HealthMax, Game.Players[i].Character.Health, Game.Players[i].SaveData.HeartColour);
                            else
                                Game.HUD.Health.ResetAndRedraw(Game.Players[0].Character.HealthMax, Game.Players[i].Character.Health, Game.Players[0].SaveData.HeartColour);
                        }
                        break;

                    case "<3easter<3":
                        // Works only when player 0 already holds SpecialUnlocks[1]; unlike the
                        // Valentine command, this one grants nothing.
                        if (Game.Players[0].SaveData.SpecialUnlocks[1])
                        {
                            var orig = Game.Players[0].SaveData.HeartColour;
                            for (var i = 0; i < Game.Players.Count; i++)
                            {
                                Game.Players[i].SaveData.HeartColour = (byte)(orig == 4 ? 0 : 4);

                                if (Game.LocalMultiplayer)
                                    Game.HUD.Players[i].Health.ResetAndRedraw(Game.Players[i].Character.HealthMax, Game.Players[i].Character.Health, Game.Players[i].SaveData.HeartColour);
                                else
                                    Game.HUD.Health.ResetAndRedraw(Game.Players[0].Character.HealthMax, Game.Players[0].Character.Health, Game.Players[0].SaveData.HeartColour);
                            }
                        }
                        break;
                }
            }

            // Passing wasSent true fades the typing bubble without lowering other bubbles or
            // broadcasting a typing event.
            EndMessage(false, true);
        }

        public void WriteMessage(string message, bool soundEffect = true)
        {
            // Resetting StartIndex moves the history back to the newest lines, so the new line is
            // visible.
            TextBox.StartIndex = 0;

            TextBox.AddNewLineOfText(message);

            if (soundEffect)
                Audio.PlaySound("gui/typewriter/typerwiter_1950S_bell.wav", 2);
        }

        public void WriteMessage(string message, Player player, bool showSpeechBubble = true, bool soundEffect = true)
        {
            string name = "";

            // Players at index 0 to 3 get a colour code before their name. Any other index,
            // including -1 for a player not in the list, gets no name prefix. ^7 then sets the
            // colour of the message text.
            switch (Game.Players.IndexOf(player))
            {
                case 0: name = "^4" + player.Name + ": "; break;    // Blue
                case 1: name = "^1" + player.Name + ": "; break;    // Red
                case 2: name = "^2" + player.Name + ": "; break;    // Green
                case 3: name = "^8" + player.Name + ": "; break;    // Orange
            }

            WriteMessage(name + "^7" + message, soundEffect);

            // A bubble is shown only if the player has a character to follow.
            if (showSpeechBubble && player.Character != null)
                AddSpeechBubble(message, player.Character);
        }


        private void OnInput(object sender = null, TextChangedEventArgs e = null)
        {
            // Unicode 32 is the space character, which has its own sound.
            if (e.Unicode == 32)
                Audio.PlaySound("gui/typewriter/typerwiter_1950S_spacebar.wav", 2);
            else
                Audio.PlayRandomSound(Assets.Sounds_Typing, 2, 1f);
        }

        private void OnDeselected(object sender = null, EventArgs e = null)
        {
            EndMessage(true);
        }


        /// <summary>
        /// Adds a bubble over followEntity and raises each existing bubble on that entity. A typing
        /// bubble (displayTime -1) raises them by its height plus 5; a message bubble raises them
        /// by its height minus 80, so a 100-high message bubble lifts older ones by 20. A message
        /// bubble also takes the longest display interval among those older bubbles, so it doesn't
        /// expire earlier than they would. The Removed handler takes each bubble out of
        /// ChatBubbles.
        /// </summary>
        public ChatBubble AddSpeechBubble(string chatMessage, Entity followEntity, double displayTime = 0)
        {
            var speechBubble = new ChatBubble(Game, chatMessage, followEntity, 50, displayTime);
            Game.Layer_GUI.AddChild(speechBubble);

            for (int i = ChatBubbles.Count - 1; i >= 0; i--)
            {
                if (ChatBubbles[i].FollowEntity == followEntity)
                {
                    if (displayTime == -1)
                        ChatBubbles[i].OffsetYTarget += speechBubble.Height + 5;
                    else
                        ChatBubbles[i].OffsetYTarget += speechBubble.Height - 80;

                    if (displayTime != -1 && ChatBubbles[i].DisplayTimer != null)
                    {
                        if (speechBubble.DisplayTimer.Interval < ChatBubbles[i].DisplayTimer.Interval)
                            speechBubble.DisplayTimer.Interval = ChatBubbles[i].DisplayTimer.Interval;
                    }
                }
            }

            ChatBubbles.Add(speechBubble);

            speechBubble.Removed += OnSpeechBubbleRemoved;

            return speechBubble;
        }

        private void OnSpeechBubbleRemoved(object obj, EventArgs e = null)
        {
            ChatBubbles.Remove((ChatBubble)obj);
        }

        public void RemoveAllSpeechBubbles()
        {
            while (ChatBubbles.Count > 0)
                ChatBubbles[0].Parent.RemoveChild(ChatBubbles[0]);
        }
    }
}
