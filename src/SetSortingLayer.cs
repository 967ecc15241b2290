/*
 * Init applies the configured sorting layer name and order to rendererRef, falling back to this
 * object's Renderer, and does nothing if neither exists.
 */
using UnityEngine;

public class SetSortingLayer : MasterBehaviour {

	public Renderer rendererRef;
	public string sortingLayerName;
	public int sortingOrder;
	
	public override void Init() {
		if(rendererRef == null) {
			rendererRef = GetComponent<Renderer>();
		}
		
		if(rendererRef != null) {
			rendererRef.sortingLayerName = sortingLayerName;
			rendererRef.sortingOrder = sortingOrder;
		}
	}
}
