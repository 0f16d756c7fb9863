using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using Xunit;

public class NodePointTests
{
    // A sprite's named point (e.g. projSpawnPos, where shots leave the gun) is never added as a
    // child; its global position must still go through the parents' transforms.
    [Fact]
    public void APointsGlobalPositionFollowsItsParents()
    {
        var stage = new DisplayObject();
        stage.SetPosition(-485, 0);
        var holder = new DisplayObject();
        holder.SetPosition(1445, 742);
        stage.AddChild(holder);
        holder.AddChild(new RectangleShape(new Vector2f(4, 4)));

        var point = new NodePoint("projSpawnPos", 30, -20, null);
        point.Parent = holder;

        Vector2f global = point.GlobalPosition();

        // The stage offset is the camera's: taking it off gives the point in the level.
        Assert.Equal(new Vector2f(1445 + 30, 742 - 20), global - stage.Position);
    }
}
