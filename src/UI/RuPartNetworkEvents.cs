namespace TALBETRA.UI
{
    // Rupert object events sent by the character customiser
    enum RuPartNetworkEvents
    {
        ChangeBody = Entities.Characters.Rupert.NET_RECUSTOMISED_CHAR
    }
}
