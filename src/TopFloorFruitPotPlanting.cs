/*
 * Drives the fruit pot's planting step. Once the pot's opening sequence has finished, Tick finds
 * the closest touched astronomical body within 3.5 units of the hole, or uses the body already
 * planted. It scales the hole and pot by proximity and by planting progress, and calls PlantObject
 * when the body is held close above the hole. LateTick then moves the planted body through timed
 * phases: planting in, a random 1 to 2 second wait, then either sinking in (plantable, which
 * completes the step) or popping back out (not plantable, which frees the hole). Timers at -1 mark
 * inactive phases, and Tick reads the same timers to pick its hole and pot scale curves.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorFruitPotPlanting : TopFloorFruitPotSequenciableSubComponent
{
	[Header("Hole animations")]
	public Vector2AnimationCurve holeScaleProximityEnterFeedbackCurve;
	public Vector2AnimationCurve holeScaleProximityExitFeedbackCurve;
	public AnimationCurve holeScalePlantingInCurve;
	public AnimationCurve holeScalePlantingOutCurve;
	public AnimationCurve holePlaceFeedbackDistanceToScaleCurve;
	/// <summary>
	/// Hole scale from the planting-in curve. It keeps its last value after planting-in ends (timer
	/// -1), so Tick can still multiply it by the planting-out curve.
	/// </summary>
	private float _plantingInHoleScale = 0f;

	[Header("Planet planting animation")]
	public Vector2AnimationCurve plantingInScale;
	public AnimationCurve plantingInOffset;
	public AnimationCurve plantingDecidingOffset;

	public Vector2AnimationCurve plantingOutScale;
	public AnimationCurve plantingOutOffset;

	public AnimationCurve plantingInCorrectOffset;

	/// <summary>
	/// Phase timers: a value of 0 or more means the phase runs and LateTick counts it up, while -1
	/// means inactive. Planting-out starts at -1, so the pot follows the deciding curve until a
	/// rejection begins.
	/// </summary>
	private float _plantingInAnimationTime = 0;
	private float _plantingInAnimationDuration;
	private float _plantingOutAnimationTime = -1f;

	private float _plantingOutAnimationDuration;

	/// <summary>
	/// Set to the random wait length when planting-in ends, and used in Tick as the divisor that
	/// normalises the pot's deciding curve.
	/// </summary>
	private float _plantingInWaitingForDecisionDuration = 1f;
	/// <summary>
	/// Counts down from the random 1 to 2 seconds, and the decision is made on the frame it drops
	/// below zero.
	/// </summary>
	private float _plantingInWaitingForDecisionTime = 0;
	private float _plantingInCorrectAnimationTime = 0;
	private float _plantingInCorrectAnimationDuration;

	private float _plantingDecidingAnimationTime = 0;

	[Header("Planted deciding animation")]
	public Vector2AnimationCurve holeScalePlantedDecidingCurve;
	public Vector2AnimationCurve potScalePlantedDecidingCurve;

	[UnityEngine.Serialization.FormerlySerializedAs("potScaleDecidedCurve")]
	public AnimationCurve potScaleDecidedIncorrectPlanetCurve;
	[UnityEngine.Serialization.FormerlySerializedAs("potScaleDecidedCorrectPlanetCurve")]
	public AnimationCurve potScaleDecidedSproutComingOutCurve;

	/// <summary>
	/// Pot scale from the deciding curve. It freezes once a sprout or rejection phase starts, so
	/// those curves scale from the last deciding value.
	/// </summary>
	private Vector2 _potScaleDeciding;
	private Vector3 _holeExtraScaleRelease;

	private TopFloorFruitPotObjectManager _objectManager;
	private float _objectPlacedAnimationTime = 0;
	private float _objectExitTime = 0;
	private Vector3 _holeOriginalLocalScale;
	private Transform _holeTransform;
	private Vector3 _holePosition;

	private float _distanceLerp = 0f;

	private Transform _secondaryFeedbackTransform;

	/// <summary>
	/// Seconds since a plantable body was accepted, or -1 before that.
	/// </summary>
	private float _potScaleDecidedSproutComingOutTime = -1f;


	private TopFloorFruitPotAstronomicalBody _plantedObject;
	private bool _hasPlantedObject = false;
	private Vector3 _plantedObjectOriginalScale;
	private Vector3 _plantedInObjectScale;
	private Vector3 _plantedObjectOriginalPosition;
	private Quaternion _plantedObjectOriginalRotation;

	private Vector3 _plantingPositionTarget;
	/// <summary>
	/// Planting target kept relative to the pot top, so LateTick can rebuild the world target if
	/// the top moves.
	/// </summary>
	private Vector3 _plantingPositionTargetLocalToTop;

	/// <summary>
	/// Caches the hole transforms and the hole's original scale, and puts the planting target 0.2
	/// units below the hole's spawn pivot. Phase durations are the lengths of the offset curves, so
	/// editing those curves changes when phases end.
	/// </summary>
	public override void Setup()
	{
		_objectManager = Game.Instance.topFloor.fruitPotObjectManager;

		_holePosition = fruitPot.pot.hole.spawnPivot.position;
		_holeTransform = fruitPot.pot.hole.holeTransform;
		_secondaryFeedbackTransform = fruitPot.pot.hole.secondaryFeedbackTransform;
		_holeOriginalLocalScale = _holeTransform.localScale;

		_plantingPositionTarget = fruitPot.pot.hole.spawnPivot.position;
		_plantingPositionTarget.y -= 0.2f;

		_plantingPositionTargetLocalToTop = fruitPot.pot.bodyTop.bodyTopTransform.InverseTransformPoint(_plantingPositionTarget);

		_plantingInAnimationDuration = plantingInOffset.Duration();
		_plantingOutAnimationDuration = plantingOutOffset.Duration();
		_plantingInCorrectAnimationDuration = plantingInCorrectOffset.Duration();

		_plantingInHoleScale = 0f;
	}

	public override void Tick()
	{
		if (fruitPot.openingSequence.IsCompleted() && !fruitPot.openingSequence.IsDoingOpening())
		{
			TopFloorFruitPotAstronomicalBody touchedPlanet = null;
			if (!_hasPlantedObject)
			{
				// A new body is only looked for while the hole is empty. Once something is
				// planted, that body drives the feedback.
				touchedPlanet = _objectManager.GetClosestTouchedObject<TopFloorFruitPotAstronomicalBody>(_holeTransform.transform.position, 3.5f);
			}
			else
			{
				touchedPlanet = _plantedObject;
			}

			Vector3 finalScale = Vector3.zero;

			// evaluate hole scale for planet grab enter / exit feedback
			if (touchedPlanet != null)
			{
				// A zero timer means no body was near on the previous frame, so the open sound
				// plays once per approach.
				if (_objectPlacedAnimationTime == 0)
				{
					AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_potHole_openDueToPlanetGrabEffect);
				}

				_objectPlacedAnimationTime += Time.deltaTime;
				_objectExitTime = 0;

				Vector3 holePos = _holeTransform.position;
				Vector3 planetGrabPos = touchedPlanet.transform.position;	
				float distanceToHole = Vector3.Distance(planetGrabPos, holePos);
				const float maxDistance = 3.5f;

				//scale factor [0f, 1f], 1f means max distance
				float currentDistanceLerp = distanceToHole / maxDistance;

				float targetDistanceLerp = holePlaceFeedbackDistanceToScaleCurve.Evaluate(distanceToHole / maxDistance);

				// Eases toward the curve value at rate 10 per second, so the hole scale doesn't
				// jump when distance changes.
				_distanceLerp = Mathf.Lerp(_distanceLerp, targetDistanceLerp, Time.deltaTime * 10);

				// plant if close
				if (!_hasPlantedObject && currentDistanceLerp < 0.25f && planetGrabPos.y > holePos.y)
				{
					PlantObject(touchedPlanet);
				}

				_holeExtraScaleRelease = _distanceLerp * holeScaleProximityEnterFeedbackCurve.Evaluate(_objectPlacedAnimationTime);

				Utils.Add2D(ref finalScale, _holeExtraScaleRelease);
			}
			else // on release
			{
				// A non-zero timer means a body was near on the previous frame, so the close sound
				// plays once on release.
				if (_objectPlacedAnimationTime != 0)
				{
					AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_potHole_closeDueToPlanetReleaseEffect);
				}

				_objectExitTime += Time.deltaTime;
				_objectPlacedAnimationTime = 0;

				Vector2 exitScale = holeScaleProximityExitFeedbackCurve.Evaluate(_objectExitTime);

				// The exit curve scales the last enter feedback per axis, so the hole shrinks from
				// the size it had reached.
				Utils.Add2D(ref finalScale, Vector2.Scale(_holeExtraScaleRelease, exitScale));
			}

			if (_plantingInAnimationTime >= 0)
			{
				_plantingInHoleScale = holeScalePlantingInCurve.Evaluate(_plantingInAnimationTime);
			}

			// Outside a rejection the out timer is -1, so the out curve is evaluated at -1.
			float planting = _plantingInHoleScale * holeScalePlantingOutCurve.Evaluate(_plantingOutAnimationTime);

			finalScale.x += planting;
			finalScale.z += planting;

			Utils.Add2D(ref finalScale, fruitPot.cloudSpawner.holeSpawnScale);

			// Shrinks all hole feedback to zero over the sinking-in animation. Halfway through,
			// the factor is 0.5.
			finalScale *= Mathf.Lerp(1f, 0f, _plantingInCorrectAnimationTime / _plantingInCorrectAnimationDuration);

			// The wait timer counts down, and Mathf.Lerp clamps. The factor is 1 while 0.5 s or
			// more remain, 0.5 with 0.25 s left, and 0 after the decision.
			float plantingDecidingTimeNormalized = Mathf.Lerp(0f, 1f, _plantingInWaitingForDecisionTime / 0.5f);
			finalScale += holeScalePlantedDecidingCurve.EvaluateXYX(_plantingDecidingAnimationTime) * plantingDecidingTimeNormalized;

			Vector3 bottomScale = Vector3.zero;

			// Priority goes to the sprout phase, then a rejection, then the deciding wobble.
			if (_potScaleDecidedSproutComingOutTime >= 0)
			{
				float t = _potScaleDecidedSproutComingOutTime;
				_potScaleDecidedSproutComingOutTime += Time.deltaTime;

				// Fires the rotation only on the frame the sprout time crosses 1 second.
				if (t < 1 && _potScaleDecidedSproutComingOutTime >= 1)
				{
					fruitPot.cloudSpawner.AnimateRotation(Vector3.right, 0, 1);
				}
				bottomScale = _potScaleDeciding * potScaleDecidedSproutComingOutCurve.Evaluate(_potScaleDecidedSproutComingOutTime);
			}
			else if (_plantingOutAnimationTime >= 0)
			{
				float timeScale01 = _plantingOutAnimationTime / _plantingOutAnimationDuration;
				bottomScale = _potScaleDeciding * potScaleDecidedIncorrectPlanetCurve.Evaluate(timeScale01);
			}
			else if (_plantingOutAnimationTime < 0)
			{
				// Tracks the deciding curve normalised by the wait length. The value stored here
				// seeds the later sprout or rejection curves.
				_potScaleDeciding = potScalePlantedDecidingCurve.Evaluate(_plantingDecidingAnimationTime / _plantingInWaitingForDecisionDuration);
				bottomScale = _potScaleDeciding;
			}

			// The full pot scale goes to the opening sequence. The bottom gets half of it plus
			// small fractions of the hole's x and y scale.
			fruitPot.openingSequence.potPlantingExtraScale = bottomScale;
			bottomScale *= 0.5f;
			bottomScale.x += finalScale.x * 0.1f;
			bottomScale.y += finalScale.y * 0.05f;

			fruitPot.openingSequence.potPlantingBottomExtraScale = bottomScale;

			// Offsets add to the original scale, so zero offsets restore the hole exactly.
			_holeTransform.localScale = _holeOriginalLocalScale + finalScale;

			_secondaryFeedbackTransform.localScale = Vector3.one + finalScale * 0.4f;
		}
	}

	/// <summary>
	/// Re-enables cloud spawning and empties the hole for a new attempt.
	/// </summary>
	public override void OnActivated()
	{
		fruitPot.cloudSpawner.SetSpawningEnabled(true);
		_hasPlantedObject = false;
		_plantedObject = null;
	}

	public override void OnCompleted()
	{
		if (!_hasPlantedObject)
		{
			// Completing with an empty hole plants the object manager's planet, so OnCompleted
			// always leaves a body planted.
			PlantObject(Game.Instance.topFloor.fruitPotObjectManager.planet);
		}

		fruitPot.cloudSpawner.SpawnFromSides(true);
	}

	/// <summary>
	/// Clears the planted body, the sprout timer and the deciding time, and zeroes the extra pot
	/// scales handed to the opening sequence.
	/// </summary>
	public override void OnResetMagicObject()
	{
		if (_plantedObject != null)
		{
			_plantedObject = null;
			_hasPlantedObject = false;
		}
		_potScaleDecidedSproutComingOutTime = -1f;
		_plantingInHoleScale = 0;
		_plantingDecidingAnimationTime = 0;
		fruitPot.openingSequence.potPlantingExtraScale = Vector3.zero;
		fruitPot.openingSequence.potPlantingBottomExtraScale = Vector3.zero;
	}

	public override void LateTick()
	{
		// Animates only while a body is planted and the step isn't completed. The phases below are
		// checked in order within one frame: in, wait, out, correct.
		if (_hasPlantedObject && state != TopFloorSequenceState.Completed)
		{
			_plantingPositionTarget = fruitPot.pot.bodyTop.bodyTopTransform.TransformPoint(_plantingPositionTargetLocalToTop);

			if (_plantingInAnimationTime >= 0)
			{
				_plantingInAnimationTime += Time.deltaTime;

				float t0 = plantingInOffset.Evaluate(_plantingInAnimationTime);

				// LerpUnclamped lets curve values outside 0 to 1 overshoot past the target or the
				// original pose.
				_plantedObject.transform.SetPositionAndRotation(Vector3.LerpUnclamped(_plantedObjectOriginalPosition, _plantingPositionTarget, t0), Quaternion.LerpUnclamped(_plantedObjectOriginalRotation, Quaternion.identity, t0));

				Vector3 scale = _plantedObjectOriginalScale;

				Utils.Add2D(ref scale, plantingInScale.Evaluate(_plantingInAnimationTime));
				_plantedObject.transform.localScale = scale;
				// Remembered so the rejection can lerp scale between the original and the
				// planted-in size.
				_plantedInObjectScale = scale;

				// Planting-in has ended, so it starts the wait. The random length is copied into
				// the duration so the pot's deciding curve spans the whole wait.
				if (_plantingInAnimationTime > _plantingInAnimationDuration)
				{
					_plantingInAnimationTime = -1;
					_plantingDecidingAnimationTime = 0;
					_plantingInWaitingForDecisionTime = UnityEngine.Random.Range(1f, 2f);
					_plantingInWaitingForDecisionDuration = _plantingInWaitingForDecisionTime;

					if (!_plantedObject.isPlantable)
					{
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_genericPlanet_PutInPotNegativeFeedbackEffect);
					}
				}
			}

			if (_plantingInWaitingForDecisionTime > 0)
			{
				_plantingInWaitingForDecisionTime -= Time.deltaTime;
				_plantingDecidingAnimationTime += Time.deltaTime;

				_plantedObject.transform.SetPositionAndRotation(_plantingPositionTarget + Vector3.up * plantingDecidingOffset.Evaluate(_plantingDecidingAnimationTime), Quaternion.identity);

				// The decision runs once, on the frame the countdown passes zero.
				if (_plantingInWaitingForDecisionTime < 0)
				{
					if (_plantedObject.isPlantable)
					{
						// Plantable: starts the sinking-in animation and the pot's sprout curve.
						_plantingInCorrectAnimationTime = 0;
						_potScaleDecidedSproutComingOutTime = 0;

						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_plantedSeedPlanetEffect);
					}
					else
					{
						// Not plantable: starts the pop-out and nudges the cloud spawner in a
						// random direction.
						_plantingOutAnimationTime = 0;
						fruitPot.cloudSpawner.AnimateRotation(Utils.RandomDirection(), 0, Random.Range(0.1f, 0.2f));
					}
				}
			}

			//Normal update
			_plantedObject.OnPlantUpdate();

			if (_plantingOutAnimationTime >= 0)
			{
				_plantingOutAnimationTime += Time.deltaTime;

				_plantedObject.transform.SetPositionAndRotation(_plantingPositionTarget + Vector3.up * plantingOutOffset.Evaluate(_plantingOutAnimationTime), Quaternion.identity);

				Vector2 scaleOut = plantingOutScale.Evaluate(_plantingOutAnimationTime);
				Vector3 scale = new Vector3(0,0,0);
				scale.x = Mathf.LerpUnclamped(_plantedObjectOriginalScale.x, _plantedInObjectScale.x, scaleOut.x);

				scale.y = Mathf.LerpUnclamped(_plantedObjectOriginalScale.y, _plantedInObjectScale.y, scaleOut.y);
				// Z copies x, so the body's two horizontal axes stay equal during the pop-out.
				scale.z = scale.x;


				_plantedObject.transform.localScale = scale;

				// End of rejection: the hole is emptied and spawning resumes, so Tick can pick up
				// a new body next frame.
				if (_plantingOutAnimationTime > _plantingOutAnimationDuration)
				{
					_plantingOutAnimationTime = -1;
					_plantingDecidingAnimationTime = 0;
					_plantingInHoleScale = 0;
					_hasPlantedObject = false;
					_plantedObject.OnPlantEnd();
					_plantedObject = null;

					fruitPot.cloudSpawner.SetSpawningEnabled(true);
				}
			}

			if (_plantingInCorrectAnimationTime >= 0)
			{
				_plantingInCorrectAnimationTime += Time.deltaTime;

				Vector3 position = _plantingPositionTarget;
				position.y += plantingInCorrectOffset.Evaluate(_plantingInCorrectAnimationTime);
				_plantedObject.transform.SetPositionAndRotation(position, Quaternion.identity);

				// Once sinking-in finishes, the body is hidden and the step completes, which stops
				// LateTick from animating further.
				if (_plantingInCorrectAnimationTime > _plantingInCorrectAnimationDuration)
				{
					_plantedObject.StopParticles();
					_plantedObject.gameObject.SetActive(false);
					SetState(TopFloorSequenceState.Completed);
				}
			}
		}
	}

	/// <summary>
	/// Records the body's current transform as the start pose for the planting-in lerp. It starts
	/// planting-in with the out and correct phases inactive, releases the body's touch and disables
	/// cloud spawning until a rejection finishes.
	/// </summary>
	private void PlantObject(TopFloorFruitPotAstronomicalBody potObject)
	{
		_hasPlantedObject = true;
		_plantingInAnimationTime = 0;
		_plantingOutAnimationTime = -1;
		_plantingInCorrectAnimationTime = -1;

		_plantedObject = potObject;

		_plantedObjectOriginalScale = potObject.transform.localScale;
		_plantedObjectOriginalPosition = potObject.transform.position;
		_plantedObjectOriginalRotation = potObject.transform.rotation;

		potObject.ReleaseTouch();

		potObject.OnPlantStart();
		
		fruitPot.cloudSpawner.SetSpawningEnabled(false);

		AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_genericPlanet_putInPotStartEffect);
		
		fruitPot.cloudSpawner.AnimateRotation(Vector3.forward, 0, Random.Range(0.025f, 0.05f));
	}
}
