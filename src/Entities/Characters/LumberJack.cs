using System;
using System.Collections.Generic;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Network;
using TALBETRA.UI;
using SFML.Graphics;
using SFML.System;
using Lidgren.Network;

namespace TALBETRA.Entities.Characters
{
    /// <summary>
	/// A character controlled by the AI
	/// </summary>
	class LumberJack : Character
    {
        //-------------------------------------
        // SpeechBox
        //-------------------------------------

        /// <summary>
        /// The SpeechBox displayed when rescued
        /// </summary>
        private SpeechBox RescueSpeechBox;

        //-------------------------------------
        // Values
        //-------------------------------------

        /// <summary>
        /// The lumberjack's head frame
        /// </summary>
		private int HeadFrame = 2;
        /// <summary>
        /// Is the fisherman already dead when the lumberjack first spawns?
        /// </summary>
        private bool FishermanAlreadyDead = false;
        /// <summary>
        /// Is the lumberjack rescued?
        /// </summary>
        public bool Rescued = false;

        //-------------------------------------
        // Constructors
        //-------------------------------------

        /// <summary>
        /// Create a new AI controlled character instance
        /// </summary>
        /// <param name="Game">Game class</param>
        public LumberJack(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("character/lumberJack/lumberJack.xml"))
        {
            //Specify the spawn type
            SpawnType = ObjectSpawnType.Character_NPC_LumberJack;

            //Set the current animation frames
            Model.GotoAndStop(1);
            // The head is a separate node and is reset to HeadFrame after every animation update,
            // so changing HeadFrame is what switches the face.
            Model.Anim.GetNode("head").GotoAndStop(HeadFrame);
            Model.Anim.GetNode("fire1").SetColor(new Color(255, 255, 255, 200));
            Model.Anim.GetNode("fire2").SetColor(new Color(255, 255, 255, 160));

            //Solid?
            Game.Level.AddConvexShape(new int[] {
                566, 544,
                648, 544,
                648, 560,
                566, 560
            });

            //Check if the fisherman is already dead

            if (Game.Players.Count == 0 || Game.Players[0] == null)
                FishermanAlreadyDead = Game.Player.Progress.KilledFisherman; //No connected players yet, assume the local player is using this game instance
            else
                FishermanAlreadyDead = Game.Players[0].Progress.KilledFisherman;

            //Values
            SpeedMax = 300;
            // Acceleration and friction are equal, so he speeds up and slows down at the same
            // rate, reaching the 300 top speed in a fifth of a second.
            Acc = 1500;
            Friction = 1500;
        }

        //-------------------------------------
        // Cleanup
        //-------------------------------------

        public override void OnRemoved()
        {
            base.OnRemoved();

            if (RescueSpeechBox != null)
            {
                // Unhooking first means a box closing after removal cannot call back into a
                // removed character and start the walk away AI.
                RescueSpeechBox.Closed -= OnRescueSpeechEnd;

                if (RescueSpeechBox.Parent != null)
                    RescueSpeechBox.Parent.RemoveChild(RescueSpeechBox);

                RescueSpeechBox = null;
            }
        }

        //-------------------------------------
        // Update
        //-------------------------------------
        public override void Update(float dt)
        {
            base.Update(dt);

            //Standing
            if (Model.CurrentFrame == 1)
            {
                //Check for attacks
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // A player only triggers the rescue while the model is still on frame 1,
                    // within 80 units vertically and 150 horizontally, alive and attacking; once
                    // Release moves the model off frame 1 the loop is never entered again.
                    if (Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Attacking && Math.Abs(Game.Players[i].Character.Y - Y) <= 80 && Math.Abs(Game.Players[i].Character.X - X) <= 150)
                    {
                        Release();

                        // In local multiplayer the box is tied to the index of the player who
                        // struck; otherwise it always goes to index 0. The first line depends on
                        // whether the fisherman was already dead at spawn.
                        RescueSpeechBox = new SpeechBox(Game, (Game.LocalMultiplayer) ? i : 0, 3, new List<string>()
                        {
                            (FishermanAlreadyDead) ? Language.DIALOG_LUMBERJACK_SAVE2 : Language.DIALOG_LUMBERJACK_SAVE1,
                            Language.DIALOG_LUMBERJACK_SAVE3
                        }, new List<int>() { 3, 2 });
                        RescueSpeechBox.Closed += OnRescueSpeechEnd;
                        Game.Layer_GUI.AddChild(RescueSpeechBox, true);
                    }
                }
            }
            //Moving
            else if (Model.CurrentFrame != 2 && IsMoving())
            {
                //Start walking
                Model.SetFrame(4);
            }
        }

