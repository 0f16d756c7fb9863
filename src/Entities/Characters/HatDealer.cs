/*
 * Runs a character's open and close animation as a small state machine. Open and Close only record
 * a request in StateNext. Update starts that request once State is 0. AnimationUpdate watches the
 * "body" node and sets State back to 0 when it reaches its last frame going forward or frame 1
 * going in reverse. After opening, the model rests on frame 2; closing takes it back to frame 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Sentry;

using TALBETRA;
using TALBETRA.Display;


namespace TALBETRA.Entities.Characters
{
    class HatDealer : Entity
    {
        /// <summary>
        /// State is 0 when idle, 1 while opening and 2 while closing. StateNext holds the pending
        /// request: 1 to open, 2 to close, 0 for none.
        /// </summary>
        byte State = 0;
        byte StateNext = 0;
        public HatDealer(Game Game) : base(Game, TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "character/hatDealer/hatDealer.xml", true, true), true)
        {
            Model.GotoAndStop(1);
            Model.Anim.GetNode("body").GotoAndStop(1);
        }
        
        public void Open()
        {
            StateNext = 1;
        }
        private void OpenAnim()
        {
            Model.Anim.GetNode("body").PlayInReverse = false;
            Model.Anim.GetNode("body").Looping = false;
            Model.Anim.GetNode("body").GotoAndPlay(1);
            State = 1;
            // StateNext is cleared only if it still asks to open, so a Close made meanwhile stays
            // pending.
            if (StateNext == 1)
                StateNext = 0;
        }
        public void Close()
        {
            StateNext = 2;
        }
        private void CloseAnim()
        {
            if (Model.CurrentFrame != 1)
            {
                // Keeps the Anim frame position across the jump back to model frame 1, so playback
                // goes on one frame later instead of restarting.
                int A1 = Model.Anim.CurrentFrame;
                Model.GotoAndStop(1);
                Model.Anim.GotoAndPlay(1 + A1);
            }
            Model.Anim.GetNode("body").PlayInReverse = true;
            Model.Anim.GetNode("body").Looping = false;
            Model.Anim.GetNode("body").GotoAndPlay(Model.Anim.GetNode("body").TotalFrames );
            State = 2;
            if (StateNext == 2)
                StateNext = 0;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Requests start only while idle. One made during an animation waits until
            // AnimationUpdate sets State to 0.
            if(State == 0)
            {
                if (StateNext == 0)
                    return;
                else if (StateNext == 1)
                    OpenAnim();
                else if(StateNext == 2)
                    CloseAnim();
            }
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);
            if(State == 2)
            {
                if (Model.Anim.GetNode("body").CurrentFrame == 1)
                {
                    Model.Anim.GetNode("body").PlayInReverse = false;
                    Model.Anim.GetNode("body").Stop();
                    Model.Anim.Play();
                    State = 0;
                }
            }
            else
            {
                // This branch runs for both State 0 and State 1.
                if(Model.Anim.GetNode("body").CurrentFrame == Model.Anim.GetNode("body").TotalFrames)
                {
                    int A1 = Model.Anim.CurrentFrame;
                    // Frame events are turned off during the jump. Anim then moves on one frame,
                    // wrapping to 1 when A1 is its last frame.
                    Model.AdvFrameEventsEnabled = false;
                    Model.GotoAndStop(2);
                    Model.Anim.GotoAndPlay(A1 + 1 > Model.Anim.TotalFrames ? 1 : A1 + 1);
                    Model.Anim.GetNode("body").GotoAndPlay(Model.Anim.CurrentFrame);
                    Model.AdvFrameEventsEnabled = true;
                    State = 0;
                }
            }
        }
    }
}
