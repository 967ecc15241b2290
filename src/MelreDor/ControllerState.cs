/*
 * Controller states numbered in declaration order, from Unknown at 0 to Hidden at 5.
 */
namespace MelreDor
{
	public enum ControllerState
	{
		Unknown,
		Starting,
		Started,
		Visible,
		SansPromoVisible,
		Hidden
	}
}
