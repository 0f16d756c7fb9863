/*
 * Draws a small display tree into a 32 by 32 texture and reads pixels back to check parent
 * transforms and hidden children.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using Xunit;

public class DisplayObjectTests
{
    static Color PixelAt(RenderTexture target, uint x, uint y) => target.Texture.CopyToImage().GetPixel(x, y);

    [Fact]
    public void ChildrenAreDrawnThroughTheParentsTransformAndHiddenChildrenAreSkipped()
    {
        using var target = new RenderTexture(32, 32);
        var parent = new DisplayObject();
        parent.SetPosition(10, 4);
        parent.AddChild(new RectangleShape(new Vector2f(4, 4)) { FillColor = Color.Red });
        var hidden = new DisplayObject { Visible = false };
        hidden.AddChild(new RectangleShape(new Vector2f(4, 4)) { FillColor = Color.Green, Position = new Vector2f(20, 20) });
        parent.AddChild(hidden);

        target.Clear(Color.Black);
        parent.Draw(target, RenderStates.Default);
        target.Display();

        // The parent's offset puts red over 10 to 14 and 4 to 8; (31, 25) lies in the hidden green
        // square at 20 + 10, 20 + 4.
        Assert.Equal(Color.Red, PixelAt(target, 11, 5));
        Assert.Equal(Color.Black, PixelAt(target, 1, 1));
        Assert.Equal(Color.Black, PixelAt(target, 31, 25));
    }
}
