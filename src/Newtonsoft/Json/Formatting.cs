/*
 * Output formatting options; None is 0 and so the unset value, and Indented is 1.
 */
namespace Newtonsoft.Json
{
	public enum Formatting
	{
		None,
		Indented
	}
}
