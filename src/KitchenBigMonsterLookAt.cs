/*
 * Aims the monster's three eyes each late tick at a target chosen by priority: a tap, then the
 * latest used hold point, then a random node inside the monster while suction or blow runs. Init
 * registers the eye white and pupil pairs found by name. LateTick asks UpdateLookat for a target
 * and passes it, with a flag that says whether one exists, to every registered eye. Each candidate
 * source keeps its own timestamps so that it starts after a short delay and lets go after a grace
 * period.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class KitchenBigMonsterLookAt : KitchenBigMonsterSubComponent
{
	// Config
	const float LOOK_AT_SPEED = 5f;

	// Runtime
	List<KitchenMonsterEye> _eyes;

	/// <summary>
	/// Passed to each eye when it is registered; changes after Init do not reach existing eyes.
	/// </summary>
	[Header("Offset")]
	public float eyesLookAtOffset = 0.3f;

	float _maxYForHoldPoint;
	
	const float HOLDPOINT_DELAY = 0.2f;
	const float HOLDPOINT_TIME = 2f;

	Transform _holdPoint;

	float _holdPointStartTimestamp;
	float _holdPointStopTimestamp;

	const float INSIDE_MONSTER_LOOKAT_DELAY = 0.5f;
	const float INSIDE_MONSTER_LOOKAT_STOP_DELAY = 0.5f;
	const float INSIDE_MONSTER_LOOKAT_TIME = 5f;
	readonly Vector3 INSIDE_MONSTER_OFFSET = new Vector3(0f, -0.5f, 0f);

	KitchenNodeMonster _insideMonsterLookAt;

	float _insideMonsterLookAtStartTimeStamp;
	float _insideMonsterLookAtNodeStartTime;
	float _insideMonsterLookAtTimeStamp;

    /// <summary>
    /// Creates the list on first use, so registration order sets update order.
    /// </summary>
    public void RegisterEye(Transform white, Transform pupil)
    {
        if(_eyes == null) { _eyes = new List<KitchenMonsterEye>(); }
        _eyes.Add(new KitchenMonsterEye(white, pupil, eyesLookAtOffset, LOOK_AT_SPEED));
    }

	//-----------------------------------------------------------------------------
	// Methods
	//-----------------------------------------------------------------------------
	public override void Init()
    {
        base.Init();
		
        // Eyes are looked up only in play mode; outside it the list stays null and
        // UpdateEyePoisitions returns early.
        if (Application.isPlaying) {
            Transform mTrans = monster.transform;

            // Get eyes
            RegisterEye(
                mTrans.FindRecursively("l_eye_white_GEO"),
                mTrans.FindRecursively("l_eye_pupilOpen_GEO")
            );
            RegisterEye(
                mTrans.FindRecursively("m_eye_white_GEO"),
                mTrans.FindRecursively("m_eye_pupilOpen_GEO")
            );
            RegisterEye(
                mTrans.FindRecursively("r_eye_white_GEO"),
                mTrans.FindRecursively("r_eye_pupilOpen_GEO")
            );
        }
	}

	public override void LateTick() {
		base.LateTick();
		Vector3 targetLookAt;
		// The result is passed on even when no target exists; the eyes get Vector3.zero with the
		// flag false.
		bool haveTarget = UpdateLookat(out targetLookAt);
		UpdateEyePoisitions(targetLookAt, haveTarget);
	}

	void UpdateEyePoisitions(Vector3 targetLookAt, bool haveTarget)
    {
        if (_eyes == null)
            return;

        for (int i = 0; i < _eyes.Count; ++i)
            _eyes[i].Update(targetLookAt, haveTarget);
	}

	bool UpdateLookat(out Vector3 targetLookAt) {
		// UpdateTapped always returns false, so in practice hold points win, then inside nodes.
		if (UpdateTapped(out targetLookAt)) return true;
		else if (UpdateHoldPoint(out targetLookAt)) return true;
		else if (UpdateLookAtInsideMonster(out targetLookAt)) return true;

		targetLookAt = Vector3.zero;
		return false;
	}

	float CalculateCombinedWorldAngle(Vector3 targetLookAt) {
		return 0;
	}

	bool UpdateHoldPoint(out Vector3 targetLookAt) {
		// Holdpoint
		Transform newHoldPoint = monster.holdPoints.GetLatestUsedHoldPointTransform();

		if (newHoldPoint != null) {
			// The start time is set only when a hold point appears after none; the stop time
			// refreshes on every held frame.
			if (_holdPoint == null) _holdPointStartTimestamp = Time.time;
			_holdPointStopTimestamp = Time.time;

			_holdPoint = newHoldPoint;
		}

		// For example, holding from t=1 looks from t=1.2, and releasing at t=3 keeps looking at
		// the last point until t=5.
		if (_holdPoint != null && Time.time - _holdPointStartTimestamp > HOLDPOINT_DELAY && Time.time - _holdPointStopTimestamp < HOLDPOINT_TIME) {
			targetLookAt = _holdPoint.position;
			return true;
		}

		// Cleared only after the 2 s grace has run out, because an active look returns above.
		if (newHoldPoint == null) {
			_holdPoint = null;
		}

		targetLookAt = Vector3.zero;
		return false;
	}

	bool UpdateLookAtInsideMonster(out Vector3 targetLookAt) {
		if (monster.nodes.Count > 0) {
			if (monster.physics.IsSuctionActive() || monster.physics.IsBlowActive()) {
				// A new random node is picked when none is chosen or every 5 s while suction or
				// blow continues.
				if (_insideMonsterLookAt == null || Time.time - _insideMonsterLookAtNodeStartTime > INSIDE_MONSTER_LOOKAT_TIME) {
					if (_insideMonsterLookAt == null) {
						_insideMonsterLookAtStartTimeStamp = Time.time;
					}

					_insideMonsterLookAt = SelectRandomInsideNode();
					_insideMonsterLookAtNodeStartTime = Time.time;
				}

				_insideMonsterLookAtTimeStamp = Time.time;
			}

			// Starts 0.5 s after the first pick and holds until 0.5 s after suction and blow stop,
			// aiming half a unit below the node.
			if (_insideMonsterLookAt != null && Time.time - _insideMonsterLookAtStartTimeStamp > INSIDE_MONSTER_LOOKAT_DELAY && Time.time - _insideMonsterLookAtTimeStamp < INSIDE_MONSTER_LOOKAT_STOP_DELAY) {
				targetLookAt = _insideMonsterLookAt.transform.position + INSIDE_MONSTER_OFFSET;
				return true;
			}

			if (_insideMonsterLookAt != null && Time.time - _insideMonsterLookAtTimeStamp > INSIDE_MONSTER_LOOKAT_STOP_DELAY) {
				_insideMonsterLookAt = null;
			}
		}

		targetLookAt = Vector3.zero;
		return false;
	}

	KitchenNodeMonster SelectRandomInsideNode() {

		if (monster.nodes.Count == 0) {
			return null;
		}

		// The int Random.Range excludes its upper bound, so every index in the list can be picked.
		return monster.nodes[Random.Range(0, monster.nodes.Count)];
	}

	bool UpdateTapped(out Vector3 targetLookAt) {
		targetLookAt = Vector3.zero;
		return false;
	}

	//-----------------------------------------------------------------------------
	// Touches
	//-----------------------------------------------------------------------------
    public override void OnTouchEnd(STTouch touch)
    {
    }
}
