using SFML.Graphics;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Entities;


namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
    }
}
