using TALBETRA.Display;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Effects.Particles;
using SFML.Window;
using System.Xml.Serialization;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
    }
}
