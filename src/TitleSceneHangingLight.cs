/*
 * Slides each shadow sideways from its starting world position in step with the hanging light's z
 * rotation, so the shadows follow the lamp's swing.
 */
using UnityEngine;

/*================================================================================================*/

public class TitleSceneHangingLight : MonoBehaviour
{
	/*============================================================================================*/
	
	public Transform ceilingLight;
	public float ceilingLightAngleRef;
	public Transform[] shadows;
	/// <summary>
	/// World positions captured in Start. shadows, shadowsPosIni and shadowsTranslate share
	/// indices, so shadowsTranslate needs at least as many entries.
	/// </summary>
	private Vector3[] shadowsPosIni;
	public Vector2[] shadowsTranslate;
	
	/*============================================================================================*/
	void Start()
	{	
		shadowsPosIni = new Vector3[shadows.Length];

		for(int i=0;i<shadows.Length;i++)
		{
			shadowsPosIni[i] = shadows[i].transform.position;
		}
	}
	
	/*============================================================================================*/
	void Update()
	{
		for(int i=0;i<shadows.Length;i++)
		{
			// eulerAngles.z is reported in 0..360 and is mapped to -180..180. Lerp clamps the
			// ratio, so angles at or beyond ceilingLightAngleRef give the y translation.
			float ceilingLightAngle = Mathf.DeltaAngle(0f, ceilingLight.eulerAngles.z);

			// Example: with translate (-0.2, 0.3) and a reference of 20, an angle of 10 gives t =
			// 0.5 and an offset of 0.05; negative angles clamp to x.
			float posOffset = Mathf.Lerp(shadowsTranslate[i].x, shadowsTranslate[i].y, ceilingLightAngle / ceilingLightAngleRef);
			shadows[i].transform.position = shadowsPosIni[i] + Vector3.right * posOffset;
		}
	}
}
