/*
 * Loads the game's packed assets through the same static Graphics, Audio, Fonts and Assets calls
 * the game makes. It checks animated sprites and their named nodes, cached sound and music
 * buffers, and font choice by text. The last test walks every name in assets/names.txt and
 * collects the failures, so one run reports every asset that will not load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Display;
using Xunit;

public class AssetTests
{
    [Fact]
    public void SpritesGiveTheFramesAndNodesTheirCallersLookUp()
    {
        var menu = Graphics.GetAnimatedSprite(null, "gui/menu/main/main.xml");
        Assert.NotNull(menu.GetNode("shadow"));
        Assert.NotNull(menu.GetNode("character"));
        Assert.Equal(8, menu.GetNode("smoke").TotalFrames);

        var button = Graphics.GetAnimatedSprite(null, "gui/button/exit.xml");
        button.SetFrame(3);
        Assert.Equal(3, button.CurrentFrame);

        // Rupert's states are nested animations; the game reaches his limbs through Model.Anim
        var rupert = Graphics.GetAnimatedSprite(null, "character/rupert/rupert.xml");
        rupert.SetFrame(50);
        Assert.NotNull(rupert.Anim.GetNode("head").GetNode("hat"));
        // Nodes are looked up two levels deep: a limb node on Anim, then a child node of that
        // limb.
        Assert.NotNull(rupert.Anim.GetNode("armfront").GetNode("hand2"));
        // projSpawnPos has to come back as a NodePoint, not just any node type.
        Assert.IsType<NodePoint>(rupert.Anim.GetNode("armback").GetNode("projSpawnPos"));
    }

    [Fact]
    public void SoundsComeFromTheAudioArchiveAndMusicFromTheMusicArchive()
    {
        var splat = Audio.GetSoundBuffer(Assets.Sounds_Splat2[0]);
        Assert.True(splat.Duration.AsSeconds() > 0);
        // Asking twice returns the same instance, so buffers are cached by name rather than
        // reloaded.
        Assert.Same(splat, Audio.GetSoundBuffer(Assets.Sounds_Splat2[0]));
        // The second argument chooses the music archive: Music_Title loads with true and is null
        // with false, so the two archives are searched separately.
        Assert.True(Audio.GetSoundBuffer(Assets.Music_Title, true, false).Duration.AsSeconds() > 0);
        Assert.Null(Audio.GetSoundBuffer(Assets.Music_Title, false, false));
    }

    [Fact]
    public void TextIsSetInTheArchivesFontsWithJapaneseInItsOwn()
    {
        Assert.True(new Text("GIBZ", Fonts.Default, 40).GetLocalBounds().Width > 0);
        // Latin text gets ComicBook while katakana gets mplus, so GetBestFitFont chooses by the
        // characters it is given.
        Assert.Same(Fonts.ComicBook, Fonts.GetBestFitFont("Zombies"));
        Assert.Same(Fonts.mplus, Fonts.GetBestFitFont("ゾンビ"));
    }

    [Fact]
    public void EveryNameInTheAssetListLoads()
    {
        var failed = new List<string>();
        string section = "";
        // The list is read from two folders above the test binary's directory, so the test depends
        // on that build output layout.
        foreach (var line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../assets/names.txt")))
        {
            // Indented lines are nodes, which load with their sprite
            if (line.Trim() == "" || line.StartsWith("#") || char.IsWhiteSpace(line[0]))
                continue;
            // A bracketed line sets the section for the names after it, up to the next bracketed
            // line.
            if (line.StartsWith("["))
            {
                section = line;
                continue;
            }
            // Graphics lines carry more after a space, so only the first word is the name; other
            // sections take the whole trimmed line.
            string name = section == "[graphics]" ? line.Split(' ')[0] : line.Trim();
            try
            {
                // Music passes the music-archive flag and audio does not; folders are checked on
                // disk, and otherwise the extension decides between sprite data, texture or font.
                if (section == "[audio]" || section == "[music]")
                    Assert.NotNull(Audio.GetSoundBuffer(name, section == "[music]", false));
                else if (section == "[folders]")
                    Assert.True(Directory.Exists(name));
                else if (name.EndsWith(".xml"))
                    Assert.NotEmpty(Graphics.GetAnimatedSpriteData(name).Frames);
                else if (name.EndsWith(".png"))
                    Graphics.GetTexture(name);
                else
                    new Font(Assets.AssetStream(name));
            }
            catch (Exception)
            {
                // An Assert failing inside the try is caught here too, so every bad name is
                // gathered and reported in one list.
                failed.Add(name);
            }
        }
        Assert.Empty(failed);
    }
}
