namespace TALBETRA
{
	public enum ControlType
	{
		/// <summary>
		/// None is 0, so a default-initialised ControlType holds None.
		/// </summary>
		None,
		Keyboard,
		Joypad1,
		Joypad2,
		Joypad3,
		Joypad4,
		Joypad1_Keyboard,
		// The names the options menu's control reset uses: player 1's keyboard-and-mouse set is
		// the keyboard plus first pad one, every other player's is the pad set.
		KeyboardAndMouse = Joypad1_Keyboard,
		XboxOne = Joypad1
	}
}
