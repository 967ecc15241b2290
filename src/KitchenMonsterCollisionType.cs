/// <summary>
/// Collision sound family of a toy. No caller names a value: every toy holds the default, and
/// KitchenAudioHub.GetCollisionCharacteristic falls back to its first entry for any unmatched value.
/// </summary>
public enum KitchenMonsterCollisionType
{
}
