/*
 * Event handler signature taking the sender and an AddingNewEventArgs instance.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
