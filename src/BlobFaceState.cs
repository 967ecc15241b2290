/// <summary>
/// Expression a blob's face is in; None until KitchenMonsterAnimator first sets one.
/// </summary>
public enum BlobFaceState
{
	None,
	Idle,
	Drag,
	Suction,
	Hit,
	Pulling,
	Grabbed,
	Squeezed,
	Spinning,
	Singing
}
