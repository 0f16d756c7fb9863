namespace TALBETRA
{
    // Config.AimLine: 0 off, 1 always, 2 when using a controller
    static class AimLineType
    {
        public const int Disabled = 0;
        public const int WhenUsingController = 2;
    }
}
