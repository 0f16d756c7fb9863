using System;
using System.IO;
using System.Reflection;
using Lidgren.Network;
using Steamworks;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Network;
using Xunit;

// The message rules online play rests on, as Connection.ReadMessage takes them from a peer. A peer's
// Client needs the Steam stand-in signed in (it asks for the peer's name): one local user in a folder
// of its own.
public class NetworkTests
{
    class Probe : Entity
    {
        public int EventID = -1, Arg = -1;
        public Probe(Game game) : base(game) { }
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args) { EventID = eventID; Arg = args.ReadInt32(); }
    }

    static Connection Conn(Game game, out Client host)
    {
        if (!SteamAPI.IsSteamRunning())
        {
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Path.GetTempPath(), "steam-tests-" + Guid.NewGuid()));
            Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_ID", "4242");
            Assert.True(SteamAPI.Init());
        }
        Language.Default();
        var conn = new Connection(game);
        host = new Client(new CSteamID(4343), 0);
        conn.Clients.Add(host);
        return conn;
    }

    // As Connection.CheckChannel hands a packet on: a fresh buffer over the bytes received.
    static void Receive(Connection conn, Client sender, DataMessageType type, Action<NetBuffer> write)
    {
        var sent = new NetBuffer();
        sent.Write((byte)type);
        write(sent);
        var msg = new NetBuffer { Data = sent.Data, LengthBytes = sent.LengthBytes };
        typeof(Connection).GetMethod("ReadMessage", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(conn, new object[] { msg, sender, sender != null ? sender.SteamID : CSteamID.Nil });
    }

    static string Status(Connection conn) =>
        (string)typeof(Connection).GetField("CurrentConnStatusMsg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conn);

    [Theory]
    [InlineData(1, "Server is Full.")]
    [InlineData(3, "IN_BOSS_FIGHT")]
    public void AConnectionRequestRefusedByTheHostEndsTheJoinWithItsReason(byte answer, string reason)
    {
        var conn = Conn(TestGame.InLevel(Game.LEVEL.CHURCH), out Client host);
        Assert.Equal("", Status(conn));

        Receive(conn, host, DataMessageType.ConnectionResponse, m => m.Write(answer));

        Assert.Equal(reason == "IN_BOSS_FIGHT" ? Language.UI_SERVER_IN_BOSS_FIGHT : reason, Status(conn));
        Assert.False(string.IsNullOrEmpty(Status(conn)));
    }

    // Back to the shared test game's own connection and players, offline
    static void BackOffline(Game game, Connection oldConn, System.Collections.Generic.List<Player> oldPlayers, Player oldPlayer)
    {
        game.Multiplayer = false;
        game.IsServer = true;
        game.Conn = oldConn;
        foreach (Player p in game.Players)
            p.Character?.Parent?.RemoveChild(p.Character);
        game.Players.Clear();
        game.Players.AddRange(oldPlayers);
        game.Player = oldPlayer;
        game.Camera.Stop();
    }

    [Fact]
    public void AnObjectEventReachesItsObjectOnlyFromAPeerInTheSessionAndOnDispatch()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        var conn = Conn(game, out Client host);
        var probe = new Probe(game);
        game.Layer_Objects.AddChild(probe);
        probe.SyncOverNetwork(300);

        Receive(conn, null, DataMessageType.ObjectEvent, m => { m.Write((short)300); m.Write((byte)7); m.Write(1234); });
        conn.DispatchPendingObjectEvents();
        Assert.Equal(-1, probe.EventID);

        Receive(conn, host, DataMessageType.ObjectEvent, m => { m.Write((short)300); m.Write((byte)7); m.Write(1234); });
        Assert.Equal(-1, probe.EventID);
        conn.DispatchPendingObjectEvents();
        Assert.Equal((7, 1234), (probe.EventID, probe.Arg));
        game.Layer_Objects.RemoveChild(probe);
    }
    // The smallest joined pair the code offers in one process: the two ends of Game.SpawnPlayer,
    // the host's for its own player and the joining machine's for the player the host's spawn
    // message names as its own.
    [Fact]
    public void OnlineAPlayerSpawnsSyncedInItsLevelWithItsClientAndAJoinersCameraFollowsIt()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        Player oldPlayer = game.Player;
        var conn = Conn(game, out Client host);
        var me = new Client(new CSteamID(4242), 1);
        conn.Clients.Add(me);
        game.Conn = conn;
        game.Multiplayer = true;
        try
        {
            conn.Client = host;
            game.IsServer = true;
            Player hosting = game.SpawnPlayer(0, -1, "Alice");
            Assert.Equal(game.Level.ID, hosting.LevelID);
            Assert.Same(host, hosting.Client);
            Assert.Same(hosting.Character, game.GetEntityViaNetworkID((short)hosting.Character.NetworkID));

            conn.Client = me;
            game.IsServer = false;
            Player joined = game.SpawnPlayer(1, 77, "Bob");
            Assert.Same(me, joined.Client);
            Assert.Same(joined.Character, game.GetEntityViaNetworkID(77));
            Assert.Same(joined.Character, game.Camera.Target);
        }
        finally
        {
            game.Multiplayer = false;
            game.IsServer = true;
            game.Conn = oldConn;
            for (int i = game.Players.Count - 1; i >= 0; i--)
            {
                game.Players[i]?.Character?.Parent?.RemoveChild(game.Players[i].Character);
                if (i > 0) game.Players.RemoveAt(i);
            }
            game.Player = oldPlayer;
            game.Camera.Stop();
        }
    }

    // An object made while only the host played is in reach of a character of a machine that
    // joined after it, as the third player (the second another machine's)
    [Fact]
    public void OnlineAnObjectMadeBeforeTwoPlayersJoinedComesInReachOfTheThirdsCharacter()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        Player oldPlayer = game.Player;
        var oldPlayers = new System.Collections.Generic.List<Player>(game.Players);
        var conn = Conn(game, out Client host);
        var me = new Client(new CSteamID(4242), 2);
        conn.Clients.Add(new Client(new CSteamID(4444), 1));
        conn.Clients.Add(me);
        game.Conn = conn;
        game.Multiplayer = true;
        try
        {
            conn.Client = host;
            game.SpawnPlayer(0, -1, "Alice");
            Assert.Single(game.Players);
            var pipe = new TALBETRA.Entities.Objects.Pickups.MeleeWeaponPickup(game, 2);
            game.Layer_Objects.AddChild(pipe);

            conn.Client = me;
            game.IsServer = false;
            game.SpawnPlayer(1, 76, "Bob");
            Player joined = game.SpawnPlayer(2, 77, "Carol");
            pipe.Position = joined.Character.Position;
            pipe.Update(1 / 60f);
            Assert.True(((TALBETRA.Entities.Characters.Rupert)joined.Character).ClosestInteractable(pipe));
        }
        finally
        {
            BackOffline(game, oldConn, oldPlayers, oldPlayer);
        }
    }

    // A client follows the host into a level (Connection's ChangeLevel message marks the host's
    // player as in it, OnChangeLevelFadeEnd changes level and tells Game whether a fight goes on):
    // the host's character is there under its network id, the yard is barricaded for the fight,
    // and the host's EncounterCleared message takes the barricade away.
    [Fact]
    public void OnlineAClientFollowingTheHostGetsItsCharacterAndTheFightsBarricadeUntilTheHostClearsIt()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        Player oldPlayer = game.Player;
        var oldPlayers = new System.Collections.Generic.List<Player>(game.Players);
        var conn = Conn(game, out Client host);
        conn.Client = new Client(new CSteamID(4242), 1);
        conn.Clients.Add(conn.Client);
        var alice = new Player(null, "Alice") { CharacterNetworkID = 40, LevelID = 21 };
        game.Players.Clear();
        game.Players.Add(alice);
        game.Players.Add(game.Player = new Player(null, "Bob"));
        game.Conn = conn;
        game.Multiplayer = true;
        game.IsServer = false;
        try
        {
            game.ChangeLevel(Game.LEVEL.CHURCH_YARD, 21);
            Assert.NotNull(alice.Character);
            Assert.Same(alice.Character, game.GetEntityViaNetworkID(40));
            Assert.NotNull(game.Player.Character);

            game.OnJoinedServerInEncounter(true);
            var yard = Assert.IsType<TALBETRA.Levels.ChurchYard>(game.Level);
            Assert.False(yard.BarricadeRemoved);
            Receive(conn, host, DataMessageType.EncounterCleared, m => m.Write((byte)EncounterClearReturn.ClearedEverything));
            Assert.True(yard.BarricadeRemoved);
        }
        finally
        {
            BackOffline(game, oldConn, oldPlayers, oldPlayer);
        }
    }

    // The host taking the others to its new level (a respawn's has no fade of its own) waits for
    // them: the client's ClientJoinedLevel answer ends the wait only while the host waits.
    [Fact]
    public void OnlineTheHostTakingAClientToItsNewLevelWaitsForIt()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        var oldPlayers = new System.Collections.Generic.List<Player>(game.Players);
        var conn = Conn(game, out Client bobClient);
        conn.Clients.Clear();
        conn.Client = conn.AddClient(new CSteamID(4242));
        conn.Clients.Add(bobClient = new Client(new CSteamID(4343), 1));
        var bob = new Player(null, "Bob");
        game.Players.Clear();
        game.Players.Add(game.Player);
        game.Players.Add(bob);
        game.Conn = conn;
        game.AIManager = new TALBETRA.Entities.AI.AIManager(game);
        game.Multiplayer = true;
        try
        {
            game.ChangeLevelNetworkEvent(-1);
            Assert.Equal(game.Level.ID, bob.LoadingIntoLevelID);
            Assert.True(game.IsWaiting());
        }
        finally
        {
            game.Multiplayer = false;
            game.Conn = oldConn;
            game.Players.Clear();
            game.Players.AddRange(oldPlayers);
            game.LoadingScreen?.Parent?.RemoveChild(game.LoadingScreen);
            game.LoadingScreen = null;
        }
    }

    // This machine joined as client 1 (Bob) with the host's player Alice, both in the church yard
    // (level 21); back offline after the test.
    static void AsTheJoinerWithAlice(Action<Game, Connection, Client, Player> test)
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        Player oldPlayer = game.Player;
        var oldPlayers = new System.Collections.Generic.List<Player>(game.Players);
        var conn = Conn(game, out Client host);
        conn.Client = new Client(new CSteamID(4242), 1);
        conn.Clients.Add(conn.Client);
        var alice = new Player(null, "Alice") { CharacterNetworkID = 40, LevelID = 21 };
        game.Players.Clear();
        game.Players.Add(alice);
        game.Players.Add(game.Player = new Player(null, new Save(game).NewGame("Bob")));
        game.Conn = conn;
        game.Multiplayer = true;
        try
        {
            game.ChangeLevel(Game.LEVEL.CHURCH_YARD, 21);
            test(game, conn, host, alice);
        }
        finally
        {
            BackOffline(game, oldConn, oldPlayers, oldPlayer);
        }
    }

    // A downed player revived by the other: the host's revive event (36, the reviver's number)
    // starts it on the revived one's machine, which has it up again and gives the reviver back
    // when the revive's animation ends.
    [Fact]
    public void OnlineADownedPlayerRevivedByTheOtherIsUpWhenTheReviveEnds()
    {
        AsTheJoinerWithAlice((game, conn, host, alice) =>
        {
            var bob = game.Player.Character;
            game.WithHUD(() =>
            {
                game.IsServer = true;
                bob.Damage(bob.HealthMax);
                game.IsServer = false;
                Assert.True(bob.IsDead());
                Assert.Null(game.DeathScreen);

                Receive(conn, host, DataMessageType.ObjectEvent, m => { m.Write((short)bob.NetworkID); m.Write((byte)36); m.Write((byte)0); });
                conn.DispatchPendingObjectEvents();
                Assert.False(alice.Character.Visible);
                for (int i = 0; i < 200 && bob.IsDead(); i++)
                    bob.Model.Update(1 / 30f);

                Assert.False(bob.IsDead());
                Assert.True(alice.Character.Visible);
            });
        });
    }

    // The host's shot (event 20: its aim, spawn point, each projectile's angle, target, heavy hit
    // and random number, its network ID) comes out on the joiner as sent, not aimed again there.
    [Fact]
    public void OnlineTheOtherPlayersShotIsReplayedAsItWasFired()
    {
        AsTheJoinerWithAlice((game, conn, host, alice) =>
        {
            var shooter = alice.Character;
            var shot = new System.Collections.Generic.List<object> { 90f, shooter.X, shooter.Y + 1000f, false, (byte)7 };
            Receive(conn, host, DataMessageType.ObjectEvent, m =>
            {
                m.Write((short)shooter.NetworkID);
                m.Write((byte)20);
                foreach (var arg in new object[] { 0f, shooter.X, shooter.Y - 60f, shot, (short)500, (byte)0 })
                    NetUtils.WriteToNetBuffer(m, arg);
            });
            conn.DispatchPendingObjectEvents();
            var projectile = System.Linq.Enumerable.Single(System.Linq.Enumerable.OfType<TALBETRA.Weapons.Projectile>(game.Level.UpdateList));
            Assert.Equal(90f, projectile.StartRotation);
            Assert.Equal(500, projectile.NetworkID);
        });
    }

    // A coin the other player's character takes on the host: the host's messages for it, read back
    // here as the client reads them, reach the client's copy, which pays this machine's player too
    // (the host's Update pays its own).
    [Fact]
    public void OnlineACoinTakenOnTheHostPaysTheClientsPlayerToo()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        Player oldPlayer = game.Player;
        var oldPlayers = new System.Collections.Generic.List<Player>(game.Players);
        var conn = Conn(game, out Client host);
        conn.Clients.Clear();
        // Both ends are this user, so what the host sends comes back here
        conn.Client = conn.AddClient(SteamUser.GetSteamID());
        var me = new Client(SteamUser.GetSteamID(), 1);
        conn.Clients.Add(me);
        game.Players.Clear();
        game.Players.Add(game.Player = new Player(null, new Save(game).NewGame("Bob")));
        game.Conn = conn;
        game.Multiplayer = true;
        try
        {
            game.ChangeLevel(Game.LEVEL.CHURCH);
            int money = game.Player.Money;
            var taken = new TALBETRA.Entities.Objects.Pickups.Coin(game);
            game.Layer_Objects.AddChild(taken);
            taken.Activate(game.Player.Character);
            Assert.Equal(money + 1, game.Player.Money);

            // This machine's player (the host's money message for its own goes to the host's)
            conn.Client = me;
            game.IsServer = false;
            game.Player = new Player(null, new Save(game).NewGame("Carol")) { Character = game.Player.Character };
            money = game.Player.Money;
            var copy = new TALBETRA.Entities.Objects.Pickups.Coin(game);
            copy.SyncOverNetwork(taken.NetworkID);
            game.Layer_Objects.AddChild(copy);
            foreach (int channel in new[] { Connection.CHANNEL_MAIN, Connection.CHANNEL_EVENT })
                typeof(Connection).GetMethod("CheckChannel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(conn, new object[] { channel });
            conn.DispatchPendingObjectDespawns();
            conn.DispatchPendingObjectEvents();

            Assert.Equal(money + 1, game.Player.Money);
            Assert.Null(copy.Parent);
        }
        finally
        {
            BackOffline(game, oldConn, oldPlayers, oldPlayer);
        }
    }

    // A joiner numbers the clients by their slots in the host's list (InitServerInfo): past a slot
    // that a player who left freed, it is the third client.
    [Fact]
    public void OnlineAJoinerTakesItsClientNumberFromItsSlotInTheHostsList()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        SaveData oldData = game.Save.Data;
        var conn = Conn(game, out Client host);
        game.Conn = conn;
        game.Save.Data = new Save(game).NewGame("Bob");
        try
        {
            Receive(conn, host, DataMessageType.InitServerInfo, m =>
            {
                m.Write((byte)3);
                m.Write((ulong)0);
                m.Write(SteamUser.GetSteamID().m_SteamID);
                m.Write((byte)Game.LEVEL.CHURCH); m.Write((byte)0); m.Write((byte)0); m.Write((byte)4); m.Write((byte)0); m.Write(false);
            });

            Assert.Equal(2, conn.Client.ClientNo);
            Assert.Same(conn.Client, conn.GetClient(2));
        }
        finally
        {
            game.Conn = oldConn;
            game.Save.Data = oldData;
        }
    }

    // The host crossing the tower bridge takes the map's players across (its MiscEvent), while a
    // third player is in another level with that level's character.
    [Fact]
    public void OnlineTheHostsTowerBridgeCrossingMovesItOnTheMapWhileAPlayerIsInALevel()
    {
        Game game = TestGame.InLevel(Game.LEVEL.CHURCH);
        Connection oldConn = game.Conn;
        Player oldPlayer = game.Player;
        var oldPlayers = new System.Collections.Generic.List<Player>(game.Players);
        var conn = Conn(game, out Client host);
        conn.Client = new Client(new CSteamID(4242), 1);
        conn.Clients.Add(conn.Client);
        var alice = new Player(null, new Save(game).NewGame("Alice")) { LevelID = 21 };
        SaveData carolsSave = new Save(game).NewGame("Carol");
        var carol = new Player(null, carolsSave) { LevelID = 22 };
        carol.SetCharacter(new TALBETRA.Entities.Characters.Rupert(game, carolsSave));
        game.Players.Clear();
        game.Players.Add(alice);
        game.Players.Add(game.Player = new Player(null, new Save(game).NewGame("Bob")));
        game.Players.Add(carol);
        game.Conn = conn;
        game.Multiplayer = true;
        game.IsServer = false;
        try
        {
            game.ChangeLevel(Game.LEVEL.OVERMAP, 21);
            var across = alice.OverMapCharacter.Y > 600 ? new SFML.System.Vector2f(4073, 485) : new SFML.System.Vector2f(4298, 880);

            Receive(conn, host, DataMessageType.MiscEvent, m => m.Write((byte)MiscEventType.OverMap_TowerBridge_Teleport));
            conn.Update();
            for (int i = 0; i < 60 && alice.OverMapCharacter.Position != across; i++)
                game.Step(1 / 30f);

            Assert.Equal(across, alice.OverMapCharacter.Position);
        }
        finally
        {
            BackOffline(game, oldConn, oldPlayers, oldPlayer);
        }
    }
}
