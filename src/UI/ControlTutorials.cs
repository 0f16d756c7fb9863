/*
 * Keeps two lists of on-screen ControlTutorial widgets: Prompts, made by AddPrompt, and Tutorials,
 * made or registered by AddTutorial. Update drives one shared Alpha for Tutorials: it fades back
 * toward 255, and after RemoveTutorialMessagesIn it fades them out over the last unit of the
 * countdown and then clears them. When TouchedJoystickLastChange reports a different device, the
 * next Update re-runs Setup on every widget in both lists. By default the Clear methods keep
 * widgets whose RemoveOnLevelChange is false.
 */
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    internal class ControlTutorials : UserInterface
    {
        List<ControlTutorial> Prompts = new List<ControlTutorial>();
        List<ControlTutorial> Tutorials = new List<ControlTutorial>();

        /// <summary>
        /// Countdown in dt units until tutorials are cleared, or -1 when no removal is pending.
        /// </summary>
        float RemoveTutorialsTime = -1;

        bool UpdateGraphics = false;
        bool UpdateGraphicsJoystick = false;

        /// <summary>
        /// Alpha shared by every tutorial; it is below 255 while a fade is in progress.
        /// </summary>
        byte Alpha = 255;

        public ControlTutorials(Game Game) : base(Game) { }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Fades in toward 255 at rate 4 * dt, paused during the final unit of a pending
            // removal, when the fade-out below sets Alpha instead.
            if(Alpha != 255 && (RemoveTutorialsTime == -1 || RemoveTutorialsTime >= 1))
            {
                Alpha = (byte)Utils.LinearInterpolate(Alpha, 255, 4 * dt, true, 1, false);
                for (int i = 0; i < Tutorials.Count; i++)
                    Tutorials[i].SetAlpha(Alpha, true);
            }

            if (RemoveTutorialsTime != -1)
            {
                RemoveTutorialsTime -= dt;
                if(RemoveTutorialsTime < 1)
                {
                    // E.g. 0.5 left gives Alpha 127, which falls to 0 as the countdown ends.
                    Alpha = (byte)(255 * RemoveTutorialsTime);
                    for (int i = 0; i < Tutorials.Count; i++)
                        Tutorials[i].SetAlpha(Alpha, true);
                }
                    
                if(RemoveTutorialsTime <= 0)
                {
                    RemoveTutorialsTime = -1;
                    ClearTutorialMessages();
                }
            }

            if (UpdateGraphics)
            {
                if(Tutorials != null)
                    for(int i = 0; i < Tutorials.Count; i++)
                        Tutorials[i].Setup(UpdateGraphicsJoystick, false);
                if (Prompts != null)
                    for (int i = 0; i < Prompts.Count; i++)
                        Prompts[i].Setup(UpdateGraphicsJoystick, false);
                UpdateGraphics = false;
            }
        }

        public void TouchedJoystickLastChange(bool value)
        {
            // Only a change of device sets the flag, so repeated calls with the same value cause
            // no re-setup.
            if (UpdateGraphicsJoystick == value)
                return;
            UpdateGraphics = true;
            UpdateGraphicsJoystick = value;
        }

        public ControlTutorial AddPrompt(List<int> controls, SFML.System.Vector2f pos = new SFML.System.Vector2f(), DisplayObject layer = null, bool limitToOne = false, bool shadows = true, bool controllerOnly = false, int playerNoOnly = -1, bool removeReturnControl = true, string instruction = "", string instructionLeft = "")
        {
            // Copies the list so the caller's list is not altered. Return is removed only when
            // there is more than one entry, so a prompt made of Return alone keeps it.
            controls = new List<int>(controls);
            if (removeReturnControl && controls.Count > 1)
                controls.Remove((int)SFML.Window.Keyboard.Key.Return);
            ControlTutorial p = new ControlTutorial(this.Game, controls, instruction, limitToOne, shadows, controllerOnly, playerNoOnly, true, instructionLeft);
            p.Position = pos;
            p.Setup(Game.TouchedJoystickLast);

            if (layer != null)
                layer.AddChild(p, true, true);
            else
                AddChild(p, true, true);

            Prompts.Add(p);
            // Unlinks the prompt from Prompts when it is removed elsewhere.
            p.Removed += OnPromptRemoved;

            return p;
        }

        public void RemovePrompt(ControlTutorial prompt)
        {
            if(prompt.Parent != null)
                prompt.Parent.RemoveChild(prompt);
            Prompts.Remove(prompt);
        }

        private void OnPromptRemoved(object sender, EventArgs e)
        {
            if (sender is ControlTutorial)
                Prompts.Remove(sender as ControlTutorial);
        }

        public ControlTutorial AddTutorial(List<int> controls, string instruction = "", SFML.System.Vector2f pos = new SFML.System.Vector2f(), DisplayObject layer = null, bool limitToOne = false, bool shadows = true, byte startAlpha = 255)
        {
            ControlTutorial p = new ControlTutorial(this.Game, controls, instruction, limitToOne, shadows, false, -1, false, "", startAlpha != 255);
            p.Position = pos;
            // A new tutorial adopts the shared Alpha, and startAlpha takes effect only when no
            // fade is running; e.g. with Alpha at 100, a startAlpha of 0 leaves 100.
            if (Alpha == 255)
                Alpha = startAlpha;
            if(Alpha != 255)
            p.SetAlpha(Alpha, true);

            if (layer != null)
                layer.AddChild(p, true, true);
            else
                AddChild(p, true, true);

            Tutorials.Add(p);
            return p;
        }

        public void RemoveTutorialMessagesIn(int time)
        {
            RemoveTutorialsTime = time;
        }

        /// <summary>
        /// Registers an existing tutorial at most once and unlinks it when Removed fires.
        /// </summary>
        public void AddTutorial(ControlTutorial tutorial)
        {
            if (Tutorials.Contains(tutorial))
                return;
            Tutorials.Add(tutorial);
            tutorial.Removed += OnTutorialRemoved;
        }

        public void OnTutorialRemoved(object sender, EventArgs e)
        {
            Tutorials.Remove((sender as ControlTutorial));
        }

        public void ClearTutorialMessages(bool levelChange = true)
        {
            RemoveTutorialsTime = -1;
            if (Tutorials != null)
                for (int i = 0; i < Tutorials.Count; i++)
                {
                    // With levelChange true, tutorials whose RemoveOnLevelChange is false are
                    // kept. Removal is in place: Tutorials[i--] steps i back, so the loop's i++
                    // revisits the same index, which then holds the next tutorial.
                    if (levelChange && !Tutorials[i].RemoveOnLevelChange)
                        continue;

                    // OnTutorialRemoved may already have taken it out of the list.
                    ControlTutorial tutorial = Tutorials[i--];
                    if (tutorial.Parent != null)
                        tutorial.Parent.RemoveChild(tutorial);
                    Tutorials.Remove(tutorial);
                }
        }

        public void ClearPrompts(bool levelChange = true)
        {
            if (Prompts != null)
                for (int i = 0; i < Prompts.Count; i++)
                {
                    // Uses the same in-place removal as ClearTutorialMessages; the Count check
                    // keeps RemoveAt in range, and an exception while handling one prompt is
                    // caught so the loop moves on.
                    try
                    {
                        if (levelChange && !Prompts[i].RemoveOnLevelChange)
                            continue;

                        if (Prompts[i].Parent != null)
                            Prompts[i].Parent.RemoveChild(Prompts[i]);
                        if (Prompts.Count > i)
                            Prompts.RemoveAt(i);
                        i--;
                    }
                    catch(Exception) { }
                }
        }

        public void ClearAll(bool levelChange = true)
        {
            ClearTutorialMessages(levelChange);
            ClearPrompts(levelChange);
        }
    }
}
