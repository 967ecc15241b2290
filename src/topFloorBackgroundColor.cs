/*
 * Each frame, samples the selected color set's gradients at timeOfTheDay and pushes the colors
 * into the sky, nebula, star and window materials. Update relies on the shader property IDs that
 * Start caches, and currentColorSet must be a valid index into colorSets.
 */
using UnityEngine;

public class topFloorBackgroundColor : MonoBehaviour {

	[System.Serializable]
	public class colorSet {
		public string setName;
		public Gradient skyTop;
		public Gradient skyBottom;
		public Gradient nebulae;
		public Gradient stars;

		public colorSet( Gradient setSkyTop, Gradient setSkyBottom, Gradient setNebulae, Gradient setStars ) {
			skyTop = setSkyTop;
			skyBottom = setSkyBottom;
			nebulae = setNebulae;
			stars = setStars;
		}
	}

	public Material background;
	public Material nebulae;
	public Material stars;
	public Material windowFrame;
	public Material windowHalo;

	private int _colorID;
	private int _colorTopID;
	private int _colorBottomID;
	private int _colorHaloID;

	public int currentColorSet;
	public colorSet[] colorSets;

	[Range(0f,1f)]
	public float timeOfTheDay;

	void Start() {
		_colorID = Shader.PropertyToID( "_Color" );
		_colorTopID = Shader.PropertyToID( "_ColorTop" );
		_colorBottomID = Shader.PropertyToID( "_ColorBottom" );
		_colorHaloID = Shader.PropertyToID( "_ColorHalo" );
	}

	void Update() {
		// The Range attribute limits timeOfTheDay to 0 to 1 in the inspector, the span a Gradient
		// evaluates over.
		background.SetColor( _colorTopID, colorSets[currentColorSet].skyTop.Evaluate( timeOfTheDay ) );
		background.SetColor( _colorBottomID, colorSets[currentColorSet].skyBottom.Evaluate( timeOfTheDay ) );

		nebulae.SetColor( _colorID, colorSets[currentColorSet].nebulae.Evaluate( timeOfTheDay ) );
		stars.SetColor( _colorID, colorSets[currentColorSet].stars.Evaluate( timeOfTheDay ) );

		// The sky bottom gradient also colors the window frame's halo property and the halo
		// material, so the window glow follows the lower sky color.
		windowFrame.SetColor( _colorHaloID, colorSets[currentColorSet].skyBottom.Evaluate( timeOfTheDay ) );
		windowHalo.SetColor( _colorID, colorSets[currentColorSet].skyBottom.Evaluate( timeOfTheDay ) );
	}

}
