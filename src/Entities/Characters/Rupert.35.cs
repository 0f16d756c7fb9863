using SFML.Graphics;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Entities;

using IceColour = TALBETRA.IceColours;
using Hit = TALBETRA.Entities.HitInteraction;
using Hn = TALBETRA.Hunters.Hunter;
using Hu = TALBETRA.Hugger;
using Interaction = TALBETRA.Entities.HitInteraction.Interactions;
using IceFormat = TALBETRA.IceTextFormat;
using TALBETRA.Audio;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
    }
}
