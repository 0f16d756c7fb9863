/*
 * A Trigger that shows an on-screen prompt with the use controls while eligible local characters
 * stand in it. UpdateControlPrompt gathers the accept/use controls of every entity in Entities
 * that belongs to a local player and can interact with this trigger. It creates a ControlTutorial
 * through Game.ControlTutorials on first need, reuses it afterwards, and hides it when nobody
 * qualifies.
 */
using System.Collections.Generic;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities;
using TALBETRA.UI.Components;

namespace TALBETRA.Levels
{
    class InteractableTrigger : Trigger
    {
        private ControlTutorial ControlPrompt;
        /// <summary>
        /// Where the interaction hint should appear near.
        /// </summary>
        public Vector2f PromptPos;
        private Game Game;
        /// <summary>
        /// Set only for convex shapes; otherwise it keeps its default zero vector.
        /// </summary>
        public Vector2f Center;

        public InteractableTrigger(int actionID, Shape shape, Game game, Vector2f promptPos = new Vector2f()) : base(actionID, shape)
        {
            this.PromptPos = promptPos;
            this.Game = game;

            if (Shape is ConvexShape)
                Center = Collision.CalculateConvexShapeCenter(Shape as ConvexShape);
        }

        /// <summary>
        /// Casts every entity to Character and Rupert, so it assumes Entities holds only Ruperts.
        /// </summary>
        public void UpdateControlPrompt()
        {
            if (Entities.Count == 0)
            {
                if (ControlPrompt != null)
                    ControlPrompt.ToggleShow(false, false);
            }
            else
            {
                List<int> useControls = new List<int>();
                for (int i = 0; i < Entities.Count; i++)
                {
                    // Only show prompt for local player
                    int pno = (Entities[i] as Character).PlayerNo;
                    // In local multiplayer every player qualifies; otherwise only this client's
                    // player does.
                    if (!(Game.LocalMultiplayer || pno == Game.ClientNo) || !(Entities[i] as Rupert).CanInteracteWithTrigger(this))
                        continue;

                    // Copies the list so removals do not alter the config. Outside local
                    // multiplayer, config slot 0 is used.
                    List<int> newUseControls = new List<int>(Game.Config.PlayerControls[Game.LocalMultiplayer ? pno : 0].Control_AcceptUse);
                    newUseControls.Remove(58); // hackjob special case

                    // Ignore not assignable controls to keyboard
                    if (Game.Players[pno].ControlType == ControlType.Keyboard)
                    {
                        // Codes of 200 and above are dropped for keyboard players; j-- re-checks
                        // the element that shifts into the removed slot.
                        for (int j = 0; j < newUseControls.Count; j++)
                        {
                            if (newUseControls[j] < 200)
                                continue;

                            newUseControls.RemoveAt(j);
                            j--;
                        }
                    }

                    // Players sharing a control can add it more than once.
                    useControls.AddRange(newUseControls);
                }

                if (useControls.Count == 0)
                {
                    if (ControlPrompt != null)
                        ControlPrompt.ToggleShow(false, false);
                }
                else
                {
                    if (ControlPrompt == null)
                    {
                        // Created hidden, then positioned and shown below.
                        ControlPrompt = Game.ControlTutorials.AddPrompt(useControls, new Vector2f(), Game.Layer_OtherAbove, false, true, false);
                        ControlPrompt.ToggleShow(false, true);
                    }
                    else
                    {
                        ControlPrompt.Controls = useControls;
                        // Rebuilds the existing prompt for the input device touched last.
                        ControlPrompt.Setup(Game.TouchedJoystickLast, true);
                    }

                    ControlPrompt.Position = PromptPos;
                    ControlPrompt.ToggleShow(true, false);
                }
            }
        }
    }
}
