/*
 * Service status in declaration order: Unknown 0, Loading 1, Complete 2, Error 3.
 */
namespace MelreDor
{
	public enum ServiceState
	{
		Unknown,
		Loading,
		Complete,
		Error
	}
}
