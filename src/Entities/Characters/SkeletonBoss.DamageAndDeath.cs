/*
 * Applies damage to the skeleton boss and handles its death. Each Damage call first runs the base
 * damage, then checks the remaining Health against fixed thresholds: the phase moves from 1 to 2
 * at 600000 and from 2 to 3 at 400000, the back arm drops at 300000, the front arm drops at
 * 200000, and head smashing speeds up at 100000. On the server, OnDeath kills every living
 * Skeleton with coin drops off before the base death logic runs. It then starts the finishing
 * animation and music.
 */
using TALBETRA.Entities.AI;

namespace TALBETRA.Entities.Characters
{
    partial class SkeletonBoss : Boss
    {
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Constant damage plays no impact sound; other damage plays one at a random pitch from
            // 0.55 to 0.84.
            if (!DamageType.CONSTANT(damageType))
                Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, 0.45f, Utils.RandomInt(55, 85) / 100f);


            // The else-if allows one phase step per call, so a hit taking Health from phase 1
            // straight to 350000 only reaches phase 2; phase 3 starts on the next Damage call.
            if(Phase == 1 && Health <= 600000)
            {
                Phase = 2;
                Retract(true);
                if(AI != null)
                {
                    ((AI as SkeletonBossAI).SpikeEverywhereRounds) = 2;
                    ((AI as SkeletonBossAI).SpikeEverywhere) = true;
                }
            }
            else if(Phase == 2 && Health <= 400000)
            {
                Phase = 3;
                Angry = true;
                Retract(true);
                if (AI != null)
                {
                    ((AI as SkeletonBossAI).SpikeEverywhereRounds) = 4;
                    ((AI as SkeletonBossAI).SpikeEverywhere) = true;
                    ((AI as SkeletonBossAI).SpikeEverywhereReturnAfterOneRound) = true;
                }

                if (Game.IsServer)
                    Game.AIManager.StopSpawnEnemiesOverTime();
            }


            // The arm and speed checks ignore Phase and run on every call, and their flags make
            // each fire once. A single hit below 100000 runs all three in order, so the last
            // values (200, 2000, 20000) are the ones kept.
            if (!ArmBack.FallOff && Health <= 300000)
            {
                ArmBack.FallOff = true;
                BodyParts[4] = 0;
                BodyParts[5] = 0;
                SpeedMax = 100;
                Acc = 1000;
                Friction = 10000;
            }

            if (!ArmFront.FallOff && Health <= 200000)
            {
                ArmFront.FallOff = true;
                BodyParts[2] = 0;
                BodyParts[3] = 0;
                SmashHead = true;
                SpeedMax = 120;
                Acc = 1200;
                Friction = 12000;

                if(LeanForward)
                {
                    LeanForward = false;
                    // Frame events are turned off while the model jumps frames and turned back on
                    // once reverse playback is set.
                    Model.AdvFrameEventsEnabled = false;
                    if (Model.CurrentFrame != 3)
                    {
                        (Model).GotoAndStop(3);
                        Model.Anim.GotoAndPlay(40);
                    }
                    Model.Anim.PlayInReverse = true;
                    Model.AdvFrameEventsEnabled = true;

                }
            }

            if (!SmashHeadFast && Health <= 100000)
            {
                SmashHeadFast = true;
                SpeedMax = 200;
                Acc = 2000;
                Friction = 20000;
                // The angry frame length is applied only if the model is on frame 6 at this
                // moment.
                if (Model.CurrentFrame == 6)
                {
                    (Model).Anim.FrameLength = AngryFrameLength;
                }
            }


            return Health;
        }


        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            if(Game.IsServer)
            {
                Game.AIManager.StopSpawnEnemiesOverTime();
                // Coin drops stay off while the remaining skeletons are killed, then are turned
                // back on.
                Game.AIManager.CoinDrops = false;
                // The loop counts down from the last index, so entries removed while it runs would
                // not shift the ones still to visit.
                for(int i = Game.Level.CollisionList.Count; i-- > 0;)
                {
                    if (!(Game.Level.CollisionList[i] is Skeleton) || (Game.Level.CollisionList[i] as PhysicalEntity).IsDead())
                        continue;

                    Skeleton skele = (Game.Level.CollisionList[i] as Skeleton);
                    skele.DamageBodyPart(2, 12000, null, true, DamageType.EXPLOSIVE);
                    skele.DamageBodyPart(3, 12000, null, true, DamageType.EXPLOSIVE);
                    skele.DamageBodyPart(4, 12000, null, true, DamageType.EXPLOSIVE);
                    skele.DamageBodyPart(0, 12500, null, true, DamageType.EXPLOSIVE);
                    skele.Damage(skele.HealthMax, DamageType.EXPLODE);
                }
                Game.AIManager.CoinDrops = true;
            }
            base.OnDeath(sourceObject, damageType);
            Model.SetFrame(ANIM_FINISH_HIM);

            // The main track fades to silence while the finishing music starts.
            Audio.Music.Tracks["main"].VolumeTarget = 0f;
            Audio.PlaySound(Assets.Music_Surgeon_FinishHim);
        }

        protected override void SetFinishingChar(Character obj)
        {
            base.SetFinishingChar(obj);
            // The finishing character is placed 640 left of and 78 below the boss position.
            FinishingChar.Position = new SFML.System.Vector2f(X -640,Y + 78);
        }
    }
}
