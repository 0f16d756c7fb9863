/*
 * Rupert's state (looks, weapons, perks, movement, aiming, surfing, digging, tutorials) and his
 * setup and teardown. The constructor builds collision shapes, health and base movement. It
 * creates the dynamite thrower before LoadSaveData, because LoadSaveData writes that weapon's ammo
 * and calls UpdatePerks. UpdatePerks resets movement, leap, evade and damage resistance to base
 * values and then applies perk and buff modifiers, so it can be called again whenever perks or
 * worn items change. Removal runs AboutToBeRemoved, OnRemoved and Deinit, which release the
 * mounted gun, HUD state, weapons, aim line and vibration timer.
 */
using SFML.Graphics;
using SFML.System;
using Sentry;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Melee;
using TALBETRA.Weapons.Sidearms;

namespace TALBETRA.Entities.Characters
{
    internal partial class Rupert : MeleeComboCharacter
    {
        Vector2f ProjSpawnPos;
        public Perks Perks;
        private System.Timers.Timer JoystickVibrateTimer;
        public Character EnemyOnTop;
        public GatlingGun MountedGun;
        /// <summary>
        /// Declared dynamic; the constructor fills it with a copy of the base collision rectangle
        /// as first sized.
        /// </summary>
        private dynamic Collision_BaseBackup;
        public Rupert Reviver;

        public BuildMode BuildMode;
        public BuildModePlayerAnim BuildModeAnim;
        ControlTutorial ControlPrompt;

        public float AimAngle = 0;
        public float AimAngleOffset = 0;
        public float AimAngleOffsetTarget = 0;
        public float AimAngleTotal = 0;
        public float AimAngleLast = 0;
        public float AimAngleAITarget = 0;
        public float AimAngleAISpeed = 720;
        float LookDownLimit = 0;
        float LookUpLimit = 0;
        float LookDownLimitHead = 30;

        Effects.Shadow SurfingShadow;

        public int CurrentHead = 1;
        public int CurrentHair = 1;
        public int CurrentHat = 0;
        public int CurrentFaceWear = 0;
        public int CurrentBody = 1;
        public Color BodyColour = Color.White;
        public Color HatColour = Color.White;
        public Color FaceWearColour = Color.White;
        public int HatBuff = 0;
        public int FacewearBuff = 0;
        public int CurrentFacewearAnimFrame = 1;
        public float FacewearAnimResetCounter = 0;

        public int Weapon_SidearmID = 1;
        public int Weapon_SpecialID = 3;
        public int Weapon_MeleeID = 1;
        public int Weapon_PrimaryID = -1;
        /// <summary>
        /// Sidearm ID loaded from save data, which UpdatePerks restores when a facewear buff that
        /// forced sidearm 6 or 7 is no longer worn.
        /// </summary>
        private int Weapon_OriginalSidearmID = 1;

        public bool UsingMountedGun = false;
        private int MountedGunPreviousWeapon = 1;
        public int TimesRevived = 0;
        bool StartThinking = false;
        float ThinkTimer = 0;

        int LastHeadPieceEquipped = 0;
        float DamageResistanceMultiplier = 1;

        public bool ControllingSomething = false;

        public bool RevivingSomeone = false;

        int ZombieHead, ZombieMouth, ZombieBody, ZombieHand;
        int ZombieHairColour;
        bool ZombieExtraVisible;
        Color ZombieLegColor;

        RectangleShape SurfingZombieCol;

        Vector2f DigTargetPos;

        bool ActivatedNearDeathBuff = false;
        bool NearDeathDamageBuff = false;

        bool PlayingCharAnim = false;

        public float JustHealed = 2;

        public bool InBuildMode = false;

        public List<Interactable> NearbyInteractables = new List<Interactable>();

        InteractableTrigger NearbyInteractableTrigger = null;
        bool NearbyInteractableTriggerClosest = true;

        /// <summary>
        /// Position at the last sort of NearbyInteractables.
        /// </summary>
        Vector2f NearbyInteractablesLastSortPos = new Vector2f();

