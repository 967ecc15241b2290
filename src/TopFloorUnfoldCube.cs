/*
 * Runs a cube-unrolling puzzle in which each accepted touch rolls the cube one cell about a bottom
 * edge. DropBaseFace judges each roll: it lays the face under the cube on the floor or picks a
 * lying face back up, and _droppedFaceCount tracks the net change. When all faces but one are
 * down, a two-second ending runs with pulsing inner cubes and a rising loop.
 * TransitionToNextPuzzle then throws inner cube 0 toward the rhythm cube, and the puzzle reports
 * completion. The nested classes read the ending timer and the last valid pivot and axis.
 */
using UnityEngine;

public class TopFloorUnfoldCube : TopFloorCubePuzzleBase
{
	[Header("References")]
	public Transform graphicsPivot;
	public Transform particlesPivot;
	public Transform[] cubeLevels;
	private InsideCube[] _insideCubes;

	[Header("Faces")]
	public Transform[] facesTransform;
	private CubeFace[] _faces;
	public Material faceMaterial;
	public PlateOffsetInfo[] plateOffsetInfos;

	[Header("Faces debug")]
	public bool setValuesPerFrameOnEditor;

	private float _floorLevel;
	private SASource _endingLoopSource;

	[Header("Interaction")]
	public AnimationCurve moveRotationCurve;
	public AnimationCurve incorrectMoveRotationCurve;
	private float _moveAnimationDuration;
	private float _incorrectMoveAnimationDuration;
	private float _moveAnimationTime = -1f;

	private STTouch _touch;
	private bool _isCompleted;

	private Vector3 _touchStartPosition;
	private Vector3 _movementPivot;
	private Vector3 _movementAxis;
	private Vector3 _lastValidMovementPivot;
	private Vector3 _lastValidMovementAxis;
	private float _prevAngle;

	private AnimationCurve _movementCurve;
	private float _movementCurveDuration;

	[Header("Ending")]
	public AnimationCurve endingScaleLoopCurve;
	private float _endingAnimationDuration = 2f;
	private float _endingAnimationTime = -1f;

	[Header("Transition To Next Puzzle")]
	public TransitionToNextPuzzle transitionToNextPuzzle;

	private Vector3 _originalPosition;
	private Quaternion _originalRotation;

	private int _droppedFaceCount;

	public override void Init()
	{
		// The array index becomes cubeLevel, which sets spring stiffness, drift limit and pulse
		// phase; index 0 is the object the transition throws.
		_insideCubes = new InsideCube[cubeLevels.Length];
		for (int i = 0; i < _insideCubes.Length; i++)
		{
			InsideCube insideCube = new InsideCube();
			insideCube.cubeLevel = i;
			insideCube.transform = cubeLevels[i];
			InitSubComponent<InsideCube>(ref insideCube);
			_insideCubes[i] = insideCube;
		}

		// Faces and the material copy exist only in play mode, so outside it _faces stays null;
		// OnCompleted checks for that, while ActiveTick and the face searches assume play mode.
		if (Application.isPlaying)
		{
			_floorLevel = RootBehaviour<Game>.Instance.topFloor.tableTransform.position.y;
			faceMaterial = new Material(faceMaterial);
			SetFaceMaterialValues();

			_faces = new CubeFace[facesTransform.Length];
			for (int i = 0; i < _faces.Length; i++)
			{
				CubeFace face = new CubeFace();
				InitPublicSubComponent<CubeFace>(ref face);
				face.transform = facesTransform[i];
				_faces[i] = face;
			}
		}
		InitSubComponent<TransitionToNextPuzzle>(ref transitionToNextPuzzle);
	}

	/// <summary>
	/// Caches each plate's world position on its PlateOffsetInfo, which GetPlateOffsetAt reads, and
	/// writes it to _PlatePosition0, 1 and so on; the matching _PlateOffsetInfo vector packs
	/// radius, distLerp and heightOffset into x, y and z.
	/// </summary>
	public void SetFaceMaterialValues()
	{
		TopFloor topFloor = RootBehaviour<Game>.Instance.topFloor;
		for (int i = 0; i < plateOffsetInfos.Length; i++)
		{
			PlateOffsetInfo plateOffsetInfo = plateOffsetInfos[i];
			plateOffsetInfo.platePosition = topFloor.plateManager.GetPlate(plateOffsetInfo.plateTarget).transform.position;
			faceMaterial.SetVector("_PlatePosition" + i, plateOffsetInfo.platePosition);
			faceMaterial.SetVector("_PlateOffsetInfo" + i, new Vector4(plateOffsetInfo.radius, plateOffsetInfo.distLerp, plateOffsetInfo.heightOffset, 0f));
		}
	}

