/*
 * Hat unlock kinds, numbered from 0 in declaration order. Count equals the number of kinds before
 * it, here 36, so new kinds belong above it.
 */
namespace TALBETRA
{
	public enum HatUnlocks
	{
		Fedora,
		GangsterHat,
		LuckyBowlHat,
		RedCap,
		CustomCap,
		TopHat,
		TallTopHat,
		TallerTopHat,
		CowboyHat,
		BlackCowboyHat,
		PuffyBaseballCap,
		BlackPuffyBaseballCap,
		PithHelmet,
		ConstableHelmet,
		GauchoHat,
		ArmyHat,
		MiningHelmet,
		Headband,
		Bow,
		Bonnet,
		LargeBrimHat,
		Morion,
		RupertsHat,
		WitchHat,
		Antlers,
		FestiveHat,
		HornedHelmet,
		RomanHelmet,
		SamuraiHelmet,
		BunnyEars,
		OrangeGogglesHead,
		RedGogglesHead,
		ConicalHat,
		BlackConicalHat,
		Halo,
		CombatHelmet,
		Count
	}
}
