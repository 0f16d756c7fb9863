/*
 * Handles this boss's death, heart drop, spitting setup and network sync. SetAsDead shows the
 * final death pose, adjusts the AI manager's enemy counts, then calls DropHeart. Only the server
 * fills the spit queue in CalculateObjectsToSpit. Peers replay actions through
 * OnNetworkObjectEvent, which calls StartSpitting with syncing off so the event is not sent again.
 * Each Pack method must write its field after the base data, in the same order the matching Unpack
 * method reads it.
 */
using System;
using System.Linq;

using SFML.System;

using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Entities.Characters
{
    partial class Goliath : Boss
    {
        public void SetAsDead()
        {
            Health = 0;
            IgnoreEntityCollision = true;

            dynamic model = Model;
            model.GotoAndStop(7);
            // Jumps the inner animation straight to its last frame, so the corpse shows the end of
            // the death animation without playing it.
            model.Anim.GotoAndStop(model.Anim.TotalFrames - 1);

            if (Game.AIManager != null)
            {
                // Unhooks the AI manager's removal handler for this boss, and the enemy counts are
                // lowered directly here instead.
                Removed -= Game.AIManager.OnEnemyRemoved;
                Game.AIManager.EnemyCount--;
                Game.AIManager.SpecialEnemyCount--;
                Game.Level.LightUpExits();
            }
            DropHeart();
        }

        public void DropHeart()
        {
            const int heartNo = 3;

            bool drop = false;

            // In local multiplayer, one player who has killed boss 3 but lacks its heart is enough
            // to drop it. Otherwise only the single player's heart is checked.
            if (Game.LocalMultiplayer)
            {
                foreach (Player p in Game.Players)
                {
                    if (p.Progress.GotHeart(heartNo) || !p.Progress.KilledBoss(heartNo))
                        continue;

                    drop = true;
                    break;
                }
            }
            else
                drop = !Game.Player.Progress.GotHeart(heartNo);
            
            if (!drop)
                return;
            
            // The heart pickup is launched as a particle from the boss's position.
            Effects.Particles.Particle.SpawnParticle(Position, Game.Layer_Objects, Game, new Objects.Pickups.HeartPickup(Game, heartNo), Y, new MinMax(40, 150), new MinMax(-1200, -400), new MinMax(-400, 400), 500f, false, false, -1, false, false, ObjectSpawnType.Invalid, false, 0f, -1);
        }

        public void StartSpitting(bool syncOverNetwork = true)
        {
            CancelEating();

            SpitHeadFrame = 1;

            BoneSpitter.KnockBack = 80f;
            BoneSpitter.Trail.Thickness = 4;
            BoneSpitter.Damage = 1000;

            SpitAngle = 0f;

            CanMove = false;

            dynamic model = Model;
            model.GotoAndStop(8);

            // Peers receive NET_START_SPITTING and call this with false, so the event is not
            // echoed back.
            if (syncOverNetwork)
                NetworkObjectEvent(NET_START_SPITTING);
        }

        public void CalculateObjectsToSpit(Character eatChar)
        {
            // Only the server picks the random order. Clients receive each spit through event 22.
            if (!Game.IsServer)
                return;

            int bones = 8;

            int bonesSpat = 0, ribsSpat = 0;

            // Missing body parts reduce the bone count. For example, a zombie lacking parts 2 and
            // 3 gives 8 - 4 - 2 = 2 bones.
            if (eatChar is Zombie)
            {
                if ((eatChar as Zombie).BodyParts[2] == 0)
                    bones -= 4;
                if ((eatChar as Zombie).BodyParts[3] == 0)
                    bones -= 2;
                if ((eatChar as Zombie).BodyParts[4] == 0)
                    bones -= 2;
            }

            // Runs bones + 6 times and yields exactly that many bones and 6 ribs. Once 6 ribs are
            // out, only bones follow; once the bone quota is met, only ribs follow. Inserting at 0
            // places the batch ahead of entries already queued.
            for (int r = bones + 6, i = 0; i < r; i++)
                if (bonesSpat < bones && (ribsSpat >= 6 || Utils.RandomInt(0, 1) == 0))
                {
                    ObjectsToSpit.Insert(0, Weapons.Enemy.BoneSpitter.SpitObjects.Bone);
                    bonesSpat++;
                }
                else
                {
                    ObjectsToSpit.Insert(0, Weapons.Enemy.BoneSpitter.SpitObjects.Rib);
                    ribsSpat++;
                }

            // The skull is appended, so it is spat after all the bones and ribs.
            ObjectsToSpit.Add(Weapons.Enemy.BoneSpitter.SpitObjects.Skull);
        }

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            buffer.Write(Running);
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            Running = buffer.ReadBoolean();
        }

        public override void PackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            buffer.Write(Attack);
        }

        public override bool UnpackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            if (!base.UnpackUpdate(buffer))
                return false;

            Attack = buffer.ReadBoolean();

            dynamic model = Model;
            // On frame 6, copies the boss's horizontal scale onto the finish-him text node when
            // that node exists.
            if (model.CurrentFrame == 6 && model.Anim.GetNode("finishHimText") != null)
            {
                ((AnimatedSprite)model.Anim.GetNode("finishHimText")).ScaleX = ScaleX;
            }

            return true;
        }

        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // After base handling, IDs of 80 and above belong to the BoneSpitter and skip the
            // switch.
            if (eventID >= 80)
            {
                BoneSpitter.OnNetworkObjectEvent(eventID, args);
                return;
            }

            switch (eventID)
            {
                case 20: // Eat Character
                    short playerNo = args.ReadByte();

                    // The player index arrives as a byte. It is checked against the player count
                    // and for a null slot before use.
                    if (playerNo >= this.Game.Players.Count() || this.Game.Players[playerNo] == null)
                        break;

                    SetFinishingChar(this.Game.Players[playerNo].Character);

                    dynamic model = Model;
                    model.SetFrame(7);

                    if (MainBoss)
                        Game.HUD.RemoveBossHealth(true, true);

                    if (Game.Level.Mode == Levels.GameMode.BaseDefence)
                        RemoveOnDeathAnimationEnd = true;

                    break;

                case NET_START_SPITTING:

                    StartSpitting(false);

                    break;

                case 22: // Spit BoneSpitter
                    // C# evaluates arguments left to right, so the reads follow the order in which
                    // the sender wrote them.
                    Spit((Weapons.Enemy.BoneSpitter.SpitObjects)args.ReadByte(), args.ReadFloat(), new Vector2f(args.ReadFloat(), args.ReadFloat()), new Vector2f(args.ReadFloat(), args.ReadFloat()), args.ReadBoolean(), args.ReadInt16());

                    break;

                case 23: //EatChar again

                    int netIndex = args.ReadInt16();
                    // An out-of-range or null network index is ignored.
                    if (netIndex >= 0 && netIndex < Game.Level.NetworkUpdateList.Count && Game.Level.NetworkUpdateList[netIndex] != null)
                        EatCharacter(Game.Level.NetworkUpdateList[netIndex] as Character, false);

                    break;

            }
        }
    }
}
