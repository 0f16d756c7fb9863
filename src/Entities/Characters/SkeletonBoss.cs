/*
 * Builds a boss from one animated sprite plus two arm sub-entities, and keeps body-part, phase,
 * head-angle and smash flags for its animations. The constructor makes a large, immovable, hidden
 * body that skips level and entity collision. SetDefaultAI attaches its AI and mirrors it.
 * Becoming the main boss starts its music and loads two finish sounds, which Deinit releases along
 * with the three sprite data files. ActivateSkeletonSpawning acts only on the server: it sets the
 * AI manager's enemy cap and spawn timing from difficulty and player count, then starts timed
 * skeleton spawns.
 */
using SFML.Graphics;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using AIModule = TALBETRA.Entities.AI.ArtificialIntelligence;

namespace TALBETRA.Entities.Characters
{
  internal partial class SkeletonBoss : Boss
  {
    public SkeletonBossArm ArmFront;
    public SkeletonBossArm ArmBack;
    private const float AngryFrameLength = 0.008333334f;
    public const int HEAD = 0;
    public const int TORSO = 1;
    public const int ARMFRONT_UPPER = 2;
    public const int ARMFRONT_FORE = 3;
    public const int ARMBACK_UPPER = 4;
    public const int ARMBACK_FORE = 5;
    private const int ANIM_IDLE = 1;
    private const int ANIM_RISE = 2;
    private const int ANIM_LEAN = 3;
    private const int ANIM_LEAN_IDLE = 4;
    private const int ANIM_RETRACT = 5;
    private const int ANIM_HEAD_SMASH = 6;
    private const int ANIM_FINISH_HIM = 7;
    private const int ANIM_DEATH = 8;
    private const int NET_DEATH = 20;
    private const int NET_ACTIVATE = 21;
    private const int NET_RETRACT = 22;
    private const int NET_RETURN = 23;
    /// <summary>
    /// One entry per body part, indexed by the HEAD to ARMBACK_FORE constants above; every part
    /// starts at 1.
    /// </summary>
    public int[] BodyParts = new int[6]
    {
      1,
      1,
      1,
      1,
      1,
      1
    };
    private float HeadAngle = 0.0f;
    private float HeadAngleTarget = 0.0f;
    public bool LeanForward = false;
    public int Phase = 0;
    public int Retrating = 0;
    public float PhaseTimer = 0.0f;
    public bool Angry = false;
    public bool SmashHead = false;
    private bool SmashHeadFast = false;

