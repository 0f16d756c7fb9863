/*
 * Declares the CharacterCard.CharacterCardState enum, whose five values describe what a card is
 * currently showing or doing.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.UI.Components;
using Joystick = SFML.Window.Joystick;

namespace TALBETRA.UI
{
    internal partial class CharacterCard : Button
    {
        public enum CharacterCardState
        {
            Normal = 0,
            NewCharacter = 1,
            Editing = 2,
            PressButtonToJoin = 3,
            SelectingCharacter = 4
        }
    }
}
