/*
 * Applies the fat boss's replicated state changes on a receiving game. Every event goes to the
 * base handler first, then IDs 20 to 24 move the boss into its finishing, enrage, enrage-end,
 * tired-end or intro state, with false passed to the Enrage, EnrageEnd and TiredEnd calls.
 */
using SFML.System;
using SFML.Graphics;
using TALBETRA.Levels;
using TALBETRA.Weapons;
using Lidgren.Network;

namespace TALBETRA.Entities.Characters
{
    partial class FatBoss : Boss
    {
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case 20: // Fat boss finishing
                    {
                        // The only payload here is a byte indexing Game.Players. That player's
                        // Character becomes the finishing character.
                        int id = args.ReadByte();
                        this.SetFinishingChar(this.Game.Players[id].Character);
                        Model.SetFrame(7);
                        if (this.MainBoss) this.Game.HUD.RemoveBossHealth(true, true);
                        // In base defence mode the boss is also removed once its death animation
                        // ends.
                        if (this.Game.Level.Mode == GameMode.BaseDefence)
                            this.RemoveOnDeathAnimationEnd = true;
                    }
                    break;
                case 21: // Fat boss enrage
                    {
                        this.Enrage(false);
                    }
                    break;
                case 22: // Fat boss enrage end
                    {
                        this.EnrageEnd(false);
                    }
                    break;
                case 23: // Fat boss tired
                    {
                        this.TiredEnd(false);
                    }
                    break;
                case 24: // Fat boss intro
                    {
                        // The intro flag is set and the model jumps to frame 3 with no payload
                        // read.
                        this.Intro = true;
                        Model.SetFrame(3);
                    }
                    break;
            }
        }
    }
}