        /// <summary>
        /// -1 is the starting value of both prompt indices.
        /// </summary>
        int ControlPromptCurrent = -1;
        int ControlPromptCurrent2 = -1;

        bool EvadeFireTutorial = false;
        bool EvadeMaggotTutorial = false;

        float MaggotDamageTimer = 0;

        int MaggotCount = 0;

        int AmountHealedFromDance = 0;

        public bool Surfing = false;
        public Ramp OnRamp = null;
        bool WasOnRamp = false;
        public float SurfJumpVelocity = 0;
        float SurfJumpVelocityAdd = 0;
        /// <summary>
        /// Negative like the upward jump velocity it caps, so the added jump velocity is limited to
        /// a magnitude of 350.
        /// </summary>
        float SurfJumpVelocityAddMax = -350;
        bool LetGoOfJump = true;
        public float SurfCurrentBoost = 1;
        float SurfBloodDist = 0;
        int SurfBloodSoundC = 0;
        Vector2f SurfBloodDistLastPos = new Vector2f();
        float SurfJumpTopHeight = 0;

        float LegRot = 0;
        float LegRotTarget = 0;
        float LegRotSpeed = 10;

        public bool Jumping = false;
        bool JumpHold = false;

        public bool UsingShovel = false;
        Hole ClosestHole = null;
        bool Dug = false;

        bool OneShovelHoles = false;

        public bool TookDamageThisRound = false;

        public int CurrentWeapon = 1;
        int LastWeapon = 1;
        public bool Shoot = false;
        public bool ShootHold = false;

        bool ShootingWeapon = false;

        bool AimLineVisible = false;
        Vector2f TipLastPos = new Vector2f();

        public bool CanAimWeapon = true;

        public bool UseControlDown = false;
        bool UseControlRelease = false;
        public bool UseControlDisableTemp = false;

        public bool CancelControlDown = false;
        public bool CancelControlRelease = false;

        public bool ThrowDynamite = false;
        bool ThrewDynamite = false;
        public int ThrowAnimFrame = 1;

        public bool Weapon_DynamiteAmmoExpanded = false;

        bool WeaponStab = false;
        int WeaponStabAnimFrame = 1;

        public bool Leap = false;
        public bool Leaping = false;
        public float LeapForce = 1000;

        public bool CanEvade = true;
        public bool Evade = false;
        public float EvadeForce = 900;
        public bool CollideWhileEvading = true;
        public float FrictionEvading = 1000;

        float UseHeld = 0;

        public bool HealOnMoveDirChange = false;
        float HealOnMoveDirChangeTimer = 0;
        /// <summary>
        /// Starts at (-1, -1).
        /// </summary>
        SFML.System.Vector2i LastMoveDir = new SFML.System.Vector2i(-1, -1);
        float LastMoveTime = 0;
        float LastHealAimAngle = 0;

        float HeadBopHealDelay = 0;

        public bool KillStreakEnabled = false;
        public bool KillStreakDisableOverride = false;
        public List<float> KillStreakTracker = new List<float>();

        public int BackupWeaponID, BackupWeaponFrame;
        /// <summary>
        /// Picks the active projectile weapon from CurrentWeapon: 2 gives the special, 3 the
        /// dynamite thrower, and 1 or any other value falls back to the sidearm. It can return null
        /// while the chosen slot has not been built.
        /// </summary>
        public ProjectileWeapon Weapon
        {
            get
            {
                if (CurrentWeapon == 2) return Weapon_Special;
                else if (CurrentWeapon == 3) return Weapon_Dynamite;
                else return Weapon_Sidearm;
            }
        }
        public ProjectileWeapon Weapon_Sidearm;
        public ProjectileWeapon Weapon_Special;
        public ProjectileWeapon Weapon_Primary;
        public Line AimLine;
        public Trail AimCurve;

        public MeleeWeapon Weapon_Melee;
        private string CurrentWeaponNodeName;
        public ProjectileWeapon Weapon_Dynamite;
        private MeleeWeapon Weapon_WerewolfClaws;


