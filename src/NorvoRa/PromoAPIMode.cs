/*
 * Promo API modes numbered 0 to 3 in declaration order; Unknown is 0 and so the unset value.
 */
namespace NorvoRa
{
	public enum PromoAPIMode
	{
		Unknown,
		Local,
		Debug,
		Release
	}
}
