
/*
 * Syncs the wizard's head-related animation nodes with its current state. The head node's frame is
 * first set from CurrentHeadS. When that value is 2, a player head is shown with the CurrentHead
 * and CurrentHair frames, and its hat, hatBack and facewear are hidden. That head is found at the
 * top level of Model.Anim during animation frames 60–68 of model frame 6, and inside the head node
 * otherwise. For any other CurrentHeadS value, hood and player-head nodes are hidden instead. Only
 * these node frames and visibility change; the fields it reads are left as they are.
 */
namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        private void UpdateNodes()
        {
            //Head
            var headSprite = Model.Anim.GetNode("head");

            // The head node's frame follows CurrentHeadS in every case, before either branch runs.
            if (headSprite != null)
                headSprite.GotoAndStop(CurrentHeadS);

            if (CurrentHeadS == 2)
            {
                // Both conditions must hold, so this path covers model frame 6 from animation
                // frame 60 onward; any other frame falls to the nested lookup in the else branch.
                if (Model.CurrentFrame == 6 && Model.Anim.CurrentFrame >= 60)
                {
                    // Frames 60 to 68 inclusive use a playerHead placed directly under Model.Anim
                    // rather than inside the head node.
                    if (Model.Anim.CurrentFrame <= 68)
                    {
                        // Each step looks the node up again and checks it for null, so a missing
                        // playerHead only skips that step.
                        headSprite = Model.Anim.GetNode("playerHead");

                        if (headSprite != null)
                            headSprite.GotoAndStop(CurrentHead);

                        // Hair
                        headSprite = Model.Anim.GetNode("playerHead");

                        if (headSprite != null)
                        {
                            var hair = headSprite.GetNode("h", true, 20);

                            if (hair != null)
                                hair.GotoAndStop(CurrentHair);
                        }

                        // Headwear
                        headSprite = Model.Anim.GetNode("playerHead");

                        if (headSprite != null)
                            headSprite.GetNode("hat").Hide();

                        headSprite = Model.Anim.GetNode("playerHead");

                        if (headSprite != null)
                            headSprite.GetNode("hatBack").Hide();

                        headSprite = Model.Anim.GetNode("playerHead");

                        if (headSprite != null)
                            headSprite.GetNode("facewear").Hide();
                    }

                    // Runs for every animation frame from 60 on, including those past 68, so the
                    // head node stays hidden through the rest of model frame 6.
                    headSprite = Model.Anim.GetNode("head");

                    if (headSprite != null)
                        headSprite.Hide();
                }
                else
                {
                    // Outside that window, the player head is a child of the head node and gets
                    // the same frame, hair and headwear treatment.
                    headSprite = Model.Anim.GetNode("head");

                    if (headSprite != null)
                    {
                        var player = headSprite.GetNode("playerHead");

                        if (player != null)
                            player.GotoAndStop(CurrentHead);
                    }

                    // Hair
                    headSprite = Model.Anim.GetNode("head");

                    if (headSprite != null)
                    {
                        var player = headSprite.GetNode("playerHead");

                        if (player != null)
                        {
                            var hair = player.GetNode("h", true, 20);

                            if (hair != null)
                                hair.GotoAndStop(CurrentHair);
                        }
                    }

                    // Headwear
                    headSprite = Model.Anim.GetNode("head");

                    if (headSprite != null)
                    {
                        var player = headSprite.GetNode("playerHead");

                        if (player != null)
                            player.GetNode("hat").Hide();
                    }

                    headSprite = Model.Anim.GetNode("head");

                    if (headSprite != null)
                    {
                        var player = headSprite.GetNode("playerHead");

                        if (player != null)
                            player.GetNode("hatBack").Hide();
                    }

                    headSprite = Model.Anim.GetNode("head");

                    if (headSprite != null)
                    {
                        var player = headSprite.GetNode("playerHead");

                        if (player != null)
                            player.GetNode("facewear").Hide();
                    }
                }

                // Hoodback Head
                if (Model.Anim.NodeExists("hoodBack"))
                    Model.Anim.GetNode("hoodBack").Rotation = HeadRotation;
            }
            else
            {
                // With CurrentHeadS other than 2, nothing is dressed; nodes are only hidden, by
                // the same frame window as above.
                if (Model.CurrentFrame == 6)
                {
                    if (Model.Anim.CurrentFrame >= 60)
                    {
                        if (Model.Anim.CurrentFrame <= 68)
                        {
                            headSprite = Model.Anim.GetNode("playerHead");

                            if (headSprite != null)
                                headSprite.Hide();
                        }

                        // Hidden from animation frame 60 onward, past 68 as well.
                        var front = Model.Anim.GetNode("hoodFront");
                        if (front != null)
                            front.Hide();
                    }

                    // Hidden for every animation frame of model frame 6.
                    var back = Model.Anim.GetNode("hoodBack3");

                    if (back != null)
                        back.Hide();
                }

                // Hidden on every call in this branch, whatever the frame.
                var hoodBack = Model.Anim.GetNode("hoodBack");

                if (hoodBack != null)
                    hoodBack.Hide();
            }
        }
    }
}
