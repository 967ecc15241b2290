/*
 * Event handler signature taking the sender and a NotifyCollectionChangedEventArgs instance.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
