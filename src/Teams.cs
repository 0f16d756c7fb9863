namespace TALBETRA
{
    // PhysicalEntity.Team values. The players' side (survivors, base objects, dummies) is team 1.
    static class Teams
    {
        public const int NONE = 0;
    }
}
