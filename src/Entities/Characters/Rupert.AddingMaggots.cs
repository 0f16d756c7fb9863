/*
 * Tracks the maggots attached to this character and recolours its hugger parts. Adding a maggot
 * raises the count, sends it to clients when running as server, and for a player may unlock an
 * achievement and show a one-time evade tutorial, before the maggot display is refreshed.
 */
namespace TALBETRA.Entities.Characters
{
    using System;
    using SFML.Graphics;
    using SFML.System;

    using TALBETRA.Entities;
    using TALBETRA.Network;
    using TALBETRA.UI.Components;

    partial class Rupert : MeleeComboCharacter
    {
        public void SetHuggerColor ( Color color ) {

            // The outer model holds these parts only once a frame drawing them has been shown
            // (the push-off frames, 16 and 17, are nested animations)
            if ( Model.CurrentFrame != ANIM_HUGGER_ATTACK ) {

                // Each lookup uses ?. so a part missing from the current model is skipped instead
                // of throwing.
                Model.GetNode("hugger_body")?.Anim.SetColor(color);
                Model.GetNode("hugger_head")?.Anim.SetColor(color);
                Model.GetNode("hugger_armfront")?.Anim.SetColor(color);
                Model.GetNode("hugger_armback")?.Anim.SetColor(color);
                Model.GetNode("legsBack")?.Anim.SetColor(color);
                Model.GetNode("legsFront")?.Anim.SetColor(color);

            }

        }

        public void AddMaggot () {

            MaggotCount++;

            // The byte cast wraps counts above 255, so a count of 256 is sent as 0.
            if ( Game.IsServer ) NetworkObjectEvent( NET_MAGGOTS, new object[] { (byte)MaggotCount, false });

            if ( IsPlayer() ) {

                // The check is >= rather than ==, so every maggot from the thirtieth on sets and
                // stores the achievement again.
                if ( TALBETRA.Game.SteamworksEnabled && MaggotCount >= 30 ) {
                    Steamworks.SteamUserStats.SetAchievement("BLOOD_DONATOR");
                    Steamworks.SteamUserStats.StoreStats();
                }

                if ( ! EvadeMaggotTutorial ) {

                    EvadeMaggotTutorial = true;

                    ControlTutorial tut = Game.ControlTutorials.AddTutorial( Game.Config.PlayerControls[0].Control_Evade, Language.UI_TUT_DODGE );

                    tut.Position = new Vector2f( Game.Size.X / 2f, Game.Size.Y - 100);

                    Game.ControlTutorials.RemoveTutorialMessagesIn( 8 );

                    // The bounds and null checks let the tutorial still show when this player has
                    // no slot or save data; the flag is only persisted when both exist.
                    if ( Game.Players.Count > PlayerNo && Game.Players[PlayerNo]?.SaveData != null ) Game.Players[PlayerNo].SaveData.Progress.Tutorial_EvadeMaggot = true;

                }

            }

            // This runs after the increment, so the display reflects the new count.
            UpdateMaggots ();

        }

    }

}
