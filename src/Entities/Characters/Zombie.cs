/*
 * Builds a zombie character and sets up its looks, collision, stats and melee attack. Every
 * constructor runs Setup, which makes the collision shapes and, when randomisation is on, rolls
 * body parts, colours, hair, hands and (server only) hats and facewear before setting health,
 * speed and the melee weapon. Decoration zombies skip randomisation and return from Init before
 * the base character is initialised. SetAI tunes the AI's range after the base assigns it, and
 * OnAdded points the arms at the AI's current target.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Levels;
using static TALBETRA.Game;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        #region Vars
        //Weapons
        protected MeleeWeapon Melee;

        //Body Settings & Character Parts
        public const int HEAD = 0, TORSO = 1, LEGS = 2, ARMFRONT = 3, ARMBACK = 4;
        public bool Common = true;
        /// <summary>
        /// Indexed by the HEAD to ARMBACK constants; each entry is a part type, and 1 is the
        /// default for unrandomised zombies.
        /// </summary>
        public int[] BodyParts = new int[5] { 1, 1, 1, 1, 1 };
        /// <summary>
        /// Head, Torso, Legs, ArmFront, ArmBack
        /// </summary>
        public uint[] BodyParts_Health = new uint[5] { 6000u, 12000u, 6000u, 2500u, 2500u };
        public Color LegColor = Color.White;
        private Color ShirtColor = Color.White;
        private int ShirtColourID = -1;
        protected int Mouth = 1;
        public int CurrentHat = 0;
        public int CurrentFacewear = 0;
        public bool HeadExtraVisible = false;
        public int HairColour = 1;
        public int HandFront = 1, HandBack = 1;

        //Visual Effects
        public byte LegTint = 255;

        //AI
        private FloatRect Collision_Area; //The visual boundaries of zombie (mostly used for players to click on zombie).
        public int Armour = 0;
        protected bool AimArmsAtTarget = true;
        public float AimAngle = 0;
        protected float AimAngleTarget = 0, ArmRotateSpeed = 0f;

        //Sounds
        protected bool HasVoice = true;

        //Animations
        protected const int ANIM_IDLE1 = 1, ANIM_IDLE2 = 2,
                            ANIM_WALK1 = 3, ANIM_WALK2 = 4,
                            ANIM_ATTACK1 = 5, ANIM_ATTACK2 = 6, ANIM_ATTACK3 = 7,
                            ANIM_DAMAGE_LIGHT = 8, ANIM_DAMAGE_MEDIUM = 9, ANIM_KNOCKDOWN = 10,
                            ANIM_DECAPITATED1 = 11, ANIM_DECAPITATED2 = 12, ANIM_CRIPPLED = 13,
                            ANIM_CRAWL = 14, ANIM_CRAWL_ATTACK = 15, ANIM_INCAPACITATED = 16,
            ANIM_DEATH1 = 17, ANIM_DEATH_CRAWLGRAB = 18, ANIM_PUKE = 19, ANIM_BUMP = 20, ANIM_LYING_DOWN = 21;
        private bool Decoration = false, Running = true;
        private bool NextFrameCripple = false;
        private int NextFrameDecap = 0;

        //Settings
        protected bool ArmsCanExplode = true;
        protected bool DropFacewearOnDeath = true;
        protected bool StumbleOnDamage = true; //When zombie takes a hit, body flinches to side.

        //Special Headshot Settings
        public bool DieOnDecapitation = true;
        protected bool CanExplodeHead = true;

        //Networking
        private const int NET_LOST_ARMFRONT = 20, NET_LOST_ARMBACK = 21, NET_DECAPPITTATION = 22,
            NET_CRIPPLED = 23, NET_SURFING_HIT = 24, NET_REMOVE_FROM_NETLIST = 30;
        #endregion

        #region Constructors
        /// <summary>
        /// Randomised zombie shown on the first idle frame.
        /// </summary>
        public Zombie(Game game) : base(game, Graphics.GetAnimatedSprite(game, "character/zombie/zombie.xml"))
        {
            Setup();
            Model.GotoAndStop(ANIM_IDLE1);
        }

        public Zombie(Game game, AnimatedSprite sprite) : base(game, sprite) { Setup(); }
        /// <summary>
        /// Setup gets the opposite of decoration, so a decoration zombie keeps all default parts
        /// and white colours and is parked on the idle frame.
        /// </summary>
        public Zombie(Game game, bool decoration = true) : base(game, Graphics.GetAnimatedSprite(game, "character/zombie/zombie.xml"))
        {
            Decoration = decoration;
            Setup(!decoration);
            if (decoration) Model.GotoAndStop(ANIM_IDLE1);
        }

        public void Setup(bool randomisation = true)
        {
            SpawnType = ObjectSpawnType.Character_Zombie;

            Collision_Body = new RectangleShape(new Vector2f(60, 140));
            // The origin sits at the bottom centre, so the body reaches 135 above the position and
            // 5 below it.
            Collision_Body.Origin = new Vector2f(30, 135);
            // In BaseDefence the foot box is 50 wide instead of 60; the origin stays at half the
            // width so it remains centred.
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                Collision_Base = new RectangleShape(new Vector2f(50, 20));
                Collision_Base.Origin = new Vector2f(25, 15);
            }
            else
            {
                Collision_Base = new RectangleShape(new Vector2f(60, 20));
                Collision_Base.Origin = new Vector2f(30, 15);

            }

            // Spans x from -85 to 85 and y from -140 to 25, wider than the 60-wide body box.
            Collision_Area = new FloatRect(-85, -140, 170, 165);

            if (randomisation)
            {
                // Shirt/arm types range 1 to 18; the same value picks torso and both arms so they
                // always match.
                int tt_type = Utils.RandomInt(1, 18);
                // Heads are picked from 1 to 25; type 26 comes only from the Halloween roll below.
                BodyParts[0] = Utils.RandomInt(1, 25);
                BodyParts[1] = tt_type;
                BodyParts[3] = tt_type;
                BodyParts[4] = BodyParts[3];
                // Types at or above 11 get a shirt colour set with -1; lower
                // types keep the default white.
                if (tt_type >= 11) SetShirtColour(-1);
                // The same value goes into R, G and B, so legs are greyed evenly; 255 leaves them
                // white.
                LegTint = (byte)Utils.RandomInt(120, 255);
                LegColor = new Color(LegTint, LegTint, LegTint);
                HeadExtraVisible = Utils.RandomInt(0, 1) == 1;
                Mouth = Utils.RandomInt(1, 8);
                // Colours 1 to 5 and 8 appear twice and 6 and 7 once, so 6 and 7 are half as
                // likely as the others.
                int[] hair_chances = new int[] { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 8, 8, 6, 7 };
                HairColour = hair_chances[Utils.RandomInt(0, hair_chances.Length - 1)];
                HandFront = Utils.RandomInt(1, 3);
                HandBack = Utils.RandomInt(1, 3);

                // Hats and facewear are only rolled when Game.IsServer is true, and only if the AI
                // manager allows hats.
                if (Game.IsServer)
                {
                    if (Game.AIManager != null && Game.AIManager.ZombiesCanHaveHats)
                    {
                        int basechance = 200;
                        // On the Halloween roll the head becomes 26 and basechance drops from 200
                        // to 10, making a hat or facewear about 1 in 11 instead
                        // of 1 in 201.
                        if (Game.CurrentSpecialEvent == SpecialEvent.Halloween && Utils.RandomInt(1, 800) == 1)
                        {
                            BodyParts[0] = 26;
                            basechance = 10;
                        }

                        // A hat needs a 0 from RandomInt(0, basechance); the Xmas hat 26 is tried
                        // only when that roll fails, at 1 in 800.
                        if (Utils.RandomInt(0, basechance) == 0) CurrentHat = AIManager.GetFindableHat(true, Game.CurrentZoneID);
                        else if (Game.CurrentSpecialEvent == SpecialEvent.Xmas && Utils.RandomInt(1, 800) == 1) CurrentHat = 26;

                        // Hat 6 may force facewear 9; if not, facewear gets its own roll with the
                        // same basechance.
                        if (CurrentHat == 6 && Utils.RandomInt(0, 2) == 0) CurrentFacewear = 9;
                        else if (Utils.RandomInt(0, basechance) == 0)
                        {
                            CurrentFacewear = AIManager.GetFindableFacewear(true, Game.CurrentZoneID);
                            if (CurrentHat == 14 && CurrentFacewear == 7) //Black Leather Eyepatch
                                CurrentFacewear = 0;
                        }
                    }
                }
            }

            // Health is set after randomisation so every zombie starts at a full 15000, whatever
            // its looks.
            HealthMax = 15000;
            Health = HealthMax;
            RemoveOnDeath = false;
            RemoveOnDeathAnimationEnd = true;

            // SpeedMax falls between 150 and 300. Example: 200 gives Acc 1600 and Friction 4800,
            // so a zombie stops three times faster than it speeds up.
            SpeedMax = Utils.RandomInt(1500, 3000) / 10f;

            Acc = SpeedMax * 8f;
            Friction = Acc * 3f;

            // Between 10 and 15.
            ArmRotateSpeed = Utils.RandomInt(100, 150) / 10f;

            Melee = new MeleeWeapon(Game, this);
            // Hits for 1000 with 75 reach in front and 10 behind; the hit sound plays at half
            // volume.
            Melee.Damage = 1000;
            Melee.Reach = 75;
            Melee.BackReach = 10;
            Melee.HitMax = new MinMax(1);
            Melee.VerticalReach = .75f;
            Melee.SoundEffects_Hit = new System.Collections.Generic.List<string>() { "weapons/melee/sfx_melee_hit_2.ogg" };
            Melee.SoundEffect_HitVolumeMulti = 0.5f;

            TurnAroundOnMove = true;
        }
        #endregion

        #region Setup Methods
        public override void Init()
        {
            // Decoration zombies never reach base.Init, so Initialised stays false for them.
            if (Decoration) return;
            base.Init();
            Initialised = true;
        }

        public override void SetAI(ArtificialIntelligence ai)
        {
            // The base call comes first so AI holds the new instance before its settings are
            // changed; a null AI is left alone.
            base.SetAI(ai);
            if (AI != null)
            {
                // Range is random per zombie: 80 to 100 horizontally, 5 to 60 vertically.
                AI.Range = new Vector2f(Utils.RandomInt(80, 100), Utils.RandomInt(5, 60));
                // In DeathMatch, apart from the parliament building and hospital levels, the
                // zombie won't move vertically until it is within a random 600 to 1200 distance.
                if (Game.Level.Mode == GameMode.DeathMatch && Game.CurrentLevel != LEVEL.PARLIAMENT_BUILDING && Game.CurrentLevel != LEVEL.HOSPITAL)
                    AI.DontMoveOnYAxisUntilDistance = Utils.RandomInt(600, 1200);
                AI.LookAtTargetEnabled = false;
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();

            //Aim Zombie At player.
            if (AI?.Target != null)
                AimAngleTarget = (float)Utils.GetAngle(Position, AI.Target.Position, true);

            // A zombie flipped to face left starts with its aim at -180 so its arms point the way
            // it faces.
            if(ScaleX == -1) { AimAngle = -180; }
        }
        #endregion
    }
}
