/*
 * Builds the join-a-friend panel on the main menu, listing lobbies of Steam friends who are
 * playing this app. SetupGraphics does the first scan. Steam callbacks, registered in Init and
 * released in Deinit, fill in lobby data, drop entries for friends who leave or go offline, and
 * trigger rescans through UpdateLobbyList. Each addition or removal rewires controller navigation
 * between the entries and the menu's Play, Host, difficulty and character card controls. Open and
 * Close only set scale and alpha targets, which Update eases toward each frame.
 */
using SFML.Graphics;
using SFML.System;
using Steamworks;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.UI;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    internal class JoinGame : UserInterface
    {
        const ulong AppId = 0; // Steam app id

        MainMenu MainMenu;
        /// <summary>
        /// Targets that Update eases toward; Open and Close set them.
        /// </summary>
        float TargetScale = 0;
        float BackTargetScale = 0;
        byte BackAlphaTarget = 0;
        byte TitleAlphaTarget = 0;

        RectangleShape Back;
        TextOutlined Title;

        /// <summary>
        /// One entry per lobby; friends sharing a lobby are added to the same entry.
        /// </summary>
        public List<LobbyItem> LobbyList;
        Callback<LobbyDataUpdate_t> SteamLobbyDataUpdate;
        Callback<PersonaStateChange_t> SteamPersonaStateChanged;

        public JoinGame(MainMenu mainMenu) : base(mainMenu.Game)
        {
            MainMenu = mainMenu;
            // Builds the graphics only now that MainMenu is set; SetupGraphics returns early while
            // it is null.
            SetupGraphics(false);
            CloseOnEsc = true;
            // The panel is 570 wide, so an origin of 285 positions it by its horizontal centre.
            Origin = new Vector2f(285, 0);
        }

        public override void Init()
        {
            base.Init();
            // Callbacks exist only between Init and Deinit, so lobby and friend updates are
            // handled only while this screen is initialised.
            SteamLobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnSteamLobbyDataUpdate);
            SteamPersonaStateChanged = Callback<PersonaStateChange_t>.Create(OnSteamPersonaStateChanged);
        }

        public override void Deinit()
        {
            base.Deinit();
            SteamLobbyDataUpdate.Unregister();
            SteamPersonaStateChanged.Unregister();
            SteamLobbyDataUpdate = null;
            SteamPersonaStateChanged = null;
        }

        public void Open()
        {
            TargetScale = 1;
            // A single entry gets a backdrop at 0.55 of its 340-pixel height, about 187 pixels;
            // any other count gets full height.
            BackTargetScale = LobbyList.Count == 1 ? .55f : 1;
            BackAlphaTarget = 120;
            TitleAlphaTarget = 255;

            // On screens whose height is at least 0.75 of their width, such as 1024×768, the main
            // menu title is hidden and disabled while the panel is open. Wider screens, such as
            // 1920×1080 at 0.5625, keep it.
            if ((float)Game.Size.Y / (float)Game.Size.X >= 0.75f)
            {
                MainMenu.Title.Visible = false;
                MainMenu.Title.Enabled = false;
            }
        }

        public void Close()
        {
            TargetScale = 0;
            BackTargetScale = 0;
            BackAlphaTarget = 0;
            TitleAlphaTarget = 0;

            // Mirrors Open, so the title is restored on the same screens.
            if ((float)Game.Size.Y / (float)Game.Size.X >= 0.75f)
            {
                MainMenu.Title.Visible = true;
                MainMenu.Title.Enabled = true;
            }
        }

        public override void SetupGraphics(bool recreated)
        {
            if (MainMenu == null) return;

            base.SetupGraphics(recreated);
            // A rebuild first clears existing children, and LobbyList starts empty again below, so
            // entries are rediscovered by the scan.
            if (recreated) Clear(false);

            Back = new RectangleShape(new Vector2f(570, 340));
            // The backdrop and title start fully transparent and fade in through Update once
            // opened.
            Back.FillColor = new Color(15, 15, 15, 0);
            AddChild(Back);

            Title = new TextOutlined(Language.UI_JOIN, Fonts.Default, 35, 2F, new Vector2f(0, 2));
            Title.Color = new Color(252, 201, 27);
            Title.OutlineColour = new Color(36, 23, 0);
            FloatRect titleBounds = Title.GetLocalBounds();
            Title.Position = new Vector2f((570F - titleBounds.Width) / 2f, 0);
            Title.SetAlpha(0); ;
            AddChild(Title);


            LobbyList = new List<LobbyItem>();
            if (Game.SteamworksEnabled)
            {
                int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
                for (int i = 0; i < count; ++i)
                {
                    CSteamID friendSteamID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                    // Matches only immediate friends whose current game is this app and who have a
                    // valid lobby.
                    if (SteamFriends.GetFriendGamePlayed(friendSteamID, out FriendGameInfo_t pFriendGameInfo) && pFriendGameInfo.m_steamIDLobby.IsValid()
                        && pFriendGameInfo.m_gameID == new CGameID(AppId)) // Friend is playing OUR game, and they have a lobby
                    {
                        // Friends in a lobby that is already listed join that entry instead of
                        // adding another.
                        LobbyItem lobby = LobbyList.Find((l) => l.LobbyID == pFriendGameInfo.m_steamIDLobby);
                        if (lobby != null) // Add this friend to the lobby list item
                            lobby.AddPlayer(friendSteamID);
                        else
                        {
                            AddLobby(pFriendGameInfo.m_steamIDLobby, friendSteamID);
                            // The scan stops once a new entry brings the list to two.
                            if (LobbyList.Count >= 2) break;
                        }
                    }
                }
            }
        }

        public void AddLobby(CSteamID lobbyID, CSteamID friendID)
        {
            // Requests lobby metadata asynchronously; the answer arrives in
            // OnSteamLobbyDataUpdate, which fills in the entry.
            SteamMatchmaking.RequestLobbyData(lobbyID);

            // Entry ids continue from 15 by list position, and the entry also joins the main
            // menu's component list.
            LobbyItem lobbyItem = new LobbyItem(MainMenu, 15 + LobbyList.Count, lobbyID, SteamMatchmaking.GetLobbyOwner(lobbyID), friendID);
            LobbyList.Add(lobbyItem);
            MainMenu.Components.Add(lobbyItem);
            // Entries stack 150 pixels apart from Y 35, centred at X 285, so the second sits at
            // 185. TargetY starts equal to Y so the new entry does not slide.
            lobbyItem.Position = new Vector2f(285, 35 + (150 * (LobbyList.Count - 1)));
            lobbyItem.TargetY = lobbyItem.Y;
            AddChild(lobbyItem);

            // With the config option set, the panel opens as soon as the first entry appears
            // instead of waiting for lobby data.
            if (Game.Config.OpenJoinAFriendMenuInstantly && TargetScale == 0 && LobbyList.Count > 0)
                Open();

            // Links the new entry below the previous one. The first entry's right link goes to
            // Play, and later entries' to Host.
            if (LobbyList.Count >= 2)
            {
                lobbyItem.ComponentUp = LobbyList[LobbyList.Count - 2];
                LobbyList[LobbyList.Count - 2].ComponentDown = lobbyItem;
            }

            lobbyItem.ComponentRight = LobbyList.Count >= 2 ? MainMenu.Button_Host : MainMenu.Button_Play;

            // Down from the newest entry leads to the first character card when cards exist.
            if (MainMenu.CharacterCards != null && MainMenu.CharacterCards.Count > 0)
            {
                lobbyItem.ComponentDown = MainMenu.CharacterCards[0];
            }
            UpdateLayout();
        }

        public void RemoveLobby(LobbyItem item)
        {
            // Moves selection off the entry before it goes: to the second entry if there are at
            // least two, otherwise to Play.
            if (item.Selected)
            {
                if (LobbyList.Count >= 2) LobbyList[1].Select();
                else MainMenu.Button_Play.Select();
            }

            item.Close();
            LobbyList.Remove(item);

            // Remaining entries get new targets, so those below the removed one slide up.
            for (int i = 0; i < LobbyList.Count; i++)
                LobbyList[i].TargetY = 35 + (150 * i);

            BackTargetScale = LobbyList.Count == 1 ? .55f : 1;

            // An empty list closes the panel.
            if (LobbyList.Count == 0)
                Close();
            UpdateLayout();
        }

        public void UpdateLayout()
        {
            // Without entries, Play and Host lose their left link, the difficulty drop-down points
            // left to the first card, and the first two cards point up to the drop-down.
            if (LobbyList.Count == 0)
            {
                MainMenu.Button_Play.ComponentLeft = null;
                MainMenu.Button_Host.ComponentLeft = null;
                if(MainMenu.DropDown_Difficulty != null)
                    MainMenu.DropDown_Difficulty.ComponentLeft = MainMenu.CharacterCards.Count > 0? MainMenu.CharacterCards[0] : null;
                if(MainMenu.CharacterCards != null)
                {
                    if (MainMenu.CharacterCards.Count > 0) MainMenu.CharacterCards[0].ComponentUp = MainMenu.DropDown_Difficulty;
                    if (MainMenu.CharacterCards.Count > 1) MainMenu.CharacterCards[1].ComponentUp = MainMenu.DropDown_Difficulty;
                }
            }
            else
            {
                // With entries, every menu control leading left or up goes to the first entry, and
                // the last entry leads down to the first card.
                MainMenu.Button_Play.ComponentLeft = LobbyList[0];
                MainMenu.Button_Host.ComponentLeft = LobbyList[0];
                if (MainMenu.DropDown_Difficulty != null)
                    MainMenu.DropDown_Difficulty.ComponentLeft = LobbyList[0];
                if (MainMenu.CharacterCards != null)
                {
                    if (MainMenu.CharacterCards.Count > 0)
                    {
                        MainMenu.CharacterCards[0].ComponentUp = LobbyList[0];
                        LobbyList[LobbyList.Count - 1].ComponentDown = MainMenu.CharacterCards[0];
                    }
                    if (MainMenu.CharacterCards.Count > 1) MainMenu.CharacterCards[1].ComponentUp = LobbyList[0];
                }
            }
        }

        public void UpdateLobbyList()
        {
            if (!Game.SteamworksEnabled) return;

            int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < count; ++i)
            {
                CSteamID friendSteamID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                // Friends already tracked by FriendID are skipped, so only new arrivals are
                // checked.
                if (LobbyList.Exists((l) => l.FriendID == friendSteamID)) continue; // We already know about their lobby
                if (SteamFriends.GetFriendGamePlayed(friendSteamID, out FriendGameInfo_t pFriendGameInfo) && pFriendGameInfo.m_steamIDLobby.IsValid()
                    && pFriendGameInfo.m_gameID == new CGameID(AppId)) // Friend is playing OUR game, and they have a lobby
                {
                    LobbyItem lobby = LobbyList.Find((l) => l.LobbyID == pFriendGameInfo.m_steamIDLobby);
                    if (lobby != null) // Add this friend to the lobby list item
                        lobby.AddPlayer(friendSteamID);

                    else // Add a brand new lobby list item
                    {
                        AddLobby(pFriendGameInfo.m_steamIDLobby, friendSteamID);
                        if (LobbyList.Count >= 2) break;
                    }

                }
            }
        }

        void OnSteamLobbyDataUpdate(LobbyDataUpdate_t callback)
        {
            LobbyItem lobbyItem = LobbyList.Find((l) => l.LobbyID == (CSteamID)callback.m_ulSteamIDLobby);
            // Data for lobbies that are not in the list is ignored.
            if (lobbyItem == null) return;

            lobbyItem.UpdateInfo();
            // The avatar is fetched only once; later updates refresh just the info.
            if (lobbyItem.Avatar == null) lobbyItem.UpdateAvatar();

            // Any data arrival opens the closed panel while it has entries.
            if (TargetScale == 0 && LobbyList.Count > 0)
                Open();
        }

        void OnSteamPersonaStateChanged(PersonaStateChange_t callback)
        {
            // A lone game-server or game-played change, or status plus gone offline (with any
            // other change), drops the friend's lobby; only a game-server change with no entry
            // listed triggers a rescan.
            if (callback.m_nChangeFlags == EPersonaChange.k_EPersonaChangeGameServer ||
                callback.m_nChangeFlags == EPersonaChange.k_EPersonaChangeGamePlayed ||
                callback.m_nChangeFlags.HasFlag(EPersonaChange.k_EPersonaChangeStatus | EPersonaChange.k_EPersonaChangeGoneOffline))
            {
                LobbyItem lobbyItem = LobbyList.Find((l) => l.FriendID == (CSteamID)callback.m_ulSteamID);
                if (lobbyItem != null)
                {
                    // If a join to this friend is pending, it is cancelled before the entry is
                    // removed.
                    if (Game.Conn.AttemptingToJoinSteamID == lobbyItem.FriendID)
                        MainMenu.StopAttemptJoinGame();
                    RemoveLobby(lobbyItem);
                }
                else if (callback.m_nChangeFlags == EPersonaChange.k_EPersonaChangeGameServer)
                    UpdateLobbyList();
            }
            else if (callback.m_nChangeFlags == EPersonaChange.k_EPersonaChangeAvatar)
            {
                // Avatar and name changes are handled only when they are the sole change flag.
                LobbyItem lobbyItem = LobbyList.Find((l) => l.FriendID == (CSteamID)callback.m_ulSteamID);
                if (lobbyItem != null) lobbyItem.UpdateAvatar();
            }
            else if (callback.m_nChangeFlags == EPersonaChange.k_EPersonaChangeName)
            {
                LobbyItem lobbyItem = LobbyList.Find((l) => l.FriendID == (CSteamID)callback.m_ulSteamID);
                if (lobbyItem != null) lobbyItem.UpdateName();
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Closing collapses faster (rate 20) than opening (rate 12).
            if (ScaleY != TargetScale)
                ScaleY = Utils.LinearInterpolate(ScaleY, TargetScale, (TargetScale == 0 ? 20 : 12) * dt);

            // The backdrop grows faster (rate 12) than it shrinks (rate 7). The alphas fade at
            // rates 6 and 8, and the results are cast back to bytes.
            if (Back.Scale.Y != BackTargetScale)
                Back.Scale = new Vector2f(1, Utils.LinearInterpolate(Back.Scale.Y, BackTargetScale, (Back.Scale.Y > BackTargetScale ? 7 : 12) * dt));

            if (Back.FillColor.A != BackAlphaTarget)
                Back.FillColor = new Color(Back.FillColor.R, Back.FillColor.G, Back.FillColor.B, (byte)Utils.LinearInterpolate(Back.FillColor.A, BackAlphaTarget, 6 * dt, true, 1, false));
            if (Title.Color.A != TitleAlphaTarget)
                Title.SetAlpha((byte)Utils.LinearInterpolate(Title.Color.A, TitleAlphaTarget, 8 * dt, true, 1, false));
        }

        public void Enable()
        {
            // Enable lightens each entry's backdrop; Disable darkens it back.
            for (int i = 0; i < LobbyList.Count; i++)
            {
                LobbyList[i].Enabled = true;
                LobbyList[i].Back.FillColor = new Color(100, 100, 100, 120);
            }
        }

        public void Disable()
        {
            for (int i = 0; i < LobbyList.Count; i++)
            {
                LobbyList[i].Enabled = false;
                LobbyList[i].Back.FillColor = new Color(40, 40, 40, 120);
            }
        }

        public void TestAddServer()
        {
            // Adds an entry with default Steam IDs through the normal AddLobby path, exercising
            // layout and navigation.
            AddLobby(new CSteamID(), new CSteamID());
        }

        public void TestRemoveFirstServer()
        {
            // Does nothing on an empty list.
            if (LobbyList.Count == 0) return;
            RemoveLobby(LobbyList[0]);
        }
    }
}
