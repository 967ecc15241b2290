/*
 * Options for a schema with no id, numbered 0 to 2; None is 0 and so the unset value.
 */
namespace Newtonsoft.Json.Schema
{
	public enum UndefinedSchemaIdHandling
	{
		None = 0,
		UseTypeName = 1,
		UseAssemblyQualifiedName = 2
	}
}
