/*
 * Owns the fruit pot's objects and launches them one at a time out of the pot hole.
 * SpawnObjects(true) starts the chain at the first entry. Tick plays each object's shoot-out
 * curves, and SetNextShootOut then moves on to the next entry whose spawnObject is set, so
 * HasFinishedSpawning becomes true after the last one. SpawnObjects(false) hides the objects above
 * the hole and removes the touch handler that SpawnObjects(true) registers. While the handler is
 * registered, OnTouch hands each new press to one chosen object and then lets every object update
 * its own touch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TopFloorFruitPotObjectManager : MasterBehaviour
{
    [Serializable]
    public class PotObject
    {
        public TopFloorFruitPotObject potObject;
        /// <summary>
        /// Entries with spawnObject false are skipped when the chain advances and are not hidden by
        /// SpawnObjects(false); Setup adds the cloud this way.
        /// </summary>
        public bool spawnObject = true;
        [NonSerialized]
        public bool spawned;
        [NonSerialized]
        public bool shoot;

        [NonSerialized]
        public float spawnTime;

        [NonSerialized]
        public Vector3 origScale;
    }

    public List<PotObject> objects;

    public TopFloorFruitPotObject cloud;

    public TopFloorFruitPotAstronomicalBody planet;

    public TopFloorFruitPotAstronomicalBody sun;
    public TopFloorFruitPotAstronomicalBody moon;
    public TopFloorOrbitManager orbitManager;

    [Header("Particles")]
    public ParticleSystem touchParticleSystems;
    public ParticleSystem disapearParticleSystemsFlash;
    public ParticleSystem disapearParticleSystemsPollen;

    [Header("Animation")]
    public Vector2AnimationCurve shootOutScale;
    public AnimationCurve shootOutOffset;
    [Header("Hide Animation")]
    public Vector3AnimationCurve hideScale;
    public float hideTime = .4f;
    float _shootOutDuration;

    /// <summary>
    /// Null while no object is being launched.
    /// </summary>
    PotObject _currentShootOut;

    int _nextIndex;
    /// <summary>
    /// Half-width of the area around the table center that ClampPosition keeps on x and z.
    /// </summary>
    float _roomRadius = 7;

    Vector3 _center;
    Vector3 _holePos;

    TopFloorFruitPot _fruitPot;

    public bool IsShootingOut()
    {
        return _currentShootOut != null;
    }

    public override void Setup()
    {
        SpawnObjects(false);

        // Appended after the hiding pass, with spawnObject false, so the cloud is never launched
        // by the chain but can still be picked by touch.
        objects.Add(new PotObject { potObject = cloud, spawnObject = false });

        _fruitPot = Game.Instance.topFloor.fruitPot;
        _center = Game.Instance.topFloor.tableTransform.position;
        _holePos = _fruitPot.pot.hole.spawnPivot.position;

        // The shoot-out lasts as long as the longer of its two curves.
        _shootOutDuration = Mathf.Max(shootOutScale.Duration(), shootOutOffset.Duration());
    }

    public override void Tick()
    {
        base.Tick();

        if (_currentShootOut != null)
        {
            TopFloorFruitPotObject potObject = _currentShootOut.potObject;
            // While launching, the object rises above the hole by the offset curve with its
            // rotation cleared. Its scale comes from its starting scale, with the curve's x used
            // for both x and z and its y for y; for example, a start of (2,2,2) and a curve value
            // of (0.5,1.5) give (1,3,1).
            if (_currentShootOut.spawnTime < _shootOutDuration)
            {
                _currentShootOut.spawnTime += Time.deltaTime;
                Vector3 pos = _holePos + Vector3.up * shootOutOffset.Evaluate(_currentShootOut.spawnTime);
                potObject.transform.SetPositionAndRotation(pos, Quaternion.identity);
                Vector2 shootScale = shootOutScale.Evaluate(_currentShootOut.spawnTime);

                Vector3 scale = new Vector3();
                scale.x = _currentShootOut.origScale.x * shootScale.x;
                scale.y = _currentShootOut.origScale.y * shootScale.y;
                scale.z = scale.x;
                potObject.transform.localScale = scale;
            }
            else if (_currentShootOut.spawnTime >= _shootOutDuration)
            {
                TopFloorFruitPotAstronomicalBody  planet = potObject as TopFloorFruitPotAstronomicalBody;
                if (planet != null)
                {
                    planet.orbit.SetActive(true);
                    planet.orbit.ShootUpIntoOrbit();
                }
                _currentShootOut = null;
                SetNextShootOut();
            }
        }
    }

    /// <summary>
    /// Starts the entry at _nextIndex if there is one, then moves _nextIndex to the next entry with
    /// spawnObject set, or to Count. For example, with A (true), B (false), C (true), starting at 0
    /// launches A and sets the index to 2; after C the index reaches 3, so spawning has finished.
    /// </summary>
    void SetNextShootOut()
    {
        int index = _nextIndex;

        if (index < objects.Count)
        {
            _currentShootOut = objects[index];
            TopFloorFruitPotObject potObject = _currentShootOut.potObject;
            _currentShootOut.spawned = true;
            _currentShootOut.spawnTime = 0;
            // The starting scale is captured here so the shoot-out curve scales relative to it.
            _currentShootOut.origScale = potObject.transform.localScale;
            potObject.gameObject.SetActive(true);

            TopFloorFruitPotAstronomicalBody  planet = potObject as TopFloorFruitPotAstronomicalBody;
            if (planet != null)
            {
                // The orbit stays off while the body is being launched.
                planet.orbit.SetActive(false);
                planet.OnSpawn();
            }
        }

        while ((++_nextIndex) < objects.Count)
        {
            if (objects[_nextIndex].spawnObject)
            {
                break;
            }
        }
    }

    public void SpawnObjects(bool setActive = true)
    {
        if (setActive)
        {
            _nextIndex = 0;
            SetNextShootOut();
        }
        else
        {

            for (int i = 0; i < objects.Count; i++)
            {
                PotObject potObject = objects[i];
                if (potObject.spawnObject)
                {
                    potObject.spawned = setActive;
                    TopFloorFruitPotObject fruitPotObject = potObject.potObject;
                    fruitPotObject.gameObject.SetActive(setActive);
                    // Subtracting Vector3.down places each hidden object 2 units above _holePos.
                    fruitPotObject.transform.position = _holePos - Vector3.down * 2;

                    TopFloorFruitPotAstronomicalBody  planet = potObject.potObject as TopFloorFruitPotAstronomicalBody;
                    if (planet != null)
                    {
                        planet.orbit.SetActive(setActive);
                    }
                }
            }
        }

        if (setActive)
        {
            // Registered one priority level above PLAYER.
            SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER + 1);
        }
        else
        {
            SingleBehaviour<SimplyTouch>.Instance.RemoveTouchDelegate(OnTouch);
        }
    }

    /// <summary>
    /// x is kept softly within _roomRadius of the center and y at or above the center's height. z
    /// is kept softly in range as well, plus a push from the orbit manager's two curves times
    /// zPushFactor; the default of 0 adds no push.
    /// </summary>
    public Vector3 ClampPosition(Vector3 position, float zPushFactor = 0)
    {
        Vector3 vec = position - _center;
        vec.y = 0;

        position.x = position.x.SoftClampPositional(new Vector2(_center.x - _roomRadius, 
            _center.x + _roomRadius), 1);

        position.y = position.y.SoftClampPositional(new Vector2(_center.y, 1000), .2f);

        float zMove = orbitManager.dragPlaneCurver.Evaluate(Mathf.Abs(position.x)) * orbitManager.dragPlaneVerticalCurver.Evaluate(position.y) * zPushFactor;

        position.z = position.z.SoftClampPositional(new Vector2(_center.z - _roomRadius, 
            _center.z + _roomRadius), 2)
            + zMove;

        return position;
    }

    public Vector3 TouchToPosition(STTouch touch)
    {
        // The touch is projected at the hole's depth and then lowered by 1.5 units.
        Vector3 wpos = touch.ScreenPositionAtZ(_holePos.z) + Vector3.down * 1.5f;
        return wpos;
    }

    public bool HasFinishedSpawning()
    {
        return _nextIndex >= objects.Count;
    }

    public void ResetObjects()
    {
        for (int i = 0; i < objects.Count; i++)
        {
            PotObject potObject = objects[i];
            potObject.potObject.Reset();
        }

        SpawnObjects(false);
    }



    /// <summary>
    /// Does nothing while the fruit pot is inactive. For each new, unused press, a candidate
    /// replaces the current best only if it is both closer to its collider and higher on z, so the
    /// list order can affect the choice. The fruit pot itself has priority, and when it wants the
    /// touch at that depth, no object takes it.
    /// </summary>
    public void OnTouch(List<STTouch> touches)
    {
        if (!_fruitPot.IsActive())
        {
            return;
        }

        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if (touch.State== STTouchState.Press && !touch.Used)
            {
                float highestZ = float.MinValue;
                float distanceToCollider = float.MaxValue;
                TopFloorFruitPotObject bestObject = null;
                for (int j = 0; j < objects.Count; j++)
                {
                    TopFloorFruitPotObject obj = objects[j].potObject;
                    float d;
                    if (obj.gameObject.activeSelf && obj.IsInterestedInTouch(touch, out d) && distanceToCollider > d)
                    {
                        float curZ = obj.transform.position.z;
                        if (curZ > highestZ)
                        {
                            highestZ = curZ;
                            distanceToCollider = d;
                            bestObject = obj;
                        }
                    }
                }

                if (bestObject != null)
                {
                    if (!_fruitPot.IsInterestedInTouch(touch, highestZ))
                    {
                        touch.Used = true;
                        bestObject.ReceiveTouch(touch);
                    }
                }
            }
        }
        
        // Every object receives the touches, so a holder can follow its touch or release it.
        for (int i = 0; i < objects.Count; i++)
        {
            TopFloorFruitPotObject obj = objects[i].potObject;
            obj.OnTouch(touches);
        }
    }

    /// <summary>
    /// Among objects of type T that currently hold a touch, returns the one closest to pos within
    /// minDist, or null if none is close enough.
    /// </summary>
    public T GetClosestTouchedObject<T>(Vector3 pos, float minDist = float.MaxValue) where T : TopFloorFruitPotObject
    {
        T closestObject = null;

        for (int i = 0; i < objects.Count; i++)
        {
            T candidate = objects[i].potObject as T;
            if (candidate != null && candidate.HasTouch())
            {
                Vector3 objectPosition = candidate.transform.position;
                float dist = Vector3.Distance(objectPosition, pos);

                if (dist < minDist)
                {
                    minDist = dist;
                    closestObject = candidate;
                }
            }
        }

        return closestObject;
    }

    public void HideSunMoon()
    {
        sun.Hide();
        moon.Hide();
    }

    /// <summary>
    /// Emits one flash particle and 50 pollen particles at pos, with the pollen spread by its
    /// system's emission shape.
    /// </summary>
    public void PlayDisapearParticle(Vector3 pos)
    {
        ParticleSystem.EmitParams emitParamsA = new ParticleSystem.EmitParams();
        emitParamsA.position = pos;
        disapearParticleSystemsFlash.Emit(emitParamsA, 1);

        ParticleSystem.EmitParams emitParamsB = new ParticleSystem.EmitParams();
        emitParamsB.applyShapeToPosition = true;
        emitParamsB.position= pos;
        disapearParticleSystemsPollen.Emit(emitParamsB, 50);
    }

    public void PlayTouchParticles(Vector3 pos)
    {
        touchParticleSystems.transform.position = pos;
        touchParticleSystems.Play();
    }
}
