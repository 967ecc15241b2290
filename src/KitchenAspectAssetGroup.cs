/*
 * Registers this component, with its two renderers, on the kitchen room when it starts;
 * Game.Instance.kitchenRoom must exist.
 */
using UnityEngine;

public class KitchenAspectAssetGroup : MonoBehaviour
{
	public Renderer slimeTargetRenderer;

	public Renderer slimeComputeShapeRenderer;

	private void Start()
	{
		Game.Instance.kitchenRoom.aspectAssetGroup = this;
	}
}
