// Stand-in for the Newtonsoft.Json types that the fragments in src/Newtonsoft name: empty, nothing in the game uses them.
using System;

namespace Newtonsoft.Json.Converters
{
	public interface IXmlNode
	{
	}
}

namespace Newtonsoft.Json.ObservableSupport
{
	public class AddingNewEventArgs : EventArgs
	{
	}

	public class NotifyCollectionChangedEventArgs : EventArgs
	{
	}

	public class PropertyChangingEventArgs : EventArgs
	{
	}
}

namespace Newtonsoft.Json.Schema
{
	public class ValidationEventArgs : EventArgs
	{
	}
}

namespace Newtonsoft.Json.Serialization
{
	public class JsonContract
	{
	}
}
