/*
 * Object creation modes numbered 0 to 2 in declaration order; Auto is 0 and so the unset value.
 */
namespace Newtonsoft.Json
{
	public enum ObjectCreationHandling
	{
		Auto,
		Reuse,
		Replace
	}
}
