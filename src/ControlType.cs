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
		KeyboardAndMouse,
		XboxOne
	}
}
