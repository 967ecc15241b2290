/*
 * Reference loop options numbered 0 to 2; Error is 0 and so the unset value.
 */
namespace Newtonsoft.Json
{
	public enum ReferenceLoopHandling
	{
		Error = 0,
		Ignore = 1,
		Serialize = 2
	}
}
