/*
 * Round-trips a SaveData through Save's network writer and reader over a Lidgren NetBuffer, then
 * compares the fields, grouped in tuples so that one Equal covers several values.
 */
using Lidgren.Network;
using TALBETRA;
using Xunit;

public class SaveNetworkTests
{
    [Fact]
    public void ASaveSentOverTheNetworkComesBackTheSame()
    {
        var save = new Save(null);
        var data = new SaveData
        {
            ID = 3, CharacterName = "Rupert Jr", Money = 1234, Materials = 56, Female = true, Hat = 7,
            BodyR = 200, CurrentHealth = 42, MapPosX = -310, MapPosY = 77, EncDist = 900, DynamiteAmmo = 4,
        };
        // The unlock lists have different lengths (10, 13 and 5), each with one flag set, so a
        // wrong length or position on the way back shows up.
        data.WeaponUnlocks_Primary = new System.Collections.Generic.List<bool>(new bool[10]) { [2] = true };
        data.WeaponUnlocks_Melee = new System.Collections.Generic.List<bool>(new bool[13]) { [12] = true };
        data.WeaponUnlocks_Sidearm = new System.Collections.Generic.List<bool>(new bool[5]) { [1] = true };
        data.Progress.KilledFatBoss = true;
        data.Progress.KilledFatBossAtDiff = 1;
        data.Progress.WoodWorkerLocation = 2;

        var msg = save.AddSaveDataToNetMessage(data, new NetBuffer());
        var back = save.GetSaveDataFromNetMessage(msg);

        Assert.Equal((data.ID, data.CharacterName, data.Money, data.Materials, data.Female, data.Hat),
            (back.ID, back.CharacterName, back.Money, back.Materials, back.Female, back.Hat));
        Assert.Equal((data.BodyR, data.CurrentHealth, data.MapPosX, data.MapPosY, data.EncDist, data.DynamiteAmmo),
            (back.BodyR, back.CurrentHealth, back.MapPosX, back.MapPosY, back.EncDist, back.DynamiteAmmo));
        Assert.Equal(data.WeaponUnlocks_Primary, back.WeaponUnlocks_Primary);
        Assert.Equal(data.WeaponUnlocks_Melee, back.WeaponUnlocks_Melee);
        Assert.Equal(data.WeaponUnlocks_Sidearm, back.WeaponUnlocks_Sidearm);
        Assert.True(back.Progress.KilledFatBoss);
        // KilledSurgeonAtDiff is never set here, so -5 is what the reader hands back for it.
        Assert.Equal((1, 2, -5), (back.Progress.KilledFatBossAtDiff, back.Progress.WoodWorkerLocation, back.Progress.KilledSurgeonAtDiff));
    }
}
