/*
 * Flags where IgnoreAndPopulate is 3, the union of Ignore 1 and Populate 2; Include 0 sets neither
 * bit.
 */
using System;

namespace Newtonsoft.Json
{
	[Flags]
	public enum DefaultValueHandling
	{
		Include = 0,
		Ignore = 1,
		Populate = 2,
		IgnoreAndPopulate = 3
	}
}
