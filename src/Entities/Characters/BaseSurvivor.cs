/*
 * An AI-driven survivor character that adds itself to Game.AISurvivors while in the level. Its
 * save data, health bar and revive timer belong to a linked BaseSurvivorSpawn held in Manager.
 * Damage and Heal update that health UI after the base change. Death starts the manager's revive
 * timer and any heal stops it. Spawn packing sends the manager's network ID so a receiving peer
 * can find the manager, link back and reload stats. Object events carry revives, the teleport-in
 * animation, stat changes and grid moves between peers.
 */
using Lidgren.Network;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.UI;
using SFML.System;

namespace TALBETRA.Entities.Characters
{
    class BaseSurvivor : Rupert
    {
        public BaseSurvivorSpawn Manager;

        public const int NET_STAT_CHANGE = 101;
        public const int NET_TELEPORT_IN = 102;
        private const int NET_AUTO_REVIVE = 103;
        public const int NET_GRID_MOVE = 104;

        // Object events that BaseSurvivorSpawn sends through its survivor
        public enum BaseSurvivorNetworkEvent
        {
            /// <summary>
            /// GridMove shares its value with NET_GRID_MOVE, so sending it reaches the
            /// NET_GRID_MOVE case below; SyncAppearance reaches the Revive case.
            /// </summary>
            GridMove = NET_GRID_MOVE,
            SyncAppearance = GameObject.NetworkEvent_Type.Revive
        }

        /// <summary>
        /// Save data is owned by the manager, so this is null until Manager is set.
        /// </summary>
        public override SaveData GetSaveData()
        {
            if(Manager != null)
            {
                return Manager.SaveData;
            }
            return null;
        }

        public BaseSurvivor(Game game) : base(game, null)
        {

        }

        public BaseSurvivor(Game game, SaveData saveData) : base(game, saveData)
        {

        }

        public override void Init()
        {
            base.Init();

            SpawnType = ObjectSpawnType.Character_BaseSurvivor;
            Team = 1;

            KillStreakEnabled = false;

            Friction = 3000;
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // OnAdded and OnRemoved keep AISurvivorCount in step with the list; the count drops
            // only when Remove actually found this survivor, so a repeated removal leaves it
            // unchanged.
            Game.AISurvivors.Add(this);
            Game.AISurvivorCount++;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            if (Game.AISurvivors.Remove(this))
                Game.AISurvivorCount--;
        }

        public override void SetDefaultAI()
        {
            // BasePosition is the survivor's position at the moment the AI is assigned.
            SetAI(new BaseSurvivorAI(Game));
            (AI as BaseSurvivorAI).BasePosition = Position;
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // The base method's return value is discarded; the current Health after the change is
            // returned and shown on the manager's health bar.
            base.Damage(amount, damageType, sourceObject, hitObject);
            if(Manager?.HealthUI != null)
            {
                Manager.HealthUI.SetHealth(Health);
                Manager.HealthUI.SetAlpha(160);
            }
            return Health;
        }

        public override uint Heal(uint amount, bool syncOverNetwork = true, bool effect = true)
        {
            base.Heal(amount, syncOverNetwork, effect);
            // Every heal, including the full heal in AutoRevive, stops the revive timer that
            // OnDeath starts.
            Manager?.StopReviveTimer();
            if (Manager?.HealthUI != null)
            {
                Manager.HealthUI.SetHealth(Health);
                Manager.HealthUI.SetAlpha(160);
            }
            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);
            Manager?.StartReviveTimer();
        }

