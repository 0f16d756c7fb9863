namespace TALBETRA.Entities.Characters
{
    // LumberJack's own object events
    enum MsgTypeObject
    {
        LumberJackRescued = 20
    }
}
