/// <summary>
/// Flask reaction kinds on power-of-two values; FoamTop takes 2 implicitly, keeping the sequence
/// from Fizz 1 to Transform 512.
/// </summary>
public enum LabFlaskParticleReaction
{
	Fizz = 1,
	FoamTop,
	FoamSub = 4,
	PuffSmall = 8,
	PuffBig = 16,
	All = 32,
	SuctionTop = 64,
	SuctionBottom = 128,
	Overfill = 256,
	Transform = 512
}
