namespace TALBETRA.Network
{
    // Rupert object events sent by the build mode
    enum GameUpdateID
    {
        BUILDMODE_CHANGE_OBJ = Entities.Characters.Rupert.NET_BUILD_MODE_CHANGE_OBJ,
        START_PLACING_OBJECT = Entities.Characters.Rupert.NET_BUILD_MODE_PLACING
    }
}
