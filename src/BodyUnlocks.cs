/*
 * Body unlock kinds; Count equals the number of kinds above it, here 2.
 */
namespace TALBETRA
{
	public enum BodyUnlocks
	{
		Dodger,
		Bunny,
		Count
	}
}
