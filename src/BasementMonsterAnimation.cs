/*
 * Drives the monster's legacy Animation component: a looping idle or bounce clip whose speed
 * follows the audio master pitch, plus reaction clips on their own layers that are blended in when
 * the eyes, ears and mouth are touched. Init looks up bones and caches reaction states once.
 * LateTick then takes this frame's animated bone poses and blends them: mouth bones move toward
 * their rest pose, the main02 bone and eyeballs bend toward drags, and random blinks and bounce
 * breakers are scheduled. Public calls such as Poke, SpinBrainReaction and PlayAnimation
 * cross-fade a full-body clip and then queue the base loop again. A breaker timer silences layered
 * reactions until that clip ends.
 */
using UnityEngine;

[System.Serializable]
public class BasementMonsterAnimation : MonsterSubComponent<BasementMonster>
{
	public Animation monsterAnimator;
	public BasementMonsterStartTeeth startTeeth;

	[Header("Animation Loops")]
	public AnimationClip idleStart;
	public AnimationClip bounceSmall;
	public AnimationClip bounceMedium;
	public AnimationClip bounceLarge;

	[Header("Animation Reactions")]
	public AnimationClip wakeupReaction;
	public AnimationClip pokeGeneralReaction;
	public AnimationClip brainSpinReaction;

	// Drag
	public AnimationReactionObject dragLeftEyeReaction;
	public AnimationReactionObject dragRightEyeReaction;
	public AnimationReactionObject dragBothEyesReaction;
	public AnimationReactionObject dragLeftEarReaction;
	public AnimationReactionObject dragRightEarReaction;
	public AnimationReactionObject playTeethReaction;

	public AnimationReactionObject[] animationReactions;

	[Header("Breakers")]
	public AnimationReactionObject bounceSmallBreaker;
	public AnimationReactionObject bounceMediumBreaker;
	public AnimationReactionObject bounceLargeBreaker;

	[MinMaxRange(0, 30)]
	public Vector2 nextBounceBreakerTime = new Vector2(15.0f, 30.0f);

	[Header("Eye Blink")]
	public AnimationReactionObject eyeBlink;
	public AnimationReactionObject eyeBlinkSpecial;

	[MinMaxRange(0, 20)]
	public Vector2 nextEyeBlinkTime = new Vector2(5.0f, 10.0f);
	[MinMaxRange(0, 10)]
	public Vector2 nextSpecialEyeBlinkCount = new Vector2(4.0f, 10.0f);



	public IntereactionInstrumentEye leftEyeInstrument;
	public IntereactionInstrumentEye rightEyeInstrument;
	public InteractionInstrumentDrag leftEarInstrument;
	public InteractionInstrumentDrag rightEarInstrument;
	public InteractionInstrumentNose noseInstrument;

	public InteractionInstrumentBlendShape topLip;
	public InteractionInstrumentBlendShape bottomLip;
	public InteractionInstrumentBlendShape leftMouthSide;
	public InteractionInstrumentBlendShape rightMouthSide;

	public BoneControllerObject main02bone;

	[Header("Bone Animation Overrides")]
	public BoneHookupEnum m_main02_JNT_name = BoneHookupEnum.m_main02_JNT;
	private Transform _m_main02_JNT;
	/// <summary>
	/// Stays true until the first IdleBounceSmall request plays the wakeup clip, and this class
	/// never sets it back.
	/// </summary>
	private bool _isIntroIdling = true;
	private Quaternion _m_main02_JNT_animRotation;

	public BoneHookupEnum m_jawRoot_JNT_name = BoneHookupEnum.m_jawRoot_JNT;
	/// <summary>
	/// Every transform under the jaw root, paired with its local position at Init; this is the rest
	/// pose the mouth blends toward while it is touched.
	/// </summary>
	private AnimTrans[] _mouthAnimTrans;
	/// <summary>
	/// At 1 the animated mouth pose applies fully; at 0 the mouth bones sit at their Init rest
	/// positions.
	/// </summary>
	private float _mouthAnimWeight = 0.0f;


