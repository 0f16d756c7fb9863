/*
 * A building door interaction that a Rupert knocks on. After a short wait it opens the door, and
 * on the server it either starts an enemy ambush or bursts the door open with crates. Activate
 * sets KnockedOnDoor, and Update then adds frame time to WaitTimer. At 2 seconds the door opens,
 * and clients drop the interactable at that point. At 2.5 seconds the server makes a single roll:
 * no encounter, a normal wave, a hugger wave or a spitter wave. Only hugger and spitter waves keep
 * the door alive. Their Cleared handler grants facewear unlocks, drops pickups, sends a network
 * event and removes the door.
 */
using Microsoft.CSharp.RuntimeBinder;
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects
{
    class InteractDoor : Interactable
    {
        /// <summary>
        /// Building that owns this door; it is used to open it, to send network events and to place
        /// the reward drop.
        /// </summary>
        private Building Building;
        private bool KnockedOnDoor = false;
        private bool OpenedDoor = false;
        private float WaitTimer = 0f;
        /// <summary>
        /// Stays 0 when no encounter is rolled, so the removal after the roll also covers the
        /// kicked-open case.
        /// </summary>
        private int EncounterType = 0; // 0=normal, 1=hugger, 2=spitter

        public InteractDoor(Game Game, Building building) : base(Game)
        {
            Building = building;
            // The 110x34 box has its origin at (55,0), so it is centred horizontally on the door's
            // X and extends downward from Y.
            Collision_Base = new RectangleShape(new Vector2f(110, 34)) { Origin = new Vector2f(55, 0) };
            IgnoreEntityCollision = true;
            ControlPromptOffset.Y = -160;
            ReinteractTime = 5f;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Before a knock, or once disabled after the roll, nothing below runs, so the roll
            // happens at most once.
            if (!Enabled || !KnockedOnDoor) return;

            WaitTimer += dt;

            // WaitTimer only grows, so this branch always wins before the 2.5-second one. The
            // else-if therefore only runs after OpenedDoor is set.
            if (!OpenedDoor && WaitTimer >= 2f)
            {
                Building.OpenDoor(true);
                OpenedDoor = true;
                // Clients remove the door here because they never run the server roll. The server
                // keeps it until 2.5 seconds.
                if (!Game.IsServer)
                {
                    Parent?.RemoveChild(this, false, true);
                    Enabled = false;
                }
            }
            else if (Game.IsServer && WaitTimer >= 2.5f)
            {
                // Existing AI enemies are zeroed before the encounter (or its absence) is decided.
                if (Game.AIManager != null && Game.AIManager.EnemyCount != 0)
                    Game.AIManager.EnemyCount = 0;

                // Spawn enemies!
                Enabled = false;

                int SpawnChance = 3; // 1 in 3 chance

                if (Utils.RandomInt(0, SpawnChance) == 0) // ENCOUNTER
                {
                    EncounterType = 0; // normal
                    // Only values 0 and 1 pick a special type; every other result leaves a normal
                    // wave.
                    int veltype = Utils.RandomInt(0, 4);
                    if (veltype == 0)
                        EncounterType = 1; // hugger
                    else if (veltype == 1)
                        EncounterType = 2; // spitter
                    Encounter encounter = new Encounter(Game, Game.AIManager, 7);
                    encounter.SpawnInterval = 500;
                    encounter.SpawnInBuildingChance = 6;
                    // Defaults set here are overridden per case below. The hugger case, for
                    // example, raises SpawnInBuildingChance to 9 and SpawnInterval to 1000.
                    encounter.SpawnChances = new List<int>() { 0 };
                    switch (EncounterType)
                    {
                        case 1: // Huggers
                            encounter.MaxEnemies = 6;
                            encounter.MinEnemies = 3;
                            encounter.ForceSpawnAmount = 2;
                            encounter.SpawnInBuildingChance = 9;
                            encounter.MaxSpecialEnemies = 8;
                            encounter.SpawnInterval = 1000;
                            encounter.SpawnInfo.Add(new EnemySpawnInfo()
                            {
                                Type = ObjectSpawnType.Character_Hugger,
                                Amount = 8,
                                Max = 6,
                                GroupChance = 6,
                                GroupSize = new MinMax(2, 2)
                            });
                            break;
                        case 2: // Spitters
                            encounter.MaxEnemies = 25;
                            encounter.MinEnemies = 6;
                            encounter.ForceSpawnAmount = 4;
                            encounter.SpawnInBuildingChance = 4;
                            encounter.MaxSpecialEnemies = 25;
                            encounter.SpawnInfo.Add(new EnemySpawnInfo()
                            {
                                Type = ObjectSpawnType.Character_Spitter,
                                Amount = 25,
                                Max = 25,
                                GroupChance = 0
                            });
                            break;
                        default: // Large Enemies
                            // Runners give a smaller wave of modded zombies (their arms spin
                            // like blades). Otherwise the wave is armoured modded zombies with
                            // larger caps.
                            bool runners = Utils.RandomInt(0, 2) == 0;
                            encounter.MaxEnemies = (uint)(runners ? 28 : 75);
                            encounter.MinEnemies = 15;
                            encounter.ForceSpawnAmount = 4;
                            encounter.SpawnInfo.Add(new EnemySpawnInfo()
                            {
                                Type = runners ? ObjectSpawnType.Character_ZombieModded : ObjectSpawnType.Character_ZombieModdedPlusArmour,
                                Amount = runners ? 45 : 120,
                                Max = runners ? 28 : 75,
                                GroupSize = new MinMax(1, 3),
                                GroupChance = 6
                            });
                            break;
                    }
                    // Difficulty scaling applies only to SpawnInfo[0] and rounds up. For example,
                    // 120 armoured zombies at low difficulty become 96, and 8 huggers at high
                    // difficulty become ceil(9.6) = 10.
                    if (Game.Difficulty <= -1)
                    {
                        encounter.SpawnInfo[0].Amount = (int)Math.Ceiling(encounter.SpawnInfo[0].Amount * 0.8f);
                        encounter.SpawnInfo[0].Max = (int)Math.Ceiling(encounter.SpawnInfo[0].Max * 0.8f);
                        encounter.SpawnInfo[0].GroupSize.Max = (int)Math.Ceiling(encounter.SpawnInfo[0].GroupSize.Max * 0.8f);
                    }
                    else if (Game.Difficulty >= 1)
                    {
                        encounter.SpawnInfo[0].Amount = (int)Math.Ceiling(encounter.SpawnInfo[0].Amount * 1.2f);
                        encounter.SpawnInfo[0].Max = (int)Math.Ceiling(encounter.SpawnInfo[0].Max * 1.2f);
                        encounter.SpawnInfo[0].GroupSize.Max = (int)Math.Ceiling(encounter.SpawnInfo[0].GroupSize.Max * 1.2f);
                    }
                    // Extra players raise counts by 50% each and shorten the spawn interval by 25%
                    // each. With 2 players, multi is 1.5 and reverseMulti is 0.75.
                    if (Game.Players.Count > 1)
                    {
                        float multi = 1 + (Game.Players.Count - 1) * 0.50f;
                        float reverseMulti = 1 - (Game.Players.Count - 1) * 0.25f;
                        encounter.SpawnInfo[0].Amount = (int)Math.Ceiling(encounter.SpawnInfo[0].Amount * multi);
                        encounter.SpawnInfo[0].Max = (int)Math.Ceiling(encounter.SpawnInfo[0].Max * multi);
                        encounter.SpawnInfo[0].GroupSize.Max = (int)Math.Ceiling(encounter.SpawnInfo[0].GroupSize.Max * multi);
                        // GroupChance rises by one per extra player up to 8. For example, 6
                        // becomes 7 with two players.
                        encounter.SpawnInfo[0].GroupChance = Math.Min(8, encounter.SpawnInfo[0].GroupChance + (Game.Players.Count - 1));
                        // MaxEnemies is capped at 45 after scaling. With two players, a normal
                        // wave of 75 gives 112.5, which is capped to 45, while a spitter wave of
                        // 25 gives ceil(37.5) = 38.
                        encounter.MaxEnemies = (uint)Math.Min(Math.Ceiling(encounter.MaxEnemies * multi), 45);
                        // MinEnemies gains a flat 4 per extra player, so 6 becomes 10 with two
                        // players.
                        encounter.MinEnemies = (uint)Math.Ceiling((float)encounter.MinEnemies + (4f * (Game.Players.Count - 1)));
                        // Example: an interval of 500 becomes 375 with two players.
                        encounter.SpawnInterval = (uint)Math.Ceiling(encounter.SpawnInterval * reverseMulti);
                    }
                    Game.AIManager.StartEncounter(encounter);
                    // Only special waves subscribe. The door stays in place until the handler
                    // removes it, because the removal below is skipped for them.
                    if (EncounterType != 0)
                        encounter.Cleared += OnEncounterCleared;
                }
                else // NO ENCOUNTER, lol
                {
                    // Door is kicked open
                    if (Game.Player?.SaveData != null && Game.Player.Progress.ClearedTowerBridge)
                    {
                        // These two crates go up with force 800 and sideways at ±270, and land on
                        // a ground line at Y+260.
                        Particle.SpawnParticle(new Vector2f(X, Y - 150), Game.Layer_Objects, Game, ObjectSpawnType.Object_ThrowableCrate, groundY: (Y + 260),
                            groundYOffset: new MinMax(0), forceY: new MinMax(800, 800), forceX: new MinMax(-270, -270), frictionX: 500, canRotate: false);
                        Particle.SpawnParticle(new Vector2f(X, Y - 150), Game.Layer_Objects, Game, ObjectSpawnType.Object_ThrowableCrate, groundY: (Y + 260),
                            groundYOffset: new MinMax(0), forceY: new MinMax(800, 800), forceX: new MinMax(270, 270), frictionX: 500, canRotate: false);
                    }
                    // Three more crates always fly: one straight up and two at ±400, all landing
                    // at Y+150.
                    Particle.SpawnParticle(new Vector2f(X, Y - 150), Game.Layer_Objects, Game, ObjectSpawnType.Object_ThrowableCrate, groundY: (Y + 150),
                        groundYOffset: new MinMax(0), forceY: new MinMax(500, 500), forceX: new MinMax(0, 0), frictionX: 500, canRotate: false);
                    Particle.SpawnParticle(new Vector2f(X, Y - 150), Game.Layer_Objects, Game, ObjectSpawnType.Object_ThrowableCrate, groundY: (Y + 150),
                        groundYOffset: new MinMax(0), forceY: new MinMax(500, 500), forceX: new MinMax(-400, -400), frictionX: 500, canRotate: false);
                    Particle.SpawnParticle(new Vector2f(X, Y - 150), Game.Layer_Objects, Game, ObjectSpawnType.Object_ThrowableCrate, groundY: (Y + 150),
                        groundYOffset: new MinMax(0), forceY: new MinMax(500, 500), forceX: new MinMax(400, 400), frictionX: 500, canRotate: false);
                    Audio.PlayRandomSound(Assets.Sounds_Woosh2, 0, 0.7f, Utils.RandomInt(110, 130) / 100f);
                    // Exits light up only in the no-encounter case; nothing in the encounter
                    // branch calls this.
                    Game.Level.LightUpExits();
                    Building.NetworkObjectEvent(21); // Door open event. (no ambush)
                }
                // A normal encounter and the kicked-open case both remove the door at once. Hugger
                // and spitter doors wait for OnEncounterCleared.
                if (EncounterType == 0)
                    Parent?.RemoveChild(this, false, true);
            }
        }

        /// <summary>
        /// Runs when a hugger or spitter encounter raises Cleared. It rewards each player, drops
        /// pickups on the server, and always removes the door at the end.
        /// </summary>
        private void OnEncounterCleared(object sender, EventArgs e)
        {
            if (EncounterType != 0)
            {
                // Counts every player slot with a character, whether or not IsPlayer is true. This
                // count sets how many pickups drop.
                int PlayerCount = 0;
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // A player slot with no character is skipped. The remaining players still
                    // get their unlocks, and the pickup drop and the door's removal still run.
                    if (Game.Players[i]?.Character == null)
                        continue;
                    PlayerCount++;
                    if (Game.Players[i].Character.IsPlayer())
                    {
                        if (Game.Players[i].SaveData != null)
                        {
                            // A hugger clear sets unlock 28 and a spitter clear sets 29. Only
                            // players whose character passes IsPlayer and who have save data are
                            // updated.
                            Game.Players[i].SaveData.FacewearUnlocks[EncounterType == 1 ? 28 : 29] = true;
                            // The achievement fires only once both unlocks are held, so clearing
                            // one type twice does not trigger it.
                            if (Game.SteamworksEnabled && Game.Players[i].SaveData.FacewearUnlocks[28] && Game.Players[i].SaveData.FacewearUnlocks[29])
                            {
                                Steamworks.SteamUserStats.SetAchievement("COPY_CAT");
                                Steamworks.SteamUserStats.StoreStats();
                            }
                        }
                    }
                }
                if (Game.IsServer)
                {
                    // One facewear pickup is dropped for each player counted with a character.
                    Particle.Explosion(Building.Position + Building.DoorPosition + new Vector2f(0, 150), PlayerCount, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Facewear, Y,
                        new MinMax(0, 120), new MinMax(-1200, -400), new MinMax(-500, 500), 500f, false, false, (EncounterType == 1 ? 29 : 30));
                    // The bool tells receivers whether the cleared encounter was a hugger wave
                    // (true) or a spitter wave (false).
                    Building.NetworkObjectEvent(22, (EncounterType == 1)); // Only additional parameter needed is the encounter type.
                }
            }
            // Removal runs even when EncounterType is 0, although only special encounters
            // subscribe this handler.
            Parent?.RemoveChild(this, false, true);
        }

        public override void Activate(object obj = null)
        {
            // Base activation runs before the filter, so non-Rupert callers and repeat knocks
            // still pass through the base logic.
            base.Activate(obj);
            // Only the first knock by a Rupert starts the timer. Later calls return before
            // anything below runs.
            if (KnockedOnDoor || !(obj is Rupert))
                return;
            (obj as Rupert).PlayCharacterAnimation((int)Character.CharacterState.Use_Door);
            KnockedOnDoor = true;
            // The prompt is hidden and then refreshed so the door stops offering interaction while
            // it waits.
            ShowControlPrompt = false;
            SetControlPrompt();
        }
    }
}
