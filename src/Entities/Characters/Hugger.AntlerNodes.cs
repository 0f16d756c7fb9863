/*
 * Hides the antler nodes under the model's head when this Hugger has no antlers; each hide is
 * skipped if no head is found.
 */
namespace TALBETRA.Entities.Characters{
    #pragma warning disable 1591
    internal partial class Hugger:Character{
        void UpdateNodes(){
        if(!this.Antlers)
        {
// Dynamic, so members of the found node are resolved at runtime.
dynamic head = this.Model.Anim.GetNode("head", true, 4);
if(head != null) head.GetNode("antlerBack").Hide();
head = this.Model.Anim.GetNode("head", true, 4);
if(head != null) head.GetNode("antlerFront").Hide();
}
}
    }
    #pragma warning restore 1591
}
