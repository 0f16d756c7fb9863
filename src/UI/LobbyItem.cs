/*
 * Shows one Steam lobby as a clickable panel with the friend's avatar and name, the player count,
 * the game state, the area and the difficulty, all read from lobby data. The constructor builds
 * the visuals at scale 0 and starts a repeating 3-second timer that asks Steam to refresh this
 * lobby's data. UpdateInfo copies that data into the texts and starts their fade-in the first time
 * it runs. Update eases the panel's scale toward TargetScale, its Y toward TargetY and the text
 * alphas toward their targets. Close shrinks the panel to 0, and it then removes itself from its
 * parent.
 */
using System;
using System.Collections.Generic;

using SFML.Window;
using SFML.Graphics;
using SFML.System;

using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Display;

using System.Timers;


using Steamworks;

namespace TALBETRA.UI {
	class LobbyItem : Button {
		public CSteamID LobbyID;
		public CSteamID HostID;
		/// <summary>
		/// The user whose name and avatar are shown; it is switched to HostID once the host is
		/// known to be among FriendIDs.
		/// </summary>
		public CSteamID FriendID;

		public RectangleShape Back;

		TextOutlined FriendName;
		DisplayObject AvatarContainer;
		public Sprite Avatar;

		TextOutlined PlayerCount;
		TextOutlined CurrentState;
		TextOutlined CurrentArea;
		TextOutlined Difficulty;

		Timer RequestLobbyDataTimer;

		/// <summary>
		/// Friends seen in this lobby, starting with the constructor's friend; AddPlayer appends
		/// without checking for duplicates.
		/// </summary>
		public List<CSteamID> FriendIDs = new List<CSteamID>();

		/// <summary>
		/// Update fades the text alphas toward these targets; UpdateInfo sets them to 255 when it
		/// first adds the texts.
		/// </summary>
		byte PlayerCountTargetAlpha = 0;
		byte CurrentStateTargetAlpha = 0;

		/// <summary>
		/// Stays 1 while shown; Close sets it to 0, and reaching 0 makes Update remove the item.
		/// </summary>
		private float TargetScale = 1;
		/// <summary>
		/// Set from outside; Update eases Y toward it at 6 * dt.
		/// </summary>
		public float TargetY = 0;

		/// <summary>
		/// The base button gets the lobby and host as its arguments; UpdateInfo replaces them once
		/// a missing host is resolved.
		/// </summary>
		public LobbyItem(UserInterface ui, int id, CSteamID lobbyID, CSteamID hostID, CSteamID friendID) : base(ui, id, "", lobbyID, hostID) {
			LobbyID = lobbyID;
			HostID = hostID;
			FriendID = friendID;

			FriendIDs.Add(FriendID);

			// A host id of 0 means the owner is not known yet, so the item takes no input until
			// UpdateInfo finds one.
			if (hostID == new CSteamID(0)) {
				Enabled = false;
				MouseEnabled = false;
			}

			// The 550x146 background sets the size used for the hit rectangle, the origin and the
			// text layout.
			Back = new RectangleShape(new Vector2f(550, 146));
			Back.FillColor = new Color(100, 100, 100, 120);
			Back.OutlineColor = new Color(255, 255, 255, 200);
			AddChild(Back, true);

			AvatarContainer = new DisplayObject();
			AvatarContainer.Position = new Vector2f(10, 10);

			// The 126-pixel green square sits behind the avatar, which UpdateAvatar scales to 120
			// pixels at offset 3, leaving a 3-pixel border.
			RectangleShape avatarOutline = new RectangleShape(new Vector2f(126, 126));
			avatarOutline.FillColor = new Color(112, 161, 0);
			AvatarContainer.AddChild(avatarOutline, true);

			// This must come after AvatarContainer is created, because UpdateAvatar adds the
			// sprite to it.
			UpdateAvatar();

			AddChild(AvatarContainer, true);

			string name = SteamFriends.GetFriendPersonaName(friendID);

			FriendName = new TextOutlined(name, Fonts.GetBestFitFont(name), 40, 2, new Vector2f(0, 2));
			FriendName.Position = new Vector2f(150, 30);
			FloatRect r = FriendName.GetLocalBounds();
			// Lowers the size one point at a time until the name plus its 150-pixel left offset is
			// under 540; a 400-wide name gives 550, so it shrinks.
			while (r.Width + 150 >= 540) {
				FriendName.CharacterSize--;
				r = FriendName.GetLocalBounds();
			}
			AddChild(FriendName, true);

			// The info texts start fully transparent and are not yet children; UpdateInfo adds
			// each one on its first call.
			PlayerCount = new TextOutlined("", Fonts.Default, 35, 2, new Vector2f(0, 2));
			PlayerCount.SetAlpha(0);

			CurrentState = new TextOutlined("", Fonts.Default, 25, 2, new Vector2f(0, 2));
			CurrentState.Color = new Color(150, 150, 150);
			CurrentState.SetAlpha(0);

			CurrentArea = new TextOutlined("", Fonts.Default, 22, 2, new Vector2f(0, 2));
			CurrentArea.Color = new Color(150, 150, 150);
			CurrentArea.SetAlpha(0);

			Difficulty = new TextOutlined("", Fonts.Default, 22, 2, new Vector2f(0, 2));
			Difficulty.SetAlpha(0);

			SetScale(0);

			// The origin at the horizontal centre makes scaling grow and shrink the panel from its
			// top middle.
			Origin = new Vector2f(Back.Size.X / 2, 0);

			// AutoReset makes the 3000 ms timer fire repeatedly until OnRemoved or Close stops it.
			RequestLobbyDataTimer = new Timer(3000);
			RequestLobbyDataTimer.Elapsed += new ElapsedEventHandler(OnRequestLobbyDataTimerElapsed);
			RequestLobbyDataTimer.AutoReset = true;
			RequestLobbyDataTimer.Start();
		}