	public override void Setup()
	{
		_moveAnimationDuration = moveRotationCurve.Duration();
		_incorrectMoveAnimationDuration = incorrectMoveRotationCurve.Duration();

		_originalPosition = trans.position;
		_originalRotation = trans.rotation;
	}

	public override void OnActivated()
	{
		graphicsPivot.gameObject.SetActive(true);
		_isCompleted = false;

		RootBehaviour<Game>.Instance.topFloor.travellersManager.SetIdleLow(true);
	}

	public override void OnCompleted()
	{
		// Undoes everything a play-through changed (transition, face parenting and shadows, pose,
		// touch, ending timer, drop count) so the puzzle can run again.
		transitionToNextPuzzle.OnCompleted();
		if (_faces != null)
		{
			for (int i = 0; i < _faces.Length; i++)
			{
				_faces[i].Reset();
			}
		}

		trans.position = _originalPosition;
		trans.rotation = _originalRotation;
		graphicsPivot.gameObject.SetActive(false);
		
		_touch = null;
		_isCompleted = true;
		_endingAnimationTime = -1f;
		_droppedFaceCount = 0;

		RootBehaviour<Game>.Instance.topFloor.travellersManager.SetIdleLow(false);
	}

	public override bool IsCompleted()
	{
		return _isCompleted;
	}

	/// <summary>
	/// Applies a roll incrementally, turning by the change in curve value each frame so the total
	/// turn matches the curve; if the curve read 30 last frame and 55 now, the cube turns another
	/// 25 degrees. A negative time means no roll, which also reopens OnTouchStart.
	/// </summary>
	public override void Tick()
	{
		if (_moveAnimationTime >= 0f)
		{
			_moveAnimationTime += Time.deltaTime;
			float angle = _movementCurve.Evaluate(_moveAnimationTime);
			trans.RotateAround(_movementPivot, _movementAxis, -Mathf.DeltaAngle(angle, _prevAngle));
			_prevAngle = angle;
			if (_moveAnimationTime > _movementCurveDuration)
			{
				_moveAnimationTime = -1f;
			}
		}
	}

	public override void ActiveTick()
	{
		// Completed the initial movements, all that is left is to move the topmost face
		// Initiate the ending
		if (_droppedFaceCount == _faces.Length - 1)
		{
			// Start
			if (_endingAnimationTime < 0f)
			{
				// The ending starts when the drop count is one less than the face count, for
				// example five of six; this block runs once per attempt because the timer is then
				// non-negative.
				_endingAnimationTime = 0f;
				AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.unfoldCube_endingStartEffect, 0f, -1f, -1f);
				RootBehaviour<Game>.Instance.topFloor.travellersManager.ReactionObject();
            }

			_endingAnimationTime += Time.deltaTime;
			// StartTransition is called every frame after the two seconds but initialises only on
			// its first call; confetti likewise plays only on the first finished frame.
			if (_endingAnimationTime > _endingAnimationDuration)
			{
				// Move ball forward
				transitionToNextPuzzle.StartTransition();

				if (transitionToNextPuzzle.IsFinished())
				{
					// And we wait until it arrives
		            if (!_isCompleted)
		            {
						PlayConfettiAt(particlesPivot.position);
					}
					_isCompleted = true;
				}
			}
		}
		else
		{
			// Cancel ending
			if (_endingAnimationTime > 0f) {
				// A pick-up roll drops the count below the threshold. The cancel sound plays only
				// if the timer had advanced, and the reset to -1 lets the start effects play
				// again.
				AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.unfoldCube_endingCancelEffect, 0f, -1f, -1f);
			}

