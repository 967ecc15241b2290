/*
 * Three button enable states; AlwaysEnabled is 0, so an unset field means always enabled.
 */
namespace EasyButtons
{
	public enum ButtonMode
	{
		AlwaysEnabled = 0,
		EnabledInPlayMode = 1,
		DisabledInPlayMode = 2
	}
}