		/// <summary>
		/// The null check covers the case where Close already stopped and released the timer.
		/// </summary>
		public override void OnRemoved() {
			base.OnRemoved();
			if (RequestLobbyDataTimer != null) {
				RequestLobbyDataTimer.Stop();
				RequestLobbyDataTimer.Elapsed -= new ElapsedEventHandler(OnRequestLobbyDataTimerElapsed);
				RequestLobbyDataTimer = null;
			}
		}

		/// <summary>
		/// The timer is stopped at once, so no lobby requests are sent while the panel shrinks out.
		/// </summary>
		public void Close() {
			TargetScale = 0;
			if (RequestLobbyDataTimer != null) {
				RequestLobbyDataTimer.Stop();
				RequestLobbyDataTimer.Elapsed -= new ElapsedEventHandler(OnRequestLobbyDataTimerElapsed);
				RequestLobbyDataTimer = null;
			}
		}

		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, not on the loop that calls Update.
		/// </summary>
		private void OnRequestLobbyDataTimerElapsed(object sender, ElapsedEventArgs e) {
			SteamMatchmaking.RequestLobbyData(LobbyID);
		}

		public override void Update(float dt) {
			base.Update(dt);
			if (ScaleX != TargetScale) {
				// Shrinking after Close uses rate 20 and growing uses 12.
				SetScale(Utils.LinearInterpolate(ScaleX, TargetScale, (TargetScale == 0 ? 20 : 12) * dt, true, 0.005f, true));
			}
			// When a closing panel reaches scale 0 it detaches itself, and the other animations
			// stop.
			if (ScaleX == TargetScale && TargetScale == 0) {
				if (Parent != null) {
					Parent.RemoveChild(this);
				}
			} else {
				if (Y != TargetY) {
					Y = Utils.LinearInterpolate(Y, TargetY, 6 * dt, true, 1f, true);
				}
				if (PlayerCount.Color.A != PlayerCountTargetAlpha) {
					PlayerCount.SetAlpha((byte) Utils.LinearInterpolate(PlayerCount.Color.A, PlayerCountTargetAlpha, 4 * dt, true, 1f, false));
					// Difficulty copies PlayerCount's alpha and CurrentArea copies CurrentState's,
					// so each pair fades together.
					Difficulty.SetAlpha(PlayerCount.Color.A);
				}
				if (CurrentState.Color.A != CurrentStateTargetAlpha) {
					CurrentState.SetAlpha((byte) Utils.LinearInterpolate(CurrentState.Color.A, CurrentStateTargetAlpha, 4 * dt, true, 1f, false));
					CurrentArea.SetAlpha(CurrentState.Color.A);
				}
			}
		}