        /// <summary>
        /// Animation IDs passed to Model.GotoAndStop and SetAttackAnimations. The melee combo uses
        /// the range 5 to 7, and the claw set runs 32 to 36.
        /// </summary>
        const int ANIM_IDLE = 1;
        const int ANIM_FORWARD = 2;
        const int ANIM_BACKWARD = 3;
        public const int ANIM_EVADE = 4;
        const int ANIM_MELEE1 = 5;
        const int ANIM_MELEE2 = 6;
        const int ANIM_MELEE3 = 7;
        const int ANIM_DAMAGE1 = 8;
        const int ANIM_DAMAGE2 = 9;
        const int ANIM_KNOCKBACK = 10;
        public const int ANIM_LEAP_BACK = 11;
        public const int ANIM_LEAP_BACK_STAND = 12;
        public const int ANIM_LEAP_FORWARD = 13;
        const int ANIM_LEAP_FORWARD_STAND = 14;
        const int ANIM_HUGGER_ATTACK = 15;
        const int ANIM_HUGGER_PUSHOFF = 16;
        const int ANIM_HUGGER_PUSHOFF_DEATH = 17;
        const int ANIM_HUGGER_HUG_DEATH = 18;
        const int ANIM_SURF = 19;
        const int ANIM_SURF_START = 20;
        const int ANIM_DIG = 21;
        const int ANIM_KNOCKOUT = 22;
        const int ANIM_KNOCKOUT_REVIVE = 23;
        const int ANIM_LEAP_FORWARD_STAB = 24;
        const int ANIM_LEAP_FORWARD_SMASH = 25;
        const int ANIM_LEAP_BACK_STAB = 26;
        const int ANIM_LEAP_BACK_SMASH = 27;
        public const int ANIM_THINK = 28;
        public const int ANIM_PICKUP = 29;
        public const int ANIM_TELEPORT = 30;
        public const int ANIM_DOOR_KNOCK = 31;

        const int ANIM_CLAW_IDLE = 32;
        const int ANIM_CLAW_FORWARD = 33;
        const int ANIM_CLAW_BACKWARD = 34;
        const int ANIM_CLAW_LEAP_FORWARD = 35;
        const int ANIM_CLAW_LEAP_BACK = 36;

        /// <summary>
        /// Network message codes for this character, numbered 20 to 60 with no gaps. The public
        /// ones are also used by code outside this class.
        /// </summary>
        const int NET_SHOOT = 20;
        const int NET_RELEASE_WEAPON = 21;
        const int NET_CHANGE_SPECIAL = 22;
        const int NET_LEAP = 23;
        const int NET_LEAP_GETUP = 24;
        const int NET_EVADE = 25;
        const int NET_PKNOCKBACK = 26;
        const int NET_RELOAD = 27;
        const int NET_DROP_HAT = 28;
        public const int NET_CHANGE_HAT = 29;
        const int NET_CHANGE_SIDEARM = 30;
        const int NET_CHANGE_MELEE = 31;
        const int NET_SURF_JUMP = 32;
        const int NET_DIG = 33;
        const int NET_SHOVEL_USE = 34;
        const int NET_SHOVEL_DROP = 35;
        const int NET_REVIVE = 36;
        public const int NET_INC_HEALTH_MAX = 37;
        const int NET_THINK = 38;
        const int NET_MAGGOTS = 39;
        public const int NET_UPDATE_MONEY = 40;
        public const int NET_UPDATE_INVENTORY = 41;
        public const int NET_USE_INVENTORY_ITEM = 42;
        public const int NET_CHANGED_BODY = 43;
        public const int NET_CHANGED_HAT_COLOUR = 44;
        public const int NET_PLAY_ANIM = 45;
        public const int NET_ATTACK_COMBO = 46;
        public const int NET_ATTACK_STOP = 47;
        public const int NET_THROW_DYNAMITE = 48;
        public const int NET_WEAPON_STAB = 49;
        public const int NET_SET_SCORE = 50;
        public const int NET_CHARGE_WEAPON = 51;
        const int NET_REVIVE_END = 52;
        public const int NET_RECUSTOMISED_CHAR = 53;
        public const int NET_UPDATE_MATERIALS = 54;
        public const int NET_SPENT_MONEY = 55;
        public const int NET_BASE_PLACE_REQUEST = 56;
        public const int NET_BASE_MOVE_REQUEST = 57;
        public const int NET_BUILD_MODE_SET = 58;
        public const int NET_BUILD_MODE_CHANGE_OBJ = 59;
        public const int NET_BUILD_MODE_PLACING = 60;

