/*
 * An overworld map character that, on the server, starts an encounter when the watched character
 * comes within TriggerDistance of it. The watched character is the local player's map character,
 * or the party leader in local multiplayer. It fires once per approach and re-arms only after that
 * character moves back out. While the model shows frame 1, some animation frame ranges stop its
 * movement. Kill and Revive switch between frame 1 and frame 2, remove or restore the AI, and
 * change the trigger radius.
 */
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{ 
    class MapGoliath : Character
    {
        /// <summary>
        /// Latch that keeps Encounter from firing every update while the target stays in range.
        /// </summary>
        bool PlayerInTrigger = false;
        /// <summary>
        /// Trigger radius is 85 while alive and 45 after Kill.
        /// </summary>
        int TriggerDistance = 85;
        public MapGoliath(Game game) : base(game, Graphics.GetAnimatedSprite(game, "character/map/goliath/goliath.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_Map_Goliath;

            Model.GotoAndStop(1);

            SpeedMax = 150;
            Acc = 8000f;
            Friction = 2000f;

            RemotePositionSnapDist = 100;
        }

        public override void SetDefaultAI()
        {
            SetAI(new MapGoliathAI(Game));
        }

        public override void Init()
        {
            base.Init();
            // OnAdded moves it back to this point if X is below 2000 or Y is below 1000.
            SetPosition(2795, 1520);
            SyncOverNetwork();
            if(Game.OverworldLevel != null && (Game.OverworldLevel as OverMap).Goliath == null)
                (Game.OverworldLevel as OverMap).Goliath = this;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            //Veryify that we arent in the desert MAC map in case we respawned there.
            if(X < 2000 || Y < 1000)
                SetPosition(2795, 1520);
        }


        public override void Update(float dt)
        {
            //Update Position + Network
            base.Update(dt);

            //Check trigger distance
            if(Game.IsServer && Game.Player != null && Game.Player.OverMapCharacter != null && !(Game.OverworldLevel as OverMap).EnteringEncounter)
            {
                Character target = Game.Player.OverMapCharacter;
                if (Game.LocalMultiplayer && (Game.OverworldLevel as OverMap).PartyLeader != null)
                    target = (Game.OverworldLevel as OverMap).PartyLeader;

                if(!PlayerInTrigger)
                {
                    if (Utils.Distance(Position, target.Position) <= TriggerDistance)
                    {
                        (Game.OverworldLevel as OverMap).Encounter(9, 1, Position);
                        PlayerInTrigger = true;
                    }
                }
                else
                {
                    if(Utils.Distance(Position, target.Position) > TriggerDistance)
                    {
                        PlayerInTrigger = false;
                    }
                }
            }

            //Verify that he is not hitting the Map Spice animation
            if (Model.CurrentFrame == 1)
            {
                // Animation frames 10–29 and 50–69 freeze it; other frames let it move again. In
                // frame 2 this check is skipped, so CanMove keeps its last value.
                if (Model.Anim.CurrentFrame >= 10 && Model.Anim.CurrentFrame < 30 ||
                    Model.Anim.CurrentFrame >= 50 && Model.Anim.CurrentFrame < 70)
                {
                    //dont move if so
                    CanMove = false;
                    Velocity = new Vector2f(0, 0);
                }
                else
                    CanMove = true;
            }
        }

        public void Kill()
        {
            Model.GotoAndStop(2);
            //Deactivate the AI
            if (AI != null)
                AI.Deinit();
            AI = null;
            StopMoving();

            // The smaller radius means the target must come closer before the encounter starts.
            TriggerDistance = 45;
        }

        public void Revive()
        {
            Model.GotoAndStop(1);
            //Assign server AI
            if (Game.IsServer)
                SetDefaultAI();


            TriggerDistance = 85;
        }
    }
}
