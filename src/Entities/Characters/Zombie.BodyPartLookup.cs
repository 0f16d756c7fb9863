/*
 * Maps a body-part index (0 head, 1 body, 2 legs, 3 front arm, 4 back arm) to a sprite node in
 * this zombie's animation tree, or null when that part is absent. For the head and both arms, it
 * prefers a nested child node and falls back to the outer node when no child is found.
 */
using System.Linq;
using System.Windows.Forms;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        //return bodypart at index from this character's model
        public Display.AnimatedSprite GetBodyPart(int index)
        {
            // Any index outside 0 to 4 hits the default case and yields null, so callers must
            // handle null for every index.
            switch(index)
            {
                case 0: //head
                    // The null-conditional keeps a missing "head" node from throwing; the nested
                    // lookup is repeated for the return.
                    if (Model.Anim.GetNode("head")?.GetNode("head", true, 25) != null)
                    {
                        return Model.Anim.GetNode("head").GetNode("head", true, 25);
                    }
                    else if (Model.Anim.NodeExists("head"))
                    {
                        return Model.Anim.GetNode("head");
                    }
                    return null;
                case 1: //body
                    if (Model.Anim.NodeExists("body"))
                    {
                        return Model.Anim.GetNode("body");
                    }
                    return null;
                case 2: //legs
                    if (Model.Anim.NodeExists("legs"))
                    {
                        return Model.Anim.GetNode("legs");
                    }
                    return null;
                case 3: //frontarm
                    //if arm exists inside of frontarm, return it. otherwise return frontarm
                    if (Model.Anim.GetNode("armfront")?.GetNode("arm") != null)
                    {
                        return Model.Anim.GetNode("armfront").GetNode("arm");
                    }
                    // Reached when "armfront" lacks an "arm" child.
                    if (Model.Anim.NodeExists("armfront"))
                    {
                        return Model.Anim.GetNode("armfront");
                    }
                    return null;
                case 4: //backarm, return arm or backarm
                    //if arm exists inside of backarm, return it. otherwise return backarm
                    if (Model.Anim.GetNode("armback")?.GetNode("arm") != null)
                    {
                        return Model.Anim.GetNode("armback").GetNode("arm");
                    }
                    // Same fallback as the front arm.
                    if (Model.Anim.NodeExists("armback"))
                    {
                        return Model.Anim.GetNode("armback");
                    }
                    return null;
                default:
                    return null;
            }
        }
    }
}
