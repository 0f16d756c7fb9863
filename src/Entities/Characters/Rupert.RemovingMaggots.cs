/*
 * Removes maggots from Rupert one at a time; only the server changes the body frame and spawns the
 * particle, while every caller lowers the count, and RemoveMaggots broadcasts a batch before
 * removing it.
 */
using SFML.System;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        public void RemoveMaggot()
        {
            if (MaggotCount > 0)
            {
                if (Game.IsServer)
                {
                    if (Model.Anim.GetNode("body").CurrentFrame < 20)
                    {
                        Model.Anim.GetNode("body").GotoAndStop(MaggotCount > 0 ? CurrentBody + 9 : CurrentBody);
                    }
                    // Above 10 maggots, the particle spawns from a random slot between 1 and 10.
                    Particle.SpawnParticle(GetMaggotPos(MaggotCount > 10 ? Utils.RandomInt(1, 10) : MaggotCount), Game.Layer_Objects, Game, ObjectSpawnType.Character_Maggot, Y, new MinMax(-100, 100), new MinMax(-1600, -600), new MinMax(-400, 400), 500, true, false, -1, true, false, ObjectSpawnType.Invalid, false, 0f, -1, -1, 100, 255, 1f, true, false, null, null, false, new Vector2f(), 0f);
                }
                // This runs outside the server check, so clients apply the same count change.
                MaggotCount -= 1;
                UpdateMaggots();
            }
        }

        public void RemoveMaggots(int amount = -1)
        {
            if (amount == -1) { amount = MaggotCount; }
            // Sent before the loop, so it carries the count as it was before removal.
            if (Game.IsServer) { NetworkObjectEvent(NET_MAGGOTS, (byte)MaggotCount, true, (byte)amount); }
            // With 3 maggots and amount 5, only three removals run.
            while (MaggotCount > 0 && amount > 0) { RemoveMaggot(); amount--; }
        }
    }
}
