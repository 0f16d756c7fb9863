/*
 * Builds a floating boss character and sets up its visual parts, weapon, sounds and spawning. The
 * constructor assembles collision shapes, stats, a shadow, front and back gas emitters holding
 * green gas sprites, a charged hand-blast weapon, a shield and a rock thrower. The hand-blast
 * damage depends on the player count and on whether money was spent. The constructor ends by
 * setting Z, which it can only do once those children exist. The Z property keeps the model, both
 * emitters, the shield and the body collision at one vertical offset and resizes the shadow to
 * match. SetAsMainBoss preloads assets, starts music and, in base defence mode, drives zombie
 * spawning, while Deinit stops the looping sounds and releases the preloaded data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Sidearms;
using System.Timers;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.AI;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Entities;
using SFML.Audio;
using TALBETRA.Levels;
using TALBETRA.UI;
using TALBETRA.Effects;

namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        /// <summary>
        /// Drawn under the boss; its size is recomputed from Z whenever Z is set.
        /// </summary>
        Shadow Shadow;
        /// <summary>
        /// GasEmitter is appended near the end of the constructor while GasEmitterBack is inserted
        /// at child index 0, so the two emitters sit at opposite ends of the child order.
        /// </summary>
        DisplayObject GasEmitter, GasEmitterBack;
        private float ArmFrontAngleTarget = 0;
        public float ArmFrontAngle = 0;
        private float ArmBackAngle = 0;
        private float HeadRotation = 0;

        public RockDebrisThrower RockThrower;
        public HandBlast HandBlast;
        SpellBlast SpellBlastGreen;

        public int Phase = 0;
        public bool RainingRocks = false;
        public bool RainingAcid = false;
        private float RainingDelay = 0;

        private float SpellTimer = 0;

        public int Teleporting = -1;
        private float TeleportTimer = 0;
        private float TeleportGapTimer = 0;

        /// <summary>
        /// Frame numbers for the model's animation; the constructor stops the model on ANIM_IDLE.
        /// </summary>
        const int ANIM_IDLE = 1;
        const int ANIM_TELEPORT = 2;
        const int ANIM_FALL = 3;
        const int ANIM_LAND = 4;
        const int ANIM_UNMASK = 5;
        const int ANIM_DEATH = 6;

        AnimatedSprite GasTop, GasBot;

        int CurrentHead = 1;
        int CurrentHair = 1;
        int CurrentHeadS = 1;

        Vector2f TargetPos = new Vector2f();

        Vector2f HandPos = new Vector2f();
        Vector2f HandBackPos = new Vector2f();

        float AimAngleLast = 0;

        bool Intro = true;
        float ExitLevelDelay = 0;

        private Sound SpellChargeSound;

        private DisplayObject Shield;
        private AnimatedSprite ShieldAnim;
        private bool Shielded = false;
        private float ShieldScaleTarget = 0;

        const int MONEYREWARD_DEFEAT = 1000;
        const int MONEYREWARD_RAIN = 250;

        /// <summary>
        /// Public message codes, numbered 20 to 33 across this group.
        /// </summary>
        public const int NET_THROW_ROCK_DEBRIS = 20;

        public const int NET_UNMASK = 21;
        public const int NET_DEATH = 22;

        public const int NET_APPEAR = 23;
        public const int NET_HIDE = 24;
        public const int NET_TELEPORT = 25;

        public const int NET_CHARGE_BLAST = 26;
        public const int NET_FIRE_BLAST = 27;
        public const int NET_RELEASE_BLAST = 28;
        public const int NET_CHARGE_GREEN_BLAST = 29;
        public const int NET_RELEASE_GREEN_BLAST = 30;

        public const int NET_SHIELD = 31;
        public const int NET_UNSHIELD = 32;

        public const int NET_DECIDED_PLAYER = 33;

        private bool RewardsGiven = false;

        public bool ChargingSpellBlastGreen = false;
        private bool HoldingFire = false;

        /// <summary>
        /// Alpha on the 0 to 255 scale, starting fully opaque with the target equal to the current
        /// value.
        /// </summary>
        float GasEmitterAlpha = 255;
        float GasEmitterAlphaTarget = 255;

        List<GreenGas> GreenGasBits = new List<GreenGas>();
        private float GreenGasUpLastAt = 0;

        public List<Fire> Fires = new List<Fire>();
        public float SoundEffect_FlamesVolumeTarget = 0;
        public Sound SoundEffect_Flames;

        public bool PlayerControlling = false;
        private Rupert ControllingPlayer;
        private int ControllingPlayerNo = -1;
        private bool PlayerLost = false;
        private bool PlayerReturningToNormal = false;

        public bool SpawnedAIPlayers = false;

        private MessageFade MessageWho;
        private MessageFade MessageName;
        private AnimatedSprite FinishHimText;

        public float ClearTimer = 0;
        public bool ClearTimerStarted = false;
        public bool ClearTimerStopped = false;

        float _Z = 0;
        /// <summary>
        /// Setting Z moves the model, both gas emitters and the shield to Y = value and puts the
        /// body collision at (0, value), so every one of them must exist before the first
        /// assignment.
        /// </summary>
        public float Z
        {
            get
            {
                return _Z;
            }
            set
            {
                _Z = value;
                Model.Y = value;
                GasEmitter.Y = value;
                GasEmitterBack.Y = value;
                Shield.Y = value;

                // The shadow grows as Z goes negative and shrinks as Z goes positive. Z = -300
                // gives 1 + 0.5 = 1.5 and a 135 by 22.5 shadow, Z = 0 gives the base 90 by 15, and
                // Z = 300 gives 0.5, or 45 by 7.5.
                float Scale = 1 + (value / -300 * 0.5f);
                
                Shadow.Update(90*Scale, 15*Scale);

                // The position is overwritten rather than offset, so X is always reset to 0.
                Collision_Body.Position = new Vector2f(0, value);
            }
        }
        private float ZTarget = 0;
        private float ZVelocity = 0;
        private float ZStart = 0;
        private float ZTargetPerc = 0;

        private int RainCoins = 0;

        public Wizard(Game game) : base(game, Graphics.GetAnimatedSprite(game, "character/wizard/wizard.xml"))
        {
            SpawnType = ObjectSpawnType.Character_Wizard;

            // With the origin at 148 of a 156-tall box, the body spans 148 above the position to 8
            // below it; the 20-tall base with origin 12 likewise ends 8 below, so both bottoms
            // line up.
            Collision_Body = new RectangleShape(new Vector2f(72, 156));
            Collision_Body.Origin = new Vector2f(36, 148);

            Collision_Base = new RectangleShape(new Vector2f(72, 20));
            Collision_Base.Origin = new Vector2f(36, 12);

            IgnoreEntityCollision = true;
            IgnoreLevelCollision = false;

            Floating = true;

            HealthMax = 800000;
            Health = HealthMax;

            CanBePushed = false;
            CanBeSetOnFire = false;

            ProjHitCountWorth = 2;

            BloodTint = 120;

            RemoveOnDeath = false;

            #region Stats
            SpeedMax = 450;
            Acc = 1500;
            // With Acc at 1500, friction comes out at 500.
            Friction = (Acc / 3);
            #endregion

            Model.GotoAndStop(ANIM_IDLE);

            #region Object Shadow
            Shadow = new Effects.Shadow();
            AddChildAt(Shadow, 0, true);

            // These are the same values the Z setter produces for Z = 0.
            Shadow.Update(90, 15);
            #endregion

            #region Init Gas bits
            GasEmitter = new DisplayObject();
            GasEmitter.Y = Model.Y;

            GasEmitterBack = new DisplayObject();
            GasEmitterBack.Y = Model.Y;
            AddChildAt(GasEmitterBack, 0, true);

            GasBot = Graphics.GetAnimatedSprite(Game, "character/wizard/gas.xml");
            GasBot.Position = new Vector2f(-8.28f, 54.95f);
            GasBot.GotoAndPlay(21); //start off GotoAndPlay so the gas doesn't fill out
            GasEmitterBack.AddChild(GasBot);

            GasTop = Graphics.GetAnimatedSprite(Game, "character/wizard/gas.xml");
            GasTop.Position = new Vector2f(9.48f, -69.48f);
            GasTop.SetScale(-1, -1);
            GasEmitter.AddChild(GasTop);

            // Twelve default gas sprites: indices 0 to 6 go to the front emitter and 7 to 11 go to
            // the back.
            for(int i=0; i < 12; i++)
            {
                GreenGas gg = new GreenGas(Game);
                if (i < 7)
                    GasEmitter.AddChild(gg);
                else
                    GasEmitterBack.AddChild(gg);

                GreenGasBits.Add(gg);
            }

            // Eight more are built with 180 passed to GreenGas, five in front and three behind,
            // leaving 20 entries in GreenGasBits.
            for (int i = 0; i < 8; i++)
            {
                GreenGas gg = new GreenGas(Game, 180);
                if (i < 5)
                    GasEmitter.AddChild(gg);
                else
                    GasEmitterBack.AddChild(gg);

                GreenGasBits.Add(gg);
            }
            #endregion

            #region Init Weapons
            HandBlast = new HandBlast(Game, this);
            HandBlast.ChargeMin = 1;
            HandBlast.ChargeSpeed = 4f;
            
            // Only a lone player who is not in local multiplayer and hasn't spent money gets the
            // lower hit damage of 2500, with explosion damage set to 3500. Every other case uses
            // 4000 hit damage and leaves ExplosionDamage at whatever HandBlast already holds.
            if(!Game.LocalMultiplayer && Game.Players.Count == 1 && !Game.Player.Progress.SpentMoney)
            {
                HandBlast.ExplosionDamage = 3500;
                HandBlast.Damage = 2500;
            }    
            else
                HandBlast.Damage = 4000;

            HandBlast.ExplosionKnockback = 500;
            HandBlast.ExplosionKnockbackAnim = false;
            HandBlast.ExplosionKnockbackIgnoreResistance = true;
            // Shots are 150 apart in bursts of three, with 2000 between bursts, in whatever units
            // HandBlast uses.
            HandBlast.FireGap = 150;
            HandBlast.BurstAmount = 3;
            HandBlast.BurstGap = 2000;
            HandBlast.ProjectileSpeed = new MinMax(2000);
       
            // The charge sound loops, so it keeps playing until stopped; Deinit stops it.
            SpellChargeSound = new Sound(Audio.GetSoundBuffer("weapons/magic/magicCharge.ogg"));
            SpellChargeSound.Loop = true;
            SpellChargeSound.Volume = 0.4f;
            SpellChargeSound.Pitch = 0.75f;
            #endregion

            #region Setup Shield
            Shield = new DisplayObject();
            // The shield starts at scale 0, matching ShieldScaleTarget, so it draws at zero size
            // until its scale changes.
            Shield.SetScale(0);
            AddChild(Shield);

            ShieldAnim = Graphics.GetAnimatedSprite(Game, "effect/magicShield.xml");
            ShieldAnim.ScaleX = 0.675f;
            ShieldAnim.Position = new Vector2f(0, -67);
            Shield.AddChild(ShieldAnim);
            #endregion

            // Added last, after the shield, so the front emitter comes at the end of the child
            // order.
            AddChild(GasEmitter);
            // Must run after the shadow, both emitters and the shield are created, since the Z
            // setter writes to each. ZTarget is still 0, so this sets Z and ZStart to 0 and the
            // shadow to its base size.
            Z = ZTarget;
            ZStart = Z;

            #region Other
            RockThrower = new RockDebrisThrower(Game, this);

            SoundEffect_Flames = new Sound(Audio.GetSoundBuffer("weapons/SFX_FlameLoop.wav"));
            SoundEffect_Flames.Loop = true;
            // The flame loop starts at volume 0, so it is silent until its volume is raised.
            SoundEffect_Flames.Volume = 0;
            #endregion
        }

        public override void OnAdded()
        {
            base.OnAdded();

            //assign the wizard to the level to it can be referenced for wiztells
            if(!Game.IsServer)
            {
                // Only clients get here; on the server, and on any level other than the parliament
                // building, the level receives no reference.
                switch (Game.CurrentLevel)
                {
                    case Game.LEVEL.PARLIAMENT_BUILDING:
                        ((ParliamentBuilding)Game.Level).Wizard = this;
                        break;
                }
            }
        }

        /// <summary>
        /// Sound cleanup is null-checked and nulls each field, so a repeat call skips it. HandBlast
        /// is stopped and released through null-conditional calls.
        /// </summary>
        public override void Deinit()
        {
            base.Deinit();

            if(SoundEffect_Flames != null)
            {
                SoundEffect_Flames.Stop();
                SoundEffect_Flames = null;
            }

            if (SpellChargeSound != null)
            {
                SpellChargeSound.Stop();
                SpellChargeSound = null;
            }

            RockThrower.Deinit();
            HandBlast?.StopCharging(true);
            HandBlast?.Release(true);

            // Drops the cached text, effect, portal and sound data by path, matching entries
            // loaded by PreloadAssets and the music tracks.
            Graphics.RemoveAnimatedSpriteData("gui/text/wizardThe.xml");
            Graphics.RemoveAnimatedSpriteData("gui/text/wizard.xml");
            Graphics.RemoveAnimatedSpriteData("gui/text/wizardWins.xml");

            Graphics.RemoveAnimatedSpriteData("gui/text/survivorsThe.xml");
            Graphics.RemoveAnimatedSpriteData("gui/text/survivors.xml");
            Graphics.RemoveAnimatedSpriteData("gui/text/survivorsWin.xml");

            Graphics.RemoveAnimatedSpriteData("effect/greenGasLaunch.xml");
            Graphics.RemoveAnimatedSpriteData("effect/greenGasLaunch.xml");

            Graphics.RemoveAnimatedSpriteData("object/portalEffect.xml");
            Graphics.RemoveAnimatedSpriteData("object/portal.xml");

            Audio.RemoveSoundFromMemory("misc/Poof.ogg");
            Audio.RemoveSoundFromMemory("misc/PoofReverse.ogg");
            Audio.RemoveSoundFromMemory(Assets.Music_Final_Stage2);
            Audio.RemoveSoundFromMemory(Assets.Music_Final_End);
            Audio.RemoveSoundFromMemory(Assets.Music_Final_Unmask);
            Audio.RemoveSoundFromMemory(Assets.Music_Final_Stage1);
        }

        public override void SetDefaultAI()
        {
            SetAI(new WizardAI(Game));
        }

        public override void SetAsMainBoss(int icon = 15, bool defaultBossMusic = true)
        {
            // Passes false for defaultBossMusic whatever the caller gave, since this method starts
            // its own tracks below.
            base.SetAsMainBoss(icon, false);

            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                // In base defence the boss ignores level and all other collision.
                IgnoreLevelCollision = true;
                IgnoreAllCollision = true;

                if(Game.AIManager != null)
                {
                    var types = new List<ObjectSpawnType>() { ObjectSpawnType.Character_Zombie, ObjectSpawnType.Character_ZombieModdedPlusArmour };
                    var chances = new List<int>() { 0, 0, 0, 0, 0, 0, 1 };

                    Game.AIManager.MaxEnemies = 80;

                    Game.AIManager.SpawnOverTimeGroupSizeChance = 10;
                    Game.AIManager.SpawnOverTimeGroupSizeMax = 8;

                    Game.AIManager.SpawnDown = false;
                    Game.AIManager.SpawnRight = true;
                    Game.AIManager.SpawnLeft = true;

                    // The base gap is 5500 below EASY, 1500 at MEDIUM or above, and otherwise
                    // 2500.
                    int SpawnOverTimeMinMax = 2500;
                    if (Game.Difficulty < (int)Game.DIFFICULTY.EASY)
                        SpawnOverTimeMinMax = 5500;
                    else if (Game.Difficulty >= (int)Game.DIFFICULTY.MEDIUM)
                        SpawnOverTimeMinMax = 1500;

                    // Each player beyond the first cuts the gap by 20% of the base, with a floor
                    // of 400. At MEDIUM with three players, 1500 × 0.6 = 900; with six players the
                    // factor reaches 0 and the floor gives 400. With no players the base is used
                    // unchanged.
                    if(Game.Players.Count >= 1)
                        SpawnOverTimeMinMax = (int)Math.Max(SpawnOverTimeMinMax * (1-((Game.Players.Count-1) * 0.2f)), 400);

                    // The gap range runs from the base value up to the base plus 1000.
                    // For 600, that range is 600 to 1600.
                    Game.AIManager.SpawnEnemiesOverTime(types, chances,
                        -1, SpawnOverTimeMinMax, SpawnOverTimeMinMax + 1000);
                }
            }
            else
                IgnoreLevelCollision = false;

            // Loads the music buffers before the two calls below play and queue them.
            PreloadAssets();
        
            // Stage one plays first, with its loop track queued to follow.
            Audio.PlayMusic(Assets.Music_Final_Stage1);
            Audio.PlayMusicNext(Assets.Music_Final_Stage1Loop);
        }

        /// <summary>
        /// Calls each getter only for its loading side effect and discards the result; being
        /// static, it can run before any Wizard exists. Deinit removes these paths again, apart
        /// from the stage-one loop track.
        /// </summary>
        public static void PreloadAssets()
        {
            Audio.GetSoundBuffer(Assets.Music_Final_Stage1);
            Audio.GetSoundBuffer(Assets.Music_Final_Stage1Loop);
            Audio.GetSoundBuffer(Assets.Music_Final_Stage2);
            Audio.GetSoundBuffer(Assets.Music_Final_End);
            Audio.GetSoundBuffer(Assets.Music_Final_Unmask);

            Graphics.GetAnimatedSpriteData("gui/text/wizardThe.xml");
            Graphics.GetAnimatedSpriteData("gui/text/wizard.xml");
            Graphics.GetAnimatedSpriteData("gui/text/wizardWins.xml");

            Graphics.GetAnimatedSpriteData("gui/text/survivorsThe.xml");
            Graphics.GetAnimatedSpriteData("gui/text/survivors.xml");
            Graphics.GetAnimatedSpriteData("gui/text/survivorsWin.xml");

            Graphics.GetAnimatedSpriteData("effect/greenGasLaunch.xml");

            Audio.GetSoundBuffer("misc/Poof.ogg");
            Audio.GetSoundBuffer("misc/PoofReverse.ogg");
        }
    }
}
