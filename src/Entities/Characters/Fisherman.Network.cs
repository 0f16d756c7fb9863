/*
 * Drops this boss's heart pickup, reacts to wall hits in base defence mode and keeps the boss in
 * sync over the network. Spawn packets carry the enraged flag and regular update packets carry the
 * attack flag. Each is written and read right after the base class's own data, so both sides stay
 * in the same order. Network object events with IDs of 80 and up go to FishThrower, and lower IDs
 * run the finishing sequence, a fish throw or enrage.
 */
using Lidgren.Network;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Levels;
using TALBETRA.Misc;
using TALBETRA.Weapons.Enemy;

namespace TALBETRA.Entities.Characters
{
    partial class Fisherman : Boss
    {
        public void DropHeart()
        {
            int character = 2;
            bool heartAvaible = false;
            // In local multiplayer the heart drops only if at least one player has killed this
            // boss and lacks its heart; with one player only GotHeart is checked.
            if (Game.LocalMultiplayer)
            {
                foreach (Player player in Game.Players)
                {
                    if (player.Progress.GotHeart(character)) continue;
                    if (!player.Progress.KilledBoss(character)) continue;
                    heartAvaible = true; break;
                }
            }
            else heartAvaible = !Game.Player.Progress.GotHeart(character);

            if (!heartAvaible) return;
            Particle.SpawnParticle(Position, Game.Layer_Objects, Game, new HeartPickup(Game, character), Y, new MinMax(40, 150), new MinMax(-1200, -400), new MinMax(-400, 400), 500, false);
        }

        public override void HitWall()
        {
            base.HitWall();
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                // An enraged boss attacks on its next AI frame, otherwise it blows unless the
                // model is on frame 3.
                if (Enraged) { Attack = true; if (AI != null) AI.ForceAttackNextFrame = true; }
                else if (Model.CurrentFrame != 3) Blow(null);
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            buffer.Write(Enraged);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            // A false flag leaves the movement values as they were, so enraged stats are only ever
            // switched on here.
            if (buffer.ReadBoolean())
            {
                Enraged = true;
                SpeedMax = 600;
                Acc = 6000;
                Friction = 14000;
            }
        }

        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);
            buffer.Write(Attack);
        }

        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // If the base rejects the packet, the attack flag is left unread and false is
            // returned.
            if (!base.UnpackUpdate(buffer)) return false;
            Attack = buffer.ReadBoolean();
            // On frame 8 the finishHimText node is given the boss's ScaleX so it faces the same
            // way.
            if (Model.CurrentFrame == 8 && Model.Anim.GetNode("finishHimText") != null)
                ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = ScaleX;
            return true;
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            if (eventID >= 80) { FishThrower.OnNetworkObjectEvent(eventID, args); return; }
            switch (eventID)
            {
                case 20:
                    // The byte is an index into Game.Players.
                    int player = args.ReadByte();
                    SetFinishingChar(Game.Players[player].Character);
                    if (MainBoss) Game.HUD.RemoveBossHealth(true, true);
                    if (Game.Level.Mode == GameMode.BaseDefence) RemoveOnDeathAnimationEnd = true;
                    Model.SetFrame(9);
                    // The sound is stopped only while its native pointer is valid and it is
                    // playing, then the reference is dropped.
                    if (SoundPuff != null && SoundPuff.CPointer != IntPtr.Zero && SoundPuff.Status == SoundStatus.Playing) SoundPuff.Stop();
                    SoundPuff = null;
                    break;
                case 21:
                    // C# evaluates arguments left to right, so the reads run as float, two
                    // vectors, then Int16.
                    ThrowFish(args.ReadFloat(), new Vector2f(args.ReadFloat(), args.ReadFloat()), new Vector2f(args.ReadFloat(), args.ReadFloat()), args.ReadInt16(), false);
                    break;
                case 22: Enrage(false); break;
            }
        }
    }
}
