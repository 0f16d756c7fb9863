namespace TALBETRA.Network
{
    // Object events of objects that name theirs here
    enum NetworkObjectEvent
    {
        // Rabbit
        RabbitCaught = 20
    }
}
