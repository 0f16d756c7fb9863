/*
 * UI actions numbered from Delete at 1, so a zero FuncEvent matches no member.
 */
namespace TALBETRA.UI
{
	public enum FuncEvent
	{
		Delete = 1,
		Accept,
		ChangeHeadLeft,
		ChangeHeadRight,
		ChangeBodyLeft,
		ChangeBodyRight,
		SetMale,
		SetFemale,
		ToggleColourSetter,
		ToggleHairColourSetter,
		ColourSetter,
		HairColourSetter,
		SurvivorEquipEditor,
		SurvivorPerkEditor,
		Randomise
	}
}
