/*
 * Constructor handling options for the serializer; Default is 0 and so the unset value.
 */
namespace Newtonsoft.Json
{
	public enum ConstructorHandling
	{
		Default = 0,
		AllowNonPublicDefaultConstructor = 1
	}
}
