/*
 * Owns the three plates and the curves, gradients and colors they share, and relays state changes,
 * touches, the eating sequence and lift or land events to the plates. Each Tick it measures how
 * long every plate has held a ready, untouched object without a break, and ArePlatesReady reports
 * when that time passes two seconds. Setup builds the plates array and registers for touches;
 * every loop over the plates needs Setup to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TopFloorPlateManager : MasterBehaviour
{
    /// <summary>
    /// Animation maps ramp progress to a position in the gradient, and time is the ramp duration in
    /// seconds.
    /// </summary>
    [Serializable]
    public struct RingGradiant
    {
        public Gradient gradiant;
        public AnimationCurve animation;
        public float time;
    }

    /// <summary>
    /// The small and big curves map transition progress to a gradient position for each halo, and
    /// time is the duration in seconds.
    /// </summary>
    [Serializable]
    public struct HaloGradiants
    {
        public Gradient gradiant;
        public AnimationCurve small;
        public AnimationCurve big;
        public float time;
    }

    [Header("Plates")]
    public TopFloorPlate rightTravelerPlate;
    public TopFloorPlate leftTraverlerPlate;
    public TopFloorPlate playerPlate;

    [Header("Scale Animations")]
    public Vector3AnimationCurve acceptScale;
    public Vector3AnimationCurve hoverScale;

    public RingGradiant floatingRing;

    [Header("Halo color animations")]
    public Color inActive;

    public HaloGradiants intro;
    public HaloGradiants inActiveToWaiting;
    public HaloGradiants inActiveToAccepted;
    public HaloGradiants waitingToAccepted;
    public HaloGradiants acceptedToInActive;
    [Tooltip("Should not happen...")]
    public HaloGradiants waitingToInActive;

    private float _readyTime;

    [NonSerialized] public TopFloorPlate[] plates;

    private const float READY_TIME = 2f;

    [Header("Playte Object Mask")]
    public LayerMask plateObjectLayerMask = 1 << 13 | 1 << 12;

    public override void Init()
    {
        base.Init();
    }

    public override void Setup()
    {
        base.Setup();

        // Order is left, right, player, and every loop below follows it.
        plates = new TopFloorPlate[]{ leftTraverlerPlate, rightTravelerPlate, playerPlate };

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER - 1);
    }
    
    public override void Tick()
    {
        base.Tick();

        // The timer resets on any frame where a plate is not ready, so ArePlatesReady needs more
        // than READY_TIME seconds with all plates ready.
        if (AreAllPlatesReady())
        {
            _readyTime += Time.deltaTime;
        }
        else
        {
            _readyTime = 0f;
        }
    }

    public void SetWaitingForObjects(bool isWaitingForObjects)
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].SetWaitingForObjects(isWaitingForObjects);
        }
    }

    public int GetNumberOfReadyPlates()
    {
        int readyPlates = 0;

        for (int i = 0; i < plates.Length; i++)
        {
            if (plates[i].ItemReadyAndDown())
            {
                ++readyPlates;
            }
        }

        return readyPlates;
    }

    /// <summary>
    /// Returns the first plate whose target matches, or null.
    /// </summary>
    public TopFloorPlate GetPlate(TopFloorPlateTarget plateTarget)
    {
        for (int i = 0; i < plates.Length; i++)
        {
            TopFloorPlate item = plates[i];
            if (item.plateTarget == plateTarget)
            {
                return item;
            }
        }
        return null;
    }

    public bool ArePlatesReady()
    {
        return _readyTime > READY_TIME;
    }

    private bool AreAllPlatesReady()
    {
        return GetNumberOfReadyPlates() == plates.Length;
    }

    public void StartEndSequence()
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].StartEndSequence();
        }
    }

    public void StartEating()
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].StartEating();
        }
    }

    public void StopEating()
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].StopEndSequence();
        }
    }

    /// <summary>
    /// Moves the query point to each plate's collider center height and tests it against half the
    /// bounds diagonal plus radius. For extents (1, 0.2, 1), the limit is 0.71 + 0.5 ≈ 1.21. On the
    /// first hit, the returned point is raised to the top of that plate's bounds.
    /// </summary>
    public Vector3 GetPlateAt(Vector3 position, float radius = 0.5f)
    {
        // Copied before the loop because position.y is overwritten on each pass.
        Vector3 result = position;

        for (int i = 0; i < plates.Length; i++)
        {
            TopFloorPlate plate = plates[i];
            Bounds bounds = plate.touchCollider.bounds;
            position.y = bounds.center.y;
            if (Vector3.Magnitude(position - bounds.center) < (bounds.extents.magnitude * 0.5f) + radius)
            {
                result.y = bounds.max.y;
                break;
            }
        }
        return result;
    }

    public void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].OnTouch(touches);
        }
    }

    public void DropOnPlate(Vector3 position, float magnitude = 1f, bool forceAnimation = false)
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].DropOnPlate(position, magnitude, forceAnimation);
        }
    }

    public void PlateLanded(TopFloorPlateTarget plate)
    {
        // Targets without a case do nothing.
        switch (plate)
        {
            case TopFloorPlateTarget.Player:
                playerPlate.PlateLanding();
                break;
            case TopFloorPlateTarget.RightTraveller:
                rightTravelerPlate.PlateLanding();
                break;
            case TopFloorPlateTarget.LeftTraveller:
                leftTraverlerPlate.PlateLanding();
                break;
        }
    }

    public void PlatesLifting(bool skipAnimation = false)
    {
        for (int i = 0; i < plates.Length; i++)
        {
            plates[i].PlateLifting(skipAnimation);
        }
    }

    public void PlateLifting(TopFloorPlateTarget plate, bool skipAnimation = false)
    {
        switch (plate)
        {
            case TopFloorPlateTarget.Player:
                playerPlate.PlateLifting(skipAnimation);
                break;
            case TopFloorPlateTarget.RightTraveller:
                rightTravelerPlate.PlateLifting(skipAnimation);
                break;
            case TopFloorPlateTarget.LeftTraveller:
                leftTraverlerPlate.PlateLifting(skipAnimation);
                break;
        }
    }
}
