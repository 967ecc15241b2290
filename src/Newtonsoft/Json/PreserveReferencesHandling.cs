/*
 * Reference flags where All is 3, the union of Objects 1 and Arrays 2; None 0 sets neither bit.
 */
using System;

namespace Newtonsoft.Json
{
	[Flags]
	public enum PreserveReferencesHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		All = 3
	}
}
