/*
 * Defines part of the Surgeon boss: its animation and network message ids, its movement tuning,
 * its arm sprites and the loading and release of its assets. The SpeedState setter turns a speed
 * mode into SpeedMax, Acc and Friction values. The G_ANIM_ properties return the alternate
 * animation set while Angry is true. The constructor sets up collision boxes, health and the four
 * arms. SetAsMainBoss starts the boss music and preloads sounds and sprite data, Deinit releases
 * the surgeon sprite data and the finish-him sounds, and SetDefaultAI attaches a SurgeonAI.
 */
using System.Collections.Generic;
using TALBETRA.Entities.AI;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Characters
{
	partial class Surgeon : Boss
	{
		#region Anims

		private const int ANIM_IDLE = 1;
		private const int ANIM_MOVE_START = 2;
		private const int ANIM_MOVE = 3;
		private const int ANIM_MOVE_STOP = 4;
		private const int ANIM_MOVE_STOP2 = 5;
		private const int ANIM_LEAP = 6;
		private const int ANIM_TABLE = 7;
		private const int ANIM_TABLE_SPOOK = 8;
		private const int ANIM_CHANGE_WEAPONS = 9;

		/// <summary>
		/// The ANIM_ALT_ ids mirror ids 1 to 6 and are picked by the G_ANIM_ properties.
		/// </summary>
		private const int ANIM_ALT_IDLE = 10;
		private const int ANIM_ALT_MOVE_START = 11;
		private const int ANIM_ALT_MOVE = 12;
		private const int ANIM_ALT_MOVE_STOP = 13;
		private const int ANIM_ALT_MOVE_STOP2 = 14;
		private const int ANIM_ALT_LEAP = 15;

		private const int ANIM_DEATH = 16;
		private const int ANIM_DEATH_LOOP = 17;

		private const int ANIM_FINISH_HIM = 18;

		#endregion

		#region Net

		/// <summary>
		/// The values 20 to 24 do not overlap the animation ids 1 to 18.
		/// </summary>
		private const int NET_DEATH = 20;
		private const int NET_LEAP = 21;
		private const int NET_SPOOK = 22;
		private const int NET_SET_AT_TABLE = 23;
		private const int NET_HIDE = 24;

		#endregion

		public List<SurgeonArm> Arms;

		private MinMax ArmAttackgap = new MinMax(10, 75);

		/// <summary>
		/// Passed as the first SurgeonArm argument in the constructor: front arms are 0 and 1, back
		/// arms 2 and 3.
		/// </summary>
		const int ARMFRONT_TOP = 0;
		const int ARMFRONT_MID = 1;

		const int ARMBACK_TOP = 2;
		const int ARMBACK_MID = 3;

		float HeadRotation = 0f;
		float HeadRotationTarget = 0f;

		//----------------------------------------------------------

		public float TimeSinceLastAttack = 0f;
		public bool Leap = false;
		float ChainSawDMGTimer = 0f;
		/// <summary>
		/// Speed modes take effect only when assigned through the SpeedState property.
		/// </summary>
		const int SPEED_DEFAULT = 0;
		const int SPEED_RUN = 1;
		const int SPEED_LEAP = 2;

		public uint StabDamage = 650;
		public uint ChainsawDamage = 128;

		bool Angry = false;
		bool TurnAngry = false;
		bool TurningAngry = false;

		/// <summary>
		/// Writing this field directly skips the movement tuning done in the SpeedState setter.
		/// </summary>
		int _SpeedState = 0;

		int SpeedStatePrev = 0;
		int SpeedStateSync = 0;

		bool HasTarget = false;
		Vector2f TargetPos = new Vector2f();

		//-----------------------------------

		Sound LoopSound;
		float LoopSoundVolume = 0f;
		float LoopSoundVolumeTarget = 0f;
		float LoopSoundPitch = 0.75f;
		float LoopSoundPitchTarget = 1f;

		//-----------------------------------

		public int SpeedState
		{
			get { return _SpeedState; }

			set
			{
				_SpeedState = value;

				// Any value other than the three modes is stored, but SpeedMax, Acc and Friction
				// keep their previous values. For example, SPEED_RUN raises Friction from 2000 to
				// 40000, twenty times the default.
				switch (_SpeedState)
				{
					case SPEED_DEFAULT:
						SpeedMax = 650;
						Acc = 6500;
						Friction = 2000;
						break;

					case SPEED_RUN:
						SpeedMax = 1000;
						Acc = 10000;
						Friction = 40000;
						break;

					case SPEED_LEAP:
						SpeedMax = 2000;
						Acc = 20000;
						Friction = 20000;
						break;
				}
			}
		}

		//--------------------------------------------------

		int G_ANIM_IDLE
		{
			// For example, while Angry is true this returns 10 instead of 1.
			get { return Angry ? ANIM_ALT_IDLE : ANIM_IDLE; }
		}

		int G_ANIM_MOVE_START
		{
			get { return Angry ? ANIM_ALT_MOVE_START : ANIM_MOVE_START; }
		}

		int G_ANIM_MOVE
		{
			get { return Angry ? ANIM_ALT_MOVE : ANIM_MOVE; }
		}

		int G_ANIM_MOVE_STOP
		{
			get { return Angry ? ANIM_ALT_MOVE_STOP : ANIM_MOVE_STOP; }
		}

		int G_ANIM_MOVE_STOP2
		{
			get { return Angry ? ANIM_ALT_MOVE_STOP2 : ANIM_MOVE_STOP2; }
		}

		int G_ANIM_LEAP
		{
			get { return Angry ? ANIM_ALT_LEAP : ANIM_LEAP; }
		}

		//--------------------------------------------------

		public Surgeon(Game game) : base(game, Display.Graphics.GetAnimatedSprite(game, "character/surgeon/surgeon.xml"))
		{
			SpawnType = ObjectSpawnType.Character_Surgeon;

			// An origin of (60, 115) on a 120 by 120 box centres it horizontally and places it
			// almost entirely above the entity position.
			Collision_Body = new RectangleShape(new Vector2f(120, 120))
			{
				Origin = new Vector2f(60, 115)
			};

			Collision_Base = new RectangleShape(new Vector2f(120, 20))
			{
				Origin = new Vector2f(60, 15)
			};

			IgnoreEntityCollision = true;

			//----------------------------------------

			Model.GotoAndStop(ANIM_IDLE);

			//Set some stuff:
			HealthMax = 600000;
			Health = HealthMax;

			CanBeSetOnFire = false;

			ProjHitCountWorth = 4;

			RemoveOnDeath = false;

			// Assigned through the property so that SpeedMax, Acc and Friction are set.
			SpeedState = SPEED_DEFAULT;
			
			//Arm sprites:
			Arms = new List<SurgeonArm>()
			{
				new SurgeonArm(ARMFRONT_TOP, "armfront_top", 180, 123),
				new SurgeonArm(ARMFRONT_MID, "armfront_mid", 145, 131),

				new SurgeonArm(ARMBACK_TOP, "armback_top", 0, 102),
				new SurgeonArm(ARMBACK_MID, "armback_mid", 35, 117)
			};

			//This allows onlineplayers to get behind the doctor before first encounter:
			if (!this.Game.IsServer)
				IgnoreLevelCollision = true;
		}

		public override void Deinit()
		{
			base.Deinit();

			// The null check lets Deinit run when no loop sound was ever created, and clearing the
			// field stops the sound from being stopped twice.
			if (LoopSound != null)
			{
				LoopSound.Stop();
				LoopSound = null;
			}

			Audio.RemoveSoundFromMemory(Assets.Music_Surgeon_FinishHim);
			Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHimHit);
			Display.Graphics.RemoveAnimatedSpriteData("character/surgeon/surgeon.xml");
		}

		public override void SetAsMainBoss(int icon = 14, bool defaultBossMusic = false)
		{
			base.SetAsMainBoss(icon, defaultBossMusic);

			Display.Graphics.GetAnimatedSpriteData("character/zombie/zombie.xml");

			// The start track plays first, and PlayMusicNext queues the loop track to follow it.
			Audio.PlayMusic(Assets.Music_Surgeon_Start, 165000, true, true, 1, 0.6f);
			Audio.PlayMusicNext(Assets.Music_Surgeon_Loop);

			// Loads the finish-him buffers ahead of use; Deinit removes both from memory.
			Audio.GetSoundBuffer(Assets.Music_Surgeon_FinishHim);
			Audio.GetSoundBuffer(Assets.Music_Boss_FinishHimHit);
		}

		//--------------------------------------------------
		//Init / Deinit:
		//--------------------------------------------------

		public override void SetDefaultAI()
		{
			// Each call installs a new SurgeonAI instance.
			SetAI(new SurgeonAI(Game));
		}
	}
}
