using TALBETRA.Entities.LootChests;
using TALBETRA.Audio;
using TALBETRA.GameScreens;
using TALBETRA.Gamepad;
using TALBETRA.Gamepad.Actions;
using TALBETRA.Display;
using SFML.System;
using TALBETRA.Entities.LootBags;
using TALBETRA.Entities.LootBags.Types;
using SFML.Graphics;
using TALBETRA.Game;
using TALBETRA.Effects.Particles;
using SFML.Window;
using System.Xml.Serialization;
using TALBETRA.GameRenderer;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
    }
}
