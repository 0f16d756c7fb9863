/*
 * Routes network events for the Crusher: the base handler runs first, IDs 80 and up go to the rock
 * thrower, and 20 to 23 throw a rock, start an attack, set anger or roar.
 */
using SFML.System;
using TALBETRA.Weapons.Enemy;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters
{
  partial class Crusher : Character
  {
    public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
    {
      base.OnNetworkObjectEvent(eventID, args);

      if (eventID >= 80)
      {
        RockThrower.OnNetworkObjectEvent(eventID, args);
      }
      else
        switch (eventID)
        {
          case 20:
            // Skips the restart at frame 70 while frames 61 to 79 are already playing.
            if (Model.Anim.CurrentFrame <= 60 || Model.Anim.CurrentFrame >= 80)
            {
              Model.Anim.GotoAndPlay(70);
            }

            // Values are read in buffer order: a float, two float pairs, then a short.
            ThrowRock(args.ReadFloat(), new Vector2f(args.ReadFloat(), args.ReadFloat()), new Vector2f(args.ReadFloat(), args.ReadFloat()), args.ReadInt16());
            break;
          case 21:
            Attacking = true;
            CanMove = false;
            Model.SetFrame(4);
            break;
          case 22:
            Angry = true;
            break;
          case 23:
            Roar(false);
            break;

        }
    }
  }
}
