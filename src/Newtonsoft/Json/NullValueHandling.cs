/*
 * Null value handling; Include is 0 and so the unset value, and Ignore is 1.
 */
namespace Newtonsoft.Json
{
	public enum NullValueHandling
	{
		Include = 0,
		Ignore = 1
	}
}
