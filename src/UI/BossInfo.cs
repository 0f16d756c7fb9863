/*
 * Plain record of a boss's HUD values; PlayerNo starts at -1.
 */
namespace TALBETRA.UI
{
    public class BossInfo
    {
        public int Icon;
        public uint Health;
        public uint HealthMax;
        public int Head;
        public int Hair;
        public string Name = "";
        public int PlayerNo = -1;
    }
}
