/*
 * Runs a two-page main menu: a title page with falling decorations and a start prompt, and a lower
 * page with character cards, play and host buttons, difficulty and language lists and a lobby
 * list. SetupGraphics builds every sprite and component and can run again to rebuild in place,
 * while SetSection only sets destination positions, scales and alphas that Update eases toward
 * each frame, so switching pages changes targets rather than objects. Play, host and join requests
 * set LoadGame or ActionOnFadeOut; Update waits for the grey overlay and preloading, then
 * StartGame, HostGame or JoinGame runs on a new thread or when a loading screen's fade ends. Local
 * co-op swaps the save-card row for four per-player cards, driven by controller start presses and
 * releases, and ExitLocalCoopMode rebuilds the row from the saves. Prompts and submenus turn
 * ComponentsEnabled off and their close paths turn it back on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using Steamworks;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	class MainMenu : UserInterface
	{
		/// <summary>
		/// Animated background sprite; its Y is eased toward BackPosDest and MenuLayer copies that
		/// Y, so every control on MenuLayer scrolls with it.
		/// </summary>
		AnimatedSprite Menu;
		/// <summary>
		/// Holds the menu controls, drawn between the two gib layers so decorations fall both
		/// behind and in front of them.
		/// </summary>
		DisplayObject MenuLayer;
		/// <summary>
		/// Parent of the character cards; only its X moves, toward CardLayerTargetX, to scroll the
		/// row sideways.
		/// </summary>
		DisplayObject CardLayer;
		public Button Title;
		public RectangleShape Grey;
		/// <summary>
		/// Current overlay alpha, eased toward GreyAlphaTarget in Update and written into Grey's
		/// fill colour.
		/// </summary>
		public float GreyAlpha = 0;
		public float GreyAlphaTarget = 100;
		/// <summary>
		/// Tracks whether Grey is currently a child, so ShowLoading adds it once and Update removes
		/// it once its alpha reaches 0.
		/// </summary>
		bool GreyExists; // Used to delete grey shape if alpha goes to 0.

		// Section 0 - Title 
		// Section 1 - Game
		int Section = 0;
		/// <summary>
		/// Function ids passed to buttons and handled in OnFunction; values must stay distinct from
		/// one another and from the numeric ids OnFunction handles directly (15 to 18, 28, 30, 31)
		/// and the card ids starting at 20.
		/// </summary>
		const int PLAY = 0;
		const int HOST_GAME = 1;
		/// <summary>
		/// Set from the constructor; together with Game.Config.SkipTitleScreen it makes the menu
		/// open on the game page.
		/// </summary>
		bool SkipTitleScreen = false;
		/// <summary>
		/// Destination for the title's position; SetSection sets it per page and Update moves the
		/// title toward it.
		/// </summary>
		Vector2f TitlePosDest;
		float TitleScaleDest = 1;
		Vector2f BackPosDest = new Vector2f();
		Vector2f Button_CharMenuPosDest = new Vector2f();
		/// <summary>
		/// Current and target alpha of the start button's sprite; the target is 255 on the title
		/// page and 0 on the game page.
		/// </summary>
		byte Button_CharMenuAlpha = 255;
		byte Button_CharMenuTargetAlpha = 255;
		/// <summary>
		/// Hint text placed near the bottom of the lower page.
		/// </summary>
		TextOutlined PressStartToJoin;
		/// <summary>
		/// On-screen prompt tied to input code 207 at the start button; while it is visible the
		/// start button is hidden and disabled.
		/// </summary>
		ControlTutorial ControlPromptStart;

		// Credits
		Credits CreditsPage;
		const int CREDITS = 3;

		// Options
		const int OPTIONS = 4;

		// News
		const int NEWS = 5;

		/// <summary>
		/// Lobby list shown on the game page; co-op mode disables it and leaving co-op enables it
		/// again.
		/// </summary>
		public JoinGame JoinGameUI;

		// Quit
		const int QUIT = 6;
		/// <summary>
		/// Set by JoinGame when joining fails; Close answers it as if No were chosen.
		/// </summary>
		Prompt FailPrompt; // Shown when you fail to join a game.

		// Testing
		const int TESTING = 7;

		// Difficulty
		const int DIFFICULTY = 8;

		// Language
		const int LANGUAGE = 9;

		// Close Prompt
		const int CLOSE_PROMPT = 10;

		// BRIVOLINNET
		const int BRIVOLINNET = 11;

		// Switch To Sections
		const int SECTION_TITLE = 12;
		/// <summary>
		/// Function ids for the title and the start button, which switch to page 0 and page 1.
		/// </summary>
		const int SECTION_GAME = 13;

		// Loading
		AnimatedSprite LoadingAnim;
		/// <summary>
		/// Child node of LoadingAnim that Update spins at 240 degrees per second.
		/// </summary>
		AnimatedSprite LoadingIcon;
		/// <summary>
		/// Small spinner shown while assets preload; Update removes it once Assets.Preloading turns
		/// false.
		/// </summary>
		AnimatedSprite PreloadIcon;
		/// <summary>
		/// Scale LoadingAnim eases toward: 1 while shown, 0 when hidden.
		/// </summary>
		float LoadingAnimTargetScale = 0;
		TextOutlined LoadingMessage;
		byte LoadingMessageTargetAlpha = 0;
		/// <summary>
		/// Pending launch: 0 none, 1 play, 2 host; -1 also makes Update wait until the loading
		/// screen is fully open.
		/// </summary>
		public int LoadGame = 0;
		/// <summary>
		/// Thread running StartGame, HostGame or JoinGame; each of those clears this field first.
		/// </summary>
		Thread LoadingThread;
		/// <summary>
		/// Set by ShowLoading and never cleared here; while true, controller start presses and
		/// releases on the game page are ignored.
		/// </summary>
		bool Loading = false;
		/// <summary>
		/// What OnFadeOutEnd runs in single-thread loading: 0 start, 1 host, 2 join, -1 nothing.
		/// </summary>
		int ActionOnFadeOut = -1;
		/// <summary>
		/// False when news.txt is newer than the value stored in the first save, which switches the
		/// news button to its notify sprite.
		/// </summary>
		bool SeenLatestNews = true;

		// UI
		Button Button_CharMenu;
		public Button Button_Play;
		public Button Button_Host;
		Button Button_Testing;
		Button Button_Exit;
		Button Button_Options;
		Button Button_News;
		public Button Button_Credits;
		public DropDownList DropDown_Difficulty;
		public DropDownList DropDown_Language;
		/// <summary>
		/// Last write time of news.txt packed as digits: year, then two-digit month, day and hour,
		/// so a later write gives a larger integer.
		/// </summary>
		int LastUpdateTime;

		// Character card stuff
		public List<CharacterCard> CharacterCards;
		/// <summary>
		/// Card chosen outside co-op; AllPlayersReady needs it set and not editing.
		/// </summary>
		public CharacterCard SelectedCharacterCard;
		/// <summary>
		/// In co-op, one card per player slot (indexes 0 to 3), indexed by player number.
		/// </summary>
		public List<CharacterCard> SelectedCharacterCards = new List<CharacterCard>();
		/// <summary>
		/// Horizontal position CardLayer eases toward; AdjustCardTargetX and the mouse wheel change
		/// it.
		/// </summary>
		public float CardLayerTargetX = 0;
		/// <summary>
		/// Save index waiting for delete confirmation, or -1 when none is pending.
		/// </summary>
		int DeleteCharID = -1;

		// Help
		TextOutlined HelpMessage;
		/// <summary>
		/// Position the help text eases toward on Y; Y of -6 keeps it hidden above the top edge.
		/// </summary>
		Vector2f HelpMessageTarget;

		// Joystick detecting player 2, 3 and 4 presses the start button.
		int JoystickHoldingStart = -1;

		// Gibz!
		public bool RainingGibs = false;
		/// <summary>
		/// Time since the last spawn; a new decoration can appear only once it reaches
		/// GibTimerDelay.
		/// </summary>
		float GibTimer = 0;
		Layer LayerGibsBehind;
		Layer LayerGibsAbove;
		List<Particle> Gibs;
		/// <summary>
		/// Spin rate in degrees per second, added alongside each spawned decoration and read by
		/// index in Update.
		/// </summary>
		List<float> GibRots;
		/// <summary>
		/// Tint alpha of both gib layers; set to 255 on the title page and stepped to 0 on the game
		/// page.
		/// </summary>
		byte GibsAlpha = 255;
		/// <summary>
		/// Minimum seconds between spawns; the Xmas event lowers it from 0.2 to 0.05.
		/// </summary>
		float GibTimerDelay = 0.2f;

		/// <summary>
		/// Language file names and display names, filled in pairs so the same index refers to one
		/// language in both lists.
		/// </summary>
		List<string> LanguageFiles;
		List<string> LanguageNames;

		/// <summary>
		/// Cap on character cards; below it an extra blank card is shown for making a new
		/// character.
		/// </summary>
		public const int MAX_SAVES = 16;

		public bool LocalCoopMode = false;

		/// <summary>
		/// Escape is routed to Close, which only answers an open FailPrompt.
		/// </summary>
		public MainMenu(Game game, bool skipTitleScreen = false) : base(game)
		{
			CloseOnEsc = true;
			SkipTitleScreen = skipTitleScreen;
		}

		/// <summary>
		/// Init prepares data the menu needs before SetupGraphics, then sets Steam presence and
		/// hooks the mouse wheel.
		/// </summary>
		public override void Init()
		{
			base.Init();

			#region Load data that is needed for sure
			// Load savedata
			if (Game.Player == null)
			{
				// Saves are loaded only when none are held yet; with no saves at all, Game.Player
				// stays null.
				if (Game.Save.Saves.Count == 0)
					Game.Save.LoadGames();
				if (Game.Save.Saves.Count != 0)
				{
					// The first save becomes the single player, on keyboard plus pad 1 with no
					// joystick yet; OnJoystickMoved or a button press assigns one later.
					Game.Player = new Player(null, Game.Save.Saves[0]);
					Game.Players.Add(Game.Player);
					Game.Player.ControlType = ControlType.Joypad1_Keyboard;
					Game.Player.JoystickId = -1;
				}
			}
			// Load all hat names.
			if (HubShop.Hats == null)
				HubShop.SetupHatNames();
			// Load perk descriptions.
			if (HatBuffMenu.HatBuffs == null)
				HatBuffMenu.SetupHatBuffDescriptions();
			// Default Options
			OptionsMenu optionsMenu = new OptionsMenu(Game);
			// The options menu is built and torn down straight away, so only what its constructor
			// leaves behind on Game is kept.
			optionsMenu.Deinit();
			optionsMenu.Clear();
			optionsMenu = null;
			// Steam Rich Presence.
			if (Game.SteamworksEnabled)
			{
				SteamFriends.ClearRichPresence();
				// English, or an untranslated status string, gives the plain status; otherwise the
				// translation is appended in brackets.
				SteamFriends.SetRichPresence("status", Language.LANGUAGE_NAME == "english" || Language.STATUS_IN_MAIN_MENU == "Main Menu" ? "Main Menu" : "Main Menu (" + Language.STATUS_IN_MAIN_MENU + ")");
				SteamFriends.SetRichPresence("steam_display", "#Status_InTheMainMenu");
			}
			// Mouse scrolling
			Game.Window.MouseWheelScrolled += OnMouseWheelScrolled;
			#endregion
		}

		public override void Deinit()
		{
			base.Deinit();
			#region Remove events that won't be freed along with everything else.
			// The wheel handler is attached to the window object itself, so it has to be detached
			// here by hand.
			Game.Window.MouseWheelScrolled -= OnMouseWheelScrolled;
			#endregion
		}

		protected override void OnNewWindow(object sender, EventArgs e)
		{
			base.OnNewWindow(sender, e);
			// A new window object lacks the wheel handler, so it is attached again; without this
			// the card row stops scrolling with the wheel.
			Game.Window.MouseWheelScrolled += OnMouseWheelScrolled;
		}

		public override void OnRemoved()
		{
			base.OnRemoved();
			// Clears the game's reference so the game does not keep pointing at a menu that has
			// been removed.
			Game.MainMenu = null;
		}

		/// <summary>
		/// Builds every child. With recreated true it clears the old children first and keeps
		/// Section and the title's target, so a language change rebuilds the menu without replaying
		/// the opening animation.
		/// </summary>
		public override void SetupGraphics(bool recreated)
		{
			//Remove all children to prevent duplicated sprites.
			if (recreated)
			{
				// Without Clear, a rebuild would stack a second copy of every sprite.
				Clear(); // Remove children.
				SelectedCharacterCard = null;
			}
			else
				Section = Game.Config.SkipTitleScreen || SkipTitleScreen ? 1 : 0;

			// Right edge of the UI area; the top-right buttons are laid out leftward from here.
			float btnsX = Game.UIBounds.Left + Game.UIBounds.Width;

			#region Backgrounds/Menus
			// Background
			Menu = Graphics.GetAnimatedSprite(Game, "gui/menu/main/main.xml");
			// Wider than the base resolution centres the art, e.g. 400 extra pixels give X = 200;
			// narrower gives Size.X minus base, a negative X that keeps the right side in view.
			Menu.Position = new Vector2f(Game.Size.X > Game.BaseResolution.X ? ((float)Game.Size.X - Game.BaseResolution.X) / 2f : (float)Game.Size.X - Game.BaseResolution.X, 0);

			// Stretches the shadow node to the full window width and shifts it by -Menu.X so it
			// starts at the left edge even when the art is offset.
			Menu.GetNode("shadow", false, 10).ScaleX = (float)Game.Size.X / (Game.BaseResolution.X * Menu.Data.TextureScale);
			Menu.GetNode("shadow", false, 10).X = -Menu.X;

			AddChild(Menu);

			// Menu layer (Contains UI stuff not gibs. Gibs are behind and in front of it)
			MenuLayer = new DisplayObject();
			AddChild(MenuLayer);

			// Grey
			Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
			// Starts transparent and is not added here; ShowLoading adds it on demand.
			Grey.FillColor = new Color(0, 0, 0, 0);

			#endregion
			#region Gibs
			// Gibs behind.
			LayerGibsBehind = new Layer();
			AddChild(LayerGibsBehind);
			#endregion
			#region Title
			// The title is a button: on the game page, clicking it returns to the title page.
			Title = (Button)AddButton("gui/menu/main/title.xml", SECTION_TITLE, MenuLayer);
			// Starts above the top edge at scale 4; Update eases it to TitlePosDest and
			// TitleScaleDest.
			Title.Position = new Vector2f(Game.Size.X / 2, -Title.Sprite.Height - 100);
			Title.TintOnHoverColor = new Color(255, 255, 255, 220);
			// Hit rect sized for the 0.45 scale the title has on the game page, since it is only
			// clickable there.
			Title.HitRect = new FloatRect((Game.Size.X - Title.Sprite.Width * 0.45f) / 2, -Title.Sprite.Origin.Y * 0.45f, Title.Sprite.Width * 0.45f, Title.Sprite.Height * 0.45f);
			// The hit rect is in absolute coordinates and is not offset by the button's position.
			Title.HitRectAddPos = false;
			Title.SetScale(4);
			if (Game.CurrentSpecialEvent == Game.SpecialEvent.Easter)
			{
				AnimatedSprite easterTitle = Graphics.GetAnimatedSprite(Game, "gui/text/easterTitle.xml");
				easterTitle.Position = new Vector2f(0, 350);
				Title.AddChild(easterTitle);
			}
			else if (Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween)
			{
				AnimatedSprite halloweenTitle = Graphics.GetAnimatedSprite(Game, "gui/text/halloweenTitle.xml");
				halloweenTitle.Position = new Vector2f(0, 350);
				Title.AddChild(halloweenTitle);
			}
			else if (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas)
			{
				AnimatedSprite xmasTitle = Graphics.GetAnimatedSprite(Game, "gui/text/xmasTitle.xml");
				xmasTitle.Position = new Vector2f(0, 350);
				Title.AddChild(xmasTitle);
				// Snow uses a shorter spawn delay than other events.
				GibTimerDelay = 0.05f;
			}
			else if (Game.CurrentSpecialEvent == Game.SpecialEvent.Valentine)
			{
				AnimatedSprite valentineTitle = Graphics.GetAnimatedSprite(Game, "gui/text/valentineTitle.xml");
				valentineTitle.Position = new Vector2f(0, 350);
				Title.AddChild(valentineTitle);
			}

			// Computes the title-page targets without rebuilding navigation; TitlePosDest must be
			// known before the start button is placed below.
			SetSection(0, false);
			if (recreated)
			{
				// On a rebuild the title snaps to its target instead of flying in again.
				Title.Position = TitlePosDest;
				Title.SetScale(TitleScaleDest);
			}
			#endregion
			#region Solid Black Bars
			// Add background bars if we need to.
			if (Game.UIBounds.Left > 0)
			{
				// When the UI area is narrower than the window, black bars cover both sides; they
				// sit above the back gib layer and below the front one.
				var solidBarLeft = new RectangleShape(new Vector2f(Game.UIBounds.Left, Game.Size.Y));
				solidBarLeft.FillColor = Color.Black;
				AddChild(solidBarLeft);
				var solidBarRight = new RectangleShape(solidBarLeft);
				solidBarRight.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width, 0);
				AddChild(solidBarRight);
			}
			#endregion
			#region Gibs
			// Gibs above.
			LayerGibsAbove = new Layer();
			AddChild(LayerGibsAbove);
			Gibs = new List<Particle>();
			GibRots = new List<float>();
			#endregion

			#region Buttons
			// The start button; pressing it (SECTION_GAME) moves to the game page. It starts below
			// the screen and SetSection gives it a Y target.
			Button_CharMenu = (Button)AddTextButton(Language.UI_START, 72, SECTION_GAME, MenuLayer);
			(Button_CharMenu as TextButton).TextDefaultColor = new Color(252, 201, 27);
			(Button_CharMenu as TextButton).Text.OutlineColour = new Color(25, 16, 0);
			(Button_CharMenu as TextButton).Text.OutlineThickness = 4;
			(Button_CharMenu as TextButton).Text.OutlineOffset = new Vector2f(0, 4);
			(Button_CharMenu as TextButton).TextHoverColor = new Color(254, 239, 186);
			Button_CharMenu.Position = new Vector2f(TitlePosDest.X, Game.Size.Y + 100);

			// The prompt follows the start button's Y in Update.
			ControlPromptStart = Game.ControlTutorials.AddPrompt(new List<int>() { 207 }, Button_CharMenu.Position, MenuLayer, true, true, true, -1, true, Language.UI_TOSTART, Language.UI_PRESS);
			ControlPromptStart.InstructionLeftKeepClose = false;
			// Any exception from the XInput query is ignored so menu setup continues without pad
			// detection.
			try
			{
				if (Game.Config.XInputDotNetEnabled && XInputDotNetPure.GamePad.GetState(XInputDotNetPure.PlayerIndex.One).IsConnected)
					Game.SetTouchedJoystickLast(true);
			}
			catch (Exception)
			{
			}
			ControlPromptStart.VisibleChange += OnControlPromptVisibleChange;
			// Called once by hand so the start button's visibility matches the prompt's current
			// state.
			OnControlPromptVisibleChange();

			Button_Exit = AddButton("gui/button/exit.xml", QUIT);
			// Exit sits at the top-right corner; Options goes to its left and News to the left of
			// Options.
			Button_Exit.Position = new Vector2f(btnsX - Button_Exit.Sprite.Width / 2 - 4, Button_Exit.Sprite.Height / 2);

			Button_Options = AddButton("gui/button/options.xml", OPTIONS);
			Button_Options.Position = new Vector2f(btnsX - Button_Options.Sprite.Width / 2 - 4 - Button_Exit.Sprite.Width, Button_Options.Sprite.Height / 2);

			// Check if there are any news?
			if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "news.txt"))
			{
				DateTime lastEdit = File.GetLastWriteTime(AppDomain.CurrentDomain.BaseDirectory + "news.txt");
				// Example: a write in hour 9 of day 5 of month 3 packs as year digits followed by
				// 030509.
				LastUpdateTime = int.Parse(lastEdit.Year.ToString() + lastEdit.Month.ToString("00") + lastEdit.Day.ToString("00") + lastEdit.Hour.ToString("00"));
				// With no saves, news counts as unseen.
				SeenLatestNews = Game.Save.Saves.Count > 0 ? Game.Save.Saves[0].SeenLatestNews >= LastUpdateTime : false;
			}
			Button_News = AddButton(SeenLatestNews ? "gui/button/news.xml" : "gui/button/newsNotify.xml", NEWS);
			Button_News.Position = new Vector2f(Button_Options.X - Button_News.Sprite.Width - 4, Button_News.Sprite.Height / 2);

			Button brivolinNet = AddButton("gui/button/brivolinnet.xml", BRIVOLINNET);
			brivolinNet.Position = new Vector2f(Game.UIBounds.Left + 12, Game.Size.Y - 4);

			Button_Credits = AddTextButton(Language.UI_CREDITS, 40, CREDITS, MenuLayer);
			(Button_Credits as TextButton).TextDefaultColor = new Color(252, 201, 27);
			(Button_Credits as TextButton).Text.OutlineColour = new Color(28, 20, 0);
			(Button_Credits as TextButton).TextHoverColor = new Color(254, 239, 186);
			// Y near the bottom of the lower page, which starts at Size.Y on MenuLayer.
			Button_Credits.Position = new Vector2f(btnsX - Button_Credits.HitRect.Width / 2 - 25, Game.Size.Y + Game.Size.Y - Button_Credits.HitRect.Height / 2 - 8);
			CreditsPage = new Credits(this);
			AddChild(CreditsPage);

			Button_Play = AddTextButton(Language.UI_PLAY, 65, PLAY, MenuLayer);
			(Button_Play as TextButton).TextDefaultColor = new Color(252, 201, 27);
			(Button_Play as TextButton).Text.OutlineColour = new Color(32, 23, 0);
			(Button_Play as TextButton).TextHoverColor = new Color(254, 239, 186);

			Button_Host = AddTextButton(Language.UI_HOST, 65, HOST_GAME, MenuLayer);
			(Button_Host as TextButton).TextDefaultColor = new Color(252, 201, 27);
			(Button_Host as TextButton).Text.OutlineColour = new Color(32, 23, 0);
			(Button_Host as TextButton).TextHoverColor = new Color(254, 239, 186);
			// Host and Play sit on the lower page, Play 70 pixels above Host.
			Button_Host.Position = new Vector2f(btnsX - 312, Game.Size.Y + 180);
			Button_Play.Position = new Vector2f(Button_Host.X, Button_Host.Y - 70);

			// Additional text
			PressStartToJoin = new TextOutlined(Language.UI_ADDITIONAL, Fonts.Default, 20, 2, new Vector2f(0, 3));
			PressStartToJoin.Color = new Color(255, 255, 255, 220);
			FloatRect rect = PressStartToJoin.GetLocalBounds();
			// Centred horizontally, 30 pixels above the bottom of the lower page.
			PressStartToJoin.Position = new Vector2f((Game.Size.X - rect.Width) / 2, Game.Size.Y + Game.Size.Y - 30);
			MenuLayer.AddChild(PressStartToJoin);

			JoinGameUI = new JoinGame(this);
			// Lobby list on the lower page, just below its top edge.
			JoinGameUI.Position = new Vector2f(417, Game.Size.Y + 10);
			MenuLayer.AddChild(JoinGameUI);
			#endregion

			CardLayer = new DisplayObject();
			MenuLayer.AddChild(CardLayer);

			#region Character Cards
			CharacterCards = new List<CharacterCard>();
			SelectedCharacterCards = new List<CharacterCard>();

			// Cards for each save plus one blank card for a new character, capped at MAX_SAVES;
			// e.g. 3 saves give 4 cards, 16 saves give 16 with no blank.
			int loopTimes = Game.Save.Saves.Count >= MAX_SAVES ? MAX_SAVES : Game.Save.Saves.Count + 1;
			// With more than one player the row is not built here; SetLocalCoopMode at the end of
			// this method builds the co-op cards instead.
			if (Game.Players.Count <= 1)
				for (int i = 0; i < loopTimes; ++i)
				{
					// Card ids start at 20 so they do not collide with the menu's function ids.
					CharacterCard characterCard = new CharacterCard(this, 20 + i, i < Game.Save.Saves.Count ? Game.Save.Saves[i] : null);
					CharacterCards.Add(characterCard);
					Components.Add(characterCard);
					characterCard.Origin = new Vector2f(characterCard.Back.Size.X / 2, characterCard.Back.Size.Y / 2);
					// Cards are 432 units apart inside CardLayer, with the origin at each card's
					// centre.
					characterCard.Position = new Vector2f(432 * i, 0) + characterCard.Origin;
					characterCard.PositionDest = characterCard.Position;
					CardLayer.AddChild(characterCard, true, true);
				}
			#endregion

			// Positions for card layer.
			CardLayer.Position = new Vector2f(0, Game.Size.Y + 360);
			// Taller aspect ratios shrink the row: 4:3 (0.75) uses 0.75 scale and moves it lower,
			// 16:10 (0.625) uses 0.92, and 16:9 (0.5625) leaves the scale unchanged.
			if ((float)Game.Size.Y / Game.Size.X >= 0.75f)
			{
				CardLayer.SetScale(0.75f);
				CardLayer.Y = Game.Size.Y + 410;
			}
			else if ((float)Game.Size.Y / Game.Size.X >= 0.6f)
				CardLayer.SetScale(0.92f);
			// Centres a 1656-unit span at the layer's scale; e.g. Size.X 1920 at scale 1 gives
			// (1920 - 1656) / 2 = 132.
			CardLayerTargetX = (Game.Size.X - 1656 * CardLayer.ScaleX) / 2;
			// On a rebuild, AdjustCardTargetX(0) recovers the page the row was scrolled to before
			// the reset above.
			if (recreated)
				AdjustCardTargetX(0);
			CardLayer.X = CardLayerTargetX;

			#region Difficulty Dropdown
			// Four entries whose indexes 0 to 3 map to difficulties -2 to 1; StartGame and
			// HostGame subtract 2 again.
			DropDown_Difficulty = AddDropDownList(DIFFICULTY, "", new List<string> { Language.UI_DIFF_0, Language.UI_DIFF_1, Language.UI_DIFF_2, Language.UI_DIFF_3 }, 50, 35, false, new Vector2f(), null, null, true);
			DropDown_Difficulty.Position = new Vector2f(btnsX - 492, Button_Host.Y + 50);
			// Selects the first save's difficulty plus 2, or index 2 (difficulty 0) when there are
			// no saves.
			DropDown_Difficulty.SelectItem(Game.Save.Saves.Count == 0 ? 2 : Game.Save.Saves[0].Difficulty + 2);
			DropDown_Difficulty.BackColor = new Color(255, 255, 255, 80);
			MenuLayer.AddChild(DropDown_Difficulty);
			DropDown_Difficulty.Help = Language.UI_DIFF_HELP;
			DropDown_Difficulty.OnToggled = OnDropDown_DifficultyToggled;
			#endregion

			#region Language Dropdown
			// Each file in the languages folder counts only if a line contains LANGUAGE_NAME; the
			// text after the first ':' on that line becomes its display name.
			if (Game.Config.ShowLanguageDropDown)
			{
				LanguageFiles = new List<string>();
				LanguageNames = new List<string>();
				string[] files = Directory.GetFiles("languages", "*.txt");
				for (int i = 0; i < files.Length; ++i)
					using (StreamReader file = File.OpenText(files[i]))
					{
						string line;
						while ((line = file.ReadLine()) != null)
							if (line.IndexOf("LANGUAGE_NAME") != -1)
							{
								// Both lists are added to together and the read stops at the first
								// match, keeping them paired by index.
								LanguageFiles.Add(Path.GetFileNameWithoutExtension(files[i]));
								LanguageNames.Add(line.Substring(line.IndexOf(':') + 1).Trim());
								break;
							}
					}
				DropDown_Language = AddDropDownList(LANGUAGE, "", LanguageNames, 45, 30, false, new Vector2f(280, 50), Fonts.ToonBrivolin, null, true);
				DropDown_Language.Position = new Vector2f(btnsX - 530, 14);
				// A configured language with no matching file gives index -1.
				DropDown_Language.SelectItem(LanguageFiles.IndexOf(Game.Config.Language));
				MenuLayer.AddChild(DropDown_Language);
			}
			#endregion

			// Select buttons accordingly.
			if (Game.Config.XInputDotNetEnabled && XInputDotNetPure.GamePad.GetState(XInputDotNetPure.PlayerIndex.One).IsConnected)
			{
				// With an XInput pad connected on slot one, the mouse cursor is hidden and the pad
				// counts as the last input used.
				Game.Window.SetMouseCursorVisible(false);
				Game.TouchedJoystickLast = true;
			}

			#region Help
			// Help text starts hidden above the top edge; ShowHelp moves its target down when
			// there is text to show.
			HelpMessage = new TextOutlined("", Fonts.Default, 24, 2, new Vector2f(0, 2));
			HelpMessage.Position = new Vector2f(Game.UIBounds.Left + 8, -6);
			HelpMessageTarget = new Vector2f(Game.UIBounds.Left + 8, -6);
			AddChild(HelpMessage);
			#endregion

			// Check if player is in local coop mode.
			if (Game.Players.Count > 1)
				SetLocalCoopMode();
		}

		/// <summary>
		/// Applies the starting page, syncs the play buttons, fades the screen in and starts the
		/// title music when music volume is above 0.
		/// </summary>
		public override void OnAdded()
		{
			base.OnAdded();
			SetSection(Game.Config.SkipTitleScreen || SkipTitleScreen ? 1 : 0);
			SetPlayButtonsEnable(AllPlayersReady());
			Parent.AddChild(new ScreenFade(Game, 1, 2, true));
			if (Game.Config.MusicVolume > 0)
				Audio.PlayMusic(Assets.Music_Title);
		}

		public void ShowPreloadingIcon()
		{
			PreloadIcon = Graphics.GetAnimatedSprite(Game, "gui/menu/loadingIcon.xml");
			PreloadIcon.SetScale(0.4f);
			// Places the spinner near the top-left corner from its scaled size.
			PreloadIcon.Position = new Vector2f(PreloadIcon.Width * PreloadIcon.Scale.X - 4, PreloadIcon.Height * PreloadIcon.Scale.Y - 14);
			AddChild(PreloadIcon);
		}

		/// <summary>
		/// Rebuilds directional navigation for the current page and, when updateSelection is true,
		/// resets the selection and picks a default.
		/// </summary>
		public void UpdateLayout(bool updateSelection = true)
		{
			if (updateSelection)
				Selection?.Unselect();

			#region Default selections
			// Links shared by both pages; the section switch below overrides those that depend on
			// the page.
			Button_CharMenu.ComponentUp = DropDown_Language;
			Button_CharMenu.ComponentRight = Button_Options;
			Button_Play.ComponentUp = Button_Options;
			Button_Play.ComponentDown = Button_Host;
			Button_Play.ComponentRight = Button_Options;
			Button_Host.ComponentUp = Button_Play;
			Button_Host.ComponentRight = Button_Options;
			Button_Host.ComponentDown = DropDown_Difficulty;

			DropDown_Difficulty.ComponentUp = Button_Host;
			DropDown_Difficulty.ComponentRight = Button_Options;

			if (Button_Testing != null)
			{
				Button_Testing.ComponentRight = Button_Host;
				Button_Testing.ComponentUp = Button_Host;
			}

			Button_Options.ComponentLeft = Button_News;

			Button_News.ComponentRight = Button_Options;
			Button_News.ComponentDown = Button_Options;

			Button_Options.ComponentRight = Button_Exit;

			Button_Exit.ComponentLeft = Button_Options;

			Title.ComponentRight = Button_Play;
			Title.ComponentDown = Button_Play;

			switch (Section)
			{
				case 0:
					// If the start button is hidden because the start prompt is showing,
					// navigation starts on the language list.
					SelectionDefault = Button_CharMenu.Visible ? Button_CharMenu : DropDown_Language;

					Button_Exit.ComponentDown = Button_CharMenu;
					Button_Options.ComponentDown = Button_CharMenu;
					Button_News.ComponentDown = Button_CharMenu;
					Button_News.ComponentLeft = DropDown_Language;
					if (DropDown_Language != null)
					{
						DropDown_Language.ComponentDown = Button_CharMenu;
						DropDown_Language.ComponentLeft = Button_CharMenu;
						DropDown_Language.ComponentRight = Button_News;
					}

					DropDown_Difficulty.ComponentDown = null;
					Button_Credits.ComponentUp = DropDown_Difficulty;
					Button_Credits.ComponentLeft = DropDown_Difficulty;

					break;
				case 1:
					// The active card is the main player's save card when its SaveID is in range,
					// otherwise the first card.
					CharacterCard activeChar = CharacterCards.Count > 0 ? CharacterCards[0] : null;
					if (!LocalCoopMode && Game.Player != null && Game.Player.SaveID != -1 && Game.Player.SaveID < CharacterCards.Count)
						activeChar = CharacterCards[Game.Player.SaveID];

					if (updateSelection)
					{
						// Outside co-op, with at least one save card plus the blank one, an
						// unselected row gets the active card selected.
						if (!LocalCoopMode && CharacterCards.Count > 1 && SelectedCharacterCard == null)
						{
							SelectedCharacterCard = activeChar;
							SelectedCharacterCard.Activate();
						}
						// Starts on a card when there is only the blank card or play is not yet
						// allowed; otherwise on Play.
						SelectionDefault = CharacterCards.Count == 1 || CharacterCards.Count > 0 && !AllPlayersReady() ? activeChar : Button_Play;
					}

					Button_Exit.ComponentDown = Button_Play;
					Button_Options.ComponentDown = Button_Play;
					Button_News.ComponentDown = Button_Play;
					Button_News.ComponentLeft = Button_Play;
					// Cards are chained left to right; the ends link to null so navigation stops
					// there.
					if (!LocalCoopMode && CharacterCards.Count != 0)
					{
						for (int i = 0; i < CharacterCards.Count; ++i)
						{
							CharacterCards[i].ComponentUp = DropDown_Difficulty;
							CharacterCards[i].ComponentDown = Button_Credits;
							if (i < CharacterCards.Count - 1)
								CharacterCards[i].ComponentRight = CharacterCards[i + 1];
							else
								CharacterCards[i].ComponentRight = null;
							if (i > 0)
								CharacterCards[i].ComponentLeft = CharacterCards[i - 1];
							else
								CharacterCards[i].ComponentLeft = null;
						}

						// Only when no card is selected yet and there is more than the blank card.
						if (SelectedCharacterCard == null && CharacterCards.Count > 1)
							if (Game.Players.Count <= 1)
							{
								if (Game.Player != null && Game.Player.SaveID != -1)
									CharacterCards[Game.Player.SaveID].Activate();
								else
									activeChar.Activate();
							}
						// Up from the row and from Credits leads to the active card.
						DropDown_Difficulty.ComponentDown = activeChar;
						DropDown_Difficulty.ComponentLeft = activeChar;
						Button_Credits.ComponentUp = DropDown_Difficulty.ComponentDown;
						Button_Credits.ComponentLeft = DropDown_Difficulty.ComponentDown;
					}
					else
					{
						// In co-op only the first card is linked into the menu; the other player
						// slots are driven by their own controllers.
						if (CharacterCards.Count > 0)
						{
							DropDown_Difficulty.ComponentDown = CharacterCards[0];
							DropDown_Difficulty.ComponentLeft = CharacterCards[0];
							Button_Credits.ComponentLeft = CharacterCards[0];
							CharacterCards[0].ComponentUp = DropDown_Difficulty;
							CharacterCards[0].ComponentRight = DropDown_Difficulty;
							CharacterCards[0].ComponentDown = Button_Credits;
						}
						Button_Credits.ComponentUp = DropDown_Difficulty;
					}
					break;
			}
			#endregion
			// Keeps the difficulty list drawn above cards added after it.
			MenuLayer.MoveChildToTop(DropDown_Difficulty);

			// Mouse users get no forced selection.
			if (updateSelection && !Game.NavigatedUIWithMouseLast)
				SelectionDefault?.Select();
		}

		/// <summary>
		/// Called when the chosen card changes, to repoint Difficulty and Credits at the new active
		/// card without rebuilding the rest.
		/// </summary>
		public void UpdateLayoutForNewCharSelection()
		{
			if (Section != 1)
				return;

			CharacterCard activeChar = CharacterCards.Count > 0 ? CharacterCards[0] : null;
			if (!LocalCoopMode && Game.Player != null && Game.Player.SaveID != -1 && Game.Player.SaveID < CharacterCards.Count)
				activeChar = CharacterCards[Game.Player.SaveID];

			DropDown_Difficulty.ComponentDown = activeChar;
			DropDown_Difficulty.ComponentLeft = activeChar;
			Button_Credits.ComponentUp = activeChar;
			Button_Credits.ComponentLeft = activeChar;
		}

		/// <summary>
		/// Appends a blank card for a new character unless the cap is reached or co-op mode is on.
		/// </summary>
		public void AddNewCharacterCard()
		{
			if (CharacterCards.Count >= MAX_SAVES || LocalCoopMode)
				return;

			int id = CharacterCards.Count;
			CharacterCard characterCard = new CharacterCard(this, 20 + id, null);
			characterCard.Origin = new Vector2f(characterCard.Back.Size.X / 2, characterCard.Back.Size.Y / 2);
			// The new card starts past the right edge and slides into slot id through
			// PositionDest.
			characterCard.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width + Math.Abs(CardLayerTargetX) + 200, 0) + characterCard.Origin;
			characterCard.PositionDest = new Vector2f(432 * id, 0) + characterCard.Origin;
			CardLayer.AddChild(characterCard, true, true);
			CharacterCards.Add(characterCard);
			Components.Add(characterCard);
			MenuLayer.MoveChildToTop(DropDown_Difficulty);

			// Reset ComponentDown on the new char selection.
			id = 0;
			// Relinks up, down and side navigation across all cards so the new card is reachable.
			for (; id < CharacterCards.Count; ++id)
			{
				CharacterCards[id].ComponentUp = DropDown_Difficulty;
				CharacterCards[id].ComponentDown = Button_Credits;
				if (id < CharacterCards.Count - 1)
					CharacterCards[id].ComponentRight = CharacterCards[id + 1];
				if (id > 0)
					CharacterCards[id].ComponentLeft = CharacterCards[id - 1];
			}
		}

		/// <summary>
		/// Scrolls the card row by dir pages of one card each, clamped so neither end runs past the
		/// visible span.
		/// </summary>
		public void AdjustCardTargetX(int dir)
		{
			// Inverts the CardLayerTargetX formula to get the current page; e.g. Size.X 1920,
			// scale 1, X -300: ((600 + 1920) / 1 - 1656) / 864 = 1.
			float targetPos = (int)Math.Round(((-(CardLayerTargetX * 2) + (float)Game.Size.X) / CardLayer.ScaleX - 1656) / 864);
			// Last page: four cards fit, so 6 cards give a maximum page of 2.
			int posTarget = Math.Max(CharacterCards.Count - 4, 0);
			if (targetPos + dir <= 0)
				targetPos = 0;
			else
				if (targetPos + dir >= posTarget)
				targetPos = posTarget;
			else
				targetPos += dir;
			float oldCardLayer = CardLayerTargetX;
			// Each page shifts the row by 432 scaled units; page 1 at Size.X 1920 and scale 1
			// gives (1920 - 2520) / 2 = -300.
			CardLayerTargetX = (Game.Size.X - (1656 + 864 * targetPos) * CardLayer.ScaleX) / 2;
			// Moving the cursor by the same amount keeps it over the card it was on.
			if (Game.TouchedMouseLast) // Move mouse along with the cards moving.
				Mouse.SetPosition(Mouse.GetPosition() + new Vector2i((int)(CardLayerTargetX - oldCardLayer), 0));
		}

		/// <summary>
		/// Scrolls the card row 40 units per wheel step, only on the game page, while controls are
		/// enabled and no selected card is being edited.
		/// </summary>
		void OnMouseWheelScrolled(object sender, MouseWheelScrollEventArgs e)
		{
			if (Section != 1 || !ComponentsEnabled || Selection is CharacterCard && (Selection as CharacterCard).State == CharacterCard.CharacterCardState.Editing)
				return;
			CardLayerTargetX += e.Delta * 40;
			// range1 is the first page's X and range2 the last page's; range1 is the larger, so
			// the target is clamped between them.
			float range1 = (Game.Size.X - 1656 * CardLayer.ScaleX) / 2;
			float range2 = (Game.Size.X - (1656 + 864 * Math.Max(CharacterCards.Count - 4, 0)) * CardLayer.ScaleX) / 2;
			if (CardLayerTargetX >= range1)
				CardLayerTargetX = range1;
			else
				if (CardLayerTargetX <= range2)
				CardLayerTargetX = range2;
		}

		/// <summary>
		/// Enables and colours Play, Host and the optional testing button; Host also needs co-op
		/// off.
		/// </summary>
		public void SetPlayButtonsEnable(bool value)
		{
			Button_Play.Enabled = value;
			// Hosting is not offered in co-op.
			Button_Host.Enabled = value && !LocalCoopMode;
			if (Button_Testing != null)
				Button_Testing.Enabled = value;
			// Disabled buttons are shown greyed and partly transparent.
			Button_Host.SetColor(Button_Host.Enabled ? Color.White : new Color(160, 160, 160, 200), true, false);
			if (value)
			{
				Button_Play.SetColor(Color.White, true, false);
				Button_Testing?.SetColor(new Color(255, 255, 255, 160), true, false);
			}
			else
			{
				Button_Play.SetColor(new Color(160, 160, 160, 200), true, false);
				Button_Testing?.SetColor(new Color(160, 160, 160, 140), true, false);
			}
		}

		/// <summary>
		/// Turns the top buttons, Credits, Difficulty and the title on or off together and picks a
		/// default selection to match.
		/// </summary>
		public void SetGeneralButtonsEnable(bool value)
		{
			Button_News.Enabled = value;
			Button_Options.Enabled = value;
			Button_Exit.Enabled = value;
			Button_Credits.Enabled = value;

			DropDown_Difficulty.Enabled = value;
			Title.Enabled = value;

			// Enabled buttons are tinted white, disabled ones greyed.
			if (value)
			{
				SelectionDefault = AllPlayersReady() ? CharacterCards[0] : Button_Play;
				Button_News.SetColor(Color.White, true, false);
				Button_Options.SetColor(Color.White, true, false);
				Button_Exit.SetColor(Color.White, true, false);
				Button_Credits.SetColor(Color.White, true, false);
			}
			else
			{
				SelectionDefault = SelectedCharacterCard;
				Button_News.SetColor(new Color(160, 160, 160, 200), true, false);
				Button_Options.SetColor(new Color(160, 160, 160, 200), true, false);
				Button_Exit.SetColor(new Color(160, 160, 160, 200), true, false);
				Button_Credits.SetColor(new Color(160, 160, 160, 200), true, false);
			}
		}

		// Press Esc
		public override void Close(bool esc = false)
		{
			if (FailPrompt != null)
			{
				// Function id 1 passed to the prompt acts as its No answer.
				FailPrompt.OnFunction(1); // Emulate clicking No.
				if (!Game.NavigatedUIWithMouseLast)
					Button_Host.Select();
			}
		}

		/// <summary>
		/// Advances every eased value, runs pending launches and spawns or fades the falling
		/// decorations.
		/// </summary>
		public override void Update(float dt)
		{
			base.Update(dt);

			Menu.Update(dt);
			// The loading spinner turns 240 degrees per second while it exists.
			LoadingIcon?.Rotate(240 * dt);

			#region Loading Animation
			if (LoadingAnim != null)
				if (LoadingAnim.ScaleX != LoadingAnimTargetScale)
				{
					// Shrinks faster (rate 20) than it grows (rate 12); the message scale follows
					// the animation's scale.
					LoadingAnim.SetScale(Utils.LinearInterpolate(LoadingAnim.ScaleX, LoadingAnimTargetScale, (LoadingAnimTargetScale == 0 ? 20 : 12) * dt, true, 0.002f));
					LoadingMessage?.SetScale(LoadingAnim.ScaleX);
				}
			if (LoadingMessage != null)
				if (LoadingMessage.Color.A != LoadingMessageTargetAlpha)
					LoadingMessage.SetAlpha((byte)Utils.LinearInterpolate(LoadingMessage.Color.A, LoadingMessageTargetAlpha, (GreyAlphaTarget == 0 ? 8 : 12) * dt, true, 1f, false));
			#endregion
			#region Preloading
			if (PreloadIcon != null)
			{
				PreloadIcon.Rotate(240 * dt);
				// The spinner lasts only while preloading runs.
				if (!Assets.Preloading)
				{
					RemoveChild(PreloadIcon);
					PreloadIcon = null;
				}
			}
			#endregion

			if (Menu.Y != BackPosDest.Y)
			{
				// MenuLayer copies the background's Y so the controls scroll with it between
				// pages.
				Menu.Y = Utils.LinearInterpolate(Menu.Y, BackPosDest.Y, 10 * dt, true, 0.002f);
				MenuLayer.Y = Menu.Y;
			}

			if (Title.Position != TitlePosDest)
				Title.Position = new Vector2f(Utils.LinearInterpolate(Title.X, TitlePosDest.X, 10 * dt), Utils.LinearInterpolate(Title.Y, TitlePosDest.Y, 10 * dt, true, 0.002f));
			if (Title.ScaleX != TitleScaleDest)
				Title.SetScale(Utils.LinearInterpolate(Title.ScaleX, TitleScaleDest, 10 * dt, true, 0.002f));

			if (Button_CharMenu.Y != Button_CharMenuPosDest.Y)
			{
				Button_CharMenu.Y = Utils.LinearInterpolate(Button_CharMenu.Y, Button_CharMenuPosDest.Y, 10 * dt, true, 0.002f);
				// The start prompt follows the start button on Y.
				ControlPromptStart.Y = Button_CharMenu.Y;
			}
			if (Button_CharMenuAlpha != Button_CharMenuTargetAlpha)
			{
				Button_CharMenuAlpha = (byte)Utils.LinearInterpolate(Button_CharMenuAlpha, Button_CharMenuTargetAlpha, 20 * dt, true, 0.002f);
				// Only the button's sprite is tinted, not its text.
				Button_CharMenu.Sprite.SetColor(new Color(255, 255, 255, Button_CharMenuAlpha), true, false);
			}

			// Eases the row toward the target set by paging, the wheel or co-op changes.
			if (CardLayer.X != CardLayerTargetX)
				CardLayer.X = Utils.LinearInterpolate(CardLayer.X, CardLayerTargetX, 20 * dt);

			#region Grey BG Fade
			if (GreyAlpha != GreyAlphaTarget)
			{
				GreyAlpha = Utils.LinearInterpolate(GreyAlpha, GreyAlphaTarget, 8 * dt);
				Grey.FillColor = new Color(0, 0, 0, (byte)GreyAlpha);
			}
			// Grey is removed only after it has faded to fully transparent.
			if (GreyExists && Grey.FillColor.A == 0)
			{
				RemoveChild(Grey);
				GreyExists = false;
			}
			#endregion

			#region Loading Game
			// A launch waits until the overlay is within 20 of its target (e.g. 120 of 140) and,
			// for -1, until the loading screen is fully open.
			if (LoadGame != 0 && GreyAlpha >= GreyAlphaTarget - 20 && (LoadGame != -1 || Game.LoadingScreen.FullyOpen()))
			{
				// Launching is held back until preloading finishes; the early return also skips
				// the help and decoration updates for this frame.
				if (Assets.Preloading)
					return;
				// Clearing LoadGame before starting stops the same launch from running again next
				// frame.
				if (LoadGame == 1)
				{
					LoadGame = 0;
					// The game normally loads on a new thread so the menu keeps drawing; in
					// single-thread mode the work runs when the loading screen's fade ends.
					if (!Game.Config.SingleThreadLoading)
					{
						LoadingThread = new Thread(StartGame);
						LoadingThread.Name = "LoadingGame";
						LoadingThread.Start();
					}
					else
					{
						// ActionOnFadeOut tells OnFadeOutEnd which of the three launch methods to
						// run.
						ActionOnFadeOut = 0;
						var loadingScreen = Game.StartWaiting(true);
						loadingScreen.FadeEnd += OnFadeOutEnd;
					}
					return;
				}
				else
				// Host game
				if (LoadGame == 2)
				{
					// Same as the play branch, but HostGame runs instead.
					LoadGame = 0;
					if (!Game.Config.SingleThreadLoading)
					{
						LoadingThread = new Thread(HostGame);
						LoadingThread.Name = "LoadingGame";
						LoadingThread.Start();
					}
					else
					{
						ActionOnFadeOut = 1;
						LoadingScreen loadingScreen = Game.StartWaiting(true);
						loadingScreen.FadeEnd += OnFadeOutEnd;
					}
					return;
				}
			}
			#endregion

			// The help text eases toward its target Y.
			if (HelpMessage != null)
			{
				if (HelpMessage.Position.Y != HelpMessageTarget.Y)
					HelpMessage.Y = Utils.LinearInterpolate(HelpMessage.Y, HelpMessageTarget.Y, 10 * dt, true, 0.002f);
			}

			#region Gibz
			if (RainingGibs)
			{
				// A spawn happens only after the delay has passed and a random roll also allows
				// it.
				if (GibTimer >= GibTimerDelay && Utils.RandomInt(0, 2) == 0)
				{
					GibTimer = 0;
					// Chooses at random which gib layer the decoration goes on; the fall offset is
					// 14 behind and 20 in front.
					bool behind = Utils.RandomInt(0, 1) == 0;
					// Events swap the falling objects: snow, eggs or candy; otherwise a gore
					// object is picked below.
					if (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas)
						Gibs.Add(Particle.SpawnParticle(new Vector2f(Utils.RandomInt(0, Game.Size.X), -80), behind ? LayerGibsBehind : LayerGibsAbove, Game, Graphics.GetAnimatedSpriteData("effect/snow.xml"), Game.Size.Y * 2 + 50, new MinMax(0), new MinMax(0), new MinMax(0), 500, true, false, 0, false, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359), -1, -1, Utils.RandomInt(60, 100), 255, 1, false, false, null, null, true, new Vector2f(0, behind ? 14 : 20), Utils.RandomInt(150, 240)));
					else if (Game.CurrentSpecialEvent == Game.SpecialEvent.Easter)
						Gibs.Add(Particle.SpawnParticle(new Vector2f(Utils.RandomInt(0, Game.Size.X), -80), behind ? LayerGibsBehind : LayerGibsAbove, Game, Graphics.GetAnimatedSpriteData("object/pickup/easterEgg.xml"), Game.Size.Y * 2 + 50, new MinMax(0), new MinMax(0), new MinMax(0), 500, true, false, 0, false, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359), -1, -1, 100, 255, 1, false, false, null, null, true, new Vector2f(0, behind ? 14 : 20), 0));
					else if (Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween)
						Gibs.Add(Particle.SpawnParticle(new Vector2f(Utils.RandomInt(0, Game.Size.X), -80), behind ? LayerGibsBehind : LayerGibsAbove, Game, Graphics.GetAnimatedSpriteData("object/pickup/candy.xml"), Game.Size.Y * 2 + 50, new MinMax(0), new MinMax(0), new MinMax(0), 500, true, false, 0, false, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359), -1, -1, 100, 255, 1, false, false, null, null, true, new Vector2f(0, behind ? 14 : 20), 0));
					else
					{
						ObjectSpawnType gib = ObjectSpawnType.Blood_Chunk;
						// A few roll values swap in bone, zombie gore, or a skull or rib piece;
						// all other values keep the blood chunk.
						switch (Utils.RandomInt(0, 12))
						{
							case 0:
								gib = ObjectSpawnType.Gore_Bone;
								break;
							case 1:
								gib = ObjectSpawnType.Character_Zombie_Gore;
								break;
							case 3:
								if (Utils.RandomInt(0, 2) == 0)
									gib = ObjectSpawnType.Gore_Skull;
								else
									gib = ObjectSpawnType.Gore_RibPiece;
								break;
						}
						Gibs.Add(Particle.SpawnParticle(new Vector2f(Utils.RandomInt(0, Game.Size.X), -80), behind ? LayerGibsBehind : LayerGibsAbove, Game, gib, Game.Size.Y * 2 + 50, new MinMax(0), new MinMax(0), new MinMax(0), 500, true, false, 0, false, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359), -1, -1, 100, 255, 1, false, false, null, null, true, new Vector2f(0, behind ? 14 : 20), 0));
					}
					// One spin rate per spawned decoration, between -20 and 20 degrees per second.
					GibRots.Add(Utils.RandomInt(-20, 20));

					// Valentine adds hearts on top of the regular gore on some spawns.
					if (Game.CurrentSpecialEvent == Game.SpecialEvent.Valentine && Utils.RandomInt(0, 2) == 0)
					{
						Gibs.Add(Particle.SpawnParticle(new Vector2f(Utils.RandomInt(0, Game.Size.X), -80), behind ? LayerGibsBehind : LayerGibsAbove, Game, Graphics.GetAnimatedSpriteData("gui/hud/heart/full.xml"), Game.Size.Y * 2 + 50, new MinMax(0), new MinMax(0), new MinMax(0), 500, true, false, 1, false, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359), -1, -1, Utils.RandomInt(30, 80), 255, 1, false, false, null, null, true, new Vector2f(0, behind ? 14 : 20), 0));
						GibRots.Add(Utils.RandomInt(-20, 20));
					}
				}
				// The timer runs only while decorations are falling.
				GibTimer += dt;
			}
			else
			{
				// Off the title page both layers fade out by 255 × dt per frame, about one second
				// from full to clear.
				GibsAlpha = (byte)Utils.StepTo(GibsAlpha, 0, 255 * dt);
				LayerGibsBehind.SetColor(new Color(255, 255, 255, GibsAlpha), true, false);
				LayerGibsAbove.SetColor(LayerGibsBehind.TintColor, true, false);

				// Once faded out, every remaining decoration is removed from its layer and the
				// list is emptied.
				if (GibsAlpha == 0 && Gibs.Count != 0)
				{
					for (int i = 0; i < Gibs.Count; ++i)
						Gibs[i]?.Parent?.RemoveChild(Gibs[i]);
					Gibs.Clear();
				}
			}

			// Decorations move at a quarter of real time; those that have left their layer are
			// dropped and the index steps back so none is skipped.
			for (int i = 0; i < Gibs.Count; ++i)
			{
				Gibs[i].Update(dt * 0.25f);
				if (Gibs[i].Parent == null)
				{
					Gibs.RemoveAt(i);
					--i;
				}
				else
					Gibs[i].Model.Rotate(GibRots[i] * dt);
			}
			#endregion
		}

		// Switches between Title/Game section.
		public void SetSection(int section, bool updateLayout = true)
		{
			Section = section;
			// Page 0: background at the top, full-size title, start button 140 below the title,
			// decorations falling.
			if (Section == 0)
			{
				BackPosDest = new Vector2f(0, 0);
				TitlePosDest = new Vector2f(Game.Size.X / 2, Title.Sprite.Height / 2);
				TitleScaleDest = 1;
				// On the first SetupGraphics run the start button does not exist yet, so its
				// target is set later.
				if (Button_CharMenu != null)
					Button_CharMenuPosDest.Y = TitlePosDest.Y + Title.Sprite.Height / 2 * TitleScaleDest + 140;
				Button_CharMenuTargetAlpha = 255;
				Title.Unselect(); // Deselect title (if it was before)
				Title.TintOnHover = false;
				Title.Enabled = false;
				RainingGibs = true;
				GibsAlpha = 255;
			}
			else
			{
				// Page 1 scrolls the background up by the base height and shrinks the title to
				// 0.45 at the top of the lower page.
				BackPosDest = new Vector2f(0, -Game.BaseResolution.Y);

				// A 16:10 window (e.g. 1280x800) shifts the title 80 pixels right.
				if ((float)Game.Size.Y / Game.Size.X == 0.625f)
					TitlePosDest = new Vector2f(Game.Size.X / 2f + 80, Game.Size.Y + Title.Sprite.Height / 2 * 0.45f - 10); // Sloppy fix for that weird resolution.
				else
					TitlePosDest = new Vector2f(Game.Size.X / 2f, Game.Size.Y + Title.Sprite.Height / 2 * 0.45f - 10);
				TitleScaleDest = 0.45f;
				// Sends the start button below the lower page and fades it out.
				Button_CharMenuPosDest.Y = Game.Size.Y + Game.Size.Y + 100;
				Button_CharMenuTargetAlpha = 0;
				Title.TintOnHover = true;
				Title.Enabled = true;
				RainingGibs = false;

				// Refreshes the lobby list each time the game page opens.
				JoinGameUI.UpdateLobbyList();
			}
			if (updateLayout)
			{
				UpdateLayout();
				JoinGameUI.UpdateLayout();
			}
			// Play and Host follow the readiness check each time the game page is entered.
			if (Section == 1)
				SetPlayButtonsEnable(AllPlayersReady());
		}

		/// <summary>
		/// Dispatches button and prompt function ids; the numeric ids come from prompts, cards and
		/// the lobby list.
		/// </summary>
		public override void OnFunction(int id, int joystickID = -1, object[] args = null)
		{
			base.OnFunction(id, joystickID, args);

			// Player 0's input clears a non-card, non-slider, non-text-box selection before
			// acting.
			int playerNo = GetPlayerNo(joystickID);
			if (playerNo == 0 && Selection != null && !(Selection is CharacterCard) && !(Selection is Slider) && !(Selection is InputTextBox))
				Selection?.Unselect();

			switch (id)
			{
				case SECTION_TITLE:
					// In co-op the title does nothing, so the menu stays on the game page.
					if (!LocalCoopMode)
					{
						if (Game.Player != null)
							Game.Player.JoystickId = -1;
						// Dropping the joystick lets the next pad input reassign the main player.
						MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
						SetSection(0);
					}
					break;
				case SECTION_GAME:
					SetSection(1);
					break;
				// These only set LoadGame; Update starts the launch once the overlay is ready.
				case PLAY:
					LoadGame = 1;
					break;
				case HOST_GAME:
					// Hosting needs Steam; without it the request is ignored.
					if (!Game.SteamworksEnabled)
						break;
					LoadGame = 2;
					break;
				case QUIT:
					Game.CloseWindow();
					break;
				// Submenus disable this menu's controls; SubmenuRemoved turns them back on when
				// the submenu closes.
				case OPTIONS:
					Game.OptionsMenu = new OptionsMenu(Game);
					Game.OptionsMenu.Closed += SubmenuRemoved;
					Parent.AddChild(Game.OptionsMenu);
					ComponentsEnabled = false;
					break;
				case NEWS:
					GameNews gameNews = new GameNews(Game);
					gameNews.Closed += SubmenuRemoved;
					Parent.AddChild(gameNews);
					ComponentsEnabled = false;

					// Opening news once marks it seen, swaps the button sprite back and stores the
					// timestamp in the first save.
					if (!SeenLatestNews)
					{
						SeenLatestNews = true;
						Button_News.ReplaceSprite("gui/button/news.xml");
						if (Game.Save.Saves.Count > 0)
							Game.Save.Saves[0].SeenLatestNews = LastUpdateTime;
					}
					break;
				case DIFFICULTY:
					// With a mouse, the list is selected only when the cursor is over it.
					if (!Game.TouchedMouseLast || DropDown_Difficulty.Over)
						DropDown_Difficulty.Select();
					break;
				case LANGUAGE:
					// Resets to default strings, loads the chosen file unless it is English, saves
					// the config, rebuilds this menu and refreshes other menus' cached text lists.
					Game.Config.Language = LanguageFiles[DropDown_Language.SelectedItem];
					Language.Default();
					if (Game.Config.Language != "english")
						Language.Load(Game.Config.Language);
					else
						Language.AutomateDuplicateLines();
					Game.Config.Save("");
					// Rebuilding with recreated true keeps the current page and card scroll.
					SetupGraphics(true);
					PerkShop.SetupPerkList();
					HubShop.SetupHatNames();
					HatBuffMenu.SetupHatBuffDescriptions();
					BuildUpgradeMenu.SetupBuildUpgradeList();
					break;
				// Shared close handler for loading and failure prompts: hides the loading art,
				// fades the overlay out, re-enables controls and restores the last selection.
				case CLOSE_PROMPT:
					if (LoadingAnim != null)
					{
						LoadingAnimTargetScale = 0;
						LoadingMessageTargetAlpha = 0;
					}
					GreyAlphaTarget = 0;
					ComponentsEnabled = true;
					if (!Game.NavigatedUIWithMouseLast && SelectionLast != null)
						SelectionLast.Select();
					break;
				case CREDITS:
					CreditsPage.Open();
					break;
				case BRIVOLINNET: // Open site in browser.
					// Opens the site through the shell and falls back to launching a browser
					// executable if that throws; with Steam on, a click counter stat is increased.
					try
					{
						Process.Start(new ProcessStartInfo("http://gamesite.example/gibz"));
					}
					catch (Exception)
					{
						Process.Start("IExplore.exe", "http://gamesite.example/gibz");
					}
					if (Game.SteamworksEnabled && SteamUserStats.GetStat("link_brivolinnet", out int linkTruuntnet))
						SteamUserStats.SetStat("link_brivolinnet", linkTruuntnet + 1);
					break;
				case 28: // Show character deletion confirmation prompt
					if (args == null)
						break;
					DeleteCharID = (int)args[0];
					// A confirm prompt is shown only for a valid save index; its two answers come
					// back as function ids 30 and 31.
					if (DeleteCharID != -1 && DeleteCharID < Game.Save.Saves.Count)
					{
						ComponentsEnabled = false;
						AddChild(new Prompt(Game, this, 30, 31, true, Language.UI_DELETE_CHAR.Replace("^", Game.Save.Saves[DeleteCharID].CharacterName), true, true, Language.FONT == 0 ? Game.Save.Saves[DeleteCharID].CharacterNameFont : -1));
					}
					break;
				case 30: // Confirmed character deletion.
					DeleteCharacter(DeleteCharID);
					DeleteCharID = -1;
					ComponentsEnabled = true;
					break;
				case 31: // Cancelled character deletion.
					ComponentsEnabled = true;
					break;
			}
			// Ids 15 to 18 carry the lobby id and the host's Steam id in args, then start a join
			// attempt.
			if (id >= 15 && id <= 18) // Join a game
			{
				Game.Conn.SteamLobbyID = (CSteamID)args[0];
				Game.Conn.AttemptingToJoinSteamID = (CSteamID)args[1];
				AttemptJoinGame();
			}
		}

		/// <summary>
		/// Starts the delete animation and slides later cards one slot left; removing the card from
		/// CharacterCards and the save is left to OnDeletedCharacter.
		/// </summary>
		void DeleteCharacter(int id)
		{
			if (id >= 0 && id < CharacterCards.Count)
			{
				// If the deleted card was selected, the selection moves to its left neighbour, or
				// to the right one when it was first.
				if (!LocalCoopMode && CharacterCards.Count > 2)
				{
					if (CharacterCards[id].Checked)
						if (id != 0)
							CharacterCards[id - 1].Activate();
						else
						if (CharacterCards.Count > 1)
							CharacterCards[id + 1].Activate();
				}
				CharacterCards[id].RemoveAnimate();
				// Example: deleting card 1 of 4 sets card 2's X target to 432 and card 3's to 864,
				// each plus its origin.
				for (int i = id + 1; i < CharacterCards.Count; ++i)
					CharacterCards[i].PositionDest.X = 432 * (i - 1) + CharacterCards[i].Origin.X;

				// Disable play buttons if we're down to 1 character, so the new char prompt is shown instead.
				if (CharacterCards.Count <= 2)
					SetPlayButtonsEnable(false);
			}
		}

		/// <summary>
		/// Finishes a deletion: drops the save and card, renumbers the rest, keeps a trailing blank
		/// card and fixes the default selection.
		/// </summary>
		public void OnDeletedCharacter(int id)
		{
			// The blank card has no save, so only indexes below Saves.Count delete one.
			if (id < Game.Save.Saves.Count)
				Game.Save.DeleteSave(id);
			CharacterCards.RemoveAt(id);

			// With no saves left there is no player, so the players list is cleared too.
			if (Game.Save.Saves.Count == 0)
			{
				Game.Players.Clear();
				Game.Player = null;
			}

			// Ids are renumbered from 20 so each card's id again matches its index.
			for (int i = 0; i < CharacterCards.Count; ++i)
			{
				CharacterCards[i].ID = 20 + i;
				CharacterCards[i].UpdateID();
				CharacterCards[i].Enabled = true;
			}

			// Keeps exactly one blank card at the end, e.g. after deleting from a full set of 16.
			if (CharacterCards[CharacterCards.Count - 1].State != CharacterCard.CharacterCardState.NewCharacter)
				AddNewCharacterCard();
			if (CharacterCards.Count == 1)
				SelectionDefault = CharacterCards[0];
			else if (Selection is CharacterCard)
				SelectionDefault = Selection;
			else
				SelectionDefault = Button_Play;
			// The deleted card no longer exists as a child, so navigation is rebuilt, but the
			// selection chosen above is kept.
			UpdateLayout(false); // Update layout (the card being deleted no longer exists as a child, so the component doesn't exit anymore). Don't update selection though.

			// Disable play buttons if only the new character card is left.
			if (CharacterCards.Count <= 1)
				SetPlayButtonsEnable(false);
		}

		/// <summary>
		/// Launches single play. It can run on the loading thread, so it clears LoadingThread first
		/// and removes the menu from its parent when done.
		/// </summary>
		void StartGame()
		{
			LoadingThread = null;
			// Preloads assets before starting; ShowLoading sets Assets.CancelPreloading for
			// menu-time preloading.
			Assets.Preload();
			// Dropdown index 0 to 3 becomes difficulty -2 to 1.
			Game.Difficulty = DropDown_Difficulty.SelectedItem - 2;
			Game.Start(false, false, Game.LEVEL.NONE);
			Game.StopWaiting();
			Parent?.RemoveChild(this);
		}

		/// <summary>
		/// Same as StartGame but hosts; on failure the menu stays and shows a prompt with the error
		/// text, closed through CLOSE_PROMPT.
		/// </summary>
		void HostGame()
		{
			LoadingThread = null;
			Assets.Preload();
			Game.Difficulty = DropDown_Difficulty.SelectedItem - 2;
			string error = Game.Start(true, true, Game.LEVEL.NONE);
			// Game.Started decides success; the returned string is only used in the failure
			// message.
			if (Game.Started)
			{
				Game.StopWaiting();
				Game.Running = true;
				Parent.RemoveChild(this);
			}
			else
			{
				ComponentsEnabled = false;
				AddChild(new Prompt(Game, this, -1, CLOSE_PROMPT, false, Language.UI_FAIL_START_SERVER + "\n" + error, true, false, -1));
				Game.StopWaiting();
			}
		}

		/// <summary>
		/// Joins the lobby set in Game.Conn; on failure keeps the prompt in FailPrompt so Close can
		/// dismiss it.
		/// </summary>
		void JoinGame()
		{
			LoadingThread = null;
			Assets.Preload();
			string error = Game.Start(true, false, Game.LEVEL.NONE);
			if (!Game.Started)
			{
				LoadingMessageTargetAlpha = 0;
				ComponentsEnabled = false;
				FailPrompt = new Prompt(Game, this, -1, CLOSE_PROMPT, false, Language.UI_FAIL_JOIN_SERVER + "\n" + error, false, false, -1);
				AddChild(FailPrompt);
			}
			else
			if (Parent != null)
				Parent.RemoveChild(this);
			// The waiting screen is closed on both success and failure.
			Game.StopWaiting();
		}

		/// <summary>
		/// FadeEnd handler for single-thread loading; runs the queued launch and clears
		/// ActionOnFadeOut so it runs once.
		/// </summary>
		void OnFadeOutEnd(object sender = null, EventArgs e = null)
		{
			switch (ActionOnFadeOut)
			{
				case 0:
					StartGame();
					break;
				case 1:
					HostGame();
					break;
				case 2:
					JoinGame();
					break;
			}
			ActionOnFadeOut = -1;
		}

		/// <summary>
		/// Disables controls and shows the dimmed overlay, spinner and an optional message, all
		/// growing from zero.
		/// </summary>
		public void ShowLoading(string msg = "")
		{
			// Asking again for the same fully shown message does nothing, so repeated calls do not
			// rebuild the animation.
			if (LoadingMessage != null && LoadingMessageTargetAlpha == 255 && LoadingMessage.DisplayedString == msg)
				return;
			// Tells asset preloading to stop.
			Assets.CancelPreloading = true;
			ComponentsEnabled = false;
			if (!GreyExists)
			{
				Grey.FillColor = new Color(0, 0, 0, 0);
				AddChild(Grey);
				GreyExists = true;
			}
			// Overlay target 140 of 255; Update eases toward it.
			GreyAlphaTarget = 140;
			LoadingAnim = Graphics.GetAnimatedSprite(Game, "gui/menu/loading.xml");
			LoadingAnim.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2);
			LoadingIcon = LoadingAnim.GetNode("icon");
			// Starts at scale 0 and grows toward LoadingAnimTargetScale 1.
			LoadingAnim.SetScale(0);
			AddChild(LoadingAnim);
			LoadingAnimTargetScale = 1;
			// An empty message shows only the spinner.
			if (msg != "")
			{
				LoadingMessage = new TextOutlined(msg, Fonts.Default, 50, 2, new Vector2f(0, 2));
				FloatRect rect = LoadingMessage.GetLocalBounds();
				// Origin at the text's centre so it scales about its centre, 100 pixels below the
				// screen centre.
				LoadingMessage.Origin = new Vector2f(rect.Width / 2, rect.Height / 2);
				LoadingMessage.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y / 2f + 100);
				LoadingMessage.SetAlpha(0);
				LoadingMessage.SetScale(0);
				AddChild(LoadingMessage);
				LoadingMessageTargetAlpha = 255;
			}
			Loading = true;
		}
		/// <summary>
		/// Sets everything to fade out and re-enables controls; Update removes Grey once its alpha
		/// reaches 0.
		/// </summary>
		public void HideLoading()
		{
			LoadingAnimTargetScale = 0;
			LoadingMessageTargetAlpha = 0;
			GreyAlphaTarget = 0;
			ComponentsEnabled = true;
		}

		/// <summary>
		/// Shows the joining message with the host's Steam name, then runs JoinGame on a thread or
		/// after the loading screen fades.
		/// </summary>
		public void AttemptJoinGame()
		{
			// An empty name skips the message and the overlay.
			string name = SteamFriends.GetFriendPersonaName(Game.Conn.AttemptingToJoinSteamID);
			if (name != "")
				ShowLoading(Language.UI_JOINING_GAME.Replace("^", name));

			if (!Game.Config.SingleThreadLoading)
			{
				LoadingThread = new Thread(JoinGame);
				LoadingThread.Name = "JoiningGame";
				LoadingThread.Start();
			}
			else
			{
				ActionOnFadeOut = 2;
				LoadingScreen loadingScreen = Game.StartWaiting(true);
				loadingScreen.FadeEnd += OnFadeOutEnd;
			}
		}

		public void StopAttemptJoinGame()
		{
			// Stops the join thread if it is still running, hides the overlay and drops the
			// connection.
			if (LoadingThread != null)
				LoadingThread.Abort();
			HideLoading();
			Game.Conn.Disconnect(true);
			// If the join cleared the player, it is rebuilt from the first save, so at least one
			// save has to exist here.
			if (Game.Player == null)
			{
				Game.Player = new Player(null, Game.Save.Saves[0]);
				Game.Players.Add(Game.Player);
				Game.Player.ControlType = ControlType.Joypad1_Keyboard;
			}
		}

		/// <summary>
		/// Closed handler for submenus; re-enables controls and, for pad or keyboard users, returns
		/// the selection to where it was.
		/// </summary>
		public void SubmenuRemoved(object sender, EventArgs e)
		{
			ComponentsEnabled = true;

			if (!Game.NavigatedUIWithMouseLast)
			{
				Selection?.Unselect();
				SelectionLast?.Select();
			}
		}

		/// <summary>
		/// Start button and start prompt are shown one at a time: while the prompt is visible the
		/// button is hidden and disabled.
		/// </summary>
		void OnControlPromptVisibleChange(object obj = null, EventArgs e = null)
		{
			Button_CharMenu.Enabled = !ControlPromptStart.Visible;
			Button_CharMenu.Visible = Button_CharMenu.Enabled;
		}

		/// <summary>
		/// Slides the help text in with the message, or out when message is empty.
		/// </summary>
		public void ShowHelp(string message)
		{
			if (HelpMessage == null || message == "" && HelpMessageTarget.Y == -24)
				return;
			// The origin is moved to the text's bottom edge, so a target Y of 8 plus the height
			// puts its top 8 pixels below the screen edge.
			if (message != "")
			{
				HelpMessage.DisplayedString = message;
				HelpMessage.Origin = new Vector2f(0, HelpMessage.GetLocalBounds().Height);
				HelpMessageTarget = new Vector2f(Game.UIBounds.Left + 8, 8 + HelpMessage.Origin.Y);
			}
			else
				HelpMessageTarget = new Vector2f(Game.UIBounds.Left + 8, -6);
		}

		void OnDropDown_DifficultyToggled(object sender, EventArgs e)
		{
			// Toggles the difficulty help: shows it when the text is hidden (target Y at or below
			// 0) and hides it otherwise.
			ShowHelp(HelpMessageTarget.Y <= 0 ? DropDown_Difficulty.Help : "");
		}

		// A player has joined by using a controller.
		protected override void OnJoystickMoved(object sender, Controller.JoyMoveEventArgs e = null)
		{
			// In single play, the first pad that moves becomes the player's pad unless the player
			// is set to keyboard only.
			if (Game.Player != null && Game.Player.JoystickId == -1 && Game.Player.ControlType != ControlType.Keyboard)
			{
				Game.Player.JoystickId = e.JoystickId; // We now have a joypad (in SP mode).
				MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
			}
			base.OnJoystickMoved(sender, e);
		}

		// A player has joined by using a controller.
		protected override void OnJoystickButtonPressed(object sender, Controller.JoyButtonEventArgs e = null)
		{
			// Same pad assignment as OnJoystickMoved, for button presses.
			if (Game.Player != null && Game.Player.JoystickId == -1 && Game.Player.ControlType != ControlType.Keyboard)
			{
				Game.Player.JoystickId = e.JoystickId; // We now have a joypad (in SP mode).
				MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
			}
			if (Section == 0)
			{
				// Input code 207 on the title page moves to the game page; with no player and no
				// main pad yet, the pressing pad becomes the main one.
				if (e.InputCode == 207)
				{
					if (Game.Player == null && MainPlayerJoystickID == -1) // Apply joystick to the player.
						MainPlayerJoystickID = e.JoystickId;
					OnFunction(SECTION_GAME, e.JoystickId);
					return;
				}
			}
			// On the game page, code 207 from a pad is a request to join as another local player.
			if (Section == 1 && !Loading && ComponentsEnabled)
				if (e.InputCode == 207) // Press start
				{
					// Make sure we don't already have 4 players. This makes it so that we're not setting JoystickHoldingStart to something.
					int open = -1;
					// Counts pad slots whose Start reads as not pressed: exactly one lets the join
					// go on, none or more than one returns.
					for (int i = 0; i < 4; ++i)
					{
						if ((int)XInputDotNetPure.GamePad.GetState((XInputDotNetPure.PlayerIndex)i).Buttons.Start != 0)
							continue;
						if (open != -1)
							return;
						open = i;
					}

					if (open == -1)
						return;

					// If the join is refused (four players, or this pad already belongs to a later
					// player), the pad is remembered so releasing Start makes that player leave.
					if (!OnLocalPlayerJoined(e.JoystickId))
						JoystickHoldingStart = e.JoystickId;
				}
			base.OnJoystickButtonPressed(sender, e);
		}

		protected override void OnJoystickButtonReleased(object sender, Controller.JoyButtonEventArgs e = null)
		{
			// Releasing Start on the pad whose join was refused removes that player through
			// OnLocalPlayerLeft.
			if (Section == 1 && !Loading)
				if (JoystickHoldingStart == e.JoystickId) // Player has stopped holding down start.
				{
					OnLocalPlayerLeft(e.JoystickId);
					JoystickHoldingStart = -1;
				}
			// In co-op, code 202 from a player's own pad reopens character selection on their card
			// when it is in the normal state.
			if (LocalCoopMode && e.InputCode == 202) // Player 'x'ed a character
			{
				int playerNo = GetPlayerNo(e.JoystickId);
				// Checks the player number is 0 to 3, that the pad owns that player and that the
				// card exists and is in the normal state.
				if (playerNo != -1 && playerNo <= 3 && e.JoystickId == Game.Players[playerNo].JoystickId && SelectedCharacterCards[playerNo] != null && SelectedCharacterCards[playerNo].State == CharacterCard.CharacterCardState.Normal)
					(SelectedCharacterCards[playerNo] as CharacterCard).OpenCharacterSelection();
			}
			base.OnJoystickButtonReleased(sender, e);
		}

		/// <summary>
		/// Acts on control releases only (value false) and outside co-op: deletion or going back to
		/// the title.
		/// </summary>
		protected override void OnControlUsed(object key, bool value, int joystickID = -1)
		{
			base.OnControlUsed(key, value, joystickID);
			// Nothing happens while a prompt or submenu has disabled the controls.
			if (!ComponentsEnabled)
				return;
			// Delete, or code 201 from the keyboard or the first pad, on a checked card in the
			// normal state presses that card's delete button.
			if (!LocalCoopMode && !value)
			{
				// Character deletion
				if (Selection is CharacterCard && (Selection as CharacterCard).Checked && (Selection as CharacterCard).State == CharacterCard.CharacterCardState.Normal && ((Keyboard.Key)key == Keyboard.Key.Delete || (int)key == 201 && joystickID <= 0))
					(Selection as CharacterCard).Delete.Activate();
				else // Back to the title
				if (Section == 1 && (int)key == 201 && (Game.Player == null || joystickID == Game.Player.JoystickId))
				{
					// Going back to the title is blocked while any card is being edited.
					for (int i = 0; i < CharacterCards.Count; ++i)
					{
						if (CharacterCards[i] != null && CharacterCards[i].State == CharacterCard.CharacterCardState.Editing)
							return;
					}
					// Clearing the joystick lets the next pad input become the main player's pad.
					if (Game.Player != null)
						Game.Player.JoystickId = -1;
					MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
					SetSection(0);
				}
			}
		}

		/// <summary>
		/// Adds a local player for the given pad and returns true, or returns false when the join
		/// is refused.
		/// </summary>
		bool OnLocalPlayerJoined(int joystickID)
		{
			// At most four local players.
			if (Game.Players.Count >= 4)
				return false;

			// Disallow if the joystick ID is being used by someone else.
			if (LocalCoopMode)
				for (int i = 1; i < Game.Players.Count; ++i)
				{
					if (Game.Players[i].JoystickId == joystickID)
						return false;
				}

			// Make sure we have player 1 created.
			if (Game.Players.Count == 0)
			{
				// With no players yet, a blank player 1 is made first on keyboard and pad 0.
				Player player = new Player(null, new SaveData());
				Game.Players.Add(player);
				player.JoystickId = 0; // Keyboard
				player.ControlType = ControlType.Joypad1_Keyboard;
				Game.Player = player;
			}

			// When the newcomer uses player 1's current device, player 1 keeps the keyboard and moves
			// to the lowest free pad, or to keyboard only if all four are taken.
			if (Game.Player.ControlType == ControlType.Joypad1_Keyboard && Game.Player.JoystickId == joystickID) // New player joined using the keyboard, reassign joystick/keyboard to an appropriate player.
			{
				// Candidate pads 0 to 3, minus the newcomer's and every other player's; e.g.
				// newcomer 0 and player 3 on pad 1 leave player 1 with pad 2.
				List<int> nextJoystickID = new List<int> { 0, 1, 2, 3 };
				nextJoystickID.Remove(joystickID);

				for (int i = 1; i < Game.Players.Count; ++i)
					if (Game.Players[i].JoystickId != -1)
						nextJoystickID.Remove(Game.Players[i].JoystickId);

				// With no free pad, player 1 drops to keyboard only.
				Game.Player.JoystickId = nextJoystickID.Count == 0 ? -1 : nextJoystickID[0];
				MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
				Game.Players[0].ControlType = Game.Player.JoystickId == -1 ? ControlType.Keyboard : ControlType.Joypad1_Keyboard;
				if (LocalCoopMode)
					CharacterCards[0].UpdatePlayerController();
			}

			// The newcomer gets the pad and a blank save; its control type value is 2 plus the pad
			// id.
			Player newPlayer = new Player(null, new SaveData());
			Game.Players.Add(newPlayer);
			newPlayer.JoystickId = joystickID;
			newPlayer.ControlType = (ControlType)(2 + joystickID);
			// Already in co-op: the newcomer's card, at index Players.Count - 1, opens character
			// selection; otherwise co-op mode starts now.
			if (LocalCoopMode)
			{
				CharacterCards[Game.Players.Count - 1].OpenCharacterSelection();
				CharacterCards[Game.Players.Count - 1].UpdatePlayerController();
			}
			else
				SetLocalCoopMode();
			return true;
		}

		/// <summary>
		/// Removes the last-joined local player; player 1 and earlier players are not removed here.
		/// </summary>
		void OnLocalPlayerLeft(int joystickID)
		{
			if (!LocalCoopMode)
				return;

			int playerNo = GetPlayerNo(joystickID);
			if (playerNo == 0 || playerNo != Game.Players.Count - 1) // Ignore if the player is player 1, or it's not the last player joined.
				return;

			// A card in editing mode blocks the leave.
			if (CharacterCards[playerNo].State == CharacterCard.CharacterCardState.Editing) // Ignore if the card is in editing mode.
				return;

			// If player 1 had dropped to keyboard only, it gets back keyboard plus a pad, taking
			// the leaving player's pad when other players remain.
			if (Game.Players[0].ControlType != ControlType.Joypad1_Keyboard)
			{
				Game.Players[0].ControlType = ControlType.Joypad1_Keyboard;
				if (Game.Players.Count > 1)
				{
					Game.Players[0].JoystickId = joystickID;
					CharacterCards[0].UpdatePlayerController();
				}
			}

			// With others still present, the freed slot goes back to waiting for a join; with only
			// player 1 left, co-op ends.
			Game.Players.RemoveAt(playerNo);
			if (Game.Players.Count > 1)
			{
				CharacterCards[playerNo].State = CharacterCard.CharacterCardState.PressButtonToJoin;
				CharacterCards[playerNo].SetupGraphics(true);
				CharacterCards[playerNo].ShowPlayerNo();
			}
			else
			{
				Game.Player.JoystickId = -1;
				MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
				ExitLocalCoopMode();
			}
		}

		/// <summary>
		/// Replaces the save-card row with four player-slot cards, shrinking away the old ones
		/// except the main player's card, which moves straight into slot 0.
		/// </summary>
		public void SetLocalCoopMode()
		{
			LocalCoopMode = true;

			// With no saves, the lone blank card is activated before the swap.
			if (Game.Save.Saves.Count == 0 && CharacterCards.Count == 1)
				CharacterCards[0].Activate();

			// Resets the row to its first page, since four cards fit without scrolling.
			CardLayerTargetX = (Game.Size.X - 1656 * CardLayer.ScaleX) / 2;
			CardLayer.X = CardLayerTargetX;

			// Check if any character card is being edited.
			int saveData = -1;
			// The first card being edited has its save updated and its save id kept, so the
			// matching player's new card reopens in editing mode.
			for (int i = 0; i < CharacterCards.Count; ++i)
			{
				if (saveData == -1 && CharacterCards[i].State == CharacterCard.CharacterCardState.Editing && CharacterCards[i].SaveData != null)
				{
					CharacterCards[i].UpdateSaveData();
					saveData = CharacterCards[i].SaveData.ID;
				}
				// The card for the main player's save, or card 0 without a player, is removed at
				// once; the rest shrink out through ScaleDest.
				if (Game.Player == null && i == 0 || Game.Player != null && i == Game.Player.SaveID)
				{
					CardLayer.RemoveChild(CharacterCards[i], false, true);
					Components.Remove(CharacterCards[i]);
				}
				else
					CharacterCards[i].ScaleDest = 0;
			}
			// The lists are emptied here; the old cards remain only as shrinking children of
			// CardLayer.
			CharacterCards.Clear();
			SelectedCharacterCards.Clear();

			// State per slot: editing if it holds the saved edit, normal for a player with a save,
			// choosing for a player without one, otherwise waiting to join.
			for (int i = 0; i < 4; ++i)
			{
				CharacterCard.CharacterCardState state = CharacterCard.CharacterCardState.PressButtonToJoin;
				bool hasPlayer = i >= 0 && i < Game.Players.Count && Game.Players[i] != null && Game.Players[i].SaveID != -1;
				if (saveData != -1 && hasPlayer && Game.Players[i].SaveData.ID == saveData)
					state = CharacterCard.CharacterCardState.Editing;
				else
				if (hasPlayer)
					state = CharacterCard.CharacterCardState.Normal;
				else
				if (i < Game.Players.Count)
					state = CharacterCard.CharacterCardState.SelectingCharacter;

				// Ids 20 to 23; the last argument gives the card its slot number.
				CharacterCard characterCard = new CharacterCard(this, 20 + i, hasPlayer ? Game.Players[i].SaveData : null, state, i);
				CharacterCards.Add(characterCard);
				Components.Add(characterCard);

				// Only slot 0 starts checked and responds to the mouse; other slots are driven by
				// their own pads.
				if (i == 0)
					characterCard.Checked = true;
				else
					characterCard.MouseEnabled = false;

				SelectedCharacterCards.Add(characterCard);

				characterCard.Origin = new Vector2f(characterCard.Back.Size.X / 2, characterCard.Back.Size.Y / 2);
				characterCard.PositionDest = new Vector2f(432 * i, 0) + characterCard.Origin;
				// Slot 0 starts where the main player's save card was (432 × SaveID), which needs
				// at least one player; other slots slide in from one screen width to the right.
				if (i == 0)
					characterCard.Position = new Vector2f(432 * Game.Players[i].SaveID, 0) + characterCard.Origin;
				else
					characterCard.Position = new Vector2f(characterCard.PositionDest.X + Game.Size.X, characterCard.PositionDest.Y);
				CardLayer.AddChild(characterCard, true, true);

				characterCard.ShowPlayerNo();
			}
			JoinGameUI.Disable();

			UpdateLayout();
			SetPlayButtonsEnable(AllPlayersReady());
			// General buttons stay off until player 1's card is in the normal state.
			if (CharacterCards[0].State != CharacterCard.CharacterCardState.Normal)
				SetGeneralButtonsEnable(false);
		}

		/// <summary>
		/// Rebuilds the save-card row after co-op, keeping player 1's character selected and any
		/// edit in progress.
		/// </summary>
		void ExitLocalCoopMode()
		{
			LocalCoopMode = false;

			// playerCardID is the save id of player 1's card, 0 without a save; it is used below
			// as a card index.
			int playerCardID = CharacterCards[0].SaveData != null ? CharacterCards[0].SaveData.ID : 0; // The main player's selected character.
			bool editingChar = CharacterCards[0].State == CharacterCard.CharacterCardState.Editing;
			// The card at playerCardID's index is removed at once; the others shrink out.
			for (int i = 0; i < CharacterCards.Count; ++i)
			{
				if (i == playerCardID)
				{
					CardLayer.RemoveChild(CharacterCards[i], false, true);
					Components.Remove(CharacterCards[i]);
				}
				else
					CharacterCards[i].ScaleDest = 0; // Shrink the cards.
			}
			CharacterCards.Clear();
			SelectedCharacterCards.Clear();

			int loopTimes = Game.Save.Saves.Count;
			// During an edit no blank card is added, so the count equals the number of saves;
			// otherwise the usual count with a capped blank card.
			if (!editingChar)
				loopTimes = Game.Save.Saves.Count >= MAX_SAVES ? MAX_SAVES : Game.Save.Saves.Count + 1;
			for (int i = 0; i < loopTimes; ++i)
			{
				CharacterCard characterCard = new CharacterCard(this, 20 + i, i < Game.Save.Saves.Count ? Game.Save.Saves[i] : null);
				CharacterCards.Add(characterCard);
				Components.Add(characterCard);
				characterCard.Origin = new Vector2f(characterCard.Back.Size.X / 2, characterCard.Back.Size.Y / 2);
				characterCard.PositionDest = new Vector2f(432 * i, 0) + characterCard.Origin;
				// The player's card starts at X 132 and slides to its slot; cards to its left come
				// from one screen width left, cards to its right from one screen width right.
				if (i == playerCardID)
					characterCard.Position = new Vector2f(132, 0) + characterCard.Origin;
				else
				if (i < playerCardID)
					characterCard.Position = new Vector2f(characterCard.PositionDest.X - Game.Size.X, characterCard.PositionDest.Y);
				else
					characterCard.Position = new Vector2f(characterCard.PositionDest.X + Game.Size.X, characterCard.PositionDest.Y);
				// While editing, every new card starts disabled.
				if (editingChar)
					characterCard.Enabled = false; // Disable all other cards.
				CardLayer.AddChild(characterCard, true, true);
			}
			JoinGameUI.Enable();

			// With only the blank card and no edit, nothing is activated.
			if (CharacterCards.Count > 1 || editingChar)
				CharacterCards[playerCardID].Activate();
			// Puts the player's card back into editing mode and rebuilds its graphics for that
			// state.
			if (editingChar)
			{
				CharacterCards[playerCardID].State = CharacterCard.CharacterCardState.Editing;
				CharacterCards[playerCardID].SetupGraphics(true);
			}

			UpdateLayout();
			SetPlayButtonsEnable(AllPlayersReady());
			SetGeneralButtonsEnable(!editingChar);

			// Selected directly, so the player's pad stays on their own card.
			CharacterCards[playerCardID].Select();

			// Scrolls toward the player's card; cards past the fourth shift the row by
			// playerCardID - 4 pages.
			AdjustCardTargetX(Math.Max(playerCardID - 4, 0));
		}

		/// <summary>
		/// Play is allowed outside co-op when there is more than the blank card and a selected card
		/// that is not being edited; in co-op when no slot is choosing or editing.
		/// </summary>
		public bool AllPlayersReady()
		{
			if (!LocalCoopMode)
				return CharacterCards.Count > 1 && SelectedCharacterCard != null && SelectedCharacterCard.State != CharacterCard.CharacterCardState.Editing;
			else
			{
				// Slots still waiting to join do not block readiness.
				for (int i = 0; i < SelectedCharacterCards.Count; ++i)
				{
					if (SelectedCharacterCards[i].State == CharacterCard.CharacterCardState.SelectingCharacter || SelectedCharacterCards[i].State == CharacterCard.CharacterCardState.Editing)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Refreshes the picker on every card still choosing a character, e.g. after a character is
		/// made or changed.
		/// </summary>
		public void UpdateCharacterSelecitons(bool newCharacter = false)
		{
			for (int i = 0; i < CharacterCards.Count; ++i)
				if (CharacterCards[i].State == CharacterCard.CharacterCardState.SelectingCharacter)
					CharacterCards[i].CardSelector?.UpdateCards(newCharacter);
		}

		/// <summary>
		/// Redraws the character at index in each open picker; like the name update below, it
		/// expects CardSelector to exist on cards in the choosing state.
		/// </summary>
		public void UpdateSelectorsCharacterLook(int index)
		{
			for (int i = 0; i < CharacterCards.Count; ++i)
				if (CharacterCards[i].State == CharacterCard.CharacterCardState.SelectingCharacter)
				{
					CharacterCards[i].CardSelector.Cards[index].UpdateCharacter();
				}
		}
		public void UpdateSelectorsCharacterName(int index, string name)
		{
			for (int i = 0; i < CharacterCards.Count; ++i)
				if (CharacterCards[i].State == CharacterCard.CharacterCardState.SelectingCharacter)
				{
					CharacterCards[i].CardSelector.Cards[index].UpdateCharacterName(name);
				}
		}
	}
}
