/*
 * Sets up the Fisherman boss as a partial Boss subclass: construction, AI tuning, boss setup and
 * teardown. The constructor sizes the body and base collision shapes and sets health and movement
 * values. It also creates a FishThrower bound to this boss and parks the model on the walk
 * animation. When an AI is attached, SetAI sets its ranges and sight. SetAsMainBoss sets up zombie
 * spawning on the server, scaled by difficulty and player count, picks a first waypoint for the
 * game mode, may start the tutorial timer and music, and loads voice and finisher sound buffers,
 * which Deinit removes from memory.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;

using SFML.Audio;
using SFML.Window;


using TALBETRA.Entities.AI;
using TALBETRA.Display;
using TALBETRA.Weapons;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.Weapons.Enemy;

namespace TALBETRA.Entities.Characters
{
    internal partial class Fisherman : Boss
    {
        private const int AmountOfFishTypes = 4;

        private uint AttackDamage = 6000;

        private bool Enraged = false;

        private FishThrower FishThrower;

        private int CurrentFishType = 1;
        private int CurrentFishScale = 1;

        private bool ThrewFish = false;

        private Vector2f FishSpawnPos = new Vector2f(176.75f, -240);
        private Vector2f ArmGibPos = new Vector2f(-146, -192);


        private List<PhysicalEntity> HitEntities;

        private int FishThrowCount = 0;
        private bool FastThrowing = false;
        private float FastThrowingFrameLength = 1f / 120f;

        private bool BlewBackPlayer = false;

        /// <summary>
        /// A negative value means no tutorial is running; SetAsMainBoss sets it to 0 when a player
        /// has not yet completed Tutorial_ProjRepel.
        /// </summary>
        private float TutorialTimer = -1;


        private Sound SoundLaugh;
        private Sound SoundPuff;
        private float SoundPuffVolume = 1.5f;


        private DisplayObject Barrow;

        bool PlaySFXThisFrame = false;


        /// <summary>
        /// Animation indices passed to Model.GotoAndStop; the walk animation is 1, not 0.
        /// </summary>
        private const int ANIM_WALK = 1;
        private const int ANIM_THROW = 2;
        private const int ANIM_BLOW = 3;
        private const int ANIM_LAUGH = 4;
        private const int ANIM_ENRAGE = 5;
        private const int ANIM_WALK_ENRAGED = 6;
        private const int ANIM_MELEE = 7;
        private const int ANIM_FINISH_HIM = 8;
        private const int ANIM_DEATH = 9;

        // The anim frames on which the fish leaves his hand and the enraged swing lands
        private const int THROW_FISH_FRAME = 5;
        private const int MELEE_HIT_FRAME = 5;
        // The finisher's frame on which the blow tears his arm off
        private const int ARM_OFF_FRAME = 20;

        private const int NET_DEATH = 20;
        private const int NET_THROW_FISH = 21;
        private const int NET_ENRAGE = 22;



        public Fisherman(Game game) : base(game, Display.Graphics.GetAnimatedSprite(game, "character/fisherman/fisherman.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_Fisherman;

            // The origin (75, 265) centres the 150 by 270 body horizontally and puts the anchor
            // near its bottom, so the shape reaches 265 above the entity position and 5 below it.
            this.Collision_Body = new RectangleShape(new Vector2f(150, 270));
            Collision_Body.Origin = new Vector2f(75, 265);

            // In BaseDefence the base footprint is 100 wide instead of 150; the origin stays at
            // its horizontal centre in both cases.
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                this.Collision_Base = new RectangleShape(new Vector2f(100, 30));
                Collision_Base.Origin = new Vector2f(50, 25);
            }
            else
            {
                this.Collision_Base = new RectangleShape(new Vector2f(150, 30));
                Collision_Base.Origin = new Vector2f(75, 25);
            }


            HealthMax = 600000;
            Health = HealthMax;

            SpeedMax = 350;

            Acc = 4000;
            Friction = 6400;
            RemoveOnDeath = false;
            CanBePushed = false;

            ProjHitCountWorth = 6;

            FishThrower = new FishThrower(Game, this);


            
            Model.GotoAndStop(ANIM_WALK);
        }

        public override void SetAI(ArtificialIntelligence ai)
        {
            base.SetAI(ai);

            if (AI != null)
            {
                // Because MoveWhenInAttackRange is false, the AI is told not to move while a
                // target is inside the 1200 by 800 attack range, which is larger than the 600 by
                // 600 Range.
                AI.Range = new Vector2f(600, 600);
                AI.AttackRange = new Vector2f(1200, 800);

                AI.IgnoreDamage = false;
                AI.MoveWhenInAttackRange = false;

                AI.CanAlwaysSee = true;


                AI.UseNavNodes = false;
            }
        }

        

        public override void OnAdded()
        {
            base.OnAdded();

            
            // BaseDefence raises the top speed from 350 to 450, but only while he is not enraged.
            if (Game.Level.Mode == GameMode.BaseDefence && !Enraged)
                SpeedMax = 450;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Barrow is only taken off its parent when the entity is removed at the end of the
            // death animation; the null checks cover a barrow that was never created or never
            // added.
            if (RemoveOnDeathAnimationEnd)
                Barrow?.Parent?.RemoveChild(Barrow, false, true);
        }


        public override void SetAsMainBoss(int icon = 7, bool defaultBossMusic = false)
        {
            base.SetAsMainBoss(icon, defaultBossMusic);


            // Only the server configures zombie spawning; clients skip straight to waypoint and
            // audio setup.
            if (Game.IsServer)
            {
                int nextTime = 2000;


                // Negative difficulty gives a 3000 interval with 12 enemies, positive gives 1500
                // with 20, and zero keeps 2000 with 18.
                if (Game.Difficulty < 0)
                {
                    nextTime = 3000;
                    Game.AIManager.MaxEnemies = 12;
                }
                else if (Game.Difficulty > 0)
                {
                    nextTime = 1500;
                    Game.AIManager.MaxEnemies = (uint)20;
                }
                else
                    Game.AIManager.MaxEnemies = (uint)18;


                if (Game.Players.Count >= 1)
                {

                    // Each player beyond the first adds 25% more enemies, capped at 45, and cuts
                    // the interval by 20%; with 3 players at normal difficulty, 18 + 9 = 27
                    // enemies and 2000 × 0.6 = 1200.
                    Game.AIManager.MaxEnemies = (uint)Math.Min(Game.AIManager.MaxEnemies + (uint)((float)Game.AIManager.MaxEnemies * ((Game.Players.Count - 1) * 0.25f)), 45);

                    nextTime = (int)((float)nextTime * (1f - (((float)Game.Players.Count - 1) * 0.2f)));
                }




                // In BaseDefence zombies spawn only on the boss's own half. The enemy limit is
                // multiplied by 1.5, truncated: 27 becomes 40. The interval is halved with a floor
                // of 100: 1200 becomes 600.
                if (Game.Level.Mode == GameMode.BaseDefence)
                {
                    if (X > Game.Level.Boundaries.Width / 2)
                    {
                        Game.AIManager.SpawnLeft = false;
                        Game.AIManager.SpawnRight = true;
                    }
                    else
                    {
                        Game.AIManager.SpawnLeft = true;
                        Game.AIManager.SpawnRight = false;
                    }

                    Game.AIManager.MaxEnemies = (uint)((float)Game.AIManager.MaxEnemies * 1.5f);
                    nextTime = Math.Max(nextTime / 2, 100);
                }


                // Starts continuous zombie spawning, using the interval and limit computed above.
                Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, -1, nextTime, 0);
            }

            
            if (Game.Level.Mode != GameMode.BaseDefence)
            {
                // Outside BaseDefence the first waypoint is 500 units to his left, at the same
                // height.
                AI?.SetWaypoint(new Vector2f(X - 500, Y));

                // In local multiplayer a single player who has not finished the projectile-repel
                // tutorial is enough to start the timer; the loop stops at the first such player.
                if (Game.LocalMultiplayer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i].SaveData.Progress.Tutorial_ProjRepel)
                            continue;

                        TutorialTimer = 0;
                        break;
                    }
                }
                else if (!Game.Player.Progress.Tutorial_ProjRepel)
                    TutorialTimer = 0;

                if (Game.Level.Mode != GameMode.BaseDefence)
                    TALBETRA.Audio.PlayMusic(Assets.Music_Fisherman, 0, true, true, 1f, 0.6f, false);
            }
            else if (AI != null)
            {
                // The waypoint sits 200 units outside the base grid on his own side, mirrored
                // across the level width for the right half.
                if (X < Game.Level.Boundaries.Width / 2)
                    AI.SetWaypoint(new Vector2f(((BaseDefenceLevel)Game.Level).GridStartX - 200, Y));
                else
                    AI.SetWaypoint(new Vector2f(Game.Level.Boundaries.Width - ((BaseDefenceLevel)Game.Level).GridStartX + 200, Y));
            }

            // Once he reaches the waypoint, the AI is set to look for a target.
            if (AI != null)
                AI.FindTargetOnWaypointsEnd = true;


            // The finisher music and the voice clips are loaded into memory here; Deinit removes
            // the same set of paths.
            Audio.GetSoundBuffer(Assets.Music_Fisherman_FinishHim, true, true);
            Audio.GetSoundBuffer(Assets.Music_Boss_FinishHimHit, true, true);

            Audio.GetSoundBuffer("voice/fisherman/grunt1.ogg", false, true);
            Audio.GetSoundBuffer("voice/fisherman/grunt2.ogg", false, true);
            Audio.GetSoundBuffer("voice/fisherman/grunt3.ogg", false, true);

            Audio.GetSoundBuffer("voice/fisherman/blow.ogg", false, true);
            Audio.GetSoundBuffer("voice/fisherman/laugh.ogg", false, true);
            Audio.GetSoundBuffer("voice/fisherman/roar.ogg", false, true);

            Audio.GetSoundBuffer("voice/fisherman/outOfBreath1.ogg", false, true);
            Audio.GetSoundBuffer("voice/fisherman/outOfBreath2.ogg", false, true);
        }

        /// <summary>
        /// Frees every sound buffer loaded in SetAsMainBoss, after the base class has done its own
        /// teardown.
        /// </summary>
        public override void Deinit()
        {
            base.Deinit();

            Audio.RemoveSoundFromMemory(Assets.Music_Fisherman_FinishHim);
            Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHimHit);

            Audio.RemoveSoundFromMemory("voice/fisherman/grunt1.ogg");
            Audio.RemoveSoundFromMemory("voice/fisherman/grunt2.ogg");
            Audio.RemoveSoundFromMemory("voice/fisherman/grunt3.ogg");

            Audio.RemoveSoundFromMemory("voice/fisherman/blow.ogg");
            Audio.RemoveSoundFromMemory("voice/fisherman/laugh.ogg");
            Audio.RemoveSoundFromMemory("voice/fisherman/roar.ogg");

            Audio.RemoveSoundFromMemory("voice/fisherman/outOfBreath1.ogg");
            Audio.RemoveSoundFromMemory("voice/fisherman/outOfBreath2.ogg");
        }
    }
}
