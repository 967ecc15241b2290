/*
 * Fires the "WakeUp" animator trigger and swaps in the playable teeth. Setup must run first, since
 * it caches the GameObject, Animator and trigger hash.
 */
using UnityEngine;

public class BasementMonsterStartTeeth : MasterBehaviour
{
	public TeethPlayer teethPlayer;

	private GameObject _thisGO;

	private Animator _thisAnimator;

	private int _wakeUpID;

	public override void Setup()
	{
		_thisGO = gameObject;
		_thisAnimator = _thisGO.GetComponent<Animator>();
		_wakeUpID = Animator.StringToHash("WakeUp");
	}

	public void WakeUp()
	{
		_thisAnimator.SetTrigger(_wakeUpID);
	}

	public void SwitchTeeth()
	{
		if (teethPlayer != null)
		{
			teethPlayer.SwitchToPlayableTeeth();
			// The object is hidden only when a TeethPlayer was assigned to take over.
			_thisGO.SetActive(false);
		}
	}
}
