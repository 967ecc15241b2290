/*
 * Makes the title eyes blink at random intervals by playing their Animation's default clip, while
 * bobbing them on a sine wave around their starting world position.
 */
using UnityEngine;

/*================================================================================================*/

public class TitleEyes : MonoBehaviour
{
	/*============================================================================================*/
	public Vector2 blinkTimeRange;
	
	private float blinkTime;
	private float actTime;
	private Vector3 eyeSetPos;
	
	public float headBobStrength;
	public float headBobSpeed;
	private float headBobTime;
	
	/*============================================================================================*/
	void Start()
	{
		eyeSetPos = transform.position;
		// blinkTimeRange.x is the shortest and y the longest wait, in seconds.
		blinkTime = Random.Range(blinkTimeRange.x, blinkTimeRange.y);
		actTime = blinkTime;
	}
	
	/*============================================================================================*/
	void Update()
	{
		if(actTime <= 0)
		{
			blinkTime = Random.Range(blinkTimeRange.x, blinkTimeRange.y);
			actTime = blinkTime;
			GetComponent<Animation>().Play();
		}
		
		actTime -= Time.deltaTime;
		
		// Head bob
		headBobTime += Time.deltaTime * headBobSpeed;
		// Wrapping the phase at 2π keeps it small without changing the sine.
		headBobTime %= 2.0f * Mathf.PI;
		transform.position = eyeSetPos + Vector3.up * Mathf.Sin(headBobTime) * headBobStrength;
	}
}
