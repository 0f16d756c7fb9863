
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// Shows the maggot frame on the body and one maggot animation per maggot carried. When
        /// MaggotCount is zero or below, a body on the maggot frame returns to its plain frame and
        /// its maggot nodes are hidden.
        /// </summary>
        private void UpdateMaggots()
        {
            if (MaggotCount > 0)
            {
                // The switch happens only while the body frame is below 41, so a
                // body already on a later frame is not moved back.
                if (Model.Anim.GetNode("body").CurrentFrame < 41)
                {
                    Model.Anim.GetNode("body").GotoAndStop(MaggotCount > 0 ? (CurrentBody + 40) : CurrentBody);
                }
                for (int i = 1; i <= 10; ++i)
                {
                    if (i <= MaggotCount)
                    {
                        // Only a hidden maggot gets a new random start frame, so visible ones keep
                        // playing without restarting on each update.
                        if (!Model.Anim.GetNode("body").GetNode($"maggot{i}").Visible)
                        {
                            Model.Anim.GetNode("body").GetNode($"maggot{i}").GotoAndPlay(Utils.RandomInt(0, 48));
                            Model.Anim.GetNode("body").GetNode($"maggot{i}").Show();
                        }
                    }
                    else
                    {
                        // Slots above MaggotCount, up to 10, are hidden.
                        Model.Anim.GetNode("body").GetNode($"maggot{i}").Hide();
                    }
                }
            }
            else
            {
                // Only a body on a maggot frame is moved back; an animation without a body, or a
                // plain frame without maggot nodes, is left alone.
                TALBETRA.Display.AnimatedSprite body = Model.Anim.GetNode("body");
                if (body != null && body.CurrentFrame >= 41)
                {
                    body.GotoAndStop(CurrentBody);
                    for (int i = 1; i <= 10; ++i)
                    {
                        body.GetNode($"maggot{i}")?.Hide();
                    }
                }
            }
        }
    }
}