    public SkeletonBoss(Game game)
      : base(game, Graphics.GetAnimatedSprite(game, "character/skeletonBoss/skeletonBoss.xml", true, true))
    {
      this.SpawnType = ObjectSpawnType.Character_SkeletonBoss;
      this.Collision_Body = new RectangleShape(new SFML.System.Vector2f(300f, 250f));
      // With a 300 by 250 box, this origin sits on the right edge, 150 down, so the box extends
      // left and 100 below the origin.
      this.Collision_Body.Origin = new SFML.System.Vector2f(300f, 150f);
      this.HealthMax = 800000U;
      this.Health = this.HealthMax;
      this.RemoveOnDeath = false;
      this.CanBePushed = false;
      this.CanBleed = false;
      this.ProjHitCountWorth = (short) 8;
      this.TurnAroundOnMove = false;
      this.IgnoreLevelCollision = true;
      this.IgnoreEntityCollision = true;
      this.CanBePushed = false;
      this.Moveable = false;
      this.ProjRicochet = false;
      this.SpeedMax = 80f;
      this.Acc = 800f;
      this.Friction = 8000f;
      // Each arm gets this boss as its owner and its own sprite data; Deinit frees the same two
      // files.
      this.ArmFront = new SkeletonBossArm(this.Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/ArmFront/ArmFront.xml"), this);
      this.ArmBack = new SkeletonBossArm(this.Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/ArmBack/ArmBack.xml"), this);
      this.ArmFront.OffsetY = -144f;
      // Starts paused on fixed frames and invisible, so nothing is drawn until other code changes
      // Visible.
      this.Model.GotoAndStop(2);
      this.Model.Anim.GotoAndStop(1);
      this.Visible = false;
    }

    public override void SetDefaultAI()
    {
      this.SetAI((AIModule) new SkeletonBossAI(this.Game));
      // Mirrors the boss horizontally after the AI is attached.
      this.ScaleX = -1f;
    }

    public override void SetAsMainBoss(int icon = 17, bool defaultBossMusic = true)
    {
      base.SetAsMainBoss(icon, defaultBossMusic);
      Audio.PlayMusic(Assets.Music_Surgeon_Start, 0, true, true, 1f, 0.6f, false);
      Audio.PlayMusicNext(Assets.Music_Surgeon_Loop, 0, 0, false, 1f, false);
      // Loads both finish sounds now and discards the returned buffers; Deinit removes these same
      // two from memory.
      Audio.GetSoundBuffer(Assets.Music_Surgeon_FinishHim, true, true);
      Audio.GetSoundBuffer(Assets.Music_Boss_FinishHimHit, true, true);
    }

    public override void Deinit()
    {
      base.Deinit();
      Audio.RemoveSoundFromMemory(Assets.Music_Surgeon_FinishHim);
      Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHimHit);
      Graphics.RemoveAnimatedSpriteData("character/skeletonBoss/skeletonBoss.xml", true);
      Graphics.RemoveAnimatedSpriteData("character/skeletonBoss/ArmFront/ArmFront.xml", true);
      Graphics.RemoveAnimatedSpriteData("character/skeletonBoss/ArmBack/ArmBack.xml", true);
    }

    public void ActivateSkeletonSpawning()
    {
      // Clients return here, so the spawn settings below are written only on the server.
      if (!this.Game.IsServer)
        return;
      // Base interval for difficulty 0, with a cap of 30; lower difficulty widens the interval and
      // higher difficulty shortens it.
      int spawnInterval = 6000;
      if (this.Game.Difficulty <= -1)
      {
        spawnInterval = 7000;
        this.Game.AIManager.MaxEnemies = 24U;
      }
      else if (this.Game.Difficulty >= 1)
      {
        spawnInterval = 5500;
        this.Game.AIManager.MaxEnemies = 40U;
      }
      else
        this.Game.AIManager.MaxEnemies = 30U;
      this.Game.AIManager.SpawnOverTimeGroupSizeChance = this.Game.Difficulty >= 1 ? 6 : 5;
      this.Game.AIManager.SpawnOverTimeGroupSizeMax = this.Game.Difficulty >= 1 ? 4 : 3;
      if (this.Game.Players.Count >= 1)
      {
        // Each extra player adds 25% to the cap, up to 55. For example, 3 players on normal give
        // 30 + 15 = 45; 4 players on hard would give 70, which is capped to 55.
        this.Game.AIManager.MaxEnemies = Math.Min(this.Game.AIManager.MaxEnemies + (uint) (this.Game.AIManager.MaxEnemies * ((this.Game.Players.Count - 1) * 0.25f)), 55U);
        // Each extra player cuts 20% from the interval. For example, 3 players on normal give 6000
        // * 0.6 = 3600.
        spawnInterval = (int) (spawnInterval * (1f - (this.Game.Players.Count - 1) * 0.2f));
      }
      // Spawn placement settings are written before timed spawning starts.
      this.Game.AIManager.SpawnRight = false;
      this.Game.AIManager.SpawnDown = false;
      this.Game.AIManager.SpawnInfrontOfX = 1680f;
      // Spawn interval ranges from spawnInterval to spawnInterval + 4000, so it is never shorter
      // than the scaled base.
      this.Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Skeleton, -1, spawnInterval, spawnInterval + 4000);
    }
  }
}
