/*
 * Drives a kitchen monster's face. Setup instantiates a face prefab under a pivot and picks the
 * idle and reaction clips from the monster's personality. After that, exactly one state coroutine
 * runs on the owning monster at a time. Tick runs renderer culling and bobbing and derives the
 * spinning, squeezed and singing flags, which then start their state. Suction, pull, grab, reset
 * and hit events set flags and start the matching coroutine, and each coroutine waits on its flag
 * before handing control back to IdleState. Each switch calls monster.StopAllCoroutines first, so
 * any other coroutine on the monster is stopped too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Sub-component of the monster, ticked through the overridden Tick and LateTick and fed events
/// through the On* overrides; Setup must run before Tick because it builds the face and the culled
/// renderer list.
/// </summary>
[Serializable]
public class KitchenMonsterAnimator : KitchenMonsterSubComponent
{
    [Header("Refs")]
    public GameObject facePrefab;
    public Transform facePivot;

    private KitchenMonsterDrag _dragger;
    private KitchenMonsterVoice _voice;
    private KitchenNodeMonsterManager _nodeManager;
    private GameObject _blobFace;
    private Animation _blobFaceAnimation;
    /// <summary>
    /// Shared by every instance and incremented once per Setup; SetBobbing reads it to shift the
    /// bobbing phase.
    /// </summary>
    private static int _nodeIndex;

    /// <summary>
    /// Written at the top of each state coroutine; the public trigger methods compare against it so
    /// a running state is not restarted.
    /// </summary>
    [NonSerialized] 
    public BlobFaceState state;

    /// <summary>
    /// Default clip names; Setup replaces several of them per personality and for line-eyed
    /// monsters.
    /// </summary>
    private string _hitAnimation = "reaction_hit_ground";
    private string _hit2Animation = "reaction_hit_ground_b";
    private string _liftAnimation = "reaction_falling";
    private string _dragAnimation = "idle_awake_loop";
    private string _idleAnimation = "idle_awake_loop";
    private string _suckedInAnimation = "reaction_sucked_in";
    private string _suckedLoopAnimation = "reaction_sucked_loop_short";
    private string _idle1Animation = "reaction_poke";
    private string _idle2Animation = "reaction_hit_ground";
    private string _pulledLoopAnimation = "reaction_disconnect_loop";
    private string _pulledEndAnimation = "reaction_sad";
    private string _pokeAnimation = "reaction_poke";
    private string _scaredAnimation = "reaction_scared";
    private string _sadAnimation = "reaction_sad";
    private string _happyOpen = "reaction_happy_open";
    private string _happyGrin = "reaction_happy_grin";
    private string _idleSleepAnimation = "idle_asleep_loop";
    private string _idleSleepyLoopAnimation = "idle_sleepy_loop";
    private string _idleSobLoopAnimation = "idle_sob_loop";
    private string _idleHappyLoopAnimation = "idle_happy_loop";
    private string _idleSadLoopAnimation = "idle_sad_loop";
    private string _idleThoughtfulLoopAnimation = "idle_thoughtful_loop";
    private string _connectedAnimation = "reaction_connect";
    private string _spinningLoopAnimation = "reaction_spinning_loop";
    private string _spinningEndAnimation = "reaction_spin_stop";
    private string _squeezedLoop = "reaction_squeezed_loop";
    private string _singingLoop = "singing_loop";
    private string _hasLineEyesLoop = "idle_closed_eyes_loop";

    /// <summary>
    /// Face renderers that Tick hides or shows by depth; built in ApplyNewFace.
    /// </summary>
    private List<CulledRenderer> _culledRenderers;
    public Material alwaysRenderMaterial;

    /// <summary>
    /// Last alternate clip chosen by IdleState, read to know when that alternate has finished.
    /// </summary>
    private string _currentIdleAlt;
    private bool _isSuctioned;
    /// <summary>
    /// Normalized progress copied from SuctionInfo; SuctionState watches it cross 0.7.
    /// </summary>
    private float _suctionNormalizedTime;
    private bool _isPulled;
    private float _pulledNormalizedTime;
    private bool _isGrabbed;
    private bool _isSpinning;
    /// <summary>
    /// Time the angular speed has stayed above the start threshold, used to debounce spinning.
    /// </summary>
    private float _spinningTime;
    private bool _isSqueezed;
    private float _squeezedTime;
    private bool _isSinging;

    private bool _isInBigMonster;
    /// <summary>
    /// Filter for the upward probe in Tick: draggable layers within depth -2 to 0.5.
    /// </summary>
    private ContactFilter2D _contactFilter;

    /// <summary>
    /// Rest pose of the face pivot; bobbing and the suction lift are applied relative to it.
    /// </summary>
    private Vector3 _originalLocalPosition;
    private Quaternion _originalLocalRotation;
    /// <summary>
    /// Set only for one-eyed monsters; LateTick writes the stored position back to it.
    /// </summary>
    private Transform _eyeTransformToOffset;
    private Vector3 _eyeOriginalLocalPosition;

    private SASource _suctionSource;
    private KitchenMonsterVoiceCharacteristic _voiceType;

    private float _hitTimer;

    /// <summary>
    /// One-slot buffer shared by all instances; Tick uses only the returned hit count, not the
    /// contents.
    /// </summary>
    private static RaycastHit2D[] _results = new RaycastHit2D[1];
    
    [NonSerialized]
    public bool _thisOneTalkedEnough;

    public override void Setup()
    {
        state = BlobFaceState.None;
        _nodeManager = Game.Instance.kitchenRoom.nodesManager;
        _dragger = monster.dragger;
        _voice = monster.voice;
        _voiceType = AudioHub.kitchen.GetVoiceOfType(_voice.voiceType);

        // The face is built before the pivot pose is recorded; the prefab's own pivot transform is
        // what gets stored.
        ApplyNewFace(facePrefab);

        _originalLocalPosition = facePivot.localPosition;
        _originalLocalRotation = facePivot.localRotation;

        _nodeIndex++;

        // Sad and Thoughtful both use scared/sad alternates with different loops; Sleepy swaps
        // only the idle loop and keeps the poke and hit alternates.
        switch (monster.nodePersonality)
        {
            case KitchenNodeMonster.NodePersonality.Sad:
                _idle1Animation = _scaredAnimation;
                _idle2Animation = _sadAnimation;
                _idleAnimation = _idleSadLoopAnimation;
                _dragAnimation = _idleAnimation;
                break;
            case KitchenNodeMonster.NodePersonality.SuperHappy:
                _idle1Animation = _happyOpen;
                _idle2Animation = _happyGrin;
                _idleAnimation = _idleHappyLoopAnimation;
                _dragAnimation = _idleAnimation;
                _idleSleepAnimation = _idleSleepyLoopAnimation;
                break;
            case KitchenNodeMonster.NodePersonality.Thoughtful:
                _idleAnimation = _idleThoughtfulLoopAnimation;
                _dragAnimation = _idleAnimation;
                _idle1Animation = _scaredAnimation;
                _idle2Animation = _sadAnimation;
                break;
            case KitchenNodeMonster.NodePersonality.Sleepy:
                _idleAnimation = _idleSobLoopAnimation;
                _dragAnimation = _idleAnimation;
                break;
        }
        
        // Applied after the personality switch, so line eyes override any personality's idle loop.
        if (monster.hasLineEyes)
        {
            _idleAnimation = _hasLineEyesLoop;
            _dragAnimation = _idleAnimation;
        }

        var draggableLayerMask = Game.Instance.kitchenRoom.touchController.draggableLayerMask;
        _contactFilter = new ContactFilter2D();
        _contactFilter.SetDepth(-2f, 0.5f);
        _contactFilter.SetLayerMask(draggableLayerMask);
    }

    /// <summary>
    /// Re-captures only the position, so bobbing uses the new rest point; the stored rotation is
    /// kept.
    /// </summary>
    public void OnShapeChange()
    {
        _originalLocalPosition = facePivot.localPosition;
    }

    public override void Tick()
    {
        _hitTimer += Time.fixedDeltaTime;

        // Culling
        if (monster.monsterRenderer.IsVisible())
        {
            // Only done while the body renders; a part whose local z is -0.004 or lower is hidden,
            // and the cached enabled flag avoids writing the renderer every tick.
            for (var i = 0; i < _culledRenderers.Count; i++)
            {
                var culledRenderer = _culledRenderers[i];
                var shouldBeDrawn = culledRenderer.transform.localPosition.z > -0.004f;
                if (shouldBeDrawn != culledRenderer.enabled)
                {
                    culledRenderer.renderer.enabled = shouldBeDrawn;
                    culledRenderer.enabled = shouldBeDrawn;
                }
            }
        }

        if (!_isInBigMonster)
        {
            if (!_isSuctioned)
            {
                SetBobbing(1f);
            }

            // Priority is spinning, then squeezed (only from Idle), then singing; none start while
            // dragged. These flags are updated below, so they act one Tick later.
            if (monster.gameObject.activeSelf && state != BlobFaceState.Drag)
            {
                if (_isSpinning)
                {
                    Spin();
                }
                else if (_isSqueezed && state == BlobFaceState.Idle)
                {
                    Squeeze();
                }
                else if (_isSinging)
                {
                    Sing();
                }
            }

            // Two thresholds: spinning must start above 40 but continues while above 5. For
            // example, at 20 the monster keeps spinning if it already is, while otherwise the
            // timer resets.
            var isSpinning = Mathf.Abs(monster._rigidbody.angularVelocity) >
                             (_isSpinning ? 5f : 40f);

            // Speed must stay above 40 for more than 0.2 s of accumulated deltaTime; a tick under
            // the threshold zeroes the timer below.
            if (!_isSpinning)
            {
                _spinningTime += Time.deltaTime;
                if (_spinningTime > 0.2f)
                {
                    _isSpinning = true;
                }
            }

            if (!isSpinning)
            {
                _spinningTime = 0;
                _isSpinning = false;
            }

            // Probes 0.35 units upward from the collider; something on top for more than 0.2 s,
            // outside suction, counts as squeezed.
            var hits = monster._collider.Raycast(Vector2.up, _contactFilter, _results, 0.35f);
            if (hits > 0 && state != BlobFaceState.Suction)
            {
                _squeezedTime += Time.deltaTime;
            }
            else
            {
                _squeezedTime = 0;
            }

            _isSqueezed = _squeezedTime > 0.2f;
            // Mouthless monsters never sing.
            _isSinging = !monster.isMouthless && _nodeManager.IsSinging();
        }
    }

    public override void LateTick()
    {
        // Puts the one-eyed offset back every LateTick, so the shift holds even if the transform
        // was moved earlier in the frame.
        if (!ReferenceEquals(_eyeTransformToOffset, null))
        {
            _eyeTransformToOffset.localPosition = _eyeOriginalLocalPosition;
        }
    }

    public void SetBobbing(float factor)
    {
        // A factor of 0 leaves the pivot at its rest pose; 1 applies the full curves from the
        // nodes manager.
        facePivot.localRotation = _originalLocalRotation * Quaternion.AngleAxis(factor * Game.Instance.kitchenRoom.nodesManager.faceRotationBobbingCurve.Evaluate(Time.time), Vector3.forward);
        // Phase shift is (_nodeIndex % 4) / 4 * 0.1 seconds, one of 0, 0.025, 0.05 or 0.075;
        // _nodeIndex is static, so all instances read the same value at a given moment.
        var bobOffset = factor * Game.Instance.kitchenRoom.nodesManager.faceOffsetBobbingCurve.Evaluate(Time.time + (_nodeIndex % 4f) / 4f * 0.1f);
        // The offset is along the pivot's own up axis converted to local space, so it follows the
        // face's tilt.
        facePivot.localPosition = _originalLocalPosition + facePivot.InverseTransformDirection(Vector3.up) * bobOffset;
    }

    public void ApplyNewFace(GameObject facePrefab)
    {
        // A null prefab leaves the current face, renderers and running state untouched.
        if (facePrefab == null)
        {
            return;
        }
        
        _blobFace = GameObject.Instantiate(facePrefab);
        _blobFace.transform.parent = facePivot;
        _blobFace.transform.localPosition = Vector3.zero;
        _blobFaceAnimation = _blobFace.GetComponent<Animation>();
        // The sucked-in reaction plays at four times normal speed.
        _blobFaceAnimation[_suckedInAnimation].speed = 4f;

        var renderers = _blobFace.GetComponentsInChildren<Renderer>();

        _culledRenderers = new List<CulledRenderer>(renderers.Length);
        
        var eyeKey = "eye_white";

        for (int i = 0; i < renderers.Length; i++)
        {
            var faceRenderer = renderers[i];
            // Renderers using alwaysRenderMaterial and any whose name contains "eye_white" are
            // kept out of depth culling, so they stay visible.
            if (faceRenderer.sharedMaterial != alwaysRenderMaterial && 
                !faceRenderer.name.Contains(eyeKey))
            {
                _culledRenderers.Add(new CulledRenderer()
                {
                    renderer = faceRenderer,
                    transform = faceRenderer.transform,
                    enabled = true,
                });
            }
        }

        var faceRoot = _blobFace.transform;

        var l_eye_white = faceRoot.FindRecursively("l_eye_white_GEO");
        var l_eye_pupilOpen = faceRoot.FindRecursively("l_eye_pupilOpen_GEO");
        var r_eye_white = faceRoot.FindRecursively("r_eye_white_GEO");
        var r_eye_pupilOpen = faceRoot.FindRecursively("r_eye_pupilOpen_GEO");

        // Both eyes are registered before the one-eyed handling, so lookAt still holds the right
        // eye after its group is hidden.
        monster.lookAt.RegisterEye(l_eye_white, l_eye_pupilOpen);
        monster.lookAt.RegisterEye(r_eye_white, r_eye_pupilOpen);

        if (monster.isOneEyed)
        {
            r_eye_pupilOpen.parent.gameObject.SetActive(false);
            _eyeTransformToOffset = l_eye_pupilOpen.parent;
            // Moves the remaining left eye group by 0.5 on x and 0.1 on y from its prefab
            // position; LateTick keeps it there.
            _eyeOriginalLocalPosition = _eyeTransformToOffset.localPosition + new Vector3(0.5f, 0.1f, 0f);
        }

        if (monster.isMouthless)
        {
            faceRoot.FindMatchingRecursively("mouth_GRP").gameObject.SetActive(false);
        }

        if (monster.hasLineEyes)
        {
            var leftLineEye = faceRoot.FindMatchingRecursively("l_eye_pupilClosed_GEO");
            var rightLineEye = faceRoot.FindMatchingRecursively("r_eye_pupilClosed_GEO");

            // Copies the closed-pupil mesh and material onto the open pupils, so the transforms
            // that lookAt moves show line eyes.
            l_eye_pupilOpen.GetComponent<MeshFilter>().sharedMesh = leftLineEye.GetComponent<MeshFilter>().sharedMesh;
            r_eye_pupilOpen.GetComponent<MeshFilter>().sharedMesh = rightLineEye.GetComponent<MeshFilter>().sharedMesh;
            l_eye_pupilOpen.GetComponent<MeshRenderer>().sharedMaterial= leftLineEye.GetComponent<MeshRenderer>().sharedMaterial;
            r_eye_pupilOpen.GetComponent<MeshRenderer>().sharedMaterial = rightLineEye.GetComponent<MeshRenderer>().sharedMaterial;
        }

        // A new face always starts in IdleState.
        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    public void Hit()
    {
        // Each trigger ignores a request for the state already running and otherwise restarts from
        // that state's beginning.
        if (state == BlobFaceState.Hit)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(HitState());
    }

    public void Suck()
    {
        if (state == BlobFaceState.Suction)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(SuctionState());
    }

    public void Pull()
    {
        if (state == BlobFaceState.Pulling)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(PulledState());
    }

    public void Grab()
    {
        if (state == BlobFaceState.Grabbed)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(GrabbedState());
    }

    public void Squeeze()
    {
        // Squeeze and Spin also refuse to interrupt suction.
        if (state == BlobFaceState.Squeezed || state == BlobFaceState.Suction)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(SqueezedState());
    }

    public void Spin()
    {
        if (state == BlobFaceState.Spinning || state == BlobFaceState.Suction)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(SpinningState());
    }

    public void Sing()
    {
        if (state == BlobFaceState.Singing)
        {
            return;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(SingState());
    }

    private IEnumerator HitState()
    {
        state = BlobFaceState.Hit;

        // Waits the length of the lift clip (see PlayAndWait), then returns to idle.
        yield return PlayAndWait(HitAnimation(), 0.12f);

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private string IdleAnimation()
    {
        return _isInBigMonster ? _idleSleepAnimation : _idleAnimation;
    }

    private string HitAnimation()
    {
        // Plays the random slime voice at most once per reset and marks it, then picks one of two
        // hit clips with equal odds.
        if(!_thisOneTalkedEnough)
        {
            SingleBehaviour<SimplyAudio>.Instance.PlayEffect(_voiceType.SlimeVoiceRandom, 1f, -1f);
            _thisOneTalkedEnough = true;
        }
        
        return Random.Range(0f, 1f) < 0.5f ? _hit2Animation : _hitAnimation;
    }

    private IEnumerator IdleState()
    {
        state = BlobFaceState.Idle;

        var idle = IdleAnimation();

        // Captured copy used to detect when Reset changes _isInBigMonster while this loop runs.
        bool isInBigMonster = _isInBigMonster;
        _blobFaceAnimation.Rewind(idle);
        _blobFaceAnimation.CrossFade(idle, 0.12f);

        float t = 0f;

        var rndLimit = Random.Range(2f, 10f);
        // Overrides the random limit with 0, so outside the big monster an alternate is chosen on
        // the first frame.
        rndLimit = 0f;
        var endFrame = new WaitForEndOfFrame();

        while (true)
        {
            yield return endFrame;

            if (_dragger.IsDragging())
            {
                monster.StopAllCoroutines();
                monster.StartCoroutine(DragState());
                yield break;
            }

            if (isInBigMonster != _isInBigMonster)
            {
                isInBigMonster = _isInBigMonster;
                idle = IdleAnimation();
            }

            t += Time.deltaTime;
            // Outside the big monster, an alternate plays after a random 2 to 10 s wait; the
            // integer Range(0, 2) returns 0 or 1.
            if (!_isInBigMonster && t > rndLimit)
            {
                rndLimit = Random.Range(2f, 10f);
                t = 0f;
                var i = Random.Range(0, 2);
                _currentIdleAlt = i % 2 == 0 ? _idle1Animation : _idle2Animation;
                _blobFaceAnimation.CrossFade(_currentIdleAlt, 0.12f);
            }
            else if (!_blobFaceAnimation.IsPlaying(idle))
            {
                // The idle loop resumes at a random phase only once the alternate has reached 99%
                // or inside the big monster. That second case also switches to the new idle clip
                // after _isInBigMonster changes.
                if (_isInBigMonster || _blobFaceAnimation[_currentIdleAlt].normalizedTime > 0.99f)
                {
                    _blobFaceAnimation[idle].normalizedTime = Random.Range(0f, 1f);
                    _blobFaceAnimation.CrossFade(idle, 0.12f);
                }
            }
        }
    }

    private IEnumerator SingState()
    {
        state = BlobFaceState.Singing;

        var clip = _blobFaceAnimation[_singingLoop];
        // Sets the clip position from the manager's shared singing time every frame, so every
        // singing monster stays in step.
        clip.normalizedTime = _nodeManager.GetNormalizedSingingTime();
        _blobFaceAnimation.CrossFade(_singingLoop, 0.1f);

        while (_nodeManager.IsSinging())
        {
            yield return null;

            clip.normalizedTime = _nodeManager.GetNormalizedSingingTime();
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private IEnumerator DragState()
    {
        state = BlobFaceState.Drag;

        // The pick-up voice and lift clip play even if the drag ends during the lift; in that case
        // the loop is skipped and idle resumes.
        _voice.PickedUp();

        yield return PlayAndWait(_liftAnimation, 0.12f);

        if (_dragger.IsDragging())
        {
            _blobFaceAnimation.CrossFade(_dragAnimation, 0.2f);

            while (_dragger.IsDragging())
            {
                yield return new WaitForEndOfFrame();

                if (_blobFaceAnimation.IsPlaying(_dragAnimation))
                {
                    // Speed above 10 while on the drag loop switches to the poke clip, and the
                    // drag loop resumes once poke passes 90%.
                    if (monster._rigidbody.velocity.magnitude > 10f)
                    {
                        _blobFaceAnimation.CrossFade(_pokeAnimation, 0.1f);
                    }
                }
                else
                {
                    if (_blobFaceAnimation[_pokeAnimation].normalizedTime > 0.9f)
                    {
                        _blobFaceAnimation.CrossFade(_dragAnimation, 0.1f);
                    }
                }
            }
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private IEnumerator GrabbedState()
    {
        state = BlobFaceState.Grabbed;

        _blobFaceAnimation.CrossFade(_idleHappyLoopAnimation, 0.2f);

        while (_isGrabbed)
        {
            yield return new WaitForEndOfFrame();
        }

        // Plays the connect reaction only after the grab flag clears, not when the grab starts.
        yield return PlayAndWait(_connectedAnimation, 0.2f);

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private IEnumerator SuctionState()
    {
        state = BlobFaceState.Suction;

        _blobFaceAnimation.CrossFade(_suckedLoopAnimation, 0.2f);

        // Starts from the current value, so entering above 0.7 does not trigger the sucked-in
        // clip; only an upward crossing does, once.
        var prevSuctionTime = _suctionNormalizedTime;
        while (_isSuctioned)
        {
            yield return new WaitForEndOfFrame();

            if (_suctionNormalizedTime > 0.7f && prevSuctionTime <= 0.7f)
            {
                _blobFaceAnimation.CrossFade(_suckedInAnimation, 0.01f);
            }

            prevSuctionTime = _suctionNormalizedTime;
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private IEnumerator PulledState()
    {
        state = BlobFaceState.Pulling;

        _blobFaceAnimation.CrossFade(_pulledLoopAnimation, 0.1f);

        // If the pull already ended, the loop clip is cross-faded and the coroutine falls straight
        // through to idle.
        if (_isPulled)
        {
            var prevPullTime = _pulledNormalizedTime;
            while (_isPulled)
            {
                yield return new WaitForEndOfFrame();

                // As with suction, crossing 0.7 upward switches once to the end clip.
                if (_pulledNormalizedTime > 0.7f && prevPullTime <= 0.7f)
                {
                    _blobFaceAnimation.CrossFade(_pulledEndAnimation, 0.01f);
                }

                prevPullTime = _pulledNormalizedTime;
            }
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private IEnumerator SqueezedState()
    {
        state = BlobFaceState.Squeezed;

        _blobFaceAnimation.CrossFade(_squeezedLoop, 0.2f);

        while (_isSqueezed)
        {
            yield return new WaitForEndOfFrame();
        }

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private IEnumerator SpinningState()
    {
        state = BlobFaceState.Spinning;

        _blobFaceAnimation.CrossFade(_spinningLoopAnimation, 0.2f);

        while (_isSpinning)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return PlayAndWait(_spinningEndAnimation, 0.2f);

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    private YieldInstruction PlayAndWait(string animationName, float crossFade = 0f)
    {
        // Rewinds first so a clip that is still playing restarts from its start; a crossFade of 0
        // plays immediately.
        _blobFaceAnimation.Rewind(animationName);

        if (crossFade != 0)
        {
            _blobFaceAnimation.CrossFade(animationName, crossFade);
        }
        else
        {
            _blobFaceAnimation.Play(animationName);
        }

        // The wait length comes from the lift clip for every call, whatever animationName is.
        return new WaitForSeconds(_blobFaceAnimation.GetClip(_liftAnimation).length);
    }

    public override void OnSuctionStart(SuctionInfo suction)
    {
        _isSuctioned = true;
        _suctionNormalizedTime = suction.normalizedSuctionTime;
        
        // ResetSound
        _thisOneTalkedEnough = false;
        
        Suck();
    }

    public override void OnSuctionUpdate(SuctionInfo suction)
    {
        // Moves the pivot 0.5 up, easing at ten times deltaTime; Tick skips bobbing while
        // suctioned, so this is not overwritten.
        facePivot.localPosition = Vector3.Lerp(facePivot.localPosition, _originalLocalPosition + Vector3.up * 0.5f, Time.deltaTime * 10f);

        // Passes the previous source back in, so the same vacuum loop is reused rather than
        // started again each update.
        _suctionSource = AudioManager.PlayLoop(AudioHub.kitchen.SlimeVoiceVacuumed, _suctionSource, 0f);
        _suctionNormalizedTime = suction.normalizedSuctionTime;
    }

    public override void OnSuctionEnd(SuctionInfo suction)
    {
        facePivot.localPosition = _originalLocalPosition;
        _isSuctioned = false;
        _suctionNormalizedTime = 0f;

        if (_suctionSource != null)
        {
            _suctionSource.Source.Stop();
        }

        // Starts HitState directly without Hit's guard, so the reaction plays even if a hit is
        // already running.
        monster.StopAllCoroutines();
        monster.StartCoroutine(HitState());
    }

    public override void OnPullStart(PulledInfo pull)
    {
        _isPulled = true;
        _pulledNormalizedTime = pull.normalizedPulledTime;

        Pull();
    }

    public override void OnPullUpdate(PulledInfo pull)
    {
        _pulledNormalizedTime = pull.normalizedPulledTime;
    }

    public override void OnPullEnd(PulledInfo pull)
    {
        _isPulled = false;
        _pulledNormalizedTime = 0f;

        monster.StopAllCoroutines();
        monster.StartCoroutine(IdleState());
    }

    /// <summary>
    /// Inside the big monster the face stops bobbing, Tick skips its per-tick work and IdleState
    /// switches to the sleep loop; otherwise the running state is kept.
    /// </summary>
    public override void Reset(bool atBigMonster)
    {
        _isInBigMonster = atBigMonster;
        _thisOneTalkedEnough = false;

        SetBobbing(atBigMonster ? 0f : 1f);

        if (_isInBigMonster)
        {
            monster.StopAllCoroutines();
            monster.StartCoroutine(IdleState());
        }
    }

    public override void OnGrabStart(KitchenToy node)
    {
        _isGrabbed = true;

        Grab();
    }

    public override void OnGrabEnd(KitchenToy node)
    {
        // Only clears the flag; GrabbedState sees it and plays the connect clip.
        _isGrabbed = false;
    }

    public void ForcePlayAnimationAtTime(string animation, float time)
    {
        // Freezes the face on a given pose: the clip is placed at the time and its speed is set to
        // 0.
        _blobFaceAnimation.Stop();
        _blobFaceAnimation.Play(animation);
        _blobFaceAnimation[animation].time = time;
        _blobFaceAnimation[animation].speed = 0f;
    }

    public Transform GetFaceTransform()
    {
        // Requires a face to have been built by ApplyNewFace.
        return _blobFace.transform;
    }

    private class CulledRenderer
    {
        public Renderer renderer;
        public Transform transform;
        /// <summary>
        /// Mirrors the last value written to the renderer, so Tick writes only on a change.
        /// </summary>
        public bool enabled;
    }
}