	private float _eyeDragHorizontal;
	private float _eyeDragWeight;

	private float _smoothMouthSideAngle;
	private Quaternion _mouthSideRotSmooth;

	private Quaternion _l_eyeBall_JNT_animRotation;
	private Quaternion _r_eyeBall_JNT_animRotation;
	private float _leftEyeAnimWeight;
	private float _rightEyeAnimWeight;

	[Header("Misc")]
	public InstrumentTrackObject audioPitchObject;

	private BaseAnimationState _baseAnimationState;

	private AnimationClip _currentLoopingClip;
	private AnimationState _currentLoopingAnimationState;

	private bool _isPlayingIntroAnimation;

	private bool _isPlayingReactionBreaker;
	/// <summary>
	/// Counts down in LateTick; while it runs, _isPlayingReactionBreaker blocks PlayAnimation and
	/// forces every layered reaction to weight 0.
	/// </summary>
	private float _reactionBreakerTime;

	private float _lastTimeAnimationPlayed;

	private float _nextEyeBlink;
	private int _eyeBlinks;
	private int _nextSpecialEyeBlink;
	private float _eyeBlinkSpecialEndTime;
	private float _canBlinkTimer;

	private AnimationReactionObject _currentBounceBreaker;
	private float _nextBounceBreaker;

	private float _canBounceBreakTimer;
	private float _bounceBreakerEndTime;

	[System.NonSerialized]
	private Basement _basement;

	[System.NonSerialized]
	private BasementMonsterInteraction _monsterInteraction;

	[System.NonSerialized]
	private BasementSongSequencer _songSequencer;
	/// <summary>
	/// Seconds left before the teeth reaction stops itself.
	/// </summary>
	private float _playTeethReactionTime;


	public enum BaseAnimationState
	{
		IdleStart,
		IdleBounceSmall,
		IdleBounceMedium,
		IdleBounceLarge
	}

	public override void Init()
	{
		base.Init();

		// The rest of setup needs the running Game instance and live bones, so outside play mode
		// it is skipped.
		if (!Application.isPlaying)
		{
			return;
		}

		_basement = Game.Instance.basement;

		if (monsterAnimator == null)
		{
			monsterAnimator = _basement.boneControlManager.mainTransform.GetComponent<Animation>();
		}

		_m_main02_JNT = monster.monsterBoneHookup.GetBone(m_main02_JNT_name);

		_currentLoopingClip = idleStart;

		// Each reaction's AnimationState is cached and enabled on its own layer in Blend mode, so
		// LateTick can drive it only through Blend weights. Mixing transforms, which are recursive
		// by default, limit a reaction to the listed bones and their children.
		for (int i = 0; i < animationReactions.Length; i++)
		{
			AnimationReactionObject reactionObj = animationReactions[i];
			string animName = reactionObj.clip.name;
			reactionObj.animationState = monsterAnimator[animName];
			reactionObj.animationState.layer = reactionObj.layer;
			reactionObj.animationState.blendMode = AnimationBlendMode.Blend;
			reactionObj.animationState.enabled = true;

			if (reactionObj.addMixingTransform)
			{
				for (int j = 0; j < reactionObj.mixingTransformBones.Length; j++)
				{
					BoneHookupEnum bone = reactionObj.mixingTransformBones[j];
					Transform t = monster.monsterBoneHookup.GetBone(bone);
					reactionObj.animationState.AddMixingTransform(t);
				}
			}
		}

		monsterAnimator.Play(idleStart.name);

		// With the defaults, the first blink comes 5 to 10 s after Init, and the first special
		// blink after 4 to 10 ordinary blinks.
		_nextEyeBlink = Time.time + Random.Range(nextEyeBlinkTime.x, nextEyeBlinkTime.y);
		_nextSpecialEyeBlink = Mathf.RoundToInt(Random.Range(nextSpecialEyeBlinkCount.x, nextSpecialEyeBlinkCount.y));

		_currentBounceBreaker = bounceSmallBreaker;
		_nextBounceBreaker = Time.time + Random.Range(nextBounceBreakerTime.x, nextBounceBreakerTime.y);

		_monsterInteraction = monster.monsterInteraction;
		_songSequencer = _basement.songSequencer;

		Transform jawRoot = monster.monsterBoneHookup.GetBone(m_jawRoot_JNT_name);
		// GetComponentsInChildren includes jawRoot itself, so the jaw root is also pulled to its
		// rest position.
		Transform[] transforms = jawRoot.GetComponentsInChildren<Transform>();
		_mouthAnimTrans = new AnimTrans[transforms.Length];
		for (int i = 0; i < transforms.Length; i++)
		{
			Transform t = transforms[i];
			AnimTrans animTrans = new AnimTrans();
			animTrans.trans = t;
			animTrans.initPosition = t.localPosition;
			_mouthAnimTrans[i] = animTrans;
		}
	}

