/*
 * Sets up a boss character: the constructor sets collision boxes, the idle pose, walking movement
 * stats and a health total that depends on the lobby's weapons and the game mode. Init loads the
 * bat and head sprite data and three voice clips ahead of use, and Deinit stops the death spew
 * sound and unloads the boss's assets. SetAsMainBoss can restart the evade tutorial timer, and
 * OnAdded adjusts level collision, attack damage and bat count for the mode and difficulty.
 */
using System;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.AI;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    internal partial class MacheteSlinger : Boss
    {

        private const float FleeAtDamage = 100000;
        private const float FleeDuration = 2;
        private const float SitDuration = 10;

        private SFML.Audio.Sound DeathSpewSound = null;

        private const int ANIM_IDLE = 1;
        private const int ANIM_WALK = 2;
        private const int ANIM_ATTACK1 = 3;
        private const int ANIM_ATTACK2 = 4;
        private const int ANIM_LOSE_HEAD = 5;
        private const int ANIM_FINISH_HIM = 6;
        private const int ANIM_DEATH = 7;
        private const int NET_DEATH = 20;
        private const int NET_SPEWBATS = 21;

        /// <summary>
        /// The setter changes three movement stats together, so assigning the backing field
        /// directly would leave them unchanged. Running gives 800 speed, 3200 acceleration and 4800
        /// friction, and walking gives 500, 2000 and 3000, the same values the constructor sets.
        /// </summary>
        public bool Running
        {
            get
            {
                return _Running;
            }
            set
            {
                _Running = value;
                SpeedMax = (_Running == true) ? 800 : 500;
                Acc = (_Running == true) ? 3200 : 2000;
                Friction = (_Running == true) ? 4800 : 3000;
            }
        }
        private bool _Running = false;

        float FleeDamageCount = 0;
        public float FleeTimer = 0;
        float SitTimer = 0;
        bool FleeTimerRunning = false;
        bool SitTimerRunning = false;
        public bool Fleeing = false;
        public bool SpewBats = false;
        bool PlaySFXThisFrame = false;
        public bool RunningBackOut = false;
        bool HeadPoppedOff = false;
        /// <summary>
        /// One run animation frame lasts 1/120 of a second, about 0.0083 seconds.
        /// </summary>
        float RunAnimFrameLength = (1.0f / 120);

        public uint AttackDamage = 2500;

        bool HitOnlyByMachete = true;
        bool HitAtLeastOnceByClient = false;

        public bool CanSpewBats = true;
        bool HalfAmountOfBats = false;
        /// <summary>
        /// The sprite sheet loaded here is the one Deinit later unloads.
        /// </summary>
        public MacheteSlinger(Game game) : base(game, Display.Graphics.GetAnimatedSprite(game, "character/macheteSlinger/macheteSlinger.xml", true, true))
        {

            this.SpawnType = ObjectSpawnType.Character_MacheteSlinger;

            Collision_Body = new RectangleShape(new Vector2f(110, 260));
            Collision_Body.Origin = new Vector2f(60, 255);

            Collision_Base = new RectangleShape(new Vector2f(110, 30));
            Collision_Base.Origin = new Vector2f(60, 25);

            Model.GotoAndStop(ANIM_IDLE);

            SpeedMax = 500;
            Acc = 2000;
            Friction = 3000;

            bool lobbyHasSpecial = false;

            // With no level, or in any mode other than BaseDefence, the flag is set if any
            // non-null player has a nonzero Weapon_SpecialID. The loop does not stop early, but
            // further matches do not change the result.
            if (this.Game.Level == null || this.Game.Level.Mode != GameMode.BaseDefence)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    var p = Game.Players[i];
                    if (p == null || p.Weapon_SpecialID == 0) continue;

                    lobbyHasSpecial = true;
                }
            }
            else
            {
                // BaseDefence always takes the higher health total.
                lobbyHasSpecial = true;
            }

            // For example, a lobby where one player has a special weapon gives 600000 health, and
            // a lobby with none gives 400000.
            HealthMax = (uint)(lobbyHasSpecial ? 600000 : 400000);
            Health = HealthMax;

            IgnoreLevelBoundaries = true;
            RemoveOnDeath = false;

            ProjHitCountWorth = 8;

            CanBePushed = false;
            
        }

        public override void Init()
        {
            // The base setup runs before the extra assets are loaded.
            base.Init();

            // The bat sprite, the second head sprite and the voice clips are loaded into memory
            // now, so later use does not have to load them mid-fight.
            Display.Graphics.GetAnimatedSpriteData("character/bat/bat.xml");
            Display.Graphics.GetAnimatedSpriteData("character/macheteSlinger/head2.xml");
            Audio.GetSoundBuffer("voice/macheteSlinger/spew.ogg", false, true);
            Audio.GetSoundBuffer("voice/macheteSlinger/attack1.ogg", false, true);
            Audio.GetSoundBuffer("voice/macheteSlinger/attack2.ogg", false, true);
        }
        public override void Deinit()
        {
            base.Deinit();

            // The sound is stopped before its reference is cleared, so it does not keep playing
            // after the boss is removed.
            if (DeathSpewSound != null)
            {
                DeathSpewSound?.Stop();
                DeathSpewSound = null;
            }

            Display.Graphics.RemoveAnimatedSpriteData("character/macheteSlinger/macheteSlinger.xml", true);
            Display.Graphics.RemoveAnimatedSpriteData("character/macheteSlinger/head2.xml", true);

            Audio.RemoveSoundFromMemory("voice/macheteSlinger/spew.ogg");
            Audio.RemoveSoundFromMemory("voice/macheteSlinger/attack1.ogg");
            Audio.RemoveSoundFromMemory("voice/macheteSlinger/attack2.ogg");
            Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHimHit);
            Audio.RemoveSoundFromMemory(Assets.Music_Boss_FinishHim);
        }

        public override void SetDefaultAI()
        {
            SetAI(new MacheteSlingerAI(Game));
        }

        public override void SetAsMainBoss(int icon = 3, bool defaultBossMusic = true)
        {
            base.SetAsMainBoss(icon, defaultBossMusic);

            // Outside BaseDefence, a player whose Tutorial_Evade is 4 or lower restarts the evade
            // tutorial timer. In local multiplayer, the first such player is enough, and the loop
            // breaks.
            if (this.Game.Level.Mode != GameMode.BaseDefence)
            {
                if (this.Game.LocalMultiplayer == true)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i]?.SaveData != null && Game.Players[i].SaveData.Progress.Tutorial_Evade <= 4)
                        {
                            Game.EvadeTutorialTimer = 0;
                            break;
                        }
                    }
                }
                else
                {
                    if (Game.Player != null && Game.Player.Progress.Tutorial_Evade <= 4)
                        Game.EvadeTutorialTimer = 0;
                }
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // Level collision is ignored in every mode except BaseDefence.
            IgnoreLevelCollision = Game.Level.Mode != GameMode.BaseDefence;

            // Because this is an else-if chain, BaseDefence always gets 6000 damage and never
            // halves the bats. Other modes halve the bats only when Difficulty is below zero.
            if (Game.Level.Mode == GameMode.BaseDefence)
                AttackDamage = 6000;
            else if (Game.Difficulty < 0)
                HalfAmountOfBats = true;
        }
    }
}
