using SFML.Graphics;
using SFML.System;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
  partial class Goliath : Boss
  {
    public override void Update(float dt)
    {
      base.Update(dt);

      InterpolateNetworkPos = true;

      //when frames = 7 is when he is about to die
      if (IsDead())
      {
        // Only the server picks who finishes the boss. Clients learn it from the NET_DEATH event,
        // which carries the player index as a byte.
        if (Model.CurrentFrame == 6 && Game.IsServer)
        {
          for (int c = 0; c < Game.Players.Count; c++)
          {
            //if collideing start finishing
            if (Game.Players[c] != null && Game.Players[c].Character != null && !Game.Players[c].Character.IsDead() && Game.Players[c].Character.Visible && IsCollidingWithBody(Game.Players[c].Character))
            {
              SetFinishingChar(Game.Players[c].Character);
              Model.SetFrame(7);

              if (MainBoss) Game.HUD.RemoveBossHealth(true, true);

              if (Game.Level.Mode == GameMode.BaseDefence)
                RemoveOnDeathAnimationEnd = true;

              if (Game.Multiplayer)
                NetworkObjectEvent(NET_DEATH, new object[] { (byte)c });

              // Only one player can be chosen, and frame 7 stops this branch from running again.
              break;
            }
          }
        }
        else if (!RemoveOnDeathAnimationEnd && Model.CurrentFrame == 7 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && TALBETRA.Game.SteamworksEnabled && !GotCheeseAchieve)
        {
          for (int c = 0; c < Game.Players.Count; c++)
          {
            if (Game.Players[c]?.Character == null || !(Game.Players[c].Character is Rupert) || (Game.Players[c].Character as Rupert).Model == null) continue;

            // The character must hold model frame 1 and stand 8 to 25 units above the boss origin.
            // The horizontal window depends on both facings. With the boss facing right, a
            // right-facing character needs X in and a left-facing one (X-110,
            // A left-facing boss mirrors these to the plus side.
            if ((Game.Players[c].Character as Rupert).Model.CurrentFrame == 1 && (Game.Players[c].Character.Y <= Y - 8f) && (Game.Players[c].Character.Y > Y - 25f) &&
              ((ScaleX == 1 && ((Game.Players[c].Character.ScaleX == 1 && Game.Players[c].Character.X > X - 155 && Game.Players[c].Character.X < X - 140) || (Game.Players[c].Character.ScaleX == -1 && Game.Players[c].Character.X > X - 110 && Game.Players[c].Character.X < X - 95))) ||
               (ScaleX == -1 && ((Game.Players[c].Character.ScaleX == 1 && Game.Players[c].Character.X > X + 95 && Game.Players[c].Character.X < X + 110) || (Game.Players[c].Character.ScaleX == -1 && Game.Players[c].Character.X > X + 140 && Game.Players[c].Character.X < X + 155)))))
            {
              // The timer is never reset when the character leaves the spot, so time in the spot
              // adds up across visits until it reaches 3 seconds.
              CheeseAchieveTime += dt;
              if (CheeseAchieveTime >= 3.0F)
              {
                Steamworks.SteamUserStats.SetAchievement("CHEESE");
                Steamworks.SteamUserStats.StoreStats();

                GotCheeseAchieve = true;
              }

              // Only the first qualifying character adds dt each frame, so two of them cannot
              // double the rate.
              break;
            }
          }
        }
      }
      else //Do spit logic if not getting eaten
      {
        //finishing logic
        if (EatingCharStart)
        {
          if (EatingChar != null)
          {
            EatingChar.Deinit(); //note dont need to alert other players of the death as the character will be removed anyways when boss is removed

            if (EatingChar is Zombie)
            {
              if ((EatingChar as Zombie).HasLegs())
                EatingChar.Model.GotoAndStop(1);
              else
                EatingChar.Model.GotoAndStop(14);

              (EatingChar as Zombie).UpdateBodyParts();

              //hide the shadow
              EatingChar.Model.Anim.GetNode("shadow")?.Hide();
            }
          }

          CanMove = false;
          Attacking = false;

          Velocity = new Vector2f();

          // Frame 3 stops the idle animation and shows the broken web.
          Model.SetFrame(3); //Dont allow idle animation to run needs to be 3 as thats the first idle frame where the web is broken
          EatingCharStart = false;
        }

        if (Model.CurrentFrame == 8) //spit animation logic
        {
          if (Model.Anim.CurrentFrame >= 11)
          {
            SpitGapCount += dt;
            if (ObjectsToSpit.Count > 0 && SpitGapCount > SpitGap && AI != null && AI.HasTarget())
            {
              // Subtracting the counter from itself resets the gap timer to zero, so each spit
              // waits a full SpitGap.
              SpitGapCount -= SpitGapCount;

              Vector2f spitPos = (Model.Anim.GetNode("head2").GetNode("boneSpawnPoint").GlobalPosition() - Game.Camera.Position);

              //position has to point towards rupert or the target at an angle
              Vector2f far = AI.Target.Position;
              // Aims at the middle of the collision body instead of its feet.
              if (AI.Target is CollisionEntity)
              {
                Vector2f actualPos = far - new Vector2f(0, (AI.Target as CollisionEntity).Collision_Body.Size.Y / 2);
                far = actualPos;
              }

              // A random offset of up to 80 units on each axis scatters the shots.
              far += new Vector2f(Utils.RandomInt(-80, 80), Utils.RandomInt(-80, 80));
              float angle = BoneSpitter.CalculateAngle(spitPos, far);

              Spit(ObjectsToSpit[0], angle, spitPos, far, ObjectsToSpit.Count == 1);
              ObjectsToSpit.RemoveAt(0);

              // The flag clears once the queue is empty, so spit logic does not start again when
              // the animation ends.
              if (ObjectsToSpit.Count == 0) NeedsToSpitOut = false; //For gameplay clarity we dont want goliath spitting out bones and putting zombies up and then suddently start spit logic again when the animation ends
            }
            else
            {
              // When SpitHeadFrame is 2 and nothing is being spat, the animation
              // skips ahead to frame 46.
              if (SpitHeadFrame == 2 && Model.Anim.CurrentFrame < 46 && Model.Anim.CurrentFrame >= 20) Model.Anim.GotoAndPlay(46);
            }

            // A mirrored boss needs the negated angle minus 180. The head turns at most 60 units
            // per second.
            if (ScaleX < 0)
            {
              //this is weird but angle needs to be inverted with 180 added
              Model.Anim.GetNode("head2").Rotation = Utils.RotateTowards(Model.Anim.GetNode("head2").Rotation, -SpitAngle - 180, 60 * dt);
            }
            else
            {
              Model.Anim.GetNode("head2").Rotation = Utils.RotateTowards(Model.Anim.GetNode("head2").Rotation, SpitAngle, 60 * dt);
            }
          }
        }
        else if (Model.CurrentFrame == 1 && Attack && !Attacking)
        {
          Attacking = true;
          PlayedPunchSound = 0;
          Model.SetFrame(2);
        }
      }
    }
  }
}
