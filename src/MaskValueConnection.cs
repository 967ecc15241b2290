/*
 * Each Tick copies the linked control's open amount, scaled by openAmountMultiplier, into a float
 * property on this renderer's material. Init caches the material and the property ID, and only in
 * play mode.
 */
using UnityEngine;

public class MaskValueConnection : MasterBehaviour {
	
	public OpenCloseInteractible openCloseInteractible;
	public float openAmountMultiplier = 1f;
	public string maskName = "_mask";
	
	private Material _mat;
	private int _maskID;

	public override void Init() {
		if(!Application.isPlaying) {
			return;
		}
		
		_mat = GetComponent<Renderer>().material;
		_maskID = Shader.PropertyToID(maskName);
	}
	
	public override void Tick() {
		_mat.SetFloat(_maskID, openCloseInteractible.GetOpenAmount() * openAmountMultiplier);
	}
}
