/*
 * Records when the monster was last pressed. Setup registers OnTouch at monster priority. OnTouch
 * stores Time.time when a pressed touch's ray hits the renderer bounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterToucher<T> : MonsterSubComponent<T> where T : LabMonster
{
	private float _lastTouchTime;

	public override void Setup()
	{
		base.Setup();

		// Negative infinity marks that the monster has never been touched.
		_lastTouchTime = float.NegativeInfinity;

		SimplyTouch.Instance.AddTouchDelegate( OnTouch, STTouchPriority.MONSTER );
	}

	private void OnTouch( List<STTouch> touches )
	{
		STTouch touch = SimplyTouch.FilterTouch( touches, STTouchState.Press );

		if( touch != null )
		{
			if( monster.monsterRenderer.GetBounds().IntersectRay( touch.ToRay() ) )
			{
				_lastTouchTime = Time.time;
			}
		}
	}

	public float GetLastTouchTime()
	{
		return( _lastTouchTime );
	}
}