	public override void Tick()
	{
		// The queued copy returned by CrossFadeQueued is the state that actually plays, so its
		// speed is set here. Before any base state has been set, the speed goes through the clip
		// name, so idleStart also follows the pitch.
		if (_currentLoopingAnimationState != null)
		{
			_currentLoopingAnimationState.speed = audioPitchObject.masterPitch;
		}
		else
		{
			float pitch = audioPitchObject.masterPitch;
			monsterAnimator[_currentLoopingClip.name].speed = pitch;
		}
	}

	public override void LateTick()
	{
		// Counts down the breaker started by SpinBrainReaction, PlayAnimation or the wakeup. When
		// it drops below zero, both the breaker and the intro flag clear.
		if (_reactionBreakerTime > 0)
		{
			_reactionBreakerTime -= Time.deltaTime;
			if (_reactionBreakerTime < 0)
			{
				_isPlayingIntroAnimation = false;
				_isPlayingReactionBreaker = false;
				_reactionBreakerTime = 0;
			}
		}

		// main animation mouth shape pressing against hand
		bool mouthTouched = topLip.touch != null || bottomLip.touch != null || leftMouthSide.touch != null || rightMouthSide.touch != null;
		// The weight moves 4 units per second, so a full switch between the animated mouth and the
		// rest mouth takes 0.25 s.
		if (mouthTouched)
		{
			if (_mouthAnimWeight > 0)
			{
				_mouthAnimWeight -= Time.deltaTime * 4.0f;
				if (_mouthAnimWeight < 0.0f)
				{
					_mouthAnimWeight = 0.0f;
				}
			}
		}
		else
		{
			if (_mouthAnimWeight < 1)
			{
				_mouthAnimWeight += Time.deltaTime * 4.0f;
				if (_mouthAnimWeight > 1)
				{
					_mouthAnimWeight = 1.0f;
				}
			}
		}

		// Blends from rest to this frame's animated position. At weight 0.5, a bone animated 2 cm
		// from rest ends up 1 cm from rest.
		for (int i = 0; i < _mouthAnimTrans.Length; i++)
		{
			AnimTrans t = _mouthAnimTrans[i];
			Vector3 animPos = t.trans.localPosition;
			t.trans.localPosition = Vector3.Lerp(t.initPosition, animPos, _mouthAnimWeight);
		}

		// reactions
		if (leftEyeInstrument.touch != null)
		{
			SetReactionWeightToInstrument(dragLeftEyeReaction, leftEyeInstrument.GetRepositionOverMaxClamp(), dragLeftEyeReaction.minMaxReactionWeight);
		}
		else
		{
			dragLeftEyeReaction.play = false;
		}

		if (rightEyeInstrument.touch != null)
		{
			SetReactionWeightToInstrument(dragRightEyeReaction, rightEyeInstrument.GetRepositionOverMaxClamp(), dragRightEyeReaction.minMaxReactionWeight);
		}
		else
		{
			dragRightEyeReaction.play = false;
		}

		if (leftEarInstrument.touch != null)
		{
			SetReactionWeightToInstrument(dragLeftEarReaction, leftEarInstrument.GetRepositionOverMaxClamp(), dragLeftEarReaction.minMaxReactionWeight);
		}
		else
		{
			dragLeftEarReaction.play = false;
		}

		if (rightEarInstrument.touch != null)
		{
			SetReactionWeightToInstrument(dragRightEarReaction, rightEarInstrument.GetRepositionOverMaxClamp(), dragRightEarReaction.minMaxReactionWeight);
		}
		else
		{
			dragRightEarReaction.play = false;
		}

		if (leftEyeInstrument.touch != null || rightEyeInstrument.touch != null || leftMouthSide.touch != null || rightMouthSide.touch != null)
		{
			Vector3 leftEyeTouchReposition = leftEyeInstrument.GetTouchRepositioning();
			Vector3 rightEyeTouchReposition = rightEyeInstrument.GetTouchRepositioning();

			float mouthSideTouchReposition = rightMouthSide.boneController.amountRepositioned - leftMouthSide.boneController.amountRepositioned;

			_smoothMouthSideAngle = Mathf.Lerp(_smoothMouthSideAngle, mouthSideTouchReposition, Time.deltaTime * 8.0f);

			// Only a downward pull of the left eye and an upward pull of the right eye count. With
			// the left eye pulled 0.4 down and nothing else held, the target is 0.4 × 2.5 = 1
			// degree of z rotation, reached smoothly at rate 6 per second.
			float leftEyeDrag = Mathf.Max(-leftEyeTouchReposition.y, 0.0f);
			float rightEyeDrag = Mathf.Max(rightEyeTouchReposition.y, 0.0f);

			_eyeDragHorizontal = Mathf.Lerp(_eyeDragHorizontal, (leftEyeDrag - rightEyeDrag + mouthSideTouchReposition) * 2.5f, Time.deltaTime * 6.0f);
			if (_eyeDragWeight < 1.0f)
			{
				_eyeDragWeight += Time.deltaTime * 4.0f;
				if (_eyeDragWeight > 1.0f)
				{
					_eyeDragWeight = 1.0f;
				}
			}
		}
		else
		{
			// With nothing held, the drag weight falls back to 0 in 0.25 s, and both smoothed
			// angles ease toward zero.
			if (_eyeDragWeight > 0.0f)
			{
				_eyeDragWeight -= Time.deltaTime * 4.0f;
				if (_eyeDragWeight < 0.0f)
				{
					_eyeDragWeight = 0.0f;
				}
			}

			_eyeDragHorizontal = Mathf.Lerp(_eyeDragHorizontal, 0.0f, Time.deltaTime * 4.0f);

			_smoothMouthSideAngle = Mathf.Lerp(_smoothMouthSideAngle, 0.0f, Time.deltaTime * 8.0f);
		}

		// The difference between the mouth sides tilts the main bone about x by 8 times the
		// smoothed value; holding the nose eases that tilt back to identity.
		if (noseInstrument.touch == null)
		{
			_mouthSideRotSmooth = Quaternion.AngleAxis(_smoothMouthSideAngle * 8.0f, Vector3.right);
		}
		else
		{
			_mouthSideRotSmooth = Quaternion.Slerp(_mouthSideRotSmooth, Quaternion.identity, 8.0f * Time.deltaTime);
		}

		// Bone Animation Horizontal
		_m_main02_JNT_animRotation = _m_main02_JNT.localRotation;

		Quaternion animRot_Horizontal = Quaternion.AngleAxis(_eyeDragHorizontal, Vector3.forward);
		Quaternion horizontalAnimRotation = _m_main02_JNT_animRotation;
		horizontalAnimRotation.z = animRot_Horizontal.z;
		Quaternion blendedHorizontalRotation = Quaternion.Slerp(_m_main02_JNT_animRotation, horizontalAnimRotation, _eyeDragWeight);

		_m_main02_JNT.localRotation = blendedHorizontalRotation * _mouthSideRotSmooth;

		// The weight moves toward 1 (keep the animated eyeball rotation) while the eye is
		// untouched, and toward 0 (aim along the pull) while it is held.
		_leftEyeAnimWeight = Mathf.Lerp(_leftEyeAnimWeight, leftEyeInstrument.touch == null ? 1.0f : 0.0f, Time.deltaTime * 8.0f);
		_l_eyeBall_JNT_animRotation = leftEyeInstrument.transformRef.rotation;
		Vector3 finalLeftPosition = leftEyeInstrument.transformRef.position - leftEyeInstrument.eyeSocketController.mainBone.position;
		// A popped-out eye aims along the offset from its socket bone. The check skips offsets
		// shorter than 0.1 units (squared 0.01), so LookRotation never gets a near-zero vector.
		if (leftEyeInstrument.HasPoppedOut() && finalLeftPosition.sqrMagnitude > 0.01f)
		{
			Quaternion finalLeftLookAtRotation = Quaternion.LookRotation(finalLeftPosition, leftEyeInstrument.transformRef.up);
			leftEyeInstrument.transformRef.rotation = Quaternion.Slerp(finalLeftLookAtRotation, _l_eyeBall_JNT_animRotation, _leftEyeAnimWeight);
		}

		_rightEyeAnimWeight = Mathf.Lerp(_rightEyeAnimWeight, rightEyeInstrument.touch == null ? 1.0f : 0.0f, Time.deltaTime * 8.0f);
		_r_eyeBall_JNT_animRotation = rightEyeInstrument.transformRef.rotation;
		Vector3 finalRightPosition = rightEyeInstrument.transformRef.position - rightEyeInstrument.eyeSocketController.mainBone.position;
		if (rightEyeInstrument.HasPoppedOut() && finalRightPosition.sqrMagnitude > 0.01f)
		{
			Quaternion finalRightLookAtRotation = Quaternion.LookRotation(finalRightPosition, rightEyeInstrument.transformRef.up);
			rightEyeInstrument.transformRef.rotation = Quaternion.Slerp(finalRightLookAtRotation, _r_eyeBall_JNT_animRotation, _rightEyeAnimWeight);
		}

		// Holding both eyes or both ears replaces every single-drag reaction, and the teeth
		// reaction, with the both-eyes reaction.
		if ((leftEyeInstrument.touch != null && rightEyeInstrument.touch != null) || (leftEarInstrument.touch != null && rightEarInstrument.touch != null))
		{
			dragBothEyesReaction.play = true;
			dragLeftEyeReaction.play = false;
			dragRightEyeReaction.play = false;
			dragLeftEarReaction.play = false;
			dragRightEarReaction.play = false;
			playTeethReaction.play = false;
		}
		else
		{
			dragBothEyesReaction.play = false;
		}

		if (playTeethReaction.play)
		{
			if (_playTeethReactionTime > 0.0f)
			{
				_playTeethReactionTime -= Time.deltaTime;
				if (_playTeethReactionTime < 0)
				{
					playTeethReaction.play = false;
				}
			}
		}

		// Every reaction is blended again each frame; reactions that are off, and all of them
		// during a breaker, fade to weight 0 over 0.2 s.
		for (int i = 0; i < animationReactions.Length; i++)
		{
			AnimationReactionObject reactionObj = animationReactions[i];
			if (reactionObj.play && !_isPlayingReactionBreaker)
			{
				monsterAnimator.Blend(reactionObj.clip.name, reactionObj.weight, reactionObj.crossFadeTime);
			}
			else
			{
				monsterAnimator.Blend(reactionObj.clip.name, 0.0f, 0.2f);
			}
		}

		// A held instrument, inactive instruments (before wakeup) or the teeth reaction reset both
		// timers to 3 s and stop the bounce breaker. Blinks and breakers therefore start only
		// after 3 s without interaction.
		if ((_monsterInteraction != null && _monsterInteraction.HasInstrumentTouch()) || (!_monsterInteraction.instrumentsAreActive || playTeethReaction.play))
		{
			_canBlinkTimer = 3.0f;
			_canBounceBreakTimer = 3.0f;
			_currentBounceBreaker.play = false;
		}
		else
		{
			if (_canBlinkTimer > 0)
			{
				_canBlinkTimer -= Time.deltaTime;
			}
			if (_canBounceBreakTimer > 0)
			{
				_canBounceBreakTimer -= Time.deltaTime;
			}
		}

		if (eyeBlinkSpecial.play && Time.time > _eyeBlinkSpecialEndTime)
		{
			eyeBlinkSpecial.play = false;
		}

		// While a bounce breaker plays, the blink is skipped without moving _nextEyeBlink, so it
		// is tried again next frame.
		if (Time.time > _nextEyeBlink && _canBlinkTimer <= 0.0f)
		{
			if (!_currentBounceBreaker.play)
			{
				Blink();
			}
		}

		if (_currentBounceBreaker != null && _currentBounceBreaker.play && Time.time > _bounceBreakerEndTime)
		{
			_currentBounceBreaker.play = false;
		}

		// The breaker timer here is reset in BounceBreaker and in the first IdleBounceSmall
		// request.
		if (Time.time >_nextBounceBreaker && _canBounceBreakTimer <= 0.0f)
		{
			BounceBreaker();
		}
	}

