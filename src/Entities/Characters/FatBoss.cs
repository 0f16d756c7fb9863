/*
 * Defines a large boss character with walk, enraged, jump, tired, punch and two-part death
 * animations. The constructor sets its collision boxes, health and movement. When it becomes the
 * main boss, the server retunes the AI manager's zombie spawning by level, difficulty, player
 * count and game mode. The server then starts an intro jump toward a waypoint and sends that event
 * over the network. Every instance switches to the enraged top speed, starts the boss music unless
 * in base defence, and preloads sounds and sprite data. Deinit releases the sprite data and sounds
 * named here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.System;

using TALBETRA.Display;
using TALBETRA.Entities.AI;

namespace TALBETRA.Entities.Characters
{
    partial class FatBoss : Boss
    {
        private int CurrentBodyFrame = 1;
        private int LastBodyFrame = 1;

        private bool EnragedTimerRunning = false;
        private bool TiredTimerRunning = false;

        private bool Tired = false;
        private bool Enraged = false;
        private uint EnrageCount = 0;
        private bool Intro = false;

        private bool PlaySFXThisFrame = false;

        private float EnragedTimer = 0;
        private float TiredTimer = 0;

        /// <summary>
        /// SetAsMainBoss raises this to 14.0f on every instance.
        /// </summary>
        private float EnrageTime = 10.0f;
        private float TiredTime = 5.0f;

        private uint EnrageAtDamage = 50000;

        private uint PunchDamage = 4000;
        private uint JumpDamage = 12000;

        private float SpeedMax_Normal = 120.0f;
        private float SpeedMax_Enraged = 1100.0f;

        /// <summary>
        /// Frame indices passed to Model.GotoAndStop; the constructor starts on ANIM_WALK and the
        /// intro uses ANIM_JUMP.
        /// </summary>
        private const int ANIM_WALK = 1;
        private const int ANIM_ENRAGED = 2;
        private const int ANIM_JUMP = 3;
        private const int ANIM_TIRED = 4;
        private const int ANIM_PUNCH = 5;
        private const int ANIM_DEATH_PART1 = 6;
        private const int ANIM_DEATH_PART2 = 7;

        /// <summary>
        /// Event ids for NetworkObjectEvent; only NET_INTRO_JUMP is sent in this code.
        /// </summary>
        private const int NET_DEATH = 20;
        private const int NET_ENRAGE = 21;
        private const int NET_ENRAGE_END = 22;
        private const int NET_TIRED_END = 23;
        private const int NET_INTRO_JUMP = 24;

        public FatBoss(Game game) : base(game, Graphics.GetAnimatedSprite(game, "character/fatBoss/fatBoss.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_FatBoss;

            // The body box is 160x225 with origin (80,210), so it is centred horizontally on the
            // position and spans 210 above it and 15 below.
            this.Collision_Body = new RectangleShape(new Vector2f(160, 225));
            this.Collision_Body.Origin = new Vector2f(80, 210);
            
            // The base box's origin (80,25) leaves 25 above the position and 15 below, so its
            // bottom edge lines up with the body box.
            this.Collision_Base = new RectangleShape(new Vector2f(160, 40));
            this.Collision_Base.Origin = new Vector2f(80, 25);

            this.HealthMax = 800000;
            this.Health = this.HealthMax;

            this.SpeedMax = SpeedMax_Normal;
            // Acceleration is 100 times top speed, 120 * 100 = 12000 here; friction equals it, so
            // stopping is as abrupt as starting.
            this.Acc = SpeedMax * 100;
            this.Friction = this.Acc;

            base.RemoveOnDeath = false;
            base.CanBePushed = false;
            base.ProjHitCountWorth = 8;
            base.IgnoreLevelBoundaries = false;

            this.Model.GotoAndStop(ANIM_WALK);
        }

        public override void SetAI(ArtificialIntelligence ai)
        {
            base.SetAI(ai);

            if (this.AI != null)
            {
                this.AI.Range = new Vector2f(2.0f, 10.0f);
                this.AI.AttackRange = new Vector2f(100.0f, 20.0f);
                this.AI.RangeIncludesColBox = true;
                this.AI.StopAtWaypoints = true;
                this.AI.UseNavNodes = false;
                this.AI.CanAlwaysSee = true;
            }
        }

        public override void SetAsMainBoss(int icon = 8, bool defaultBossMusic = false)
        {
            // Always passes false for defaultBossMusic because the music is chosen further down.
            base.SetAsMainBoss(icon, false);
            
            // Set outside the server check so clients and server agree on the enrage duration.
            this.EnrageTime = 14.0f;

            if (this.Game.IsServer)
            {
                //Special scenarios for different levels
                if (this.Game.CurrentLevel == Game.LEVEL.SAW_MILL)
                {
                    // Saw mill: side spawning is turned off and the spawn areas are replaced by
                    // four explicit ones; the last two need the level to have at least two
                    // triggers.
                    this.Game.AIManager.SpawnLeft = false;
                    this.Game.AIManager.SpawnRight = false;
                    this.Game.AIManager.EnemiesIgnoreLevelCollision = false;

                    this.Game.AIManager.SpawnAreas = new List<SpawnArea>();
                    //Spawn enemies on floor which will drop down
                    this.Game.AIManager.SpawnAreas.Add(new SpawnArea(new FloatRect(1603, 340, 50, 30), new FloatRect(1820, 445, 50, 60), new Vector2f(160, 0)));
                    this.Game.AIManager.SpawnAreas.Add(new SpawnArea(new FloatRect(2247, 340, 50, 30), new FloatRect(1970, 445, 50, 60), new Vector2f(-160, 0)));
                    this.Game.AIManager.SpawnAreas.Add(new SpawnArea(this.Game.Level.Triggers[0].Shape.GetGlobalBounds(), new Vector2f(-100, 0), new Vector2f(350, 0)));
                    this.Game.AIManager.SpawnAreas.Add(new SpawnArea(this.Game.Level.Triggers[1].Shape.GetGlobalBounds(), new Vector2f(100, 0), new Vector2f(-350, 0)));
                }

                // Normal-difficulty delay; easy and hard override it below.
                int zombieSpawnDelay = 2500;

                //Adjust max enemies by difficulty and players
                if (this.Game.Difficulty < 0)
                {
                    //Easy
                    zombieSpawnDelay = 3500;
                    this.Game.AIManager.MaxEnemies = 20;
                }
                else if (this.Game.Difficulty >= 1)
                {
                    //Hard
                    zombieSpawnDelay = 1500;
                    this.Game.AIManager.MaxEnemies = 35;
                }
                else
                {
                    //Normal
                    this.Game.AIManager.MaxEnemies = 30;
                }

                // Example: normal difficulty (30 enemies) with 3 players gives 30 + (uint)(30 *
                // 0.5) = 45, clamped to 38, and a delay of 2500 * (1 - 0.4) = 1500. A single
                // player leaves both values unchanged.
                if (this.Game.Players.Count >= 1)
                {
                    this.Game.AIManager.MaxEnemies = (uint)Math.Min(this.Game.AIManager.MaxEnemies + (uint)(this.Game.AIManager.MaxEnemies * ((this.Game.Players.Count-1) * 0.25f)), 38);
                    zombieSpawnDelay = (int)(zombieSpawnDelay * (1.0f - (this.Game.Players.Count-1) * 0.2f));
                }

                //This will enter a different mode where zombies spawn until the end
                if (this.Game.Level.Mode == Levels.GameMode.BaseDefence)
                {
                    // In base defence the spawn side follows the boss. The cap is then multiplied
                    // by 1.5 after the clamp to 38, so it can reach 57, and the delay is halved
                    // with a floor of 100.
                    this.UpdateZombieSpawnDirection();

                    //Make base defence mode harder. More enemies.
                    this.Game.AIManager.MaxEnemies = (uint)(this.Game.AIManager.MaxEnemies * 1.5f);
                    zombieSpawnDelay = Math.Max(zombieSpawnDelay / 2, 100);
                }

                // Passes -1 as the count, with a delay window running from zombieSpawnDelay to 300
                // above it.
                this.Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, -1, zombieSpawnDelay, zombieSpawnDelay + 300);

                // In base defence the waypoint is 1200 toward the middle of the level, judged by
                // which half the boss is in; otherwise it is 500 to the left.
                this.Intro = true;
                this.Model.GotoAndStop(ANIM_JUMP);

                if (this.Game.Level.Mode == Levels.GameMode.BaseDefence)
                    this.AI?.SetWaypoint(this.Position + new Vector2f(this.X > this.Game.Level.Boundaries.Width/2.0f ? -1200 : 1200, 0));
                else
                    this.AI?.SetWaypoint(this.Position - new Vector2f(500, 0));

                // Only the server runs this block, so peers learn of the intro jump through this
                // event.
                this.NetworkObjectEvent(NET_INTRO_JUMP);
            }

            // Runs on every instance, so clients also move at the enraged top speed during the
            // intro.
            this.SpeedMax = SpeedMax_Enraged;
            this.Acc = SpeedMax * 100;
            this.Friction = this.Acc;

            //If safe house then don't change music
            if (!(this.Game.Level.Mode == Levels.GameMode.BaseDefence))
                Audio.PlayMusic(Assets.Music_Glutton, 0, true, true, 1.0f, 0.6f, false);

            // Preloads the finish-him buffers now so they are ready later; Deinit frees them.
            Audio.GetSoundBuffer(Assets.Music_Glutton_FinishHim, true, true);
            Audio.GetSoundBuffer(Assets.Music_Boss_FinishHimHit, true, true);

            Graphics.GetAnimatedSpriteData("character/fatBoss/effectLand.xml");

            // Sound effects and voice lines are loaded here and freed one by one in Deinit; the
            // two lists must stay in step.
            Audio.GetSoundBuffer("misc/boss_fat_ground_impact.ogg", false, true);
            Audio.GetSoundBuffer("voice/glutton/roar.ogg", false, true);
            Audio.GetSoundBuffer("voice/glutton/roar2.ogg", false, true);
            Audio.GetSoundBuffer("voice/glutton/roar3.ogg", false, true);
            Audio.GetSoundBuffer("voice/glutton/tired1.ogg", false, true);
            Audio.GetSoundBuffer("voice/glutton/tired2.ogg", false, true);
        }

        /// <summary>
        /// Music_Glutton itself is not released here; only the sprite data and the sounds preloaded
        /// in SetAsMainBoss are.
        /// </summary>
        public override void Deinit()
        {
            base.Deinit();

            Graphics.RemoveAnimatedSpriteData("character/fatBoss/fatBoss.xml", true);
            Graphics.RemoveAnimatedSpriteData("character/fatBoss/effectLand.xml", true);

            Audio.RemoveSoundFromMemory("misc/boss_fat_ground_impact.ogg");
            Audio.RemoveSoundFromMemory("voice/glutton/roar.ogg");
            Audio.RemoveSoundFromMemory("voice/glutton/roar2.ogg");
            Audio.RemoveSoundFromMemory("voice/glutton/roar3.ogg");
            Audio.RemoveSoundFromMemory("voice/glutton/tired1.ogg");
            Audio.RemoveSoundFromMemory("voice/glutton/tired2.ogg");

            Audio.RemoveSoundFromMemory(Assets.Music_Glutton_FinishHim);
            Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHimHit);
        }

        /// <summary>
        /// Does nothing on clients or outside base defence. Otherwise zombies spawn on the same
        /// side as the boss: right of the level's midpoint enables only SpawnRight, and left of it
        /// or exactly on it enables only SpawnLeft.
        /// </summary>
        private void UpdateZombieSpawnDirection()
        {
            if (!this.Game.IsServer || this.Game.Level.Mode != Levels.GameMode.BaseDefence)
                return;

            if (this.X > this.Game.Level.Boundaries.Width / 2.0f)
            {
                this.Game.AIManager.SpawnLeft = false;
                this.Game.AIManager.SpawnRight = true;
            }
            else
            {
                this.Game.AIManager.SpawnLeft = true;
                this.Game.AIManager.SpawnRight = false;
            }
        }
    }
}
