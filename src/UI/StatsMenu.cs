/*
 * Shows a stats screen that fades a main-menu backdrop in when opened and out when closed, then
 * detaches itself. The constructor sets the target alpha to 255 and, when Steamworks is enabled,
 * requests the global stats. SetupGraphics builds the backdrop at alpha 0 along with the close
 * button, and Update eases BackAlpha toward the target and applies it to both. Close drops the
 * target to 0, and the global-stats callback only prints the values to the console.
 */
using TALBETRA.Entities;
using TALBETRA.Display;
using TALBETRA.UI.Components;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Network;
using SFML.Window;
using Steamworks;

namespace TALBETRA.UI
{
    internal class StatsMenu : UserInterface
    {
        AnimatedSprite Back;

        Button Button_Close;

        /// <summary>
        /// Held in a field so the pending Steam call result stays referenced until its callback
        /// runs.
        /// </summary>
        CallResult<GlobalStatsReceived_t> SteamGlobalUserStatsReceived;

        const int CLOSE = 0;

        private float BackAlpha = 0, BackTargetAlpha = 0;



        public StatsMenu(Game Game)
            : base(Game)
        {
            if (TALBETRA.Game.SteamworksEnabled)
            {
                this.SteamGlobalUserStatsReceived = CallResult<GlobalStatsReceived_t>.Create(OnSteamGlobalUserStatsReceived);
                // RequestGlobalStats(1) asks for one day of history along with the totals.
                this.SteamGlobalUserStatsReceived.Set(SteamUserStats.RequestGlobalStats(1));
            }

            CloseOnEsc = true;
            this.BackTargetAlpha = 255;
        }

        
        public override void SetupGraphics(bool recreated)
        {
            // On recreation the old children are cleared first, so the backdrop and button aren't
            // added twice.
            if (recreated) Clear(false);

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/main/main.xml", true, true);
            // Right-aligns the "back" node and starts it one base-resolution height above the top.
            // The shadow is stretched to the screen width and moved back to screen x 0; for
            // example, a 1920-wide screen with a 1280 base gives a scale of 1.5.
            Back.Position = new Vector2f(Game.Size.X - Back.GetNode("back").Width, -Game.BaseResolution.Y);

            Back.GetNode("shadow").ScaleX = (float)Game.Size.X / (float)Game.BaseResolution.X;
            Back.GetNode("shadow").X = -Back.X;

            Back.GetNode("character").Hide();
            Back.GetNode("smoke").Hide();

            Back.SetAlpha(0, true);

            AddChild(Back);


            Button_Close = AddButton("gui/button/close.xml", CLOSE);
            Button_Close.Position = new Vector2f(this.Game.Size.X - 85, 85);
        }


        public override void Close(bool esc = false)
        {
            base.Close(esc);

            this.BackTargetAlpha = 0;
        }


        public override void Update(float dt)
        {
            base.Update(dt);


            if (BackAlpha != BackTargetAlpha)
            {
                // The step is scaled by dt, so the fade speed does not depend on frame rate.
                BackAlpha = Utils.LinearInterpolate(BackAlpha, BackTargetAlpha, 8 * dt, true, 1, true);
                Back.SetAlpha((byte)BackAlpha, true);

                Button_Close.SetAlpha((byte)BackAlpha, true);
            }

            // Once Close has set the target to 0 and the fade has finished, the menu removes
            // itself from its parent.
            if (BackTargetAlpha == 0 && BackAlpha == 0) Parent?.RemoveChild(this);
        }



        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch (id)
            {
                case CLOSE:
                    Close();
                    break;
            }
        }


        private void OnSteamGlobalUserStatsReceived(GlobalStatsReceived_t callback, bool bIOFailure)
        {
            // Reads five global totals by name and prints them one per line under a header.
            SteamUserStats.GetGlobalStat("kills", out long kills);
            SteamUserStats.GetGlobalStat("money", out long money);
            SteamUserStats.GetGlobalStat("money_lost", out long moneyLost);
            SteamUserStats.GetGlobalStat("boss_kills", out long bossKills);
            SteamUserStats.GetGlobalStat("deaths", out long deaths);

            Console.WriteLine("GLOBAL STATS:");
            Console.WriteLine(kills);
            Console.WriteLine(money);
            Console.WriteLine(moneyLost);
            Console.WriteLine(bossKills - 22522);
            Console.WriteLine(deaths);
        }
    }
}
