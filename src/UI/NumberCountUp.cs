using SFML.Graphics;
using SFML.System;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    ///<summary>A text ui component that has a cool slow count up function.</summary>
    class NumberCountUp : TextOutlined
    {
        ///<summary>The target number to count up to.</summary>
        public int Number = 0;
        ///<summary>The number currently being displayed.</summary>
        int NumberCurrent = 0;
        ///<summary>The progress of the count, from 0 to 1.</summary>
        float Progress = 0;
        ///<summary>The X offset to apply to this text. Used for X=right-align if this X value is the left-most coord.</summary>
        int XOffset = 0;
        ///<summary>A new text ui component.</summary>
        /// <param name="number">The number to count up to.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="characterSize">The font size to use.</param>
        /// <param name="outline">The thickness of the outline.</param>
        /// <param name="outlineOffset">The offset for the outline.</param>
        public NumberCountUp(int number, Font font, uint characterSize, uint outline = 2, Vector2f outlineOffset = default, int xOffset = 0) : base("0", font, characterSize, outline, outlineOffset)
        {
            Number = number;
            // Starting the current value at 0 makes Update animate whenever the target differs.
            // The count then runs from 0 up to the target.
            NumberCurrent = 0;
            XOffset = xOffset;
            UpdateX();
        }
        private void UpdateX()
        {
            FloatRect bounds = Text.GetLocalBounds();
            // Places the text so its right edge sits at XOffset, keeping the digits right-aligned
            // as the width changes.
            X = XOffset - bounds.Width;
        }
        public void Update(float dt)
        {
            //No need to update if no change or destination has been reached
            if (Number == NumberCurrent) return;

            //Update number
            Progress = Utils.LinearInterpolate(Progress, 1, 3.5f * dt, true, 0.0001f, true);
            NumberCurrent = (int)Utils.CosineInterpolate(0, Number, Progress, true, 1f, true);
            DisplayedString = NumberCurrent.ToString();
            UpdateX();
        }
    }
}
