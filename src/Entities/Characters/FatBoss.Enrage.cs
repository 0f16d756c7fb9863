/*
 * Handles the boss's death state, heart drop, the enrage/tired/recover cycle and parts of its
 * network serialization. Enrage switches the boss into a fast charge that ignores collision.
 * EnrageEnd returns it to normal speed and leaves it tired and unable to move. TiredEnd restores
 * movement and AI targeting. Each of these three sends its network event only when syncOverNetwork
 * is true, and only Enrage and EnrageEnd start their timers in that case.
 */
using Lidgren.Network;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
	partial class FatBoss : Boss
	{
		/// <summary>
		/// Freezes the model on the last frame of frame 7, detaches the AI manager's removal
		/// handler and zeroes its enemy counts before lighting the exits, then tries to drop a
		/// heart.
		/// </summary>
		public void SetAsDead()
		{
			Health = 0;

			Model.GotoAndStop(7);
			Model.Anim.GotoAndStop(Model.Anim.TotalFrames);

			IgnoreEntityCollision = true;

			if(Game.AIManager != null)
            {
				Removed -= Game.AIManager.OnEnemyRemoved;

                Game.AIManager.EnemyCount = 0;
                Game.AIManager.SpecialEnemyCount = 0;
				Game.Level.LightUpExits();
            }
            DropHeart();
        }

		public void DropHeart()
		{
			// Index 1 is used both for the progress checks and for the spawned HeartPickup.
			int bossIndex = 1;

			bool dropHeart = false;
			if (Game.LocalMultiplayer)
			{
                foreach (Player p in Game.Players)
                {
					// A player qualifies only if they killed this boss and do not yet have its
					// heart. One qualifying player is enough.
					if (p.Progress.GotHeart(bossIndex) || !p.Progress.KilledBoss(bossIndex)) continue;
					dropHeart = true;
					break;
                }
			}
			else dropHeart = !Game.Player.Progress.GotHeart(bossIndex);

			if (dropHeart == false) return;

            Particle.SpawnParticle(Position, Game.Layer_Objects, Game, new HeartPickup(Game, bossIndex), Y, new MinMax(40, 150), new MinMax(-1200, -400), new MinMax(-400, 400), 500);
        }

		public void Enrage(bool syncOverNetwork = true)
		{
            EnrageCount = 0;
			Enraged = true;

			CanMove = false;

			Attacking = false;

			Attack = false;

			Model.SetFrame(2);

            Audio.PlaySound("voice/glutton/roar.ogg", 3, -1, 1.4f, 1f);

			IgnoreEntityCollision = true;
			IgnoreLevelCollision = true;

			SpeedMax = SpeedMax_Enraged;
			// Acceleration and friction both scale with the new top speed: a SpeedMax of 5 gives
			// 500 for each.
			Acc = SpeedMax * 100f;
			Friction = Acc;

			if (AI != null)
			{
				AI.FaceTarget = false;
				AI.RangeIncludesColBox = false;
            }

            if (syncOverNetwork)
            {
                // Without sync, no enrage timer is started here.
                EnragedTimer = EnrageTime;
                EnragedTimerRunning = true;

                NetworkObjectEvent(NET_ENRAGE);
            }
        }

		void EnrageEnd(bool syncOverNetwork = true)
		{
			EnragedTimer = 0;
			EnragedTimerRunning = false;

			IgnoreEntityCollision = false;
			IgnoreLevelCollision = false;

			SpeedMax = SpeedMax_Normal;
			Acc = SpeedMax * 100f;
			Friction = Acc;

			Enraged = false;
			Tired = true;

			CanMove = false;

			Model.SetFrame(4);

            // Pitch is RandomInt(90, 110) / 100, so a roll of 105 gives 1.05.
            Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "voice/glutton/tired1.ogg" : "voice/glutton/tired2.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.5f, Utils.RandomInt(90, 110) / 100f);
			PlaySFXThisFrame = true;

			UpdateZombieSpawnDirection();

            if (syncOverNetwork)
            {
                TiredTimer = TiredTime;
                TiredTimerRunning = true;

                NetworkObjectEvent(NET_ENRAGE_END);
            }
        }

		private void TiredEnd(bool syncOverNetwork = true)
		{
			TiredTimerRunning = false;
			TiredTimer = 0;

			Tired = false;

			CanMove = true;

			if (AI != null)
			{
				AI.FaceTarget = true;
				AI.RangeIncludesColBox = true;
				AI.TargetClosestPlayer(false);
			}

			Model.SetFrame(1);

            if (syncOverNetwork)
            {
                NetworkObjectEvent(NET_TIRED_END);
            }
        }

		public override void HitWall()
		{
			base.HitWall();

            // In base defence, hitting a wall makes the boss attack on the next frame.
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                Attack = true;
				if(AI != null) AI.ForceAttackNextFrame = true;
            }
        }

		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);

			// The write order must match the read order in UnpackUpdateSpawn.
			buffer.Write(Intro);
			buffer.Write(Tired);
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);

			Intro = buffer.ReadBoolean();
			Tired = buffer.ReadBoolean();
        }

		public override void PackUpdate(NetBuffer buffer)
		{
			base.PackUpdate(buffer);

			buffer.Write(Attack);

			buffer.Write(Enraged);

			// Animation frames are sent only while enraged, each narrowed to a byte.
			if (Enraged)
			{
				buffer.Write((byte)Model.CurrentFrame);
				buffer.Write((byte)Model.Anim.CurrentFrame);
			}
		}
    }
}