		/// <summary>
		/// Replaces the avatar sprite with FriendID's large Steam avatar. The buffer holds width *
		/// height * 4 RGBA bytes; if GetImageRGBA fails, no sprite is added and only the green
		/// square shows.
		/// </summary>
		public void UpdateAvatar() {
			if (Avatar != null)
				AvatarContainer.RemoveChild(Avatar);
			Avatar = null;
			int avatarId = SteamFriends.GetLargeFriendAvatar(FriendID);
			SteamUtils.GetImageSize(avatarId, out uint avatarW, out uint avatarH);
			byte[] avatarArr = new byte[avatarW * avatarH * 4];
			if (SteamUtils.GetImageRGBA(avatarId, avatarArr, (int)(avatarW * avatarH * 4))) {
				Avatar = new Sprite(new Texture(new Image(avatarW, avatarH, avatarArr)));
				Avatar.Texture.Smooth = true;
				// Fits any width to 120 pixels; a 240-pixel image gets scale 0.5.
				float scale = 120f / avatarW;
				Avatar.Scale = new Vector2f(scale, scale);
				Avatar.Position = new Vector2f(3, 3);
				AvatarContainer.AddChild(Avatar, true);
			}
		}

		public void UpdateName() {
			FriendName.DisplayedString = SteamFriends.GetFriendPersonaName(FriendID);
			FriendName.Font = Fonts.GetBestFitFont(FriendName.DisplayedString);
			// Resetting to 40 first lets a shorter new name grow back before it is refitted.
			FriendName.CharacterSize = 40;
			FloatRect r = FriendName.GetLocalBounds();
			while (r.Width + 150 >= 540) {
				FriendName.CharacterSize--;
				r = FriendName.GetLocalBounds();
			}
		}

