/*
 * Sets up a large, slow enemy character that cannot be pushed or knocked back, with its hit boxes,
 * movement and health values and a set of looping maggot sub-animations. SetAI narrows the AI's
 * range and stops it from facing or chasing dummy targets. SetInactive and SetInactiveAppear both
 * put the character into a dormant pose: movement is disabled, the AI target is cleared and the
 * facing is randomly mirrored. SetInactiveAppear also hides the model, ignores projectiles and
 * picks a random AppearDelay.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.AI;
using TALBETRA.Network;

namespace TALBETRA.Entities.Characters
{
    partial class Shroom : Character
    {
        const int ANIM_WALK = 1;
        const int ANIM_INACTIVE = 2;
        const int ANIM_ALERT = 3;
        const int ANIM_DAMAGE = 4;
        const int ANIM_DEATH = 5;
        const int ANIM_APPEAR = 6;
        const int NET_DEATH_ANIM = 20;
        int MaggotCount = 8;
        uint ExplodeDamage = 8000;

        float AppearDelay = 0;
        bool Exploded = false;

        public Shroom(Game game)
            : base(game, Display.Graphics.GetAnimatedSprite(game, "character/shroom/shroom.xml", true, false))
        {
            SpawnType = ObjectSpawnType.Character_Shroom;

            // Both boxes are anchored near their bottom centre: the 60x145 body with origin
            // (30,140) extends 5 pixels below the position, and the 60x20 base with origin (30,15)
            // extends 5 below.
            Collision_Body = new RectangleShape(new Vector2f(60, 145));
            Collision_Body.Origin = new Vector2f(30, 140);
            Collision_Base = new RectangleShape(new Vector2f(60, 20));
            Collision_Base.Origin = new Vector2f(30, 15);

            IgnoreLevelBoundaries = true;

            Model.GotoAndStop(ANIM_WALK);

            SpeedMax = 100;
            Acc = 800;
            Friction = 1600;
            HealthMax = 20000;
            Health = HealthMax;
            RemoveOnDeath = false;
            RemoveOnDeathAnimationEnd = true;
            CorpseFade = false;

            CanBePushed = false;
            CanBeKnockedBack = false;

            // Nodes 1 to 8 each start at a random frame from 1 to 48, so the maggots do not
            // animate in step.
            for (int i = 1; i <= 8; i++)
                GetMaggotNode(i).GotoAndPlay(Utils.RandomInt(1, 48));
        }

        public override void SetAI(ArtificialIntelligence ai)
        {
            base.SetAI(ai);

            // base.SetAI may leave AI null, in which case nothing further is configured.
            if (AI == null) return;

            AI.Range = new Vector2f(10, 10);
            AI.IgnoreDummyTargets = true;
            AI.LookAtTargetEnabled = false;
        }

        public void SetInactive()
        {
            Model.GotoAndStop(ANIM_INACTIVE);

            for (int i = 1; i <= 8; i++)
                GetMaggotNode(i).GotoAndPlay(Utils.RandomInt(1, 48));

            // When RandomInt returns 0, the model is mirrored horizontally.
            if (Utils.RandomInt(0, 1) == 0)
                ScaleX = -1;

            CanMove = false;
            IgnoreEntityCollision = true;

            if (AI != null)
            {
                AI.SetTarget(null);
                AI.FaceTarget = false;
            }
        }

        public void SetInactiveAppear()
        {
            Visible = false;

            // Utils.RandomInt(1, 400) / 100f gives a delay from 0.01 to 4 seconds in steps of 0.01;
            // e.g. 250 becomes 2.5.
            AppearDelay = Utils.RandomInt(1, 400) / 100f;

            CanMove = false;
            IgnoreEntityCollision = true;
            IgnoreProjectileCollision = true;

            // The appear animation is held on its first frame while the model stays hidden.
            Model.GotoAndStop(ANIM_APPEAR);
            Model.Anim.GotoAndStop(1);

            if (Utils.RandomInt(0, 1) == 0)
                ScaleX = -1;

            if (AI != null)
            {
                AI.SetTarget(null);
                AI.FaceTarget = false;
            }
        }
    }
}
