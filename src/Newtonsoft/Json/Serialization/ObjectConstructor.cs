/*
 * Generic constructor delegate that takes params object arguments and returns an object.
 */
namespace Newtonsoft.Json.Serialization
{
	public delegate object ObjectConstructor<T>(params object[] args);
}