	/// <summary>
	/// Writes the clamped weight both to the state and to reaction.weight, which the blend loop
	/// uses as its target. A pull of 1.3 with a range of (0, 1) gives 1.
	/// </summary>
	private void SetReactionWeightToInstrument(AnimationReactionObject reactionObj, float weight, Vector2 minMaxWeight)
	{
		weight = Mathf.Clamp(weight, minMaxWeight.x, minMaxWeight.y);
		reactionObj.weight = weight;
		reactionObj.animationState.weight = weight;
		reactionObj.play = true;
	}

	/// <summary>
	/// When the blink count reaches _nextSpecialEyeBlink, the special blink plays as a layered
	/// reaction and the next special blink is set 4 to 10 blinks later (defaults). Otherwise the
	/// ordinary blink plays, stopping only clips on its layer. The next blink comes after the
	/// clip's length plus a random gap.
	/// </summary>
	private void Blink()
	{
		float timeUntilNextBlink;
		if (_eyeBlinks == _nextSpecialEyeBlink)
		{
			_nextSpecialEyeBlink = _eyeBlinks + Mathf.RoundToInt(Random.Range(nextSpecialEyeBlinkCount.x, nextSpecialEyeBlinkCount.y));
			eyeBlinkSpecial.play = true;
			timeUntilNextBlink = eyeBlinkSpecial.clip.length;
			_eyeBlinkSpecialEndTime = Time.time + timeUntilNextBlink;
		}
		else
		{
			monsterAnimator.Play(eyeBlink.clip.name, PlayMode.StopSameLayer);
			timeUntilNextBlink = eyeBlink.clip.length;
		}

		_eyeBlinks += 1;
		_nextEyeBlink = Time.time + timeUntilNextBlink + Random.Range(nextEyeBlinkTime.x, nextEyeBlinkTime.y);
	}

