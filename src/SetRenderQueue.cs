using UnityEngine;

public class SetRenderQueue : MonoBehaviour {

	public int renderQueue;

	// Use this for initialization
	void Start () {
		// Reading material makes a per-renderer copy, so only this object's draw order changes.
		GetComponent<Renderer>().material.renderQueue = renderQueue;
	}

}
