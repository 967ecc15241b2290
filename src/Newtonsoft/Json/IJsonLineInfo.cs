/*
 * Position contract exposing LineNumber and LinePosition, plus HasLineInfo to check whether they
 * are available.
 */
namespace Newtonsoft.Json
{
	public interface IJsonLineInfo
	{
		int LineNumber { get; }

		int LinePosition { get; }

		bool HasLineInfo();
	}
}
