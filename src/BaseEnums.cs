namespace TALBETRA
{
    static class BaseEnums
    {
        // Rupert.FacewearBuff values (FacewearUnlocks index + 1)
        public enum FacewearTypes
        {
            // FacewearUnlocks.WerewolfMask: the werewolf claws
            Bootwings = 29
        }
    }
}
