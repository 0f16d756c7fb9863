namespace XInputDotNetPure
{
	/// <summary>
	/// Zero-based player slots, from One at 0 to Four at 3.
	/// </summary>
	public enum PlayerIndex
	{
		One,
		Two,
		Three,
		Four
	}
}
