/*
 * Defines a boss character with a large collision body, 600000 health, a bone-spitting weapon and
 * movement tuning driven by the Running flag. The constructor sets up collision shapes and starts
 * on the walk animation. OnAdded then enables step shockwaves in BaseDefence mode, or reads a
 * Steamworks achievement in other modes. Init preloads voice clips that Deinit frees, and Deinit
 * also frees the finish-him music clips that SetAsMainBoss loads. SetAsMainBoss, on the server
 * outside BaseDefence, scales zombie spawning by difficulty and player count and starts the boss
 * music.
 */
namespace TALBETRA.Entities.Characters
{
    partial class Goliath : Boss
    {
        private TALBETRA.Weapons.Enemy.BoneSpitter BoneSpitter;
        private Character EatingChar;

        //Only those that are for animation
        private const int ANIM_WALK = 1;
        private const int ANIM_MELEE = 2;
        private const int ANIM_EAT = 3;
        private const int ANIM_WALK_TNT = 4;
        private const int ANIM_THROW_TNT = 5;
        private const int ANIM_FINISH_HIM = 6;
        private const int ANIM_DEATH = 7;
        private const int ANIM_SPIT = 8;

        //Multiplayer network numbers
        private const int NET_DEATH = 20;
        private const int NET_START_SPITTING = 21;
        private const int NET_SPIT = 22;
        private const int NET_EAT = 23;
        public uint PunchDamage = 10000;
        private bool _Running = false;
        /// <summary>
        /// The setter changes speed limit, acceleration and friction together: running gives
        /// 2000/40000/40000 and walking gives 800/4800/8000. Setting it true also sets
        /// ShockwaveOnStep to 2, but setting it false leaves ShockwaveOnStep as it was.
        /// </summary>
        public bool Running
        {
            get { return _Running; }
            set
            {
                _Running = value;
                SpeedMax = (_Running ? 2000 : 800);
                Acc = (_Running ? 40000 : 4800);
                Friction = (_Running ? 40000 : 8000);
                if (_Running)
                    ShockwaveOnStep = 2;
            }
        }
        private float RunAnimFrameLength = 1.0f / 120.0f;
        private System.Collections.Generic.List<TALBETRA.Weapons.Enemy.BoneSpitter.SpitObjects> ObjectsToSpit = new System.Collections.Generic.List<TALBETRA.Weapons.Enemy.BoneSpitter.SpitObjects>();
        public bool NeedsToSpitOut = false;
        private int SpitHeadFrame = 1;
        private float SpitGap = 0.1f;
        private float SpitGapCount = 0.0f;
        private float SpitAngle = 0.0f;
        private byte PlayedPunchSound = 0;
        /// <summary>
        /// Set to 1 by OnAdded in BaseDefence mode and to 2 whenever Running becomes true.
        /// </summary>
        public byte ShockwaveOnStep = 0;
        private bool EatingCharStart = false;
        private bool GotCheeseAchieve = false;
        private float CheeseAchieveTime = 0;

        public Goliath(Game game) : base(game, Display.Graphics.GetAnimatedSprite(game, "character/goliath/goliath.xml", true, true))
        {
            SpawnType = TALBETRA.ObjectSpawnType.Character_Goliath;
            
            Collision_Body = new SFML.Graphics.RectangleShape(new SFML.System.Vector2f(160, 280));
            // The origin is centred horizontally and 5 units above the bottom of the 280-high
            // body, so the character's position sits near its feet; the base shape uses the same
            // offset.
            Collision_Body.Origin = new SFML.System.Vector2f(80, 275);
            Collision_Base = new SFML.Graphics.RectangleShape(new SFML.System.Vector2f(160, 40));
            Collision_Base.Origin = new SFML.System.Vector2f(80, 35);

            HealthMax = 600000;
            Health = HealthMax;

            // Assigning through the property rather than the field applies the walking speed,
            // acceleration and friction values.
            Running = false;
            this.RemoveOnDeath = false;
            this.CanBePushed = false;
            this.ProjHitCountWorth = 8;
            Model.GotoAndStop(ANIM_WALK);
            BoneSpitter = new TALBETRA.Weapons.Enemy.BoneSpitter(this.Game, this);
        }

        public override void SetDefaultAI()
        {
            this.SetAI(new AI.GoliathAI(this.Game));
        }

        public override void OnAdded()
        {
            base.OnAdded();
            if (this.Game.Level.Mode == TALBETRA.Levels.GameMode.BaseDefence)
            {
                //Keep throwing shockwves!
                ShockwaveOnStep = 1;
            }

            // Without Steamworks, or in BaseDefence, GotCheeseAchieve stays false.
            if(this.Game.Level.Mode != TALBETRA.Levels.GameMode.BaseDefence && TALBETRA.Game.SteamworksEnabled)
                Steamworks.SteamUserStats.GetAchievement("CHEESE", out GotCheeseAchieve);
        }