        public void AutoRevive(bool syncOverNetwork = true)
        {
            if (AI != null)
                (AI as BaseSurvivorAI).TargetAttackDelay = 1f;
            // A local revive broadcasts NET_AUTO_REVIVE, and the receiver calls AutoRevive(false)
            // so the event is not sent back again.
            if (syncOverNetwork)
                NetworkObjectEvent(NET_AUTO_REVIVE);
            Heal(HealthMax);
            // After the full heal, movement and attack inputs are cleared and the model is held on
            // a fixed frame.
            CanMove = false;
            Leaping = true;
            Attack = false;
            Shoot = false;
            ShootHold = false;
            Model.GotoAndStop(12);
            SetControlPrompt(-1, -1);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // The manager's ID is written as a short to match the ReadInt16 in UnpackUpdateSpawn;
            // Manager must be set before packing.
            buffer.Write((short)Manager.NetworkID);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            int networkID = buffer.ReadInt16();
            // The ID is used only when it falls inside NetworkUpdateList and points at a
            // BaseSurvivorSpawn; otherwise Manager is left as it was, and if it is null, unpacking
            // stops after the base data.
            if (networkID >= 0 && networkID < Game.Level.NetworkUpdateList.Count)
            {
                if (Game.Level.NetworkUpdateList[networkID] is BaseSurvivorSpawn)
                    Manager = Game.Level.NetworkUpdateList[networkID] as BaseSurvivorSpawn;
            }
            if (Manager == null)
                return;
            Manager.Survivor = this;
            LoadSaveData(Manager.SaveData);
            // Maximum health is 20000 per heart, so 3 hearts give 60000.
            HealthMax = (uint)(Manager.SaveData.Hearts * 20000);
            Health = (uint)Manager.SaveData.CurrentHealth;
            Manager.SetupUIElements(true);
            // A survivor that arrives with zero health runs OnDeath locally, which also starts the
            // manager's revive timer.
            if (Health == 0)
                OnDeath();
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            switch (eventID)
            {
                case NET_AUTO_REVIVE:
                    AutoRevive(false);
                    break;
                case NET_TELEPORT_IN:
                    Model.GotoAndStop(30);
                    Model.Anim.PlayInReverse = true;
                    Model.Anim.GotoAndPlay(Model.Anim.TotalFrames);
                    Audio.PlaySound("misc/PoofReverse.ogg", 0, -1, 0.5f * Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                    break;
                case NET_STAT_CHANGE:
                    // The leading flag chooses between a new heart count, which rescales
                    // HealthMax, and two bytes handed to Perks.SetStat followed by UpdatePerks.
                    if (args.ReadBoolean())
                    {
                        Manager.SaveData.Hearts = args.ReadByte();
                        // The long multiplier keeps the product of hearts and 20000 in 64-bit
                        // before the cast to uint.
                        HealthMax = (uint)(20000L * Manager.SaveData.Hearts);
                        if(Manager?.HealthUI != null)
                        {
                            Manager.HealthUI?.SetHealthMax(HealthMax);
                            Manager.HealthUI.SetHealth(Health);
                            Manager.HealthUI.SetAlpha(160);
                            Manager.HealthUILastPos = new Vector2f(0, 0);
                        }
                    }
                    else
                    {
                        GetSaveData().Perks.SetStat(args.ReadByte(), args.ReadByte());
                        UpdatePerks();
                    }
                    break;
                case NET_GRID_MOVE:
                {
                    // The read order (direction x and y as bytes, the sound flag, then position x,
                    // position y and rotation as Int16) must match the sender's write order.
                    Vector2i direction = new Vector2i(args.ReadByte(), args.ReadByte());
                    bool playSound = args.ReadBoolean();
                    Vector2f wantedPosition = new Vector2f(args.ReadInt16(), args.ReadInt16());
                    float wantedRotation = args.ReadInt16();
                        
                    if (Manager != null)
                        Manager.GridMove(direction, playSound, wantedPosition, wantedRotation, false);
                    break;
                }
                // The Revive event, also sent as SyncAppearance, refreshes the character name
                // through the manager.
                case (int)GameObject.NetworkEvent_Type.Revive:
                    Manager?.UpdateCharacterName();
                    break;
                case (int)GameObject.NetworkEvent_Type.UpdateHealth:
                    Manager.HealthUI.SetHealth(Health);
                    Manager.HealthUI.SetAlpha(160);
                    break;
            }
        }
    }
}