	/// <summary>
	/// The song track picks the breaker: 0 is small, 1 is medium and any other value is large. The
	/// clip restarts from time 0, and the next breaker comes after this clip's length plus 15 to 30
	/// s (defaults).
	/// </summary>
	private void BounceBreaker()
	{
		_currentBounceBreaker.play = false;
		if (_songSequencer.GetCurrentTrack() == 0)
		{
			_currentBounceBreaker = bounceSmallBreaker;
		}
		else if (_songSequencer.GetCurrentTrack() == 1)
		{
			_currentBounceBreaker = bounceMediumBreaker;
		}
		else
		{
			_currentBounceBreaker = bounceLargeBreaker;
		}

		_currentBounceBreaker.animationState.time = 0;
		_currentBounceBreaker.play = true;
		_bounceBreakerEndTime = Time.time + _currentBounceBreaker.clip.length;

		_nextBounceBreaker = Time.time + _currentBounceBreaker.clip.length + Random.Range(nextBounceBreakerTime.x, nextBounceBreakerTime.y);
	}

	/// <summary>
	/// The poke stops all clips, so the current base state is queued again to resume the loop after
	/// the poke.
	/// </summary>
	public void Poke()
	{
		monsterAnimator.CrossFade(pokeGeneralReaction.name, 0.2f, PlayMode.StopAll);
		SetBaseAnimationState(_baseAnimationState);
	}

