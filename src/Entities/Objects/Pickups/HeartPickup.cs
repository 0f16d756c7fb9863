/*
 * A heart pickup tied to one boss index. When a player character touches it, each eligible player
 * gains one heart of 20000 maximum health and is healed to full. Each player gets at most one
 * heart per boss, with a cap of 10 hearts. In local multiplayer, every player who killed that boss
 * and lacks its heart is upgraded. Otherwise only the local player is upgraded, and the new heart
 * count is sent as a network object event.
 */
using Lidgren.Network;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Pickups
{
    class HeartPickup : Pickup
    {
        public int FromBoss;
        public HeartPickup(Game game, int fromBoss): base(game, Graphics.GetAnimatedSpriteData("object/pickup/heart.xml"))
        {
            FromBoss = fromBoss;
        }

        public override void Init()
        {
            // ClientSide is assigned before base.Init, so it is already true while the base
            // initialises.
            ClientSide = true;
            base.Init();
        }

        public override void OnAdded()
        {
            base.OnAdded();
            CollisionDistance = 45f;
            AddShadow(Game.Layer_Other);
        }

        public override void Activate(dynamic obj = null)
        {
            // With no activator, the base activation still runs but no heart is granted. A
            // non-player activator does nothing at all.
            if (obj == null)
            {
                base.Activate((object)obj);
            }
            else if (obj is Character && (obj as Character).IsPlayer())
            {
                base.Activate((object)obj);
                if (Game.LocalMultiplayer)
                {
                    foreach (Player p in Game.Players)
                    {
                        // Players who already hold this boss's heart, who have not killed the
                        // boss, or who are at the 10-heart cap are skipped.
                        if (p.Progress.GotHeart(FromBoss) || !p.Progress.KilledBoss(FromBoss) || p.SaveData.Hearts >= 10)
                            continue;
                        p.SaveData.Hearts++;
                        p.Progress.GiveHeart(FromBoss);
                        // Maximum health is the heart count times 20000. For example, going from 3
                        // to 4 hearts sets it to 80000.
                        p.Character.HealthMax = (uint)(p.SaveData.Hearts * 20000);
                        if (p.OverMapCharacter != null)
                            p.OverMapCharacter.HealthMax = p.Character.HealthMax;
                        if (p.PlayerHUD != null)
                            p.PlayerHUD.Health.SetHealthMax(p.Character.HealthMax);
                        if (p == Game.Player)
                            Game.HUD.SetHealthMax(Game.Player.Character.HealthMax);
                        p.Character.Heal(p.Character.HealthMax);
                    }
                }
                else
                {
                    if (Game.Player.Progress.GotHeart(FromBoss))
                        return;
                    // The heart is recorded as taken before the cap check. At 10 hearts, the
                    // boss's heart is therefore marked taken without any health gain. This path
                    // does not check KilledBoss.
                    Game.Player.Progress.GiveHeart(FromBoss);
                    if (Game.Player.SaveData.Hearts >= 10)
                        return;
                    Game.Player.SaveData.Hearts++;
                    Game.Player.Character.HealthMax = (uint)(Game.Player.SaveData.Hearts * 20000);
                    if (Game.Player.OverMapCharacter != null)
                        Game.Player.OverMapCharacter.HealthMax = Game.Player.Character.HealthMax;
                    Game.HUD.SetHealthMax(Game.Player.Character.HealthMax);
                    // The new heart count is sent as one byte.
                    Game.Player.Character.NetworkObjectEvent((byte)Enums.NetworkObjectEvents.Character_UpdateHealthPack, new dynamic[] { (byte)Game.Player.SaveData.Hearts });
                    Game.Player.Character.Heal(Game.Player.Character.HealthMax);
                }
            }
        }
    }
}
