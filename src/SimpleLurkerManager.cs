/*
 * Shared hub for all lurkers. It holds the curve pools they draw from, tracks the camera and
 * whether the player is moving along the rail, and hides any lurker whose on-screen position is
 * tapped. Lurkers register through AssignSimpleLurker in their Setup. Update refreshes the camera
 * position and the movement flag each frame, and the lurkers' Tick then reads them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleLurkerManager : SingleBehaviour<SimpleLurkerManager>
{
   
    
    [Header("References")] 
    public PlayerMovementType playerMovementType;
    public MovementControllerRail playerMovement;
    private Camera _mainCam;
    private Transform _mainCamTransform;
    

    [Header("Runners")]
    public AnimationCurve[] appearCurves;
    public AnimationCurve[] disappearCurves;
    public AnimationCurve[] runCycleCurves;

    [Header("Spiders")] 
    public AnimationCurve[] spiderAppearCurves;
    public AnimationCurve[] spiderDisappearCurves;


    // Antenna
    [Header("Antenna")]
    public AnimationCurve[] antennaMovementCurves;
    public AnimationCurve antennaAppearScaleCurve;
    public AnimationCurve antennaDisappearScaleCurve;
    public Vector2AnimationCurve shakeCurve;
    public AnimationCurve bodyAngleCurve;

    [Header("Settings")] 
    public float playerMoveDetectionThreshold = 0.2f;
    [MinMaxRange(0, 10)] 
    public Vector2 hideWaitTime = new Vector2(0.5f, 1.2f);
    [MinMaxRange(0, 10)] 
    public Vector2 showWaitTime = new Vector2(2.0f, 5.0f);

    [Header("Eye Look Settings")]
    [MinMaxRange(0, 10)] 
    public Vector2 nextLookAtPositionTime = new Vector2(0.4f, 1.5f);
    
    [Header("Touch Settings")]
    public STTouchPriorityEnum touchPriority = STTouchPriorityEnum.Prio8;
    public float touchDistanceToHideLurker = 0.2f;

    private int _appearCurveIndex;
    private int _disappearCurveIndex;
    private int _antennaCurveIndex;
    private int _runCycleCurveIndex;
    private int _spiderAppearCurveIndex;
    private int _spiderDisappearCurveIndex;

    private float _currentPlayerSplineTime;
    private float _previousPlayerSplineTime;

    private float _playerMoveDetectTime;
    private bool _playerMovementIsDetected;
    private Vector3 _playerPosition;
    private Vector3 _cameraPosition;
    
    /// <summary>
    /// Created on the first registration; OnTouch does nothing while it is still null.
    /// </summary>
    private List<SimpleLurker> _simpleLurkers;

    private void Start()
    {
        // Camera references are read here, so the view queries depend on Start having run.
        _mainCam = Game.Instance.mainCamera;
        _mainCamTransform = _mainCam.transform;
        var touchP = (int)touchPriority;
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, touchP);
    }

    private void OnTouch(List<STTouch> touches)
    {
        // Only a press touch counts; without one the handler does nothing.
        var press = SimplyTouch.FilterTouch(touches, STTouchState.Press);

        if (press != null && _simpleLurkers != null)
        {
            for (int i = 0; i < _simpleLurkers.Count; i++)
            {
                SimpleLurker simpleLurker = _simpleLurkers[i];
                Vector3 worldPos = simpleLurker.GetTransformPosition();
                // Border 0 here: the lurker only has to be in front of the camera and on screen.
                bool isInView = IsWithinPlayerViewWorldPos(worldPos, 0f);
                if (isInView)
                {
                    // Both points are in viewport units, so 0.2 is a fifth of the screen width or
                    // height; the Vector2 conversion drops the lurker's depth.
                    Vector2 screenSpaceViewport = _mainCam.ScreenToViewportPoint(press.Position);
                    Vector2 lurkerViewport = _mainCam.WorldToViewportPoint(worldPos);
                    
                    if (Vector2.Distance(screenSpaceViewport, lurkerViewport) < touchDistanceToHideLurker)
                    {
                        // Every lurker within range of the same press is hidden, and Hide only
                        // acts on those that are fully shown.
                        simpleLurker.Hide();
                    }
                }
            }
        }
    }
    
    private void Update()
    {
        _cameraPosition = _mainCamTransform.position;
        _previousPlayerSplineTime = _currentPlayerSplineTime;
        _currentPlayerSplineTime = playerMovement.GetPlayerSplineTime();
        _playerPosition = playerMovement.transform.position;


        // Movement counts only when the rail position changed this frame and the movement
        // magnitude is above the threshold.
        if (!Mathf.Approximately(_currentPlayerSplineTime, _previousPlayerSplineTime) && 
            playerMovement.GetMovementMagnitude() >playerMoveDetectionThreshold)
        {
            // The flag stays set for 0.2 s after the last qualifying frame, about 12 frames at 60
            // fps, so brief pauses do not clear it.
            _playerMoveDetectTime = 0.2f;
            _playerMovementIsDetected = true;
        }
        else
        {
            if (_playerMoveDetectTime > 0)
            {
                _playerMoveDetectTime -= Time.deltaTime;

                if (_playerMoveDetectTime < 0f)
                {
                    _playerMoveDetectTime = 0f;
                    _playerMovementIsDetected = false;
                }
            }
        }
    }

    public void AssignSimpleLurker(SimpleLurker simpleLurker)
    {
        if (_simpleLurkers == null)
        {
            _simpleLurkers = new List<SimpleLurker>();
        }
        _simpleLurkers.Add(simpleLurker);
    }
    
    public AnimationCurve GetAppearCurve()
    {
        // Round robin over a pool shared by all lurkers: with three curves, successive calls
        // return indices 0, 1, 2, 0. The array must be non-empty.
        var animCurve = appearCurves[_appearCurveIndex];
        _appearCurveIndex = (_appearCurveIndex + 1) % appearCurves.Length;
        return animCurve;
    }

    public AnimationCurve GetDisappearCurve()
    {
        var animCurve = disappearCurves[_disappearCurveIndex];
        _disappearCurveIndex = (_disappearCurveIndex + 1) % disappearCurves.Length;
        return animCurve;
    }

    public AnimationCurve GetSpiderAppearCurve()
    {
        var animCurve = spiderAppearCurves[_spiderAppearCurveIndex];
        _spiderAppearCurveIndex = (_spiderAppearCurveIndex + 1) % spiderAppearCurves.Length;
        return animCurve;
    }

    public AnimationCurve GetSpiderDisappearCurve()
    {
        var animCurve = spiderDisappearCurves[_spiderDisappearCurveIndex];
        _spiderDisappearCurveIndex = (_spiderDisappearCurveIndex + 1) % spiderDisappearCurves.Length;
        return animCurve;
    }

    public AnimationCurve GetAntennaCurve()
    {
        // Same round robin as the other getters; each antenna draws its own curve in InitAntenna.
        var animCurve = antennaMovementCurves[_antennaCurveIndex];
        _antennaCurveIndex = (_antennaCurveIndex + 1) % antennaMovementCurves.Length;
        return animCurve;
    }

    public AnimationCurve GetRunCycleCurve()
    {
        var animCurve = runCycleCurves[_runCycleCurveIndex];
        _runCycleCurveIndex = (_runCycleCurveIndex + 1) % runCycleCurves.Length;
        return animCurve;
    }

    public Vector3 GetPositionInView(Vector3 position)
    {
        return _mainCam.WorldToViewportPoint(position);
    }

    public bool IsWithinPlayerViewWorldPos(Vector3 position, float screenBorder = 0.2f)
    {
        var viewPoint = _mainCam.WorldToViewportPoint(position);
        // The border trims only x; y uses the full 0..1 range, and z above 0 excludes points
        // behind the camera. With border 0.2, x must lie between 0.2 and 0.8.
        return viewPoint.x > screenBorder && viewPoint.x < 1f - screenBorder && viewPoint.y > 0.0f &&
               viewPoint.y < 1f && viewPoint.z > 0f;
    }

    public bool IsWithinPlayerViewViewport(Vector3 viewportPosition, float screenBorder = 0.1f)
    {
        // Same test as IsWithinPlayerViewWorldPos, applied to a point already in viewport space.
        return viewportPosition.x > screenBorder && viewportPosition.x < 1f - screenBorder && viewportPosition.y > 0.0f &&
               viewportPosition.y < 1f && viewportPosition.z > 0f;
    }

    public bool PlayerMovementIsDetected()
    {
        return _playerMovementIsDetected;
    }
    
    public Vector3 GetPlayerPosition()
    {
        return _playerPosition;
    }

    public Vector3 GetCameraPosition()
    {
        return _cameraPosition;
    }

    public enum PlayerMovementType
    {
        Rail, Elevator
    }
}
