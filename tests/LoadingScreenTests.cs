using TALBETRA;
using TALBETRA.UI;
using Xunit;

public class LoadingScreenTests
{
    [Fact]
    public void TheLoadingScreenFinishesFadingInAtSixtyFramesASecond()
    {
        // Level changes and encounters wait for FadeEnd before they load the next level.
        var screen = new LoadingScreen(TestGame.InLevel(Game.LEVEL.CHURCH));
        bool faded = false;
        screen.FadeEnd += (sender, e) => faded = true;
        for (int frame = 0; frame < 120 && !faded; frame++)
            screen.Update(1 / 60f);
        Assert.True(faded);
    }
}
