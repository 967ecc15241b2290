/*
 * Member selection modes; OptOut is 0 and so the unset value, and OptIn is 1.
 */
namespace Newtonsoft.Json
{
	public enum MemberSerialization
	{
		OptOut = 0,
		OptIn = 1
	}
}
