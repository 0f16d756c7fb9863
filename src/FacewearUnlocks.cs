/*
 * Facewear unlock kinds, numbered from 0 in declaration order. Count equals the number of kinds
 * before it, here 31, so new kinds belong above it.
 */
namespace TALBETRA
{
	public enum FacewearUnlocks
	{
		AviatorGoggles,
		DarkAviatorGoggles,
		MetalMask,
		BloodyMetalMask,
		SteampunkGoggles,
		DarkSteampunkGoggles,
		BanditMask,
		CustomBanditMask,
		Monocle,
		Spectacles,
		PlagueDoctorMask,
		GasMask,
		BlackGasMask,
		Blindfold,
		CrusherMask,
		DarkCrusherMask,
		Cigar,
		PumpkinHead,
		WitchNose,
		Hood,
		KnightHelmet,
		DarkKnightHelmet,
		SamuraiFaceMask,
		Sunglasses,
		LeatherMask,
		BlackLeatherMask,
		OrangeGoggles,
		RedGoggles,
		WerewolfMask,
		SpitterMask,
		SnowmanHead,
		Count
	}
}
