/*
 * Resolves touch input and collisions for objects moved around orbitable bodies on the top floor.
 * Setup builds a vertical drag plane through the pot's spawn pivot and a horizontal table plane at
 * this object's position, and LateSetup appends each traveller's collider to the collider list.
 * GetTouchPosition projects a touch onto the drag plane and bends its depth with two curves.
 * ClampTargetPosition pushes a proposed position out of other ready orbit objects, each listed
 * collider, the fruit pot's collider and the table plane, and reports whether any contact
 * happened. GetClosestOrbitable picks the monster or pot whose orbit location lies nearest the
 * touch.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorOrbitManager : MasterBehaviour
{
    public List<TopFloorFruitPotAstronomicalBody> orbitsObjects;
    public List<Collider> colliders;
    public AnimationCurve dragPlaneCurver;
    public AnimationCurve dragPlaneVerticalCurver;

    [Header("Amimation")]
    public AnimationCurve intoRotationSpeed;

    [Header("Release animation")]
    public AnimationCurve releaseWaggle;
    public AnimationCurve releaseMagnitude;
    public AnimationCurve releaseSpeed;

    [Header("Tap animation")]
    public AnimationCurve tapSpeed;

    [Header("Movement")]
    public AnimationCurve deceleration;

    /// <summary>
    /// Set in Setup to the layer of the last listed orbit object; stays 0 if the list is empty.
    /// </summary>
    int _orbitLayer;
    Plane _dragPlane;
    Plane _tablePlane;
    TopFloorFruitPot _pot;
    TopFloorMonster[] _monsters;

    public override void Init()
    {
        base.Init();

    }

    public override void Setup()
    {
        base.Setup();

        TopFloor topFloor = Game.Instance.topFloor;
        _pot = topFloor.fruitPot;
        _monsters = topFloor.travellers;

        // The normal is world forward, so the drag plane is the vertical XY plane at the spawn
        // pivot's depth.
        _dragPlane = new Plane(Vector3.forward, _pot.pot.hole.spawnPivot.position);
        Debug.DrawRay(_pot.pot.hole.spawnPivot.position, Vector3.up, Color.cyan, 5);
        _tablePlane = new Plane(Vector3.up, transform.position);

        foreach (var orbitsObject in orbitsObjects)
        {
            // Each iteration overwrites the value, so the last object's layer wins.
            _orbitLayer = orbitsObject.gameObject.layer;
        }
    }

    public override void LateSetup()
    {
        base.LateSetup();

        // Appends without checking for entries already present.
        for (int i = 0; i < Game.Instance.topFloor.travellers.Length; i++)
        {
            colliders.Add(Game.Instance.topFloor.travellers[i].monsterCollider);
        }
    }

    public Vector3 GetTouchPosition(STTouch touch)
    {
        Vector3 inputPosition = touch.ScreenPositionOnPlane(_dragPlane);
        // The depth offset equals dragPlaneCurver(|x|) times dragPlaneVerticalCurver(y), e.g.
        // curve values of 0.2 and 0.5 move z by 0.1.
        float horDev = Mathf.Abs(inputPosition.x);
        inputPosition.z += dragPlaneCurver.Evaluate(horDev) * dragPlaneVerticalCurver.Evaluate(inputPosition.y);
        return inputPosition;
    }

    public Vector3 ClampTargetPosition(
        Vector3 newOrbitPosition,
        Vector3 prevOrbitPos,
        TopFloorOrbitObject movingOrbitObject,
        out bool collided
        )
    {
        Vector3 clampedPosition = newOrbitPosition;

        Vector3 objectPosition = movingOrbitObject.trans.position;
        collided = false;

        #region orbit vs orbit sphere collisions

        for (int i = orbitsObjects.Count - 1; i >= 0; i--)
        {
            var orbit = orbitsObjects[i].orbit;
            if (orbit.IsReady() && orbit != movingOrbitObject)
            {
                Vector3 otherPos = orbit.trans.position;
                float centerDistance = Vector3.Distance(otherPos, clampedPosition);
                // Overlap is the sum of the radii minus the centre distance. Lerp clamps its t, so
                // any overlap of 0 or more gives factor 1 and a full push, and a negative overlap
                // gives a push of 0. For example, radii of 0.5 and 0.5 at distance 0.8 give a push
                // of 0.2 to distance 1.0. Coincident centres normalize to zero and are not pushed.
                float collideDistance = orbit.objectRadius + movingOrbitObject.objectRadius - centerDistance;
                clampedPosition +=
                    (clampedPosition - otherPos).normalized *
                    Mathf.Max(
                        0,
                        Mathf.Lerp(0.5f, 1, (collideDistance + 1) / 1) * collideDistance
                        );

                if (collideDistance > 0)
                {
                    collided = true;
                }
            }
        }
        #endregion

        #region orbit vs collider collisions

        // Each collider test uses the object's current transform position as the start of the
        // swept ray.
        for (int i = colliders.Count - 1; i >= 0; i--)
        {
            Collider collider = colliders[i];
            bool colided;
            clampedPosition = Collide(collider, clampedPosition, objectPosition, movingOrbitObject, out colided);
            collided = collided || colided;
        }

        if (RootBehaviour<Game>.Instance.topFloor.fruitPot != null)
        {
            // The pot collider is skipped while the pot's object manager reports shooting out, or
            // when the moving object ignores the pot.
            if (
                !RootBehaviour<Game>.Instance.topFloor.fruitPotObjectManager.IsShootingOut() &&
                !movingOrbitObject.IgnoreFruitPot()
            )
            {
                bool colided;
                clampedPosition = Collide(
                        RootBehaviour<Game>.Instance.topFloor.fruitPot.potCollider,
                        clampedPosition,
                        objectPosition,
                        movingOrbitObject, out colided);
                collided = collided || colided;
            }
        }

        #endregion

        #region orbit vs table plane collision

        // Signed distance, so points below the plane also count; e.g. with the table at y 0 and
        // radius 0.3, a point at y 0.1 is lifted to y 0.3.
        float tableDistance = _tablePlane.GetDistanceToPoint(clampedPosition);

        if (tableDistance < movingOrbitObject.objectRadius)
        {
            clampedPosition.y =
                _tablePlane.ClosestPointOnPlane(clampedPosition).y + movingOrbitObject.objectRadius;
            collided = collided || true;
        }

        #endregion

        return clampedPosition;
    }

    Vector3 Collide(
        Collider col,
        Vector3 newOrbitPosition,
        Vector3 prevOrbitPos,
        TopFloorOrbitObject movingOrbitObject,
        out bool collided
        )
    {
        // Returns the input unchanged when the collider is inactive or the move is shorter than
        // 0.01. Otherwise it sweeps a ray along the move to catch fast moves, and falls back to a
        // proximity test toward the closest point.
        Vector3 clampedPosition = newOrbitPosition;

        // ClosestPoint returns the position itself when it lies inside the collider, which the
        // equality test below detects.
        Vector3 closest = col.ClosestPoint(newOrbitPosition);
        Vector3 dirToObject = closest - newOrbitPosition;

        Vector3 dirToClamped = newOrbitPosition - prevOrbitPos;
        collided = false;

        if (!col.gameObject.activeInHierarchy)
            return newOrbitPosition;

        if (dirToClamped.magnitude < 0.01f)
        {
            return newOrbitPosition;
        }
        RaycastHit hit;
        Ray ray = new Ray(prevOrbitPos, dirToClamped);

        //fast move raycasting
        bool rayHit = col.Raycast(ray, out hit, dirToClamped.magnitude);
        if (rayHit || closest == newOrbitPosition)
        {
            // On a swept hit the object rests one radius off the hit surface along its normal;
            // when the point is inside and there was no hit, it reverts to the previous position.
            clampedPosition = rayHit ? hit.point + (hit.normal) * movingOrbitObject.objectRadius : prevOrbitPos;
            collided = true;
        }
        else if (Vector3.Distance(closest, clampedPosition) <= movingOrbitObject.objectRadius)
        {
            // Within one radius of the surface, a ray is cast toward the closest point up to twice
            // that distance to obtain the surface normal.
            ray = new Ray(clampedPosition, dirToObject);

            if (col.Raycast(ray, out hit, dirToObject.magnitude * 2))
            {
                clampedPosition = closest + (hit.normal) * movingOrbitObject.objectRadius;
                collided = true;
            }
        }
        return clampedPosition;
    }

    /// <summary>
    /// Returns the current direction of the first other object orbiting the same transform, or 0 if
    /// there is none.
    /// </summary>
    public float GetDirOfOrbiters(Transform inOrbitOf, TopFloorOrbitObject movingOrbitObject)
    {
        for (int i = 0; i < orbitsObjects.Count; i++)
        {
            TopFloorOrbitObject orbit = orbitsObjects[i].orbit;
            if (orbit != movingOrbitObject && orbit.inOrbitOf == inOrbitOf)
            {
                return orbit.GetCurrentDir();
            }
        }
        return 0;
    }

    public Transform GetClosestOrbitable(STTouch touch, TopFloorOrbitObject orbitObject, Vector3 orbitablePosition)
    {
        // Searches the scene on every call rather than using the cached travellers; returns null
        // if nothing is found, and on equal distances the earlier candidate is kept.
        List<ITopFloorOrbitable> orbitables = new List<ITopFloorOrbitable>();

        TopFloorMonster[] monsters = FindObjectsOfType<TopFloorMonster>();

        for (int i = 0; i < monsters.Length; i++)
        {
            orbitables.Add(monsters[i]);
        }

        TopFloorFruitPot pot = FindObjectOfType<TopFloorFruitPot>();
        if (pot != null)
        {
            orbitables.Add(pot);
        }

        Transform closestOrbitable = null;
        float closestDistance = float.MaxValue;

        for (int i = 0; i < orbitables.Count; i++)
        {
            var orbitable = orbitables[i];
            var loc = orbitable.GetOrbitLocation();
            // The touch is projected to the candidate's own depth, so each distance is measured at
            // that candidate's z.
            float orbitableDistance = Vector3.Distance(loc, touch.ScreenPositionAtZ(loc.z));
            if (orbitableDistance < closestDistance)
            {
                closestOrbitable = orbitables[i].GetOrbitable();
                closestDistance = orbitableDistance;
            }
        }

        return closestOrbitable;
    }

}
