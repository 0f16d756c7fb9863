/*
 * Special unlock kinds with explicit values; Count holds the total, 2.
 */
namespace TALBETRA
{
	public enum SpecialUnlocks
	{
		PinkHearts = 0,
		RainbowHearts = 1,
		Count = 2
	}
}
