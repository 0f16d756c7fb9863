using SFML.System;
using SFML.Graphics;
using SFML.Audio;

using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    partial class ShirtChanger : UserInterface
    {
    }
}
