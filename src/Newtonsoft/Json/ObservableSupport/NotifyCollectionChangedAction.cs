/*
 * Collection change kinds numbered 0 to 4 in declaration order, from Add to Reset.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public enum NotifyCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Move,
		Reset
	}
}