	/// <summary>
	/// The breaker timer blocks PlayAnimation and the layered reactions for the spin clip's length;
	/// the given state becomes the loop that follows.
	/// </summary>
	public void SpinBrainReaction(BaseAnimationState animationState)
	{
		_isPlayingReactionBreaker = true;
		_reactionBreakerTime = brainSpinReaction.length;
		monsterAnimator.CrossFade(brainSpinReaction.name, 0.2f, PlayMode.StopAll);
		SetBaseAnimationState(animationState);
		_lastTimeAnimationPlayed = Time.time;
	}

	public void PlayTeethReaction()
	{
		playTeethReaction.play = true;
		// Chooses a random length between 1 and 1.5 s; LateTick counts it down and clears play
		// when it runs out.
		_playTeethReactionTime = Random.Range(1.0f, 1.5f);
	}

	/// <summary>
	/// Ignored while any breaker plays. With isReactionBreaker, further calls are blocked for this
	/// clip's length.
	/// </summary>
	public void PlayAnimation(AnimationClip anim, bool isReactionBreaker = false)
	{
		if (_isPlayingReactionBreaker)
		{
			return;
		}

		if (isReactionBreaker)
		{
			_isPlayingReactionBreaker = true;
			_reactionBreakerTime = anim.length;
		}

		monsterAnimator.CrossFade(anim.name, 0.1f, PlayMode.StopAll);
		SetBaseAnimationState(_baseAnimationState);
		_lastTimeAnimationPlayed = Time.time;
	}

