/*
 * Finds where each numbered maggot sits on Rupert's body animation and starts character animations
 * that stop movement, aiming and attacks, optionally sending them over the network.
 */
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        #region Net Event IDs
        #endregion

        #region Internal Variables
        #endregion

        SFML.System.Vector2f GetMaggotPos(int no)
        {
            // For body frames below 41, jumps to CurrentBody plus 40 when maggots are present
            // (CurrentBody 3 gives frame 43), otherwise to CurrentBody.
            if (Model.Anim.GetNode("body").CurrentFrame < 41)
            {
                Model.Anim.GetNode("body").GotoAndStop(MaggotCount > 0 ? CurrentBody + 40 : CurrentBody);
            }
            TALBETRA.Display.AnimatedSprite node = Model.Anim.GetNode("body").GetNode("maggot" + no);
            // A missing maggot node yields the zero vector.
            if (node == null) return new SFML.System.Vector2f();
            SFML.System.Vector2f origin = -node.SpriteOrigin;
            return node.FullTransform().TransformPoint(origin);
        }

        public bool HasMaggots() { return MaggotCount > 0; }

        public void PlayCharacterAnimation(int anim, bool syncOverNetwork = true)
        {
            Model.SetFrame(anim);
            Leaping = false;
            CanMove = false;
            Velocity = new SFML.System.Vector2f();
            StopMoving();
            CanAttack = false;
            PlayingCharAnim = true;
            ToggleAimline(false);
            // The byte cast keeps only the low eight bits of anim.
            if (syncOverNetwork) NetworkObjectEvent(NET_PLAY_ANIM, new object[] { (byte)anim });
        }
    }
}
