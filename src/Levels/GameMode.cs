using System.Runtime.CompilerServices;
using Steamworks;

namespace TALBETRA.Levels
{
	public enum GameMode
	{
		/// <summary>
		/// None is 0, so an unset GameMode holds None.
		/// </summary>
		None,
		Surfing,
		GatlingDefence,
		Treasure,
		Mayhem,
		BaseDefence,
		/// <summary>
		/// The ordinary levels' mode, which is left unset (None).
		/// </summary>
		Normal = None,
		DeathMatch = None
	}
}
