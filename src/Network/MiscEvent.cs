/*
 * Holds one game event, with its arguments either as a list of objects or as a private copy of a
 * network buffer, and Dispatch applies it to the game according to EventID. The effects include
 * showing round results, changing the overworld map, resetting boss progress, running screen
 * fades, updating defence waves and updating Steam stats, leaderboards and achievements. The
 * mini-game result cases read Args, and the boss, defence, leaderboard and achievement cases read
 * NetBufferArgs in order. Each read moves the buffer position, so dispatching the same instance
 * twice would start reading after the values the first call used.
 */
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using TALBETRA.Effects;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI;

namespace TALBETRA.Network
{
    internal class MiscEvent
    {
        private Game Game;
        /// <summary>
        /// Each constructor sets only one of Args and NetBufferArgs, and the other stays null.
        /// </summary>
        public List<object> Args;
        public NetBuffer NetBufferArgs;
        public Client Source;
        /// <summary>
        /// None matches no case in Dispatch, so an event left at None does nothing.
        /// </summary>
        public MiscEventType EventID = MiscEventType.None;

        public MiscEvent(Game Game, MiscEventType eventID, Client source, params object[] args)
        {
            this.Game = Game;
            EventID = eventID;
            // ToList copies the params array into a new list, so later changes to the caller's
            // array do not reach the event.
            Args = args.ToList();
            Source = source;
        }

        public MiscEvent(Game Game, MiscEventType eventID, Client source, NetBuffer args)
        {
            this.Game = Game;
            EventID = eventID;
            // The clone has its own data and read position, so reading it here does not move the
            // caller's buffer.
            NetBufferArgs = NetUtils.CloneNetBuffer(args);
            Source = source;
        }