        public override void Init()
        {
            base.Init();
            // These voice clips are loaded here and released again in Deinit.
            Audio.GetSoundBuffer("voice/goliath/roar.ogg", false, true);
            Audio.GetSoundBuffer("voice/goliath/death.ogg", false, true);
            Audio.GetSoundBuffer("voice/goliath/death2.ogg", false, true);
            Audio.GetSoundBuffer("voice/goliath/spit1.ogg", false, true);
            Audio.GetSoundBuffer("voice/goliath/spit2.ogg", false, true);
            
        }

        public override void Deinit()
        {
            base.Deinit();
            Audio.RemoveSoundFromMemory("voice/goliath/roar.ogg");
            Audio.RemoveSoundFromMemory("voice/goliath/death.ogg");
            Audio.RemoveSoundFromMemory("voice/goliath/death2.ogg");
            Audio.RemoveSoundFromMemory("voice/goliath/spit1.ogg");
            Audio.RemoveSoundFromMemory("voice/goliath/spit2.ogg");
            // The finish-him clips are loaded in SetAsMainBoss, not in Init.
            Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHimHit);
            Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHim);
        }

        public override void SetAsMainBoss(int icon = 6, bool defaultBossMusic = false)
        {
            base.SetAsMainBoss(icon, defaultBossMusic);
            
            // Only the server configures enemy spawning, so clients never change the AIManager
            // limits.
            if ( this.Game.IsServer && this.Game.Level.Mode != TALBETRA.Levels.GameMode.BaseDefence )
            {
                int timeBetweenGroup = 0;
                // A negative difficulty, a positive one and zero each pick one preset of group
                // interval, enemy limits and maximum group size.
                if (this.Game.Difficulty < 0)
                {
                    timeBetweenGroup = 3500;
                    this.Game.AIManager.MinEnemies = 6;
                    this.Game.AIManager.MaxEnemies = 28;
                    this.Game.AIManager.SpawnOverTimeGroupSizeMax = 6;
                }
                else if (this.Game.Difficulty > 0 )
                {
                    timeBetweenGroup = 1800;
                    this.Game.AIManager.MinEnemies = 10;
                    this.Game.AIManager.MaxEnemies = 36;
                    this.Game.AIManager.SpawnOverTimeGroupSizeMax = 10;
                }
                else
                {
                    timeBetweenGroup = 2500;
                    this.Game.AIManager.MinEnemies = 8;
                    this.Game.AIManager.MaxEnemies = 32;
                    this.Game.AIManager.SpawnOverTimeGroupSizeMax = 8;
                }
                this.Game.AIManager.SpawnOverTimeGroupSizeChance = 8;
                // The guard matters because with zero players (Count - 1) is -1, which would cut
                // MaxEnemies by 20% and lengthen the interval by 10%.
                if ( this.Game.Players.Count > 0 )
                {
                    // Each player beyond the first adds 20% to MaxEnemies, capped at 56, and the
                    // uint cast drops the fraction. For example, normal difficulty with 3 players
                    // gives 32 + 32 * 0.4 = 44.8, which becomes 44. Positive difficulty with 4
                    // players gives 57.6, which is capped to 56.
                    this.Game.AIManager.MaxEnemies = (uint)System.Math.Min(
                        this.Game.AIManager.MaxEnemies + (this.Game.AIManager.MaxEnemies * ((this.Game.Players.Count - 1) * 0.20f))
                        , 56);
                    // Each player beyond the first shortens the interval by 10%; for example, 2500
                    // with 3 players becomes 2500 * 0.8 = 2000.
                    timeBetweenGroup = (int)(timeBetweenGroup * (1 - ((this.Game.Players.Count -1) * 0.10f)));
                    if(this.Game.Players.Count >= 4)
                        this.Game.AIManager.SpawnOverTimeGroupSizeChance = 9;
                }
                this.Game.AIManager.SpawnEnemiesOverTime(TALBETRA.ObjectSpawnType.Character_Zombie, -1, timeBetweenGroup, 0);
            }
            
            if ( this.Game.Level.Mode != TALBETRA.Levels.GameMode.BaseDefence )
                Audio.PlayMusic(TALBETRA.Assets.Music_Goliath, 0, true, true, 1f, 0.6f, false);

            // These clips are loaded here so that Deinit can release them when the boss is
            // removed.
            Audio.GetSoundBuffer(TALBETRA.Assets.Music_Boss_FinishHim, true, true);
            Audio.GetSoundBuffer(TALBETRA.Assets.Music_Boss_FinishHimHit, true, true);
        }
    }
}
