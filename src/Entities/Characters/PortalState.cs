namespace TALBETRA.Entities.Characters
{
    // Portal.State values
    static class PortalState
    {
        // Pulling players in: nothing comes out
        public const byte Closed = Objects.Portal.STATE_PULLING_IN;
    }
}
