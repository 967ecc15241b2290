/*
 * Video aspect modes start at 1, so Fill is 3 and a zero value matches no member.
 */
namespace MelreDor
{
	public enum VideoAspectMode
	{
		AspectFit = 1,
		AspectFill,
		Fill
	}
}
