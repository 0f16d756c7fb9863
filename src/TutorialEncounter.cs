namespace TALBETRA
{
    // Progress.Tutorial_Encounters counts the tutorial encounters seen; at 2 they are done.
    enum TutorialEncounter
    {
        Completed = 2
    }
}
