/*
 * Runs the surgeon boss fight in up to three phases. In phases 1 and 2 the surgeon stands at a
 * table beside a modded zombie. Once a Rupert player reaches X 2150 or the surgeon is damaged, it
 * runs out through a randomly chosen door, hides, and starts that phase's enemy wave. When the
 * wave is cleared, Update lays fire along Hospital.FireLines, and once every Rupert player is left
 * of X 1840, Tick fades the fires and moves to the next phase. Phase 3 chases the closest player
 * while wave 3 runs with no Cleared handler, and Tick makes the surgeon leap whenever LeapGap
 * seconds have passed since its last attack.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.AI
{
    class SurgeonAI : ArtificialIntelligence
    {
        /// <summary>
        /// Current fight phase: 1 and 2 are table phases with one wave each, and 3 is the final
        /// open fight.
        /// </summary>
        public int Phase = 1;
        /// <summary>
        /// Seconds after the last attack before Tick triggers a leap; set from difficulty and
        /// player count in Init.
        /// </summary>
        public float LeapGap = 3.5f;

        public ZombieModded ZombieOnTable;

        Encounter ModdedZombieEncounter;

        /// <summary>
        /// WaveGoing blocks the run-out triggers while a wave is active. WaitingForRoomToClear
        /// holds the fight between a cleared wave and the phase change.
        /// </summary>
        bool WaveGoing = false;
        bool WaitingForRoomToClear = false;

        /// <summary>
        /// FireLine indexes the start point of the current pair in Hospital.FireLines, and
        /// FireLineLength is that pair's distance. FireY is the distance already covered along it,
        /// and TimeSinceLastFire paces spawning at one fire per 0.04 seconds.
        /// </summary>
        int FireLine = 0;
        float FireLineLength = 0;
        float FireY = 0;
        float TimeSinceLastFire = 0;

        bool RunningOut = false;
        bool RunningBackIn = false;

        /// <summary>
        /// Door chosen by RunOut and reused by RunBackIn so the surgeon returns through the same
        /// one; -1 before any run.
        /// </summary>
        int CurrentDoor = -1;

        public SurgeonAI(Game game): base(game) { }


        public override void Init(Character obj)
        {
            base.Init(obj);

            

            RangeIncludesColBox = true;
            Range = new Vector2f(40, 30);
            AttackRange = new Vector2f(120, 90);

            SearchForTarget = false;

            if (Game.Level is Hospital) (Game.Level as Hospital).SetupLevelAI();

            // LeapGap is 4 on easy, 3 on hard and 3.5 otherwise, then half a second shorter with
            // more than one player.
            if (Game.Difficulty <= -1) LeapGap = 4;
            else if (Game.Difficulty >= 1) LeapGap = 3;
            else LeapGap = 3.5f;

            if (Game.Players.Count > 1)
            {
                // Chainsaw damage also grows 10% per extra player and is truncated: 100 with two
                // players becomes 110.
                LeapGap -= 0.5f;
                (Obj as Surgeon).ChainsawDamage = (uint)((Obj as Surgeon).ChainsawDamage * (1 + 0.1f * (Game.Players.Count - 1)));
            }
        }

        public override void Deinit()
        {
            base.Deinit();

            // Calls StopAll on the AI manager when any encounter is current, then drops the
            // reference.
            if (ModdedZombieEncounter != null)
            {
                if (Game.AIManager != null && Game.AIManager.CurrentEncounter != null) Game.AIManager.StopAll();
                ModdedZombieEncounter = null;
            }


        }

        public void SetPhase(int phase = 1)
        {
            

            Phase = phase;

            // Phases 1 to 3 drop the target and call SetAtTable with the phase.
            if (phase >= 1 && phase <= 3)
            {
                SetTarget(null);
                (Obj as Surgeon).SetAtTable(phase);
            }

            if (phase == 1 || phase == 2)
            {
                // Any previous table zombie is killed with its full health as self-inflicted
                // damage. The new one is placed at (2968, 735), added to the object layer and
                // announced over the network with the matching spawn type.
                if (ZombieOnTable != null) ZombieOnTable.Damage(ZombieOnTable.Health, DamageType.SELF_INFLICTED);

                if (phase == 1) ZombieOnTable = new ZombieModded(Game);
                else ZombieOnTable = new ZombieModdedPlusArmour(Game);

                ZombieOnTable.Position = new Vector2f(2968, 735);
                ZombieOnTable.PlaceOnTable();
                Game.Layer_Objects.AddChild(ZombieOnTable, true);

                Spawning.SendSpawnNetworkOutgoingMessage(Game, (phase == 1) ? ObjectSpawnType.Character_ZombieModded : ObjectSpawnType.Character_ZombieModdedPlusArmour, ZombieOnTable);
            }
            else if (phase == 3)
            {
                // Phase 3 targets the nearest player at once and starts wave 3.
                TargetClosestPlayer(false);
                StartEnemyWave(3);
                WaveGoing = true;
            }
        }

        /// <summary>
        /// Builds a wave's encounter in three steps: per-wave settings, then a difficulty
        /// adjustment, then multiplayer scaling, each working on the previous values. Example: wave
        /// 1 on hard gives Amount 46, MaxEnemies 30, MinEnemies 10, SpawnInterval 1000, group size
        /// up to 8 and GroupChance 6. With two players that becomes Amount 69, Max 30, group size
        /// 12, GroupChance 7, MaxEnemies 45, MinEnemies 14 and SpawnInterval 750.
        /// </summary>
        public void StartEnemyWave(int wave)
        {
            ModdedZombieEncounter = new Encounter(Game, Game.AIManager, 6);
            ModdedZombieEncounter.EnemiesIgnoreLevelCollision = false;
            ModdedZombieEncounter.SpawnRight = false;

            if (wave == 1)
            {
                ModdedZombieEncounter.MaxEnemies = 24;
                ModdedZombieEncounter.MinEnemies = 6;
                ModdedZombieEncounter.SpawnInterval = 1500;
                ModdedZombieEncounter.SpawnChances = new List<int>() { 0 };

                ModdedZombieEncounter.SpawnInfo.Add(new EnemySpawnInfo
                {
                    Type = ObjectSpawnType.Character_ZombieModded,
                    Amount = 40,
                    Max = 20,
                    GroupSize = new MinMax(1, 6),
                    GroupChance = 5
                });
            }
            else if (wave == 2)
            {
                ModdedZombieEncounter.MaxEnemies = 20;
                ModdedZombieEncounter.MinEnemies = 6;
                ModdedZombieEncounter.SpawnInterval = 1500;
                ModdedZombieEncounter.SpawnChances = new List<int>() { 0 };

                ModdedZombieEncounter.SpawnInfo.Add(new EnemySpawnInfo
                {
                    Type = ObjectSpawnType.Character_ZombieModdedPlusArmour,
                    Amount = 24,
                    Max = 20,
                    GroupSize = new MinMax(1, 4),
                    GroupChance = 4
                });
            }
            else if (wave == 3)
            {
                ModdedZombieEncounter.MaxEnemies = 6;
                ModdedZombieEncounter.MinEnemies = 2;
                ModdedZombieEncounter.SpawnInterval = 5000;
                ModdedZombieEncounter.SpawnChances = new List<int>() { 0 };

                ModdedZombieEncounter.SpawnInfo.Add(new EnemySpawnInfo
                {
                    Type = ObjectSpawnType.Character_ZombieModdedPlusArmour,
                    Amount = 100,
                    Max = 6,
                    GroupSize = new MinMax(1, 3),
                    GroupChance = 2
                });
            }

            // Easy trims MaxEnemies to three quarters (wave 1: 24 becomes 18), adds a second to
            // the interval and shrinks groups; wave 3 keeps its GroupChance.
            if (Game.Difficulty <= -1)
            {
                ModdedZombieEncounter.MaxEnemies = (uint)(ModdedZombieEncounter.MaxEnemies * 0.75f);
                ModdedZombieEncounter.MinEnemies = (uint)((wave == 3) ? 1 : 6);
                ModdedZombieEncounter.SpawnInterval += 1000;
                ModdedZombieEncounter.SpawnInfo[0].GroupSize.Max -= 1;
                if (wave != 3) ModdedZombieEncounter.SpawnInfo[0].GroupChance -= 2;
            }
            else if (Game.Difficulty >= 1)
            {
                ModdedZombieEncounter.SpawnInfo[0].Amount += 6;

                ModdedZombieEncounter.MaxEnemies = (uint)System.Math.Min((float)ModdedZombieEncounter.MaxEnemies * 1.25f, 42);
                ModdedZombieEncounter.MinEnemies = (uint)((wave == 3) ? 4 : 10);
                ModdedZombieEncounter.SpawnInterval -= (uint)((wave == 3) ? 1500 : 500);
                ModdedZombieEncounter.SpawnInfo[0].GroupSize.Max += 2;
                ModdedZombieEncounter.SpawnInfo[0].GroupChance += 1;
            }

            if (Game.Players.Count > 1)
            {
                // Each extra player adds half the base amounts and cuts a quarter off the
                // interval; GroupChance tops out at 8 and MaxEnemies at 45.
                float diffAmountI = 1 + ((Game.Players.Count - 1) * 0.5f);
                float diffIntervalI = 1 - ((Game.Players.Count - 1) * 0.25f);
                ModdedZombieEncounter.SpawnInfo[0].Amount = (int)System.Math.Ceiling(ModdedZombieEncounter.SpawnInfo[0].Amount * diffAmountI);
                ModdedZombieEncounter.SpawnInfo[0].Max = (int)System.Math.Ceiling(ModdedZombieEncounter.SpawnInfo[0].Max * diffAmountI);
                ModdedZombieEncounter.SpawnInfo[0].GroupSize.Max = (int)System.Math.Ceiling(ModdedZombieEncounter.SpawnInfo[0].GroupSize.Max * diffAmountI);
                ModdedZombieEncounter.SpawnInfo[0].GroupChance = System.Math.Min(8, ModdedZombieEncounter.SpawnInfo[0].GroupChance + Game.Players.Count - 1);

                ModdedZombieEncounter.MaxEnemies = (uint)System.Math.Min(System.Math.Ceiling(ModdedZombieEncounter.MaxEnemies * diffAmountI), 45);
                ModdedZombieEncounter.MinEnemies = (uint)System.Math.Ceiling((float)ModdedZombieEncounter.MinEnemies + (4 * (Game.Players.Count - 1)));
                ModdedZombieEncounter.SpawnInterval = (uint)System.Math.Ceiling(ModdedZombieEncounter.SpawnInterval * diffIntervalI);
                ModdedZombieEncounter.MaxSpecialEnemies = (uint)(ModdedZombieEncounter.MaxSpecialEnemies + (Game.Players.Count - 1));
            }

            Game.AIManager.StartEncounter(ModdedZombieEncounter);

            // Only waves 1 and 2 report clearing, and they count as cleared with one enemy still
            // alive; wave 3 gets no Cleared handler.
            if (wave != 3)
            {
                ModdedZombieEncounter.ClearWithOneEnemyLeft = true;
                ModdedZombieEncounter.Cleared += OnWaveCleared;
            }
            
        }

        /// <summary>
        /// Starts the fire sequence at the first pair of points with a random 0 to 10 unit offset,
        /// and holds the fight until the players leave the room.
        /// </summary>
        public void OnWaveCleared(object sender, EventArgs e)
        {
            WaveGoing = false;
            WaitingForRoomToClear = true;

            FireLine = 0;
            FireLineLength = Utils.Distance(Hospital.FireLines[FireLine], Hospital.FireLines[FireLine + 1]);
            FireY = Utils.RandomInt(0, 10);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (WaitingForRoomToClear)
            {
                SpawnFire(dt);
            }
        }

        void SpawnFire(float dt)
        {
            // Once past the last pair, FireLineLength is 0, so each call only advances FireLine by
            // two until it passes the list's count and this return applies.
            if (FireLine > Hospital.FireLines.Count) return;

            TimeSinceLastFire += dt;

            // At most one fire is placed per call. Subtracting 0.04 instead of zeroing keeps
            // leftover time, so after a long frame the next calls place fires at once.
            if (TimeSinceLastFire < 0.04f) return;

            if (FireY < FireLineLength)
            {
                // Example: on a 300-unit line with FireY 150, the fire lands halfway between the
                // two points; steps of 30 to 60 give roughly five to ten fires per line.
                Vector2f pos = Utils.Interpolate(Hospital.FireLines[FireLine], Hospital.FireLines[FireLine + 1], FireY / FireLineLength);

                (Game.Level as Hospital).SpawnFire(pos);

                FireY += Utils.RandomInt(30, 60);
                TimeSinceLastFire -= 0.04f;
            }
            else
            {
                // Points come in start/end pairs, so the next line starts two entries on; no fire
                // is placed in the call that switches lines.
                FireLine += 2;
                
                if (FireLine < Hospital.FireLines.Count) FireLineLength = Utils.Distance(Hospital.FireLines[FireLine], Hospital.FireLines[FireLine + 1]);
                else FireLineLength = 0;
                FireY = Utils.RandomInt(0, 10);
            }
        }

        protected override void Tick()
		{
            base.Tick();

            if (Phase <= 2 && !WaveGoing)
            {
                if (WaitingForRoomToClear)
                {
                    // The room counts as clear when no Rupert player is at X 1840 or beyond.
                    bool roomClear = true;
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] != null && Game.Players[i].Character is Rupert)
                        {
                            if (Game.Players[i].Character.X >= 1840)
                            {
                                roomClear = false;
                                break;
                            }
                        }
                    }

                    if (roomClear)
                    {
                        // Fires are walked from the end of the list, stopping at the first with
                        // LifeSpanTimer -1; those past X 2900 go at once and the rest fade. Going
                        // from phase 2 to 3 then starts the final wave through SetPhase.
                        for (int i = (Game.Level as Hospital).Fires.Count - 1; i > 0; i--)
                        {
                            Fire f = (Game.Level as Hospital).Fires[i];
                            if (f.LifeSpanTimer == -1) break;
                            if (f.X > 2900) f.RemoveInstantly(true);
                            else f.FadeAway(true);
                        }

                        SetPhase(Phase + 1);
                        WaitingForRoomToClear = false;
                    }
                }
                else if (!WaveGoing)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] != null && Game.Players[i].Character is Rupert)
                        {
                            // Any Rupert player reaching X 2150 starts the run out, the same as
                            // damaging the surgeon; the RunningOut guard keeps later matches in
                            // this loop from starting a second run.
                            if (Game.Players[i].Character.X >= 2150)
                            {
                                RunOut();
                                WaveGoing = true;
                                FaceTarget = false;
                                (Obj as Surgeon).Spook(true);
                            }
                        }
                    }
                }
            }
            
            // The leap needs LeapGap seconds since the last attack. With only a look target, the
            // nearest player is targeted first, and no leap happens if none is found.
            if ((Target != null || LookAtTarget != null) && (Obj as Surgeon).TimeSinceLastAttack >= LeapGap)
            {
                if (Target == null) TargetClosestPlayer(false);
                if (Target != null) (Obj as Surgeon).DoLeap();
            }
		}

		public override void OnDamaged(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
		{
			base.OnDamaged(amount, damageType, sourceObject, hitObject);

            // Being hit in a table phase with no wave going sends the surgeon out the same way as
            // a player crossing X 2150.
            if (!WaveGoing)
            {
                if (Phase == 1 || Phase == 2)
                {
                    RunOut();
                    WaveGoing = true;
                    FaceTarget = false;
                    (Obj as Surgeon).Spook(true);
                }
            }
        }

		public void RunOut()
        {
            if (RunningOut) return;
            RunningOut = true;

            // While running out, the surgeon ignores damage, stops looking for targets, and passes
            // level boundaries and other entities.
            IgnoreDamage = true;
            SearchForTarget = false;
            Target = null;

            Obj.IgnoreLevelBoundaries = true;
            Obj.IgnoreEntityCollision = true;

            // Doors 0 to 2 sit at X 2342, 2762 and 3177, and their paths then climb 100 and slide
            // 200 to a random side; doors 3 and 4 use two points at one height. Example for door
            // 0: (2342, 450), (2342, 350), then (2542, 350) or (2142, 350).
            CurrentDoor = Utils.RandomInt(0, 4);

            switch (CurrentDoor)
            {
                case 0:
                    AddWaypointToPath(new Vector2f(2342, 450));
                    break;
                case 1:
                    AddWaypointToPath(new Vector2f(2762, 450));
                    break;
                case 2:
                    AddWaypointToPath(new Vector2f(3177, 450));
                    break;
                case 3:
                    AddWaypointsToPath(new Vector2f(3600, 544), new Vector2f(3855, 544));
                    break;
                case 4:
                    AddWaypointsToPath(new Vector2f(3842, 950), new Vector2f(4078, 950));
                    break;
            }

            if (CurrentDoor <= 2) AddWaypointsToPath(WaypointPath[WaypointPath.Count - 1] + new Vector2f(0, -100), WaypointPath[WaypointPath.Count - 1] + new Vector2f((Utils.RandomInt(0, 1) == 0) ? 200 : -200, -100));

            (Obj as Surgeon).SpeedState = 1;
        }

        /// <summary>
        /// Unhides the surgeon and walks the door's path back in: from 100 above the door down to
        /// it for doors 0 to 2, or to the door's first point for doors 3 and 4.
        /// </summary>
        public void RunBackIn()
        {
            if (RunningBackIn) return;
            RunningBackIn = true;

            (Obj as Surgeon).Hide(false, true);

            switch (CurrentDoor)
            {
                case 0:
                    AddWaypointsToPath(new Vector2f(2342, 350), new Vector2f(2342, 450));
                    break;
                case 1:
                    AddWaypointsToPath(new Vector2f(2762, 350), new Vector2f(2762, 450));
                    break;
                case 2:
                    AddWaypointsToPath(new Vector2f(3177, 350), new Vector2f(3177, 450));
                    break;
                case 3:
                    AddWaypointToPath(new Vector2f(3600, 544));
                    break;
                case 4:
                    AddWaypointToPath(new Vector2f(3842, 950));
                    break;
            }
        }

        protected override void OnWaypointReached()
        {
            base.OnWaypointReached();


            // Acts only when the whole path is done. The return trip ends by clearing both run
            // flags and targeting the nearest player; the run out ends by hiding the surgeon and,
            // in phases 1 and 2, starting that phase's wave.
            if (!HasWaypoint)
            {
                if (RunningBackIn)
                {
                    RunningBackIn = false;
                    RunningOut = false;

                    SearchForTarget = false;
                    Obj.IgnoreLevelBoundaries = true;

                    TargetClosestPlayer(false);

                    
                }
                else if (RunningOut)
                {
                    RunningOut = false;

                    (Obj as Surgeon).Hide(true, true);



                    if (Phase <= 2) StartEnemyWave(Phase);
                }
            }

        }
        

	}
}
