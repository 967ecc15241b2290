/*
 * Missing-member handling; Ignore is 0 and so the unset value, and Error is 1.
 */
namespace Newtonsoft.Json
{
	public enum MissingMemberHandling
	{
		Ignore = 0,
		Error = 1
	}
}
