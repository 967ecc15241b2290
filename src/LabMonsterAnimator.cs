/*
 * Drives the monster's Animator. Tick pushes world state into parameters each frame (height,
 * camera and table position, look-at, pending transformations and pokes), classifies the current
 * state to know whether a reaction is playing, fires idle breakers and waves on random timers, and
 * releases a delayed hit trigger. SetAnimationModification turns a potion's animation modification
 * into hit and reaction integers from the configured tables, picks a reaction layer and fires
 * throw and hit triggers. LateTick shows or hides transforms by their reference position.
 * Parameter hashes are built in Setup, so no other member may run before it.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class LabMonsterAnimator : MonsterSubComponent<LabMonster>
{
	public enum TableReaction
	{
		None = -1,
		Surprised = 0,
		Happy = 1,
	}
	
    /// <summary>
    /// Each config entry maps an enum value to a MutableValue whose rounded result is written to an
    /// integer animator parameter.
    /// </summary>
    [NonSerialized] [Header("Refs")] public Animator animator;
    public Transform rootTransform;
    
    
    [Header("Configs")] 
    public AnimationHitInfo[] hitAnimations;
    public AnimationReactionInfo[] reactionAnimations;
    public TableAnimationReactionInfo[] tableReactionAnimations;

	private int _idlingStateID;
	private int _idlingWithBalloonID;
	private int _idlingWithBalloonBreakerID;
	private int _throwIdleLoopStateID;
    private int _throwBalloonStateID;
	private int _hitTriggerID;
	private int _throwBalloonTrigger;
    private int _standingWithBalloonIdleBreakerTrigger;
    private int _grabbedBallonCountID;
    private int _balloonInRailCountID;
    private int _reactionAnimationID;
    private int _inTableReactionAnimationID;
    private int _hitAnimationID;
    private int _isInReactionID;
    private int _isInHitAnimationID;
    private int _isPokingID;
    private int _isTransformingID;
    private int _isInAirID;
    private int _isCameraInTableID;
    private int _isMonsterInTableID;
    private int _inTableStateID;
    private int _pokeCountID;
    private int _pokeTriggerID;
    private int _pokingTagID;
    private int _tableReactionTriggerID;
    private int _waveTriggerID;

    private State _currentState;

    /// <summary>
    /// Both idle timers start above their thresholds, so the first frame spent in the matching idle
    /// state fires its breaker or wave at once unless a frame in another state resets the timer
    /// first.
    /// </summary>
    private float _doingStandingIdleTime = 5f;
    private float _standingIdleBreakerTimer = 3f;
    private float _doingStandingIdleWithBalloonTime = 5f;
    private float _standingIdleWithBalloonBreakerTimer = 3f;
    
    private int _pendingTransformationsCountID;

    [Header("Transform disablers")] 
	public TransformDisabler[] transformDisablers;
	
	[Serializable]
	public class TransformDisabler
	{
		/// <summary>
		/// targetTransform is active only while referenceTransform's local z is at least disableZ.
		/// </summary>
		public Transform referenceTransform;
		public Transform targetTransform;
		public float disableZ;
		
		/// <summary>
		/// Not serialized, so it starts true after loading; the first LateTick where the reference
		/// is below disableZ deactivates the target.
		/// </summary>
		[NonSerialized]
		public bool isEnabled = true;
	}
	
	[Serializable]
	public class LabMonsterAnimationInfo<T> where T : struct, IConvertible
	{
		public T reactionType;
		public MutableValue value;
	}

	[Serializable]
	public class AnimationReactionInfo : LabMonsterAnimationInfo<LabMixAnimationModification.LabMonsterAnimationReactionEnum>
	{
	}

	[Serializable]
	public class TableAnimationReactionInfo : LabMonsterAnimationInfo<TableReaction>
	{
	}

	[Serializable]
	public class AnimationHitInfo : LabMonsterAnimationInfo<LabMixAnimationModification.LabMonsterAnimationHitEnum>
	{
	}

	private int _isLookingAtID;

	//----------------------------------------------------------------------------------------
	public override void Setup()
	{
		base.Setup();

		animator = monster.GetComponentInChildren<Animator>();
		
		InitIDs();
	}

	private void InitIDs()
	{
		_inTableStateID = Animator.StringToHash("In Table");
		
		_idlingStateID = Animator.StringToHash("Standing Idle");
		_idlingWithBalloonID = Animator.StringToHash("Standing Idle With Balls");
		_idlingWithBalloonBreakerID = Animator.StringToHash("Standing Idle Breaker");
		
		_throwIdleLoopStateID = Animator.StringToHash("Throwing Wait Loop");
		_throwBalloonStateID = Animator.StringToHash("Throw Balloon");
		_throwBalloonTrigger = Animator.StringToHash("ThrowBalloon");
		
		_hitTriggerID = Animator.StringToHash("DoHitAnimation");
		
		_grabbedBallonCountID = Animator.StringToHash("GrabbedBalloonCount");
		_balloonInRailCountID = Animator.StringToHash("BalloonInRailCount");
		
		_reactionAnimationID = Animator.StringToHash("ReactionAnimation");
		_hitAnimationID = Animator.StringToHash("HitAnimation");

		_inTableReactionAnimationID = Animator.StringToHash("InTableReactionAnimation");
		_tableReactionTriggerID = Animator.StringToHash("DoTableReaction");
		_isCameraInTableID = Animator.StringToHash("IsCameraInTable");
		_isMonsterInTableID = Animator.StringToHash("IsMonsterInTable");
		
		_isInReactionID = Animator.StringToHash("IsInReaction");
		_isInHitAnimationID = Animator.StringToHash("IsInHitAnimation");
		_standingWithBalloonIdleBreakerTrigger = Animator.StringToHash("StandingIdleBreaker");
		
		_isTransformingID = Animator.StringToHash("IsTransforming");

		_isInAirID = Animator.StringToHash("IsInAir");
		_isLookingAtID = Animator.StringToHash("IsLookingAt");

		_pendingTransformationsCountID = Animator.StringToHash("PendingTransformationsCount");
		
		_isPokingID = Animator.StringToHash("IsPoking");
		_pokeCountID = Animator.StringToHash("PokeCount");
		_pokeTriggerID = Animator.StringToHash("Poke");
		_pokingTagID = Animator.StringToHash("Poking");
		
		_waveTriggerID = Animator.StringToHash("Wave");
	}

	//----------------------------------------------------------------------------------------
	public override void Tick()
	{
		// Read once here because it affects both the IsMonsterInTable parameter and whether
		// touches count as poking.
		bool inTable = monster.monsterMover.IsInLocation(AppearLocations.AppearLocationEnum.Table);

		animator.SetBool(_isInAirID, rootTransform.position.y > 1.5f);
		// True only when both the current and the target camera id are 0.
		animator.SetBool(_isCameraInTableID, RootBehaviour<Game>.Instance.laboratoryRoom.cameraController.GetCameraCurrentID() == 0
		                                     && RootBehaviour<Game>.Instance.laboratoryRoom.cameraController.GetCameraTargetID() == 0);
		animator.SetBool(_isMonsterInTableID, inTable);
		animator.SetBool(_isLookingAtID, monster.monsterLookAt.IsLookingAt());
		animator.SetInteger(_pendingTransformationsCountID, RootBehaviour<Game>.Instance.laboratoryRoom.mixingController.GetPendingTransformations());
		
		var lastTouchTime = monster.monsterToucher.GetLastTouchTime();
		// A touch counts as poking only away from the table and within STTouch.timeForTap seconds
		// of the last touch.
		bool isPoking = 
			!inTable &&
				Time.time - lastTouchTime < STTouch.timeForTap;
		
		if (!isPoking)
		{
			// Ending a poke run clears the count and any unconsumed Poke trigger.
			if (_pokeCount > 0)
			{
				animator.ResetTrigger(_pokeTriggerID);
			}
			_pokeCount = 0;
		}
		
		// A changed touch time is a new touch: the first touch of a run flips the offset between 0
		// and 1 and clears the trigger, and the second and later ones fire Poke.
		if (lastTouchTime != _lastPokeTime)
		{
			++_pokeCount;
			_lastPokeTime = lastTouchTime;

			if (_pokeCount > 1)
			{
				animator.SetTrigger(_pokeTriggerID);
			}
			else
			{
				_pokeOffset = 1 - _pokeOffset;
				animator.ResetTrigger(_pokeTriggerID);
			}
		}
		
		animator.SetBool(_isPokingID, isPoking);
		// Above 20 pokes the value is 2; otherwise it alternates with the parity of count plus
		// offset. For example, with offset 1, counts 1, 2 and 3 give 0, 1 and 0.
		animator.SetInteger(_pokeCountID, _pokeCount > 20 ? 2 : (_pokeCount + _pokeOffset) % 2);
		
		var currentStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		var nextStateInfo = animator.GetNextAnimatorStateInfo(0);
		#region Reactions
		int currentStateHash = currentStateInfo.shortNameHash;
		int currentTagHash = currentStateInfo.tagHash;
		int nextStateHash = nextStateInfo.shortNameHash;
		
		// Table reactions are recognised by state tag, while idle and throw states are recognised
		// by state name.
		bool inTableReaction = currentTagHash == _inTableStateID;
		_isReactingToBallon = currentStateHash == _throwIdleLoopStateID || currentStateHash == _throwBalloonStateID
		                                                                || nextStateHash == _throwIdleLoopStateID || nextStateHash == _throwBalloonStateID;

		var isIdling = currentStateHash == _idlingStateID || currentStateHash == _idlingWithBalloonID
		               || currentStateHash == _idlingWithBalloonBreakerID;
		
		var isPoked = currentTagHash == _pokingTagID;
		
		// Anything that is not idle, throwing, a table reaction or poking counts as a reaction;
		// IsIdling, Wave and the hit timing in SetAnimationModification all depend on this flag.
		_isDoingReaction = !(isIdling || _isReactingToBallon || inTableReaction || isPoked);

		animator.SetBool(_isTransformingID, _isDoingReaction);
		
		if (currentStateHash == _idlingWithBalloonID)
		{
			_doingStandingIdleWithBalloonTime += Time.deltaTime;

			if (_doingStandingIdleWithBalloonTime > _standingIdleWithBalloonBreakerTimer)
			{
				_doingStandingIdleWithBalloonTime = 0f;
				// The next balloon idle breaker comes after a random 3 to 5 seconds in that state.
				_standingIdleWithBalloonBreakerTimer = Random.Range(3f, 5f);
				animator.SetTrigger(_standingWithBalloonIdleBreakerTrigger);
			}
		}
		else
		{
			_doingStandingIdleWithBalloonTime = 0f;
		}

		if (currentStateHash == _idlingStateID)
		{
			_doingStandingIdleTime += Time.deltaTime;

			if (_doingStandingIdleTime > _standingIdleBreakerTimer)
			{
				_doingStandingIdleTime = 0f;
				// The next wave comes after a random 10 to 20 seconds; in the Angry state the
				// timer still restarts but no wave is triggered.
				_standingIdleBreakerTimer = Random.Range(10f, 20f);

				if (_currentState != State.Angry)
				{
					animator.SetTrigger(_waveTriggerID);
				}
			}
		}
		else
		{
			_doingStandingIdleTime = 0f;
		}
		
		#endregion
		
		// Releases the hit that SetAnimationModification delayed by 0.6 seconds while a reaction
		// was playing.
		if (_ballHitIsPending)
		{
			_ballPendingTimer -= Time.deltaTime;
			if (_ballPendingTimer < 0f)
			{
				animator.SetTrigger(_hitTriggerID);
				_ballHitIsPending = false;
			}
		}
	}

	//----------------------------------------------------------------------------------------
	public override void LateTick()
	{
		base.LateTick();
		
		for (int i = 0; i < transformDisablers.Length; ++i)
		{
			var disabler = transformDisablers[i];

			// The trigger is SetActive only when the state changes, not on every frame.
			var isEnabled = disabler.referenceTransform.localPosition.z >= disabler.disableZ;
			
			if (isEnabled != disabler.isEnabled)
			{
				disabler.isEnabled = isEnabled;
				disabler.targetTransform.gameObject.SetActive(isEnabled);
			}
		}
	}

	//----------------------------------------------------------------------------------------
	public void SetAnimationModification(LabMixAnimationModification animationModification, System.Random rand = null)
	{
		var isReacting = animator.GetBool(_isInReactionID);
		var isInHitAnimation = animator.GetBool(_isInHitAnimationID);
		
		// Stale triggers are cleared so that only the ones set below take effect.
		animator.ResetTrigger(_throwBalloonTrigger);
		animator.ResetTrigger(_hitTriggerID);
		animator.ResetTrigger(_standingWithBalloonIdleBreakerTrigger);
		
		if (!isReacting)
		{
			// Int32.MinValue marks "no entry found". When no entry matches, a random entry is
			// used, taken from the seeded generator when one is given and from Unity's Random
			// otherwise.
			var hit = Int32.MinValue;
			
			// Look for a hit with this reaction type
			for (int i = 0; i < hitAnimations.Length; ++i)
			{
				var reaction = hitAnimations[i];
				if (reaction.reactionType == animationModification.hitAnimation)
				{
					hit = Mathf.RoundToInt(reaction.value.value(rand, 0));
					break;
				}
			}

			// If failed to find it, select a random reaction
			if (hit == Int32.MinValue)
			{
				hit = Mathf.RoundToInt(hitAnimations[rand != null ? (int) (rand.NextDouble() * hitAnimations.Length) : Random.Range(0, hitAnimations.Length)].value.value(rand, 0));
			}

			SetHitAnimationVariable(hit);
		}
		
		var reactionInt = Int32.MinValue;
		for (int i = 0; i < reactionAnimations.Length; ++i)
		{
			var reaction = reactionAnimations[i];
			if (reaction.reactionType == animationModification.reactionAnimation)
			{
				reactionInt = Mathf.RoundToInt(reaction.value.value(rand, 0));
				break;
			}
		}
		
		if (reactionInt == Int32.MinValue)
		{
			reactionInt = Mathf.RoundToInt(reactionAnimations[rand != null ? (int) (rand.NextDouble() * reactionAnimations.Length) : Random.Range(0, reactionAnimations.Length)].value.value(rand, 0));
		}
		
		// Finds the first entry whose value could produce reactionInt (inside an inclusive random
		// range, or equal to a fixed Int); && binds tighter than ||, so the two tests are
		// alternatives.
		for (int i = 0; i < reactionAnimations.Length; ++i)
		{
			var reaction = reactionAnimations[i];
			
			if (reaction.value.valueType == MutableValueType.RandomBetweenNumbers
			    && reactionInt >= reaction.value.randomMinMax.x
			    && reactionInt <= reaction.value.randomMinMax.y
			    || (reaction.value.valueType == MutableValueType.Int && reaction.value.intValue == reactionInt))
			{
				_currentState = ReactionTypeToReactionState(reaction.reactionType);
				var layer = (int) _currentState;
				// Layer 0 is left alone; of the layers from 1 upward, only the one whose index
				// equals the state (Happy 1, Angry 2) gets weight 1, and Normal (0) turns them all
				// off.
				for (int j = 1; j < animator.layerCount; ++j)
				{
					animator.SetLayerWeight(j, j == layer ? 1 : 0);
				}
				break;
			}
		}
		
		SetReactionAnimationVariable(reactionInt);

		// Force brake if isReacting or didn't finish doing previous hit animation
		if (!isReacting)
		{
			// Idle else
			if (!_isDoingReaction)
			{
				animator.SetTrigger(_throwBalloonTrigger);
			}
		}

		// While a reaction is playing the hit is deferred 0.6 seconds to Tick; otherwise it fires
		// immediately.
		if (!_isDoingReaction)
		{
			animator.SetTrigger(_hitTriggerID);
			_ballHitIsPending = false;
		}
		else
		{
			_ballPendingTimer = 0.6f;
			_ballHitIsPending = true;
		}
	}

	//----------------------------------------------------------------------------------------
	private State ReactionTypeToReactionState(LabMixAnimationModification.LabMonsterAnimationReactionEnum reactionType)
	{
		switch (reactionType)
		{
			case LabMixAnimationModification.LabMonsterAnimationReactionEnum.Happy:
			{
				return State.Happy;
			}

			case LabMixAnimationModification.LabMonsterAnimationReactionEnum.Angry:
			{
				return State.Angry;
			}
		}
		
		// Reaction types other than Happy and Angry keep the current state, and with it the active
		// layer.
		return _currentState;
	}
	
	//----------------------------------------------------------------------------------------
	public void SetHitAnimationVariable(int value)
	{
		animator.SetInteger(_hitAnimationID, value);
	}
	
	//----------------------------------------------------------------------------------------
	public void SetReactionAnimationVariable(int value)
	{
		animator.SetInteger(_reactionAnimationID, value);
	}

	//----------------------------------------------------------------------------------------
	public void DoTableReaction(float chanceOfTriggering = 1f)
	{
		// A chance of 1 always triggers. The chosen entry is truncated by the int cast rather than
		// rounded as elsewhere, and null makes its value use Unity's Random.
		if (Random.Range(0f, 1f) <= chanceOfTriggering)
		{
			SetTableReactionAnimation((int) tableReactionAnimations[Random.Range(0, tableReactionAnimations.Length)]
				.value.value(null, 0));
			animator.SetTrigger(_tableReactionTriggerID);
		}
	}
	
	//----------------------------------------------------------------------------------------
	public void SetTableReactionAnimation(int value)
	{
		animator.SetInteger(_inTableReactionAnimationID, value);
	}

	//----------------------------------------------------------------------------------------
	public void SetGrabbedBalloons(int count)
	{
		animator.SetInteger(_grabbedBallonCountID, count);
	}
	
	//----------------------------------------------------------------------------------------
	public void SetBalloonsInRailCount(int count)
	{
		animator.SetInteger(_balloonInRailCountID, count);
	}
	
	//----------------------------------------------------------------------------------------
	public bool IsIdling()
	{
		// Throw states are not counted as reactions, so the monster reports idle while throwing.
		return !_isDoingReaction;
	}
	
	//----------------------------------------------------------------------------------------
	public bool IsDoingTransformationProcess()
	{
		// Unlike IsIdling, this also counts the throw wait loop and throw states, including an
		// upcoming transition into them.
		return _isDoingReaction || _isReactingToBallon;
	}

	//----------------------------------------------------------------------------------------
	public void Wave()
	{
		if (IsIdling())
		{
			animator.SetTrigger(_waveTriggerID);
		}
	}

	private bool _isDoingReaction;
    private bool _isReactingToBallon;
	private bool _ballHitIsPending;
	private float _ballPendingTimer;

	/// <summary>
	/// Values double as animator layer indices in SetAnimationModification; None and Normal share
	/// 0.
	/// </summary>
	private enum State
	{
		None = 0,
		Normal = 0,
		Happy = 1,
		Angry = 2,
	}

	private int _pokeCount = 0;

	private float _lastPokeTime = 0;
	
	private int _pokeOffset = 0;
}
