/*
 * Drives the top floor corridor from the player's progress along a navigation spline. Init asks
 * the current room to place the player at a door, takes the rail movement controller, and records
 * each plank's start transform and a randomized target. Each frame, Tick reads the player's spline
 * time and uses it to set the plank and stair colors, the window rim tint, plank movement, crack
 * particles, and whether two hide groups are active. Tick returns at once until Init has found a
 * MovementControllerRail, so Init must run first; OnApplicationQuit puts both materials back to
 * black.
 */
using UnityEngine;
using PlaygroundSplines;

public class TopFloorCorridor : Corridor
{
	#region Vars

	[Header("Room Content")]
	public Door[] doors;
	public Character playerCharacter;
	public SlidingDoor[] slidingWindows;

	[Header("Navigation Spline")]
	public PlaygroundSpline navigationSpline;
    public SplineExtensionDirectionVector directionVector;

	[Header("Spline Extensions")]
    public SplineExtensionValueCurve musicVolumeCurve;
    public SplineExtensionValueCurve musicPanArea;
    public SplineExtensionValueCurve musicLowpassFreqArea;

    public SplineExtensionValueCurve windAmbienceVolumeCurve;

    public SplineExtensionValueCurve ambienceWindow;

    public SplineExtensionValueCurve downstairsAmbienceVolumeCurve;

    public SplineExtensionValueCurve creakingWallVolumeCurve;

    // used to offset the starting time of the lerp for each plank
    public float lerpStepOffset;
    // used to fake a gradient on the movement up/down of each plank
    public float startGradientOffset;
    public float EndGradientOffset;

    [Header("Walls Movement")]
    // the spline time at witch the planks will start and stop moving
    public float lerpStartTime = 0.3f;
    public float lerpEndTime = 0.5f;
    // the time the crack opens before the planks begin the movement
    public float crackOpenAtTime = 0.1f;
    // the spline time after which the planks group is hidden
    public float hidePlanksAtTime = 0.6f;
    public float hideWindowWallAtTime = 0.5f;
    // stair, rug and bed color lerp
    public float colorLerpStartTime = .3f;
    public float colorLerpEndTime = .5f;
    public float windowRimLerpStartTime = .3f;
    public float windowRimLerpEndTime = .5f;
    public Transform outsideDownPlanksGroup;
    PlankData[] outsideDownPlanks;
    public Transform outsideUpPlanksGroup;
    PlankData[] outsideUpPlanks;
    public Transform insidePlanksGroup;
    PlankData[] insidePlanks;
    public GameObject planksHideGroup;
    public GameObject windowWallHideGroup;
    public Material planksMaterial;
    public Color planksMatEndColor;
    public Material stairsMaterial;
    public Color stairsEndColor;
    public Renderer windowRim;

    public Transform crackParticlesGroup;
    public ParticleSystem[] crackParticles;

    MovementControllerRail movementControllerRail;
    float playerSplineTime;
    
	#endregion

	public override void Init ()
	{
		// Returns in edit mode, so the player placement and the random plank data are only set up
		// while playing.
		if (!Application.isPlaying)
			return;

		Game.Instance.currentRoom.SetPlayerToDoor(playerCharacter, navigationSpline, directionVector, doors);

        // The cast gives null when the character's movement is not a MovementControllerRail, and
        // Tick then does nothing.
        movementControllerRail = playerCharacter.movement as MovementControllerRail;

        // store the original transfomration datas for each plank

        SetupPlanksArray(ref outsideDownPlanksGroup, ref outsideDownPlanks, -20);
        SetupPlanksArray(ref outsideUpPlanksGroup, ref outsideUpPlanks, 20);
        SetupPlanksArray(ref insidePlanksGroup, ref insidePlanks, -10);
	}

    void OnApplicationQuit()
    {
        // Resets both materials to black, the color Tick lerps from, so they are black again on
        // the next start.
        planksMaterial.color = Color.black;
        stairsMaterial.color = Color.black;
    }

    /// <summary>
    /// Makes one PlankData per direct child, in child order. Each target position is the world
    /// position moved vertically by offsetValue, each target rotation adds a random yaw between -20
    /// and 20 degrees, and each speed is a random value from 5 to 10.
    /// </summary>
    void SetupPlanksArray(ref Transform parentTransform, ref PlankData[] planksArray, float offsetValue)
    {
        planksArray = new PlankData[parentTransform.childCount];

        for (int i = 0; i < planksArray.Length; i++)
        {
            Transform plank = parentTransform.GetChild(i);
            Vector3 targetPos = plank.position + Vector3.up * offsetValue;
            Quaternion targetRot = plank.localRotation * Quaternion.Euler(0, Random.Range(-20.0f, 20.0f), 0);

            planksArray[i] = new PlankData(plank, plank.position, targetPos, plank.localRotation, targetRot, Random.Range(5.0f, 10.0f));
        }
    }

