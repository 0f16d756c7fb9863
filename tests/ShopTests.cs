using System;
using System.IO;
using System.Linq;
using Steamworks;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Levels;
using TALBETRA.UI;
using Xunit;

public class ShopTests
{
    // The pub with a player on a fresh save holding the given money, as PLAY leaves it, and the
    // barkeep's shop opened as Pub.OnTriggerActivate opens it. Saves go to the Steam stand-in's
    // cloud folder, a fresh one for this process.
    static (Game, Player, HubShop) BarkeepWith(int money)
    {
        if (Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") == null)
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Path.GetTempPath(), "steam-shoptests-" + Guid.NewGuid()));
        SteamAPI.Init();

        var game = TestGame.InLevel(Game.LEVEL.PUB);
        Language.Default();
        Language.AutomateDuplicateLines();
        game.Save = new Save(game);
        var save = game.Save.NewGame("Barfly " + Guid.NewGuid().ToString("N").Substring(0, 8));
        save.Money = money;
        save.Progress.SpentMoney = true; // otherwise the bed is the hardcore run's free one
        game.Players.Clear();
        var player = game.SpawnPlayer(0, -1, saveData: save);
        game.Player = player;
        game.HUD = new HeadsUpDisplay(game);

        var shop = new HubShop(game, 0, (int)Hub.HubLevel.PUB, Language.DIALOG_BARKEEP, 1);
        game.HubShop = shop;
        return (game, player, shop);
    }

    [Fact]
    public void ABedBoughtFromTheBarkeepIsPaidForAndKeptInTheSave()
    {
        var (game, player, shop) = BarkeepWith(1000);
        var bed = shop.ShopItems.Single(i => i.ItemID == HubShop.Item.Pub_Bed);
        Assert.Equal(600, bed.Price);

        bed.Buy();
        Assert.Equal(400, player.Money);
        Assert.False(bed.Enabled);

        game.Save.SaveGame(player, true, false);
        var loaded = new Save(null);
        loaded.LoadGames();
        var back = loaded.Saves.Single(s => s.CharacterName == player.SaveData.CharacterName);
        Assert.Equal(400, back.Money);
        Assert.True(back.Progress.UnlockedPubBed);
    }

    [Fact]
    public void AnItemDearerThanThePlayersMoneyIsNotBought()
    {
        var (game, player, shop) = BarkeepWith(599);
        var bed = shop.ShopItems.Single(i => i.ItemID == HubShop.Item.Pub_Bed);

        bed.Buy();
        Assert.Equal(599, player.Money);
        Assert.True(bed.Enabled);
        Assert.False(player.Progress.UnlockedPubBed);
    }
}
