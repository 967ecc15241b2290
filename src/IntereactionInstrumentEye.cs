/*
 * Drag instrument for an eye. While the eye is held, the eye socket bone follows the dragged bone.
 * Once the drag distance reaches the reposition clamp, the eye pops out and the string root bone
 * returns to its real position. Releasing within range snaps the eye back with a sound and an
 * optional monster animation. Each late frame also pushes the socket's depth according to
 * horizontal drag, and blends the socket scale between the selection and unselection curves. Eye
 * lid bones stay hidden for as long as a touch is held.
 */
using UnityEngine;
using UnityEngine.Audio;

public class IntereactionInstrumentEye : InteractionInstrumentDrag 
{
	[Header("Eye Socket")]
	public BoneControllerObject eyeSocketController;
	public AnimationCurve eyeSocketPushCurve;
	private float _eyeSocketPushSmoothZ;

	[Header("Eye String")]
	public string eyeStringRootName;
    public BoneHookupEnum eyeStringRootBone;
	private Transform _eyeStringRootTransform;
	private Vector3 _eyeStringRootInitLocalPosition;

	[Header("Eye Lid")]
    public BoneHookupEnum[] eyeLidContent;
	private GameObject[] _eyeLidGOS;

	[Header("Monster Animation")]
	public AnimationClip snapBackAnimation;

	private bool _eyePoppedOut;

	float _socketScaleT;
	float _socketSmoothScaleT;
	float _socketScaleWeightT;
	float _socketSelectScale;
	float _socketUnselectScale;

	public override void Initialize ()
	{
		base.Initialize ();

        // GetBone must return a bone here, or the next line throws. The string root is parked one
        // unit down in local z until the eye pops out.
        _eyeStringRootTransform = RootBehaviour<Game>.Instance.basement.basementMonster.monsterBoneHookup.GetBone(eyeStringRootBone);
		_eyeStringRootInitLocalPosition = _eyeStringRootTransform.localPosition;
		_eyeStringRootTransform.localPosition = _eyeStringRootInitLocalPosition - new Vector3(0.0f, 0.0f, 1.0f);

		_eyeLidGOS = new GameObject[eyeLidContent.Length];
		for(int i = 0; i < _eyeLidGOS.Length; i++)
		{
            _eyeLidGOS[i] = RootBehaviour<Game>.Instance.basement.basementMonster.monsterBoneHookup.GetBone(eyeLidContent[i]).gameObject;
		}
	}

	public override void OnTouchStart ()
	{
		base.OnTouchStart ();

		SetActiveEyeLidContent(false);
	}

	public override void OnTouchEnd ()
	{
		base.OnTouchEnd ();

		// The touch is cleared before the lids are re-shown, because SetActiveEyeLidContent
		// ignores a show request while a touch is still set.
		touch = null;
		SetActiveEyeLidContent(true);
	}
	
