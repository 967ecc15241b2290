/*
 * Platform values numbered implicitly in declaration order from Unknown at 0, so inserting a
 * member shifts every later value.
 */
namespace NorvoRa
{
	public enum Platform
	{
		Unknown,
		iOS,
		GooglePlay,
		Kindle,
		KindleFreeTime,
		AmazonTeal,
		SmartEducation,
		Leapfrog,
		Putao,
		Thales,
		WindowsStore,
		WindowsPhone,
		Bemobi,
		Fingerprint,
		Ziosk,
		Panasonic,
		SamsungStore,
		Vanilla,
		Timwe,
		Appland,
		Renxo,
		Hatch,
		Nextbook
	}
}
