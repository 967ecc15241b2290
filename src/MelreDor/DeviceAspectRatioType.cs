/*
 * Device aspect categories; Normal is 0 and so the value of any unset field.
 */
namespace MelreDor
{
	public enum DeviceAspectRatioType
	{
		Normal,
		ExtraTall,
		ExtraWide
	}
}
