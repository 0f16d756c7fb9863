/*
 * Runs the skeleton boss's scripted moves: retracting and returning, spawning bone spikes, and a
 * head smash that hurts nearby players. Retract and Return set Retrating, switch the AI's
 * out-of-range spiking off or on, pause or resume the AI manager on the server, and can mirror
 * themselves over the network. Spike places a configured spike on the object layer and can
 * announce the spawn.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Entities.Characters
{
    partial class SkeletonBoss : Boss
    {
        public void Retract(bool syncOverNetwork = true)
        {
            // Retract sets 1 and Return sets -1; Return's guard checks for -1.
            Retrating = 1;
            ArmFront.Attack = ArmBack.Attack = LeanForward = false;
            if(AI != null) {
                (AI as SkeletonBossAI).SpikePlayersOutOfRange = false;
                (AI as SkeletonBossAI).SpikePlayersOutOfRangeDelayTimer = -1;
            }
            // Only the server pauses the AI manager, and Return resumes it the same way.
            if (Game.IsServer)
                Game.AIManager.Pause();
            if (syncOverNetwork)
                NetworkObjectEvent(NET_RETRACT);
        }
        public void Return(bool syncOverNetwork = true)
        {
            // A repeat call while Retrating is already -1 changes nothing, so the AI is not
            // resumed twice and NET_RETURN is not sent again.
            if (Retrating == -1)
                return;
            Retrating = -1;
            Visible = true;
            // When the model sits on frame 5, its animation is played backwards from there.
            if (Model.CurrentFrame == 5) {
                Model.Anim.PlayInReverse = true;
                Model.Anim.Play();
            }
            if (AI != null) {
                (AI as SkeletonBossAI).SpikePlayersOutOfRange = true;
                (AI as SkeletonBossAI).SpikePlayersOutOfRangeDelayTimer = -1;
            }
            if (Game.IsServer)
                Game.AIManager.Resume();
            if (syncOverNetwork)
                NetworkObjectEvent(NET_RETURN);
        }
        public BoneSpike Spike(Vector2f pos, int frame, bool temp, float riseTimer = 1, bool sendNetworkEvent = true)
        {
            BoneSpike boneSpike = new BoneSpike(Game)
            {
                Position = pos
            };
            boneSpike.Model.GotoAndStop(frame);
            boneSpike.Model.Anim.GotoAndStop(1);
            boneSpike.InstantRetract = temp;
            boneSpike.RiseTimer = riseTimer;
            Game.Layer_Objects.AddChild(boneSpike, true);
            // Passing false keeps the spike local, with no spawn message.
            if (sendNetworkEvent)
                Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_BoneSpike, boneSpike);
            return boneSpike;
        }

        private void HeadSmashAttack()
        {
            // One point, made from the head node minus the camera plus a fixed offset, places the
            // smash effect and is the centre of the hit test.
            Vector2f headPosition = Model.Anim.GetNode("head").GlobalPosition() - Game.Camera.Position + new Vector2f(-100, 140);
            AnimatedSprite smashAnimation = Graphics.GetAnimatedSprite(Game, "character/crusher/effectSmash.xml", true);
            smashAnimation.RemoveOnAnimationFinish = true;
            smashAnimation.Position = new Vector2f(headPosition.X, headPosition.Y);
            smashAnimation.SetScale(1.4f);
            Game.Layer_OtherAbove.AddChild(smashAnimation, true);
            Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, 1f, Utils.RandomInt(70, 80) / 100f);
            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 0.7f, Utils.RandomInt(120, 130) / 100f);
            Audio.PlayRandomSound(Assets.Sounds_Explode, 0, 0.5f, Utils.RandomInt(120, 130) / 100f);
            for (int i = 0; i < Game.Players.Count; i++) {
                if (Game.Players[i]?.Character == null || Game.Players[i].Character.IsDead() || !Game.Players[i].Character.CanTakeDamage)
                    continue;
                // A player is hit only within 360 horizontally and 200 vertically of that point,
                // so one 300 right and 150 down is hit, and one 400 right is skipped.
                if (System.Math.Abs(headPosition.Y - Game.Players[i].Character.Position.Y) > 200 || System.Math.Abs(headPosition.X - Game.Players[i].Character.Position.X) > 360)
                    continue;

                // The push is 900 times ScaleX, so its direction follows the sign of ScaleX.
                Game.Players[i].Character.KnockBack(new Vector2f(900 * ScaleX, 0), true, false, true);
                Game.Players[i].Character.Damage(15000, DamageType.HEAVY_IMPACT, this);
            }
        }
    }
}
