/*
 * Hides the numbered maggot sprites under the model's body node that exceed MaggotCount and finds
 * where a given maggot sits in world space. On the server, touching a Rupert, or hitting a wall
 * while the AI targets a BaseObject, starts DeathAnim(true) unless the Shroom is hidden, exploded
 * or on frame 5.
 */
using TALBETRA.Entities.Objects.Base;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    partial class Shroom : Character
    {
        void UpdateNestedMaggots()
        {
            // Slots run 1 to 8, so a MaggotCount of 3 hides maggot4 to maggot8; lower slots are
            // never re-shown here.
            for (int i = 1; i <= 8; i++)
            {
                if (MaggotCount < i)
                    GetMaggotNode(i)?.Hide();
            }
        }

        AnimatedSprite GetMaggotNode(int no)
        {
            // Returns null when any link is missing or the node is not an AnimatedSprite.
            if (Model?.Anim?.GetNode("body")?.GetNode("maggot" + no) != null)
                return Model.Anim.GetNode("body").GetNode("maggot" + no) as AnimatedSprite;
            else
                return null;

        }

        Vector2f GetMaggotPos(int no)
        {
            var og = GetMaggotNode(no);
            // With no maggot node, the Shroom's own position is used instead.
            if (og == null)
                return Position;

            Vector2f localPos = -og.SpriteOrigin;

            // Convert local point to global coordinates
            return og.FullTransform().TransformPoint(localPos);
        }

        public override void HitEntity(CollisionEntity entity)
        {
            base.HitEntity(entity);

            if (Game.IsServer && Visible && !Exploded &&
                Model.CurrentFrame != 5 &&
                entity is Rupert)
                DeathAnim(true);
        }

        public override void HitWall()
        {
            base.HitWall();

            if (Game.IsServer && Visible && !Exploded &&
                Model.CurrentFrame != 5 &&
                AI != null && AI.Target is BaseObject)
                DeathAnim(true);
        }
    }
}