        public Rupert(Game game, SaveData saveData)
            : base(game, TALBETRA.Display.Graphics.GetAnimatedSprite(game, "character/rupert/rupert.xml", true, false))
        {
            // Origins sit near the bottom centre, so the body box (60x145, origin 30,140) and the
            // base box (50x20, origin 25,15) are both anchored close to the feet position.
            Collision_Body = new RectangleShape(new Vector2f(60, 145));
            Collision_Body.Origin = new Vector2f(30, 140);
            Collision_Base = new RectangleShape(new Vector2f(50, 20));
            Collision_Base.Origin = new Vector2f(25, 15);
            Collision_BaseBackup = new RectangleShape(Collision_Base);

            // Each saved heart is worth 20000 health, so 3 hearts give 60000. With no save data
            // the value is 10000. Health starts full.
            HealthMax = (uint)(saveData != null ? saveData.Hearts * 20000 : 10000);
            Health = HealthMax;
            AmountHealedFromDance = 0;
            ProjHitCountWorth = 100;
            // Surfing is always false at this point, so this reduces to local multiplayer outside
            // Base Defence mode.
            CollideWithCamera = Game.LocalMultiplayer && !Surfing && Game.Level.Mode != GameMode.BaseDefence;

            SpeedMax = 300;
            Acc = 1500;
            Friction = 1500;

            // Must exist before LoadSaveData, which sets its AmmoMax and Ammo directly and through
            // UpdatePerks.
            Weapon_Dynamite = new DynamiteThrower(Game, this);

            LoadSaveData(saveData);
            // Heal Dance (perk 12) for the first seconds of a fight (Update); the hubs have none.
            HealOnMoveDirChange = Perks.p2_1_1 && Game.CurrentLevel != Game.LEVEL.CHURCH && Game.CurrentLevel != Game.LEVEL.PUB;

            // Runs only when LoadSaveData built no sidearm, as happens with null save data. The
            // field defaults then apply: sidearm 1, special 3, melee 1. The special becomes the
            // primary and is selected unless its ID is 0.
            if (Weapon_Sidearm == null)
            {
                Weapon_Sidearm = GetWeaponSidearm(Weapon_SidearmID);
                Weapon_Special = GetWeaponSpecial(Weapon_SpecialID);
                Weapon_Melee = GetWeaponMelee(Weapon_MeleeID);
                Weapon_Primary = Weapon_Special;
                Weapon_PrimaryID = Weapon_SpecialID;
                if (Weapon_SpecialID != 0) CurrentWeapon = 2;
            }

            // Registers the melee combo as animations 5 to 7 with the base combo class.
            SetAttackAnimations(ANIM_MELEE1, ANIM_MELEE3);
            SoundEffects_Attack = Assets.Sounds_Woosh;

            IgnoreLevelBoundariesDown = false;
            CanBeKnockedBack = true;
            RemoveOnDeath = false;

            Model.GotoAndStop(ANIM_IDLE);
        }

