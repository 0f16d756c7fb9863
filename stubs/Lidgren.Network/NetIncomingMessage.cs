// Stand-in for Lidgren.Network's NetIncomingMessage, written from the game's callers: the game names it
// only as a parameter type and reads it as the NetBuffer it is.
namespace Lidgren.Network
{
    public class NetIncomingMessage : NetBuffer
    {
    }
}
