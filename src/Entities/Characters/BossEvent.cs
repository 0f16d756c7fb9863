namespace TALBETRA.Entities.Characters
{
    // SkeletonBoss object events (its NET_DEATH, NET_ACTIVATE, NET_RETRACT, NET_RETURN)
    enum BossEvent
    {
        OnDead = 20,
        OnInit = 21,
        OnRetractPieces = 22,
        OnReturnPieces = 23
    }
}