		/// <summary>
		/// Refreshes every text from the lobby's current Steam data and, while the host is unknown,
		/// tries to resolve it.
		/// </summary>
		public void UpdateInfo() {
			UpdateName();
			// A host is resolved only once. After that the button gets the lobby and host as
			// arguments and takes input, and the host is shown if they are among FriendIDs.
			if (HostID == new CSteamID(0)) {
				HostID = SteamMatchmaking.GetLobbyOwner(LobbyID);
				if (HostID != new CSteamID(0)) {
					Arguments = new object[] { LobbyID, HostID };
					Enabled = true;
					MouseEnabled = true;
					if (FriendIDs.Contains(HostID)) {
						FriendID = HostID;
						UpdateName();
						UpdateAvatar();
					}
				}
			}

			// Shows members out of the limit, such as "3/4", with its right edge at x 535 and its
			// bottom near y 130.
			PlayerCount.DisplayedString = SteamMatchmaking.GetNumLobbyMembers(LobbyID) + "/" + SteamMatchmaking.GetLobbyMemberLimit(LobbyID);
			FloatRect r = PlayerCount.GetLocalBounds();
			PlayerCount.Position = new Vector2f(535 - r.Width, 130 - r.Height);
			// A missing parent marks the first call, so the text is added and its fade-in starts.
			if (PlayerCount.Parent == null) {
				AddChild(PlayerCount, true);
				PlayerCountTargetAlpha = 255;
			}

			CurrentState.DisplayedString = "";
			int gameState = -1;
			// States 0 and 1 show the level name instead of these entries. For states 2 to 9 the
			// entry is shown, and state 3 gets " - " and the boss name if bossno was valid. A
			// state that is not numeric or is out of range leaves the text empty.
			string[] gameStateStr = new string[] { "LVL", "LVL", Language.STATUS_2, Language.STATUS_3, Language.STATUS_4, Language.STATUS_5, Language.STATUS_6, Language.STATUS_7, Language.STATUS_8, Language.STATUS_9 };
			string bossWave = "";
			int bossNo = -1;
			string[] bossNames = new string[] { Language.BOSS_0, Language.BOSS_1, Language.BOSS_2, Language.BOSS_3, Language.BOSS_4, Language.BOSS_5, Language.BOSS_6, Language.BOSS_7 };
			if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "bossno"), out bossNo)) {
				if (bossNo >= 0 && bossNo < bossNames.Length) {
					bossWave = bossNames[bossNo];
				}
			}
			if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "state"), out gameState)) {
				if (gameState >= 0 && gameState < gameStateStr.Length) {
					if (gameState == 0 || gameState == 1) {
						string currentLevel = SteamMatchmaking.GetLobbyData(LobbyID, "level");
						// Only OVERMAP, CHURCH and PUB map to names; any other level value shows
						// nothing.
						currentLevel = currentLevel == "OVERMAP" ? Language.LEVEL_OVERMAP : currentLevel == "CHURCH" ? Language.LEVEL_CHURCH : currentLevel == "PUB" ? Language.LEVEL_PUB : "";
						CurrentState.DisplayedString = currentLevel;
					} else {
						if (gameState == 3 && bossWave != "") {
							CurrentState.DisplayedString = gameStateStr[gameState] + " - " + bossWave;
						} else {
							CurrentState.DisplayedString = gameStateStr[gameState];
						}
					}
				}
			}
			CurrentState.Font = Fonts.GetBestFitFont(CurrentState.DisplayedString);
			r = CurrentState.GetLocalBounds();
			CurrentState.Position = new Vector2f(150, 75);
			// Steps down two points at a time until the width is under 375.
			while (r.Width >= 375) {
				CurrentState.CharacterSize -= 2;
				r = CurrentState.GetLocalBounds();
			}
			if (CurrentState.Parent == null) {
				AddChild(CurrentState, true);
				CurrentStateTargetAlpha = 255;
			}

			CurrentArea.DisplayedString = "";
			// Area codes 0 to 4 pick a name; other or non-numeric values leave the text empty.
			int gameArea = -1;
			string[] gameAreaStr = new string[] { Language.AREA_0, Language.AREA_1, Language.AREA_2, Language.AREA_3, Language.AREA_4 };
			if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "area"), out gameArea)) {
				if (gameArea >= 0 && gameArea < gameAreaStr.Length) {
					CurrentArea.DisplayedString = gameAreaStr[gameArea];
				}
			}
			r = CurrentArea.GetLocalBounds();
			CurrentArea.Position = new Vector2f(150, 105);
			while (r.Width >= 340) {
				CurrentArea.CharacterSize -= 2;
				r = CurrentArea.GetLocalBounds();
			}
			if (CurrentArea.Parent == null) {
				AddChild(CurrentArea, true);
				// CurrentArea's alpha follows CurrentState's in Update, so the state target is
				// what fades the area in.
				CurrentStateTargetAlpha = 255;
			}

			// The difficulty is shown as the raw lobby string, with its right edge at x 535 near
			// the top.
			Difficulty.DisplayedString = SteamMatchmaking.GetLobbyData(LobbyID, "difficulty");
			Difficulty.Font = Fonts.GetBestFitFont(Difficulty.DisplayedString);
			r = Difficulty.GetLocalBounds();
			Difficulty.Position = new Vector2f(535 - r.Width, r.Height - 4);
			if (Difficulty.Parent == null) AddChild(Difficulty, true);
		}

		/// <summary>
		/// If the added friend is the host, the panel switches to showing the host.
		/// </summary>
		public void AddPlayer(CSteamID steamID) {
			FriendIDs.Add(steamID);
			if (steamID == HostID) {
				FriendID = HostID;
				UpdateName();
				UpdateAvatar();
			}
		}

		public override void OnMouseMoved(object sender, MouseMoveEventArgs e) {
			Vector2f globalPos = GlobalPosition();
			// The hit rectangle is rebuilt on each mouse move from the panel's current global
			// position, because the panel moves and animates.
			HitRect = new FloatRect(globalPos.X, globalPos.Y, Back.Size.X, Back.Size.Y);
			base.OnMouseMoved(sender, e);
		}

		public override void Select(int joystickID = -1) {
			base.Select(joystickID);
			// A 3-pixel outline marks the selected item, and Unselect removes it.
			Back.OutlineThickness = 3;
		}

		public override void Unselect(int joystickID = -1) {
			base.Unselect(joystickID);
			Back.OutlineThickness = 0;
		}
	}
}
