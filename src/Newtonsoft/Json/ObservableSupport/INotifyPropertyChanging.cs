/*
 * Contract exposing a single PropertyChanging event typed as PropertyChangingEventHandler.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public interface INotifyPropertyChanging
	{
		event PropertyChangingEventHandler PropertyChanging;
	}
}
