/*
 * Service modes numbered 0 to 3 in declaration order; reordering them would renumber them.
 */
namespace MelreDor
{
	public enum ServiceMode
	{
		Unknown,
		Local,
		Debug,
		Release
	}
}