        public void LoadSaveData(SaveData saveData)
        {
            // Without save data only a fresh Perks object is made, and appearance, weapon IDs and
            // dynamite ammo keep their field defaults.
            if (saveData == null)
            {
                Perks = new Perks();
            }
            else
            {
                CurrentHead = saveData.Head;
                CurrentHair = saveData.Hair;
                CurrentHat = saveData.Hat;
                CurrentFaceWear = saveData.Facewear;
                CurrentBody = saveData.Body;
                BodyColour = new Color(saveData.BodyR, saveData.BodyG, saveData.BodyB);
                HatColour = new Color(saveData.HatR, saveData.HatG, saveData.HatB);
                FaceWearColour = new Color(saveData.FacewearR, saveData.FacewearG, saveData.FacewearB);

                Weapon_SidearmID = saveData.Weapon_SidearmID;
                // Kept separately so a sidearm forced by facewear can be undone later.
                Weapon_OriginalSidearmID = Weapon_SidearmID;
                Weapon_SpecialID = saveData.Weapon_SpecialID;
                Weapon_MeleeID = saveData.Weapon_MeleeID;

                Perks = saveData.Perks;
                HatBuff = saveData.HatBuff;
                FacewearBuff = saveData.FacewearBuff;
                // UpdatePerks runs before the weapons below are assigned. On a first load its
                // sidearm-swap block is skipped because Weapon_Sidearm is still null, so the saved
                // sidearm ID is what gets built.
                UpdatePerks();
                CheckKillStreakPerks();

                // Same capacity rule as UpdatePerks: base 6, plus 3 with the expander, plus 3 with
                // hat buff 17, giving at most 12. Saved ammo is assigned after this without being
                // clamped.
                Weapon_Dynamite.AmmoMax = 6;
                Weapon_DynamiteAmmoExpanded = saveData.Progress.UnlockedDynamiteExpander;
                if (Weapon_DynamiteAmmoExpanded) Weapon_Dynamite.AmmoMax += 3;
                if (saveData.HatBuff == 17) Weapon_Dynamite.AmmoMax += 3;
                Weapon_Dynamite.Ammo = saveData.DynamiteAmmo;

                EvadeFireTutorial = saveData.Progress.Tutorial_EvadeFire;
                EvadeMaggotTutorial = saveData.Progress.Tutorial_EvadeMaggot;

                // Weapons are rebuilt from the loaded IDs. The special is also recorded as the
                // primary and is selected unless its ID is 0.
                Weapon_Sidearm = GetWeaponSidearm(Weapon_SidearmID);
                Weapon_Special = GetWeaponSpecial(Weapon_SpecialID);
                Weapon_Melee = GetWeaponMelee(Weapon_MeleeID);
                Weapon_Primary = Weapon_Special;
                Weapon_PrimaryID = Weapon_SpecialID;
                if (Weapon_SpecialID != 0) CurrentWeapon = 2;
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // The build-mode animation helper exists only in Base Defence mode and stays null
            // elsewhere.
            if (Game.Level != null && Game.Level.Mode == GameMode.BaseDefence)
                BuildModeAnim = new BuildModePlayerAnim(this);

            // Called after base.OnAdded so the base class's add handling runs first.
            UpdateNodes();
        }

        public override void OnRemoved()
        {
            // A character leaving while mounted on a gun gets its ammo display shown again. In a
            // single-player game the local player's main HUD is used. Otherwise PlayerNo is
            // checked against the player list bounds and each link is null-checked before that
            // player's own HUD is touched.
            if (UsingMountedGun)
            {
                if (!Game.LocalMultiplayer && Game.Player?.Character == this)
                    Game.HUD.Ammo.Visible = true;
                else if (PlayerNo != -1 && PlayerNo < Game.Players.Count && Game.Players[PlayerNo]?.PlayerHUD?.Ammo != null)
                    Game.Players[PlayerNo].PlayerHUD.Ammo.Visible = true;
            }

            base.OnRemoved();

            Shoot = false;
            // Releases whichever weapon Weapon currently selects, plus the chain bone saw, so no
            // shot or saw stays active after removal.
            if (Weapon != null) Weapon.Release(true);
            if (Weapon_Melee is ChainBoneSaw chainBoneSaw) chainBoneSaw.Release();

            // The aim line is hidden before the reference is dropped, and the null check keeps a
            // second removal from repeating this.
            if (AimLine != null)
            {
                ToggleAimline(false);
                AimLine = null;
            }
        }

        public void AboutToBeRemoved()
        {
            // Demounts with the current horizontal scale as facing. The reference is cleared and
            // network movement unpacking is turned back on, since the mounted gun set it aside.
            if (MountedGun != null)
            {
                MountedGun.OnDemount(ScaleX);
                MountedGun = null;
                IgnoreUnpackNetworkMovement = false;
            }
        }

        public override void Deinit()
        {
            // Any exception from stopping vibration is swallowed so base.Deinit always runs.
            try
            {
                StopJoystickVibrate();
            }
            catch (Exception)
            {
            }

            base.Deinit();
        }

        public void UpdatePerks()
        {
            // Every stat is reset to its base value first, so repeated calls do not compound
            // multipliers.
            SpeedMax = 300;
            Acc = 1500;
            Friction = 1500;
            DamageResistanceMultiplier = 1;

            float speedMultiplier = 1;
            // The two movement perks never stack: p2_3_3 (bought after p2_3_1) replaces p2_3_1's
            // 1.1, and only it adds the MoveSpeed stat. Example: p2_3_3 with MoveSpeed 10 gives
            // 1.25 + 0.05 = 1.30.
            if (Perks.p2_3_3)
            {
                speedMultiplier = 1.25f;
                if (Perks.Stat_MoveSpeed != 0) speedMultiplier += 0.005f * Perks.Stat_MoveSpeed;
            }
            else if (Perks.p2_3_1)
            {
                speedMultiplier = 1.1f;
            }

            // Leap gains 2% per LeapDistance point: 10 points give 1000 × 1.2 = 1200. Evade has no
            // stat bonus here.
            LeapForce = 1000;
            EvadeForce = 900;
            if (Perks.Stat_LeapDistance != 0) LeapForce *= 1 + 0.02f * Perks.Stat_LeapDistance;

            // Hat buffs add to the speed multiplier or scale leap and evade forces
            // multiplicatively. For example, hat 24 takes a 1200 leap to 1320 and the 900 evade to
            // 990.
            switch (HatBuff)
            {
                case 4:
                    speedMultiplier += 0.02f;
                    break;
                case 5:
                    speedMultiplier += 0.04f;
                    break;
                case 24:
                    LeapForce *= 1.1f;
                    EvadeForce *= 1.1f;
                    break;
                case 30:
                    LeapForce *= 1.1f;
                    break;
                case 31:
                    LeapForce *= 1.05f;
                    EvadeForce *= 1.05f;
                    speedMultiplier += 0.02f;
                    break;
                case 32:
                    LeapForce *= 1.05f;
                    EvadeForce *= 1.05f;
                    speedMultiplier += 0.04f;
                    break;
            }

            // Facewear buffs stack on top of the hat ones. With the example above, facewear 2
            // takes the 1320 leap to 1386.
            switch (FacewearBuff)
            {
                case 1:
                    LeapForce *= 1.025f;
                    break;
                case 2:
                    LeapForce *= 1.05f;
                    break;
                case 19:
                    LeapForce *= 1.05f;
                    EvadeForce *= 1.05f;
                    break;
                case 27:
                    LeapForce *= 1.05f;
                    EvadeForce *= 1.05f;
                    speedMultiplier += 0.02f;
                    break;
                case 28:
                    LeapForce *= 1.05f;
                    EvadeForce *= 1.05f;
                    speedMultiplier += 0.04f;
                    break;
            }

            // One multiplier scales top speed, acceleration and friction together, which keeps
            // their ratios. With p2_3_1 and hat 5 the multiplier is 1.14, giving SpeedMax 342 and
            // Acc and Friction 1710.
            if (speedMultiplier != 1)
            {
                SpeedMax *= speedMultiplier;
                Acc *= speedMultiplier;
                Friction *= speedMultiplier;
            }

            // Each DamageResistance point removes 0.5% of damage taken: 20 points give 0.9.
            // Facewear 14 then takes that to 0.86 and hat 28 to 0.76. Without the stat the buff
            // subtractions start from 1.
            if (Perks.Stat_DamageResistance != 0) DamageResistanceMultiplier = 1 - 0.005f * Perks.Stat_DamageResistance;

            if (FacewearBuff == 10) DamageResistanceMultiplier -= 0.01f;
            else if (FacewearBuff == 14) DamageResistanceMultiplier -= 0.04f;

            if (HatBuff == 22) DamageResistanceMultiplier -= 0.08f;
            else if (HatBuff == 28) DamageResistanceMultiplier -= 0.1f;

            // Only sets knockback to half when the perk is owned; this method leaves it unchanged
            // otherwise.
            if (Perks.p2_1_3) KnockBackMultiplier = 0.5f;

            // Recomputes dynamite capacity because hat buff 17 can change here. Ammo above the new
            // maximum is cut down: 12 held and a new max of 9 leaves 9.
            if (Weapon_Dynamite != null)
            {
                Weapon_Dynamite.AmmoMax = 6;
                if (Weapon_DynamiteAmmoExpanded) Weapon_Dynamite.AmmoMax += 3;
                if (HatBuff == 17) Weapon_Dynamite.AmmoMax += 3;
                if (Weapon_Dynamite.Ammo > Weapon_Dynamite.AmmoMax) Weapon_Dynamite.Ammo = Weapon_Dynamite.AmmoMax;
            }

            // Refreshes the kill streak display only when a player number is assigned.
            if (PlayerNo >= 0) Game.HUD.UpdateKillStreakTracker(PlayerNo, 0);

            SoundEffects_AttackEnabled = FacewearBuff != 29;
            // Facewear 29 turns off attack swoosh sounds and builds a new claw weapon with the
            // owned melee perks applied. Taking that facewear off deinitializes the claws and
            // drops them.
            if (FacewearBuff == 29)
            {
                Weapon_WerewolfClaws = new WerewolfClaws(Game, this);
                if (Perks.p3) Weapon_WerewolfClaws.ApplyPerk(0);
                if (Perks.p3_3) Weapon_WerewolfClaws.ApplyPerk(3);
                if (Perks.p3_1_1) Weapon_WerewolfClaws.ApplyPerk(1);
                if (Perks.p3_1_2) Weapon_WerewolfClaws.ApplyPerk(2);
            }
            else if (Weapon_WerewolfClaws != null)
            {
                Weapon_WerewolfClaws.Deinit();
                Weapon_WerewolfClaws = null;
            }

            // The dynamite thrower switches to snowballs only while facewear 31 is worn.
            if (Weapon_Dynamite != null) (Weapon_Dynamite as DynamiteThrower).Snowballs = FacewearBuff == 31;

            // Skipped until weapons exist. Facewear 20 forces sidearm 6 and facewear 30 forces
            // sidearm 7. Removing either restores the saved original: with original sidearm 2,
            // wearing facewear 20 swaps to 6, and taking it off swaps back to 2.
            if (Weapon != null && Weapon_Sidearm != null)
            {
                if (FacewearBuff == 20 && Weapon_SidearmID != 6)
                    ChangeSidearm(6, true);
                else if (FacewearBuff == 30 && Weapon_SidearmID != 7)
                    ChangeSidearm(7, true);
                else if ((FacewearBuff != 20 && Weapon_SidearmID == 6) || (FacewearBuff != 30 && Weapon_SidearmID == 7))
                    ChangeSidearm(Weapon_OriginalSidearmID, true);

                // Hat 35 turns on ally healing for a hand crossbow sidearm. It is turned off only
                // when the crossbow currently has it on and the hat is not worn.
                if (HatBuff == 35 && Weapon_Sidearm is HandCrossbow)
                    (Weapon_Sidearm as HandCrossbow).SetHealAllies(true);
                else if (HatBuff != 35 && Weapon_Sidearm is HandCrossbow crossbow && crossbow.HealAllies)
                    crossbow.SetHealAllies(false);
            }
        }
    }
}
