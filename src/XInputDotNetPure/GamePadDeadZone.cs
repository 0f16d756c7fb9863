namespace XInputDotNetPure
{
	/// <summary>
	/// Circular has value 0 and is the default; None is 2.
	/// </summary>
	public enum GamePadDeadZone
	{
		Circular,
		IndependentAxes,
		None
	}
}
