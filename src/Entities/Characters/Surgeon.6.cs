namespace TALBETRA.Entities.Characters
{
    internal partial class Surgeon : Boss
    {
    }
}
