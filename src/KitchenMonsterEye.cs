/*
 * Moves a pupil transform inside an eye so that it eases toward a look direction and eases back to
 * rest when there is no target. A caller either passes a world point to Update, a world angle to
 * UpdateWorldAngle, or an angle already in the eye's local frame to UpdateLocalAngle. All three
 * paths smooth a shared direction vector and hand it to SetPos, which scales it by maxOffset and
 * moves the pupil. The starting local positions captured in the constructor are what the override
 * options restore.
 */
using UnityEngine;

public class KitchenMonsterEye
{
    public Transform eyePivot;
    public Transform pupil;
    public float maxOffset;
    public float speed;

    public bool overrideAnimation;
    public bool overrideZPosition;
    
    /// <summary>
    /// Smoothed look direction in eyePivot's local frame, roughly unit length while tracking and
    /// shrinking toward zero when idle.
    /// </summary>
    private Vector3 _currentLocalOffset;
    /// <summary>
    /// Captured from eyePivot, not the pupil. SetPos copies its x and y onto the pupil when
    /// overrideAnimation is set.
    /// </summary>
    private Vector3 _origLocalPos;
    private Vector3 _origPupilLocalPos;

    public KitchenMonsterEye(Transform eyePivot, Transform pupil, float maxOffset, float speed, bool overrideAnimation = false, bool overrideZPosition = false)
    {
        this.eyePivot = eyePivot;
        this.pupil = pupil;
        this.maxOffset = maxOffset;
        this.speed = speed;
        this.overrideAnimation = overrideAnimation;
        this.overrideZPosition = overrideZPosition;
        
        _currentLocalOffset = Vector3.zero;
        _origLocalPos = eyePivot.localPosition;
        _origPupilLocalPos = pupil.localPosition;
    }

    /// <summary>
    /// Returns radians in the XY plane only, because the pivot position is cut to a Vector2 and the
    /// target's z is never read. For example, a target one unit right of and one unit above the
    /// pivot gives Atan2(1, 1), about 0.785.
    /// </summary>
    public float CalculateWorldAngle(Vector3 currentLookAtPos)
    {
        Vector2 pos = eyePivot.position;
        return Mathf.Atan2(currentLookAtPos.y - pos.y, currentLookAtPos.x - pos.x);
    }

    public void Update(Vector3 currentLookAtPos, bool haveTarget)
    {
        UpdateWorldAngle(CalculateWorldAngle(currentLookAtPos), haveTarget);
    }

    public void UpdateWorldAngle(float worldAngle, bool haveTarget)
    {
        bool changed = false;
        if (haveTarget)
        {
            // An angle of 0.785 gives a direction of about (0.707, 0.707, 0).
            Vector3 lookDir = new Vector3(Mathf.Cos(worldAngle), Mathf.Sin(worldAngle));
            // Turns the world direction into the pivot's local frame, so the pupil offset follows
            // the eye's rotation.
            Vector3 currentOffset = eyePivot.InverseTransformDirection(lookDir);
            // The blend factor depends on frame time. At 0.02 seconds per frame and speed 5, the
            // offset closes 10% of the gap on each frame.
            _currentLocalOffset = Vector3.Lerp(_currentLocalOffset, currentOffset, Time.deltaTime * speed);
            changed = true;
        }
        else if (_currentLocalOffset.magnitude > 0.01f)
        {
            _currentLocalOffset = Vector3.Lerp(_currentLocalOffset, Vector3.zero, Time.deltaTime * speed);
            changed = true;
        }
        if (changed)
        {
            SetPos(_currentLocalOffset);
        }
    }

    public void UpdateLocalAngle(float localAngle, bool haveTarget)
    {
        bool changed = false;
        if (haveTarget)
        {
            // The angle is already local, so no world-to-local conversion is done.
            Vector3 lookDir = new Vector3(Mathf.Cos(localAngle), Mathf.Sin(localAngle));
            _currentLocalOffset = Vector3.Lerp(_currentLocalOffset, lookDir, Time.deltaTime * speed);
            changed = true;
        }
        else if (_currentLocalOffset.magnitude > 0.01f)
        {
            _currentLocalOffset = Vector3.Lerp(_currentLocalOffset, Vector3.zero, Time.deltaTime * speed);
            changed = true;
        }
        if (changed)
        {
            SetPos(_currentLocalOffset);
        }
    }
    private void SetPos(Vector3 currentOffset)
    {
        // A unit offset with maxOffset 0.2 moves the pupil by at most 0.2 local units.
        Vector3 newPos = currentOffset * maxOffset;
        if (overrideAnimation)
        {
            pupil.localPosition =new Vector3(_origLocalPos.x, _origLocalPos.y, pupil.localPosition.z);
        }

        if (overrideZPosition)
        {
            // Removes depth from the offset and resets the pupil's z to its starting value, so
            // only x and y change.
            newPos.z = 0;
            pupil.localPosition = new Vector3(pupil.localPosition.x, pupil.localPosition.y, _origPupilLocalPos.z);
        }

        pupil.localPosition += newPos;
    }
}
