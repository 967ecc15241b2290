/*
 * Event handler signature taking the sender and a PropertyChangingEventArgs instance.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