			_endingAnimationTime = -1f;
		}

		// Sound loop while ending SFX
		if (_endingAnimationTime >= 0f && _endingAnimationTime < _endingAnimationDuration) {
			// Over the two seconds, t goes from 0 to 1, the note from -1 to 2 and the scalar from
			// 0.5 to 2, so at one second the scalar is 1.25; the returned source is kept for the
			// next frame's PlayLoop.
			float t = _endingAnimationTime / _endingAnimationDuration;
			float pitch = Mathf.Lerp(Utils.ComputeNotePitch(-1), Utils.ComputeNotePitch(2), t);
			float pitchScalar = Mathf.Lerp(0.5f, 2f, t);

			_endingLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.unfoldCube_endingLoop, _endingLoopSource, 0f, pitchScalar, pitch);
		}
	}

	/// <summary>
	/// Judges a roll from currentPosition to nextPosition. A face matches at squared distance under
	/// 0.05, about 0.22 units: a lying face at the destination, an attached face at the flat edge
	/// midpoint, or any face at the centre. Without a centre face plus one of the others, it
	/// returns false and changes nothing.
	/// </summary>
	private bool DropBaseFace(Vector3 currentPosition, Vector3 nextPosition)
	{
		float floorLevel = _floorLevel + 0.01f;

		CubeFace faceNextStep = null;
		CubeFace faceAfter = null;
		CubeFace faceInBetween = null;
		for (int i = 0; i < _faces.Length; i++)
		{
			CubeFace face = _faces[i];
			Vector3 facePosition = face.transform.position;

			if (face.isDropped)
			{
				Vector3 toNext = nextPosition - facePosition;
				float previousDistSqr = toNext.sqrMagnitude;
				if (previousDistSqr < 0.05f)
				{
					faceNextStep = face;
				}
			}
			else
			{
				Vector3 toNext = ((currentPosition + nextPosition) * 0.5f) - facePosition;
				toNext.y = 0f;
				float nextDistSqr = toNext.sqrMagnitude;
				if (nextDistSqr < 0.05f)
				{
					faceInBetween = face;
				}
			}

			float currentDistSqr = (currentPosition - facePosition).sqrMagnitude;
			if (currentDistSqr < 0.05f)
			{
				faceAfter = face;
			}
		}

		if (faceAfter != null && (faceInBetween != null || faceNextStep != null))
		{
			int droppedInfo = 0;
			// With no lying face at the destination, the roll counts as a drop, and the centre
			// face is laid down unless CanFaceBeDropped refuses, which rejects the whole roll.
			if (faceNextStep == null)
			{
				droppedInfo = 1;
				if (!faceAfter.isDropped)
				{
					if (CanFaceBeDropped(faceAfter, currentPosition, nextPosition - currentPosition))
					{
						faceAfter.DropFace();
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				// Rolling onto a lying face counts as a pick-up, and the centre face is reattached
				// if it was lying; either way the count moves by one per valid roll.
				droppedInfo = -1;
				if (faceAfter.isDropped)
				{
					faceAfter.StickFace();
				}
			}

			_droppedFaceCount += droppedInfo;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the first attached face in array order, or null once every face is dropped;
	/// StartTransition rotates this face.
	/// </summary>
	public Transform GetBottomFaceTransform()
	{
		for (int i = 0; i < _faces.Length; i++)
		{
			if (_faces[i].isDropped == false)
			{
				return _faces[i].transform;
			}
		}

		return null;
	}

	/// <summary>
	/// Picks the nearest plate on the flat plane, then lerps from heightOffset to 0 as the flat
	/// distance goes from radius to radius plus distLerp. Lerp clamps, so with the defaults a
	/// distance of 1.45 gives 0.14, 1.3 or less gives 0.28, and 1.6 or more gives 0. This needs at
	/// least one entry.
	/// </summary>
	public float GetPlateOffsetAt(Vector3 position)
	{
		PlateOffsetInfo plateInfo = plateOffsetInfos[0];
		float minSqrDist = float.MaxValue;

		for (int i = 0; i < plateOffsetInfos.Length; i++)
		{
			Vector3 plateDiff = plateOffsetInfos[i].platePosition - position;
			float sqrDist = (plateDiff.x * plateDiff.x) + (plateDiff.z * plateDiff.z);
			if (sqrDist < minSqrDist)
			{
				minSqrDist = sqrDist;
				plateInfo = plateOffsetInfos[i];
			}
		}

		Vector3 diff = plateInfo.platePosition - position;
		float dist = Mathf.Sqrt(diff.x * diff.x + diff.z * diff.z);
		float t = Mathf.Lerp(plateInfo.heightOffset, 0f, (dist - plateInfo.radius) / plateInfo.distLerp);

		return t;
	}

	/// <summary>
	/// Looks for other attached faces, compared on the flat plane with squared distance under 0.02,
	/// at five spots: half a step ahead, half a step behind, the spot itself, and half a step to
	/// either side. The side offset is the half step turned 90 degrees about the vertical. The drop
	/// is refused only when faces sit ahead and behind while the spot and both sides are empty.
	/// </summary>
	private bool CanFaceBeDropped(CubeFace face, Vector3 position, Vector3 movementDirection)
	{
		CubeFace offsetPositive1 = null;
		CubeFace offsetPositive2 = null;
		CubeFace offsetZero = null;
		CubeFace offsetNegative1 = null;
		CubeFace offsetNegative2 = null;

		movementDirection *= 0.5f;
		Vector3 posP1 = position + movementDirection;
		Vector3 posN1 = position - movementDirection;
		Vector3 posZ = position;

		Vector3 posRot = new Vector3(-movementDirection.z, movementDirection.y, movementDirection.x);
		Vector3 posP2 = position + posRot;
		Vector3 posN2 = position - posRot;

		for (int i = 0; i < _faces.Length; i++)
		{
			CubeFace otherFace = _faces[i];
			if (face == otherFace || otherFace.isDropped)
			{
				continue;
			}

			Vector3 pos = otherFace.transform.position;
			pos.y = position.y;
			if ((pos - posN1).sqrMagnitude < 0.02f)
			{
				offsetPositive1 = otherFace;
			}
			else if ((pos - posP1).sqrMagnitude < 0.02f)
			{
				offsetPositive2 = otherFace;
			}
			else if ((pos - posZ).sqrMagnitude < 0.02f)
			{
				offsetZero = otherFace;
			}
			else if ((pos - posP2).sqrMagnitude < 0.02f)
			{
				offsetNegative1 = otherFace;
			}
			else if ((pos - posN2).sqrMagnitude < 0.02f)
			{
				offsetNegative2 = otherFace;
			}
		}

		return !(offsetZero == null && offsetPositive1 != null && offsetPositive2 != null && offsetNegative1 == null && offsetNegative2 == null);
	}

	/// <summary>
	/// Takes one touch at a time, and only near the cube with no transition and no roll running. It
	/// picks an axis, places the pivot on the bottom edge toward the roll, runs DropBaseFace and
	/// starts the valid or rejected curve with a pitched sound.
	/// </summary>
	public override void OnTouchStart(STTouch touch)
	{
		if (_touch == null && IsInterestedInTouch(touch) && _moveAnimationTime < 0f)
		{
			_touch = touch;
			_touch.Used = true;

			Vector3 originalMovementAxis = _movementAxis;
			Vector3 originalMovementPivot = _movementPivot;

			// Use plane or direction where properly
			Vector3 center = graphicsPivot.position;
			float pivotHeight = _movementPivot.y;

			center.y = _floorLevel;
			float mul = 1f;

			Ray ray = touch.ToRay();
			RaycastHit hit;
			bool usedRaycast = false;
			// A Stairs-layer hit on a near-vertical surface (|normal.y| under 0.1) gives a
			// horizontal axis perpendicular to its normal; otherwise the fallback below decides.
			if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("Stairs")))
			{
				Vector3 normal = hit.normal.normalized;
				if (Mathf.Abs(normal.y) < 0.1f)
				{
					_movementAxis = new Vector3(-normal.z, 0f, normal.x);
					usedRaycast = true;
				}
			}

			if (usedRaycast == false)
			{
				_touchStartPosition = TouchToPosition(touch);
				Direction direction;
				// The touch's side of the cube picks a diagonal axis, and a touch above the
				// previous pivot height (the floor, or 0 before any touch) turns it 90 degrees; on
				// the right, normalised (-1,0,1) becomes about (0.71,0,0.71).
				if (_touchStartPosition.x < trans.position.x)
				{
					_movementAxis = new Vector3(-1f, 0f, -1f);
					mul = -1f;
					direction = Direction.LeftUp;
				}
				else
				{
					_movementAxis = new Vector3(-1f, 0f, 1f);
					direction = Direction.RightUp;
				}
				_movementAxis.Normalize();

				if (_touchStartPosition.y > pivotHeight)
				{
					_movementAxis = new Vector3(_movementAxis.z * mul, 0f, -_movementAxis.x * mul);
					if (direction == Direction.LeftUp)
					{
						direction = Direction.LeftDown;
					}
					else
					{
						direction = Direction.RightDown;
					}
				}
			}

			// dirC is the axis turned 90 degrees on the floor, so with axis (0,0,1) and centre
			// (0,f,0), newCenter is (-1,f,0) and the pivot (-0.5,f,0).
			Vector3 dirC = new Vector3(-_movementAxis.z, 0f, _movementAxis.x);
			Vector3 newCenter = center + dirC;
			_movementPivot = center + dirC * 0.5f;
			_moveAnimationTime = 0f;
			_prevAngle = 0f;

			bool valid = DropBaseFace(center, newCenter);
			if (valid)
			{
				_movementCurve = moveRotationCurve;
				_movementCurveDuration = _moveAnimationDuration;

				_lastValidMovementAxis = _movementAxis;
				_lastValidMovementPivot = _movementPivot;
			}
			else
			{
				_movementCurve = incorrectMoveRotationCurve;
				_movementCurveDuration = _incorrectMoveAnimationDuration;

				// Once the ending has run past two seconds, a rejected touch is discarded with no
				// roll and no sound, and axis and pivot are restored; an idle timer of -1 gives a
				// negative ratio, so this never applies then.
				if (((_endingAnimationTime / _endingAnimationDuration) > 1f))
				{
					_moveAnimationTime = -1f;
					_touch = null;

					_movementAxis = originalMovementAxis;
					_movementPivot = originalMovementPivot;
					return;
				}
			}

			float pan = AudioManager.GetPan(Camera.main.WorldToScreenPoint(center).x);
			// With two dropped faces and newCenter (1.4, f, 0.8), the note is 2 - 3 + 1 + 1 = 1;
			// rejected rolls double the pitch, one octave up.
			int xi = (int)newCenter.x;
			int zi = (int)(newCenter.z * 1.5f);

			float pitch = Utils.ComputeNotePitch(_droppedFaceCount - 3 + xi + zi);
			if (!valid)
			{
				pitch *= 2f;
            }

			AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.unfoldCube_movementEffect, pan, -1f, pitch);
		}
	}

	private Vector3 TouchToPosition(STTouch touch)
	{
		return touch.ScreenPositionAtZ(graphicsPivot.position.z);
	}

	/// <summary>
	/// The touch, projected to the cube's depth, must lie within 5 units of it.
	/// </summary>
	private bool IsInterestedInTouch(STTouch touch)
	{
		if (transitionToNextPuzzle.IsTransitioning())
		{
			return false;
		}

		Vector3 pos = graphicsPivot.position;
		return Vector3.Distance(touch.ScreenPositionAtZ(pos.z), pos) < 5f;
	}

	public override void OnTouchEnd(STTouch touch)
	{
		if (touch == _touch)
		{
			_touch = null;
		}
	}

	/// <summary>
	/// Setup assumes child index 1 is the shadow pivot and gives the first renderer found the
	/// instance material.
	/// </summary>
	private class CubeFace : SubComponent
	{
		public Transform transform;

		private Collider _collider;
		private Transform _originalParent;

		private Vector3 _originalPosition;
		private Quaternion _originalRotation;

		public bool isDropped;

		private ShadowManager.Shadow _shadow;
		private Transform _shadowPivot;
		private TopFloorUnfoldCube _unfoldCube;

		public override void Setup()
		{
			_unfoldCube = master as TopFloorUnfoldCube;

			_originalParent = transform.parent;
			_collider = transform.GetComponent<Collider>();

			_originalPosition = transform.localPosition;
			_originalRotation = transform.localRotation;

			_shadowPivot = transform.GetChild(1);

			Renderer renderer = transform.GetComponentInChildren<Renderer>();
			renderer.sharedMaterial = _unfoldCube.faceMaterial;
		}

		public void DropFace()
		{
			// Unparenting keeps the world pose, so the face stays on the floor while the cube
			// rolls on; the shadow is made once and kept until Reset.
			transform.parent = null;
			_collider.enabled = false;
			isDropped = true;

			if (_shadow == null)
			{
				_shadow = _unfoldCube.DoShadowFor(_shadowPivot);
			}
		}

		public void StickFace()
		{
			transform.parent = _originalParent;
			_collider.enabled = true;
			isDropped = false;
		}

		public void Reset()
		{
			transform.parent = _originalParent;
			transform.localPosition = _originalPosition;
			transform.localRotation = _originalRotation;
			_collider.enabled = true;
			isDropped = false;

			if (_shadow != null)
			{
				_shadow.DestroyWithAnimation();
                _shadow = null;
			}
		}
	}

	/// <summary>
	/// Trails its parent on a damped spring; _position holds the spring result, and the plate lift
	/// goes only to the transform, so it never feeds back.
	/// </summary>
	public class InsideCube : SubComponent
	{
		public Transform transform;
		public int cubeLevel;

		private TopFloorUnfoldCube _unfoldCube;

		private Vector3 _position;
		private Vector3 _localPosition;
		private Vector3 _originalLocalScale;

		private Quaternion _originalRotation;

		private Transform _parent;
		private Vector3 _velocity;

		public override void Setup()
		{
			_unfoldCube = master as TopFloorUnfoldCube;

			_parent = transform.parent;
			_localPosition = transform.localPosition;
			_originalRotation = transform.rotation;
			_originalLocalScale = transform.localScale;
		}

		public override void Tick()
		{
			// First compute actual target position of the object according to
			// parent movement
			Vector3 targetPosition = _parent.TransformPoint(_localPosition);
			
			// Approach actual target position elastically
			float layerScalar = cubeLevel / 1f;

			Vector3 diff = targetPosition - _position;
			float friction = 20f;
			// layerScalar equals cubeLevel and Lerp clamps, so level 0 gets stiffness 300 and
			// deeper levels 600; the step is capped at 1/15 s.
			float springStrength = 300f * Mathf.Lerp(1f, 2f, layerScalar);
			float deltaTime = Mathf.Min(1f / 15f, Time.deltaTime);

			_velocity -= _velocity * Mathf.Min(1f, deltaTime * friction);
			_velocity += diff * (springStrength * deltaTime);
			_velocity = Vector3.ClampMagnitude(_velocity, 1000f);

			// Apply range and fade
			Vector3 newPosition = _position + _velocity * deltaTime;

			Vector3 offsetFromTarget = newPosition - targetPosition;

			// Level 0 may drift 0.25 from its target with fade 0.2; deeper levels may drift 0.1
			// with fade 0.1.
			float maxDistance = Mathf.Lerp(0.25f, 0.1f, layerScalar);
			float fade = Mathf.Lerp(0.2f, 0.1f, layerScalar);
			newPosition = targetPosition + offsetFromTarget.normalized * Utils.SoftClampPositional(offsetFromTarget.magnitude, new Vector2(-42f, maxDistance), fade);
			_velocity = (newPosition - _position) / Time.deltaTime;
			_position = newPosition;

			// Apply plate offset
			newPosition.y += _unfoldCube.GetPlateOffsetAt(newPosition);

			// Set all properties
			transform.SetPositionAndRotation(newPosition, _originalRotation);

			// Apply ending scale pulsating
			float relativeTime = _unfoldCube._endingAnimationTime / _unfoldCube._endingAnimationDuration;
			// The pulse runs 2 to 4 times faster as progress squared grows, each level 0.25 later;
			// at one second the speed is 2.5, so level 1 samples 2.75.
			float actualEndingTime = _unfoldCube._endingAnimationTime * (Mathf.Lerp(2f, 4f, Mathf.Pow(relativeTime, 2f)));
			transform.localScale = _originalLocalScale + Vector3.one * _unfoldCube.endingScaleLoopCurve.Evaluate(actualEndingTime + cubeLevel * 0.25f);
		}
	}

	private enum Direction
	{
		LeftUp,
		RightUp,
		LeftDown,
		RightDown
	}

	[System.Serializable]
	public class PlateOffsetInfo
	{
		public TopFloorPlateTarget plateTarget;
		[System.NonSerialized]
		public Vector3 platePosition;

		public float radius = 1.3f;
		public float heightOffset = 0.28f;
		public float distLerp = 0.3f;
	}

	/// <summary>
	/// Moves inner cube 0 to the rhythm cube's start position farthest from the first attached face
	/// while rotating that face about the last valid roll pivot and axis.
	/// </summary>
	[System.Serializable]
	public class TransitionToNextPuzzle : SubComponent
	{
		[Header("Animations")]
		public AnimationCurve bottomFaceRotationCurve;
		public Vector2AnimationCurve insideBallOffsetCurve;

		private TopFloorUnfoldCube _unfoldCube;
		private float _transitionAnimationTime = -1f;
		private float _transitionAnimationDuration;

		private Vector3 _startingPosition;
		private Vector3 _targetPosition;

		private Quaternion _bottomFaceOriginalRotation;
		private Vector3 _bottomFaceOriginalPosition;

		private Transform _bottomFace;
		private Transform _insideBall;

		private float _prevAngle;

		public override void Setup()
		{
			_unfoldCube = master as TopFloorUnfoldCube;
			_transitionAnimationDuration = insideBallOffsetCurve.x.Duration();
		}

		public void OnCompleted()
		{
			if (_transitionAnimationTime >= 0f)
			{
				_bottomFace.rotation = _bottomFaceOriginalRotation;
				_bottomFace.position = _bottomFaceOriginalPosition;
				_insideBall.position = _startingPosition;
			}
			_transitionAnimationTime = -1f;
		}

		public void Reset()
		{
			_transitionAnimationTime = -1f;
		}

        /// <summary>
        /// The timer keeps growing after the transition finishes, so touches stay blocked until
        /// OnCompleted or Reset set it to -1.
        /// </summary>
        public bool IsTransitioning()
        {
            return _transitionAnimationTime >= 0f;
        }

		public void StartTransition()
		{
			// Only the first call initialises; this expects an attached face, since
			// GetBottomFaceTransform returns null once all are dropped.
			if (_transitionAnimationTime < 0f)
			{
				_transitionAnimationTime = 0f;

				// Compute target and starting position

				_insideBall = _unfoldCube._insideCubes[0].transform;
				_startingPosition = _insideBall.position;
				_bottomFace = _unfoldCube.GetBottomFaceTransform();
				_bottomFaceOriginalRotation = _bottomFace.rotation;
				_bottomFaceOriginalPosition = _bottomFace.position;
				_targetPosition = (RootBehaviour<Game>.Instance.topFloor.cube.rythmCube.puzzleBase as TopFloorRythmCube).GetStartingPositionFarthestTo(
					_bottomFace.position
				);

				_prevAngle = 0f;

				float pan = AudioManager.GetPan(_startingPosition, RootBehaviour<Game>.Instance.mainCamera);
				AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.unfoldCube_spitOutBallEffect, pan, -1f, -1f);
				AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.unfoldCube_spitOutBallSwooshEffect, pan, -1f, -1f);
			}
		}

		public bool IsFinished()
		{
			return _transitionAnimationTime >= _transitionAnimationDuration;
		}

		public override void Tick()
		{
			if (_transitionAnimationTime >= 0f)
			{
				_transitionAnimationTime += Time.deltaTime;

				// The x curve gives the path ratio; the y curve, read over normalised time, lifts
				// the ball, never below the target height.
				float runRatio = insideBallOffsetCurve.x.Evaluate(_transitionAnimationTime);

				// Move inside ball
				Vector3 targetPos = Vector3.Lerp(_startingPosition, _targetPosition, runRatio);
				targetPos.y = Mathf.Max(_targetPosition.y, _startingPosition.y + insideBallOffsetCurve.y.Evaluate(_transitionAnimationTime / _transitionAnimationDuration));
				_insideBall.position = targetPos;

				// Rotate bottom face to go downwards
				float angle = -bottomFaceRotationCurve.Evaluate(_transitionAnimationTime);
				// Turning by the change each frame makes the face's total turn equal minus the
				// curve value.
				_bottomFace.RotateAround(_unfoldCube._lastValidMovementPivot, _unfoldCube._lastValidMovementAxis, Mathf.DeltaAngle(_prevAngle, angle));
				_prevAngle = angle;
			}
		}
	}
}