        public void Dispatch()
        {
            switch (EventID)
            {
                case MiscEventType.MiniGameClearedMayhem:
                    // Args[1] must be a boxed float, because an unboxing cast of any other boxed
                    // type, such as double, throws. Args[0] becomes null through as if it is not a
                    // List<uint>.
                    RoundResultsMayhem results = new RoundResultsMayhem(Game, Args[0] as List<uint>, 8, (float)Args[1]);
                    Game.HUD.AddTempUI(results);
                    break;

                case MiscEventType.MiniGameClearedSurfing:
                    // Each of the three arguments must be boxed exactly as a short, so a boxed int
                    // throws on unboxing.
                    RoundResultsSurfing surfResults = new RoundResultsSurfing(Game, (short)Args[0], (short)Args[1], (short)Args[2], 8);
                    Game.HUD.AddTempUI(surfResults);
                    break;

                case MiscEventType.OverMap_CutVines:
                    // This return leaves Dispatch entirely when no overworld level is loaded.
                    if (Game.OverworldLevel == null) return;
                    (Game.OverworldLevel as OverMap).CutVines();
                    break;

                case MiscEventType.OverMap_RepairedBridge:
                    if (Game.OverworldLevel == null) return;
                    ScreenFade fade = new ScreenFade(Game, 0, 3.0f, true);
                    // The overmap's bridge handler runs only when the fade raises End.
                    fade.End += (Game.OverworldLevel as OverMap).OnBridgeRepairFadeOut;
                    Game.Layer_GUI2.AddChild(fade);
                    break;

                case MiscEventType.Boss_Revived:
                    // The first byte selects the boss. Each case clears that boss's kill flag for
                    // the sending client's player and, if an overworld is loaded, resets the
                    // matching map object. Values outside 0 to 4 do nothing.
                    int bossID = NetBufferArgs.ReadByte();
                    switch (bossID)
                    {
                        case 0:
                            if (Source.Player != null) Source.Player.Progress.KilledMacheteSlinger = false;
                            if (Game.OverworldLevel != null) (Game.OverworldLevel as OverMap).Farmhouse.GotoAndStop(1);
                            break;

                        case 1:
                            if (Source.Player != null) Source.Player.Progress.KilledFatBoss = false;
                            if (Game.OverworldLevel != null) (Game.OverworldLevel as OverMap).SawMillDeadBoss.Visible = false;
                            break;

                        case 2:
                            if (Source.Player != null) Source.Player.Progress.KilledFisherman = false;
                            if (Game.OverworldLevel != null) (Game.OverworldLevel as OverMap).Fisherman.GotoAndStop(1);
                            break;

                        case 3:
                            if (Source.Player != null) Source.Player.Progress.KilledGoliath = false;
                            // Goliath is checked separately because this map object can be null
                            // while the overworld exists.
                            if (Game.OverworldLevel != null && (Game.OverworldLevel as OverMap).Goliath != null) (Game.OverworldLevel as OverMap).Goliath.Revive();
                            break;

                        case 4:
                            if (Source.Player != null) Source.Player.Progress.KilledSurgeon = false;
                            if (Game.OverworldLevel != null) (Game.OverworldLevel as OverMap).Hospital.GotoAndStop(1);
                            break;
                    }
                    break;

                case MiscEventType.Fade_Out_In:
                    ScreenFade fade2 = new ScreenFade(Game, 2, 4, true);
                    Game.Layer_GUI2.AddChild(fade2);
                    break;

                case MiscEventType.DefenceWaveBar_Update:
                    // The first byte is read here and passed separately, and the buffer is passed
                    // on already past it, so the handler reads the rest. If the bar is missing,
                    // nothing is read.
                    if (Game.HUD?.DefenceWaveBar != null) Game.HUD.DefenceWaveBar.OnNetworkMiscEvent(NetBufferArgs.ReadByte(), NetBufferArgs);
                    break;

                case MiscEventType.DefenceWaveBreak:
                    // The byte is a one-based music index. For example, 3 plays Music[2], while 0
                    // gives -1, fails the range check and leaves the music unchanged.
                    int newIndex = NetBufferArgs.ReadByte() - 1;
                    if (Game.Level as BaseDefenceLevel != null)
                    {
                        if (newIndex >= 0 && newIndex < Assets.Music.Count) Audio.PlayMusic(Assets.Music[newIndex]);
                        Game.Level.LightUpExits();
                        (Game.Level as BaseDefenceLevel).CleanUpDecals();                   
                    }
                    // This byte is read whether or not the level is a defence level, so the read
                    // order stays the same in both cases.
                    int numWaveCleared = NetBufferArgs.ReadByte();
                    if (numWaveCleared > 0)
                    {
                        if (Game.Player?.SaveData.Stats != null) Game.Player.SaveData.Stats.WavesCleared += numWaveCleared;
                        // Steam Stat
                        if (Steamworks.SteamUserStats.GetStat("waves_cleared", out int waves))
                        {
                            // The new total goes both to the stat and to the leaderboard, and
                            // KeepBest means a lower upload does not replace a higher stored
                            // score.
                            waves += numWaveCleared;
                            Steamworks.SteamUserStats.SetStat("waves_cleared", waves);
                            Steamworks.SteamUserStats.UploadLeaderboardScore(Game.SteamLeaderboard_WavesCleared, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, waves, new int[0], 0);
                            // Achievement
                            if (waves >= 20 && Steamworks.SteamUserStats.GetAchievement("BD_WAVES200", out bool ach15) && !ach15)
                            {
                                Steamworks.SteamUserStats.SetAchievement("BD_WAVES20");
                                if  (waves >= 100)
                                {
                                    Steamworks.SteamUserStats.SetAchievement("BD_WAVES100");
                                    if (waves >= 200) Steamworks.SteamUserStats.SetAchievement("BD_WAVES200");
                                }
                                Steamworks.SteamUserStats.StoreStats();
                            }
                        }
                    }

                    // The save runs on every wave break, including when no waves were cleared.
                    Game.Save.SaveGames();
                    break;

                case MiscEventType.OverMap_TowerBridge_Teleport:
                    ScreenFade fade3 = new ScreenFade(Game, 2, 4.0f, true);
                    fade3.End += OnTowerBridgeFade;
                    Game.Layer_GUI2.AddChild(fade3);
                    break;

                case MiscEventType.Leaderboard_WizardTime:
                    // The time is read as Int32 and then the player count as a byte. The count is
                    // uploaded as the single detail value, which is why the detail count is 1.
                    int time = NetBufferArgs.ReadInt32();
                    int playerCount = NetBufferArgs.ReadByte();
                    Steamworks.SteamUserStats.UploadLeaderboardScore(Game.SteamLeaderboard_WizardClearTime, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, time, new int[] { playerCount }, 1);
                    break;

                case MiscEventType.Achievement:
                    // Only achievement index 0 is handled, and other values are read and ignored.
                    int achievement = NetBufferArgs.ReadByte();
                    switch (achievement)
                    {
                        case 0:
                            Steamworks.SteamUserStats.SetAchievement("BD_EGGCELLENT_DEFENCE");
                            Steamworks.SteamUserStats.StoreStats();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// When the fade ends, this moves the first player's overmap character to one of two fixed
        /// points chosen by its Y. For example, Y 700 goes to (4073, 485) and Y 500 goes to (4298,
        /// 880). RemotePosition is set to the same point, and each MapRupert follower is snapped
        /// after it. The handler then unsubscribes, so a later End from the same fade does not
        /// teleport again.
        /// </summary>
        private void OnTowerBridgeFade(object sender, System.EventArgs e)
        {
            TALBETRA.Audio.PlaySound("misc/Poof.ogg", 0, -1, 0.7f, 1.4f);
            if (Game.Players.Count > 0 && Game.Players[0]?.OverMapCharacter != null)
            {
                if (Game.Players[0].OverMapCharacter.Y > 600) Game.Players[0].OverMapCharacter.Position = new SFML.System.Vector2f(4073, 485);
                else Game.Players[0].OverMapCharacter.Position = new SFML.System.Vector2f(4298, 880);
                Game.Players[0].OverMapCharacter.RemotePosition = Game.Players[0].OverMapCharacter.Position;
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.OverMapCharacter is MapRupert follower) follower.SnapFollow();
                }
            }
            (sender as ScreenFade).End -= OnTowerBridgeFade;
        }
    }
}
