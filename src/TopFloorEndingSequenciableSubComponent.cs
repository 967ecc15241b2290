/*
 * Runs a top-floor end sequence for a fixed time. Activation starts it with the chosen type and
 * eating option, and each active tick adds frame time. Once duration seconds pass, the state
 * becomes Completed, and OnCompleted stops the sequence.
 */
using UnityEngine;

public class TopFloorEndingSequenciableSubComponent : TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>
{
	[Header("End sequence type")]
	public TopFloorEndOfSequenceManager.SequenceType sequenceType;
	public TopFloorMonsterEatingOption eatingOption;

	[Header("Configuration")]
	public float duration = 8f;
	private float _activeTime;

	private TopFloorEndOfSequenceManager _endOfSequenceManager;

	public override void Setup()
	{
		TopFloor topFloor = RootBehaviour<Game>.Instance.topFloor;
		// Setup must run before OnActivated, which uses this cached manager.
		_endOfSequenceManager = topFloor.endOfSequenceManager;
	}

	public override void OnActivated()
	{
		_endOfSequenceManager.StartSequence(sequenceType, eatingOption);
		_activeTime = 0f;
	}

	public override void OnCompleted()
	{
		_endOfSequenceManager.StopSequence();
	}

	public override void ActiveTick()
	{
		_activeTime += Time.deltaTime;
		if (_activeTime >= duration)
		{
			SetState(TopFloorSequenceState.Completed);
		}
	}
}
