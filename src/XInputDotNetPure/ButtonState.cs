namespace XInputDotNetPure
{
	/// <summary>
	/// Pressed has value 0, so a default ButtonState reads as Pressed.
	/// </summary>
	public enum ButtonState
	{
		Pressed,
		Released
	}
}