	public override void Tick ()
	{
        if (!movementControllerRail)
            return;

        playerSplineTime = movementControllerRail.GetPlayerSplineTime();

        // Color.Lerp clamps t, so colors stay black before colorLerpStartTime and at the end color
        // after colorLerpEndTime. With the defaults 0.3 and 0.5, a spline time of 0.4 gives 0.5,
        // which is halfway.
        float colorProgress = (playerSplineTime - colorLerpStartTime) / (colorLerpEndTime - colorLerpStartTime);
        planksMaterial.color = Color.Lerp(Color.black, planksMatEndColor, colorProgress);
        stairsMaterial.color = Color.Lerp(Color.black, stairsEndColor, colorProgress);

        float rimProgress = (playerSplineTime - windowRimLerpStartTime) / (windowRimLerpEndTime - windowRimLerpStartTime);
        // _Tint moves from 1 down to 0 as rimProgress goes from 0 to 1, and Mathf.Lerp clamps it
        // outside that range.
        windowRim.material.SetFloat("_Tint", Mathf.Lerp(1, 0, rimProgress));

        // Only the outside-up planks spawn crack particles, and the inside planks move without
        // turning.
        MovePlanksArray(outsideDownPlanks, -1, true, false);
        MovePlanksArray(outsideUpPlanks, 1, true, true);
        MovePlanksArray(insidePlanks, -1, false, false);

        // SetActive is called only when the state needs to change. When the spline time is exactly
        // at the threshold, neither branch runs and the group stays as it is.
        if (planksHideGroup.activeSelf && playerSplineTime > hidePlanksAtTime)
            planksHideGroup.SetActive(false);
        else if (!planksHideGroup.activeSelf && playerSplineTime < hidePlanksAtTime)
            planksHideGroup.SetActive(true);

        if (windowWallHideGroup.activeSelf && playerSplineTime > hideWindowWallAtTime)
            windowWallHideGroup.SetActive(false);
        else if (!windowWallHideGroup.activeSelf && playerSplineTime < hideWindowWallAtTime)
            windowWallHideGroup.SetActive(true);
	}

    /// <summary>
    /// Each plank gets its own window, shifted by its index times lerpStepOffset. For example, with
    /// the default times, index 2 and an offset of 0.05, the window is 0.4 to 0.6, so a spline time
    /// of 0.5 gives a progress of 0.5.
    /// </summary>
    void MovePlanksArray(PlankData[] planksArray, float gradientOffsetDir = 1, bool applyRotation = true, bool spawnCrackParticles = false)
    {
        for (int i = 0; i < planksArray.Length; i++)
        {
            PlankData plank = planksArray[i];

            float startTime = Mathf.Clamp01(lerpStartTime + i * lerpStepOffset);
            float endTime = Mathf.Clamp01(lerpEndTime + i * lerpStepOffset);
            float progress = (playerSplineTime - startTime) / (endTime - startTime);

            // Below crackOpenAtTime the plank is held at its start, and its particle flag is
            // cleared so that moving past the point again fires the burst again.
            if (progress < crackOpenAtTime)
            {
                progress = 0;
                plank.particlesSpawned = false;
            }
            else if (!plank.particlesSpawned)
            {
                // The flag limits each plank to one burst each time it crosses crackOpenAtTime.
                plank.particlesSpawned = true;

                if (spawnCrackParticles)
                {
                    // A single particle group is moved to whichever plank has just cracked, so a
                    // later burst moves the group away from an earlier one.
                    crackParticlesGroup.position = plank.plankTransform.position;
                    crackParticlesGroup.rotation = plank.plankTransform.rotation;

                    foreach (ParticleSystem particles in crackParticles)
                    {
                        particles.Play();
                    }
                }
            }

            // The offset goes from the start value toward the end value by index fraction
            // i/Length, which never reaches 1. It is multiplied by the direction so each group
            // leans the way it moves.
            float gradientOffset = Mathf.Lerp(startGradientOffset * gradientOffsetDir, EndGradientOffset * gradientOffsetDir, (float)i / (float)planksArray.Length);
            // Vector3.Lerp clamps progress, so a plank past its window stays at its target plus
            // the gradient offset.
            Vector3 targetPos = Vector3.Lerp(plank.initPos, plank.targetPos + Vector3.up * gradientOffset, progress);
            // Each frame covers a fraction deltaTime × lerpSpeed of the remaining distance, so
            // planks ease toward the target instead of snapping. When that fraction exceeds 1,
            // Lerp clamps it and the plank lands on the target.
            plank.plankTransform.position = Vector3.Lerp(plank.plankTransform.position, targetPos, Time.deltaTime * plank.lerpSpeed);

            if (applyRotation)
            {
                // Multiplying progress by 3 makes the rotation finish in the first third of the
                // plank's window.
                Quaternion targetRot = Quaternion.Lerp(plank.initRot, plank.targetRot, Mathf.Clamp01(progress * 3));
                plank.plankTransform.localRotation = Quaternion.Lerp(plank.plankTransform.localRotation, targetRot, Time.deltaTime * plank.lerpSpeed);
            }
        }
    }

    /// <summary>
    /// A class rather than a struct, so setting particlesSpawned on the local copy in
    /// MovePlanksArray changes the stored entry.
    /// </summary>
    public class PlankData
    {
        public Transform plankTransform;
        public Vector3 initPos;
        public Vector3 targetPos;
        public Quaternion initRot;
        public Quaternion targetRot;
        public float lerpSpeed;
        public bool particlesSpawned;

        public PlankData(Transform _plankTransform, Vector3 _initPos, Vector3 _targetPos, Quaternion _initRot, Quaternion _targetRot, float _lerpSpeed)
        {
            plankTransform = _plankTransform;
            initPos = _initPos;
            targetPos = _targetPos;
            initRot = _initRot;
            targetRot = _targetRot;
            lerpSpeed = _lerpSpeed;
        }
    }
}
