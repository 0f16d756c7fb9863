namespace TALBETRA.UI
{
    // Seconds the control tutorials stay up (ControlTutorials.RemoveTutorialMessagesIn)
    static class TutorialID
    {
        public const int Equipment_DynamiteHelp = 12;
    }
}
