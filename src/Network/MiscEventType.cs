/*
 * Miscellaneous event kinds, numbered implicitly from None at 0 to Achievement at 12.
 */
namespace TALBETRA.Network
{
	public enum MiscEventType
	{
		None,
		MiniGameClearedMayhem,
		MiniGameClearedSurfing,
		OverMap_CutVines,
		OverMap_RepairedBridge,
		Boss_Revived,
		Fade_Out_In,
		DefenceWaveBar_Update,
		DefenceWaveBreak,
		PlayMusic,
		OverMap_TowerBridge_Teleport,
		Leaderboard_WizardTime,
		Achievement
	}
}