	public void SetBaseAnimationState(BaseAnimationState animationState)
	{
		string prevSpeedController = _currentLoopingClip.name;
		float prevTime = monsterAnimator[_currentLoopingClip.name].time;

		bool playIntro = false;

		switch (animationState)
		{
			case BaseAnimationState.IdleStart:
				_currentLoopingClip = idleStart;
				break;
			case BaseAnimationState.IdleBounceSmall:
			{
				_currentLoopingClip = bounceSmall;
				if (_isIntroIdling)
				{
					monsterAnimator.CrossFade(wakeupReaction.name, 0.4f, PlayMode.StopAll);
					_reactionBreakerTime = wakeupReaction.length;
					_isPlayingIntroAnimation = true;
					_isPlayingReactionBreaker = true;
					_isIntroIdling = false;
					playIntro = true;

					_nextBounceBreaker = Time.time + Random.Range(nextBounceBreakerTime.x, nextBounceBreakerTime.y);

					// start teeth
					startTeeth.WakeUp();
				}
				break;
			}
			case BaseAnimationState.IdleBounceMedium:
				_currentLoopingClip = bounceMedium;
				break;
			case BaseAnimationState.IdleBounceLarge:
				_currentLoopingClip = bounceLarge;
				break;
		}

		_baseAnimationState = animationState;

		// Both branches queue the looping clip to cross-fade in over 0.4 s after the clips now
		// playing finish. The returned queued state is kept for Tick's speed control.
		if (playIntro)
		{
			_currentLoopingAnimationState = monsterAnimator.CrossFadeQueued(_currentLoopingClip.name, 0.4f);
		}
		else
		{
			_currentLoopingAnimationState = monsterAnimator.CrossFadeQueued(_currentLoopingClip.name, 0.4f, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}
	}

	public bool IsPlayingIntroAnimation()
	{
		return _isPlayingIntroAnimation;
	}

	/// <summary>
	/// Pairs a mouth bone with its local position captured at Init.
	/// </summary>
	class AnimTrans
	{
		public Transform trans;
		public Vector3 initPosition;
	}
}
