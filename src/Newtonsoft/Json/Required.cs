/*
 * Requirement levels numbered 0 to 2; Default is 0 and so the unset value.
 */
namespace Newtonsoft.Json
{
	public enum Required
	{
		Default = 0,
		AllowNull = 1,
		Always = 2
	}
}
