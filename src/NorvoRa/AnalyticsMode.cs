/*
 * Analytics modes numbered 0 to 2 in declaration order; Unknown is 0 and so the unset value.
 */
namespace NorvoRa
{
	public enum AnalyticsMode
	{
		Unknown,
		Debug,
		Release
	}
}