        //-------------------------------------
        // Model Animation
        //-------------------------------------

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            //Check if release animation is finished
            if (Model.CurrentFrame == 2 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
            {
                //Add fire particle
                AnimatedSprite Fire = Graphics.GetAnimatedSprite(Game, "character/lumberJack/firePlace.xml", true, true);
                // The offset places the campfire relative to the character's position; together
                // with the 96 unit shift below it keeps the fire where the release animation left
                // it.
                Fire.Position = Position + new Vector2f(6.6f, 6.36f);
                Game.Layer_Objects.AddChild(Fire, true);
                // Moving to frame 3 means this block runs only once, since it requires frame 2.
                Model.SetFrame(3);

                //Adjust X
                X += 96;
            }

            //Update head
            Model.Anim.GetNode("head").GotoAndStop(HeadFrame);
        }

        //-------------------------------------
        // Release
        //-------------------------------------

        public void Release(bool syncOverNetwork = true)
        {
            // The Rescued flag makes repeat calls harmless, whether they come from local attacks
            // or from a network event arriving after a local rescue.
            if (!Rescued)
            {
                Model.SetFrame(2);
                Model.Anim.GetNode("fire1").SetColor(new Color(255, 255, 255, 200));
                Model.Anim.GetNode("fire2").SetColor(new Color(255, 255, 255, 160));
                HeadFrame = 1;

                Rescued = true;

                //Local story progress
                if (Game.Player.Progress.KilledFisherman)
                {
                    //Set the story progress (since the lumberjack wakes up after the fisherman has been killed, all players will have progressed)
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        // Players slots may be empty or lack progress, so those are skipped.
                        if (Game.Players[i]?.Progress != null)
                            Game.Players[i].Progress.WoodWorkerLocation = 1;
                    }

                    //Add the lumberjack
                    (Game.OverworldLevel as Levels.OverMap).AddLumberJack();
                }

                // Only the side where the rescue started sends the event.
                if (syncOverNetwork)
                    NetworkObjectEvent((int)MsgTypeObject.LumberJackRescued);
            }
        }

        //-------------------------------------
        // UI Events
        //-------------------------------------

        /// <summary>
        /// Speech box closed event
        /// </summary>
        public void OnRescueSpeechEnd(object sender, EventArgs e)
        {
            //Remove the event handler
            if (RescueSpeechBox != null)
                RescueSpeechBox.Closed -= OnRescueSpeechEnd;

            // Cleared so OnRemoved does not try to detach a box that has already closed.
            RescueSpeechBox = null;

            //Walk away
            if (Game.IsServer)
            {
                // Only the server drives the walk away; clients are expected to follow his
                // movement through network sync rather than running their own AI.
                SetDefaultAI();
                AI.SearchForTarget = false;
                // Both waypoints sit at the vertical middle of the level bounds, the second at X
                // -300, which is left of the map's left edge, so he walks off screen.
                AI.AddWaypointsToPath(new Vector2f(100, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height / 2),
                    new Vector2f(-300, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height / 2));
                // Frame 4 is the walking state that Update also switches to while moving.
                Model.SetFrame(4);
            }
        }

        //-------------------------------------
        // Network Events
        //-------------------------------------

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case (int)MsgTypeObject.LumberJackRescued:
                    // Passing false stops the receiving side from sending the event back out,
                    // which would otherwise echo between peers.
                    Release(false);
                    break;
            }
        }
    }
}