	public override void FrameLateUpdate ()
	{
		base.FrameLateUpdate ();
		
		if(!_eyePoppedOut)
		{
			// The 0.01 margin lets the pop trigger just before the drag distance fully reaches the
			// clamp.
			if(touch != null && _repositionDistance > repositionClamp - 0.01f)
		    {
			    EyePopOut();
    		}
		}

        Vector3 newSocketPosition;
		// While the eye is attached and within the clamp, the socket follows the dragged bone. The
		// dragged bone's z eases toward its initial z minus 0.5 when released, or plus 0.25 when
		// held.
		if(!_eyePoppedOut && _repositionDistance < repositionClamp)
		{
	        newSocketPosition = Vector3.Lerp(eyeSocketController.targetPosition, boneController.targetPosition, 20.0f * Time.deltaTime);

			if(touch == null)
			{
                boneController.targetPosition.z = Mathf.Lerp(boneController.targetPosition.z, boneController.initialPosition.z - 0.5f, 8.0f * Time.deltaTime);
			}
			else
			{
                boneController.targetPosition.z = Mathf.Lerp(boneController.targetPosition.z, boneController.initialPosition.z + 0.25f, 6.0f * Time.deltaTime);
			}
		}
		else
		{
            // Otherwise the socket heads to its initial position, offset along the dragged bone's
            // target direction and scaled by repositionClamp over touchDragMaxClamp. For example,
            // a clamp of 1 and a max of 2 give a half-unit offset. The dragged bone eases toward 4
            // above its initial z.
            Vector3 rePositionPercentDir = (boneController.targetPosition.normalized) * (repositionClamp / touchDragMaxClamp);
            newSocketPosition = Vector3.Lerp(eyeSocketController.targetPosition, eyeSocketController.initialPosition + rePositionPercentDir, transformReturnSpeed * Time.deltaTime);
            newSocketPosition.z = eyeSocketController.initialPosition.z;

            boneController.targetPosition.z = Mathf.Lerp(boneController.targetPosition.z, boneController.initialPosition.z + 4.0f, 16.0f * Time.deltaTime);
            // Snap back is only reachable in this branch: the eye must be popped out, untouched,
            // and back under the clamp distance.
            if(_eyePoppedOut && touch == null && _repositionDistance < repositionClamp)
		    {
                EyeSnapBack();
		    }
		}

        // Horizontal drag as a fraction of touchDragMaxClamp picks a depth push from the curve,
        // smoothed over frames. This overrides the z chosen above, so the socket's z always ends
        // as the dragged bone's initial z plus this push.
        float touchX = Mathf.Abs(_touchRepositioning.x);
		float pushCurve = eyeSocketPushCurve.Evaluate(touchX / touchDragMaxClamp); 
        _eyeSocketPushSmoothZ = Mathf.Lerp(_eyeSocketPushSmoothZ, pushCurve, 10.0f * Time.deltaTime);

		// Use final socket position
		newSocketPosition.z = boneController.initialPosition.z + _eyeSocketPushSmoothZ;

		//Set value
		eyeSocketController.targetPosition = newSocketPosition;

        // The weight moves four times faster than the scale progress. With scaleTime 0.4, the
        // weight goes fully to one curve in 0.1 s. The select scale only updates while touched and
        // the unselect scale only while released, so each keeps its last value while the other one
        // is driven.
        if(eyeSocketController.scaleOnSelection)
		{
			if(touch != null)
			{
				if(_socketScaleT < 1.0f)
				{
					_socketScaleT += Time.deltaTime / eyeSocketController.scaleTime;
					_socketScaleWeightT += (Time.deltaTime / eyeSocketController.scaleTime) * 4.0f;
				}
				else
				{
					_socketScaleT = 1.0f;
				}

                _socketSmoothScaleT = Mathf.Lerp(_socketSmoothScaleT, _socketScaleT, 12.0f *  Time.deltaTime);
				_socketSelectScale = eyeSocketController.selectionScaleCurve.Evaluate(_socketSmoothScaleT);
			}
			else
			{
				if(_socketScaleT > 0.0f)
				{
					_socketScaleT -= Time.deltaTime / eyeSocketController.scaleTime;
					_socketScaleWeightT -= (Time.deltaTime / eyeSocketController.scaleTime) * 4.0f;
				}
				else
				{
					_socketScaleT = 0.0f;
				}

				_socketSmoothScaleT = Mathf.Lerp(_socketSmoothScaleT, _socketScaleT,  12.0f *  Time.deltaTime);
				_socketUnselectScale = eyeSocketController.unselectionScaleCurve.Evaluate(_socketSmoothScaleT);
			}

			_socketScaleWeightT = Mathf.Clamp01(_socketScaleWeightT);
			eyeSocketController.scaleTarget = Mathf.Lerp(_socketUnselectScale, _socketSelectScale, _socketScaleWeightT);
		}
	}
	
	public override void BrainReset ()
	{
		base.BrainReset ();
	}

	/// <summary>
	/// Restoring the string root's initial local position shows the string; EyeSnapBack parks it
	/// one unit down again.
	/// </summary>
	private void EyePopOut()
	{
		_eyePoppedOut = true;
        _eyeStringRootTransform.localPosition = _eyeStringRootInitLocalPosition;

        AudioManager.PlayEffect(_basementAudioHub.eyePopOut, transformRef.position);
	}

    private void EyeSnapBack()
	{
		_eyePoppedOut = false;
        _eyeStringRootTransform.localPosition = _eyeStringRootInitLocalPosition - new Vector3(0.0f, 0.0f, 1.0f);

		AudioManager.PlayEffect(_basementAudioHub.eyeSnapBack, transformRef.position);
		if (snapBackAnimation != null)
        {
            _monsterAnimation.PlayAnimation(snapBackAnimation, false);   
        }
	}

	public bool HasPoppedOut()
	{
		return _eyePoppedOut;
	}

	public void SetActiveEyeLidContent(bool active)
	{
		// A show request is ignored while a touch is held, so the lids stay hidden throughout a
		// drag.
		if(touch != null && active == true)
		{
			return;
		}

		for (int i = 0; i < _eyeLidGOS.Length; i++) 
		{
			_eyeLidGOS[i].SetActive(active);
		}
	}
}
