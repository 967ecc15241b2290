/*
 * Makes a pot react to taps by jumping, tilting, spinning and throwing stew ingredients that fly
 * along one of two splines and then splash. Setup builds a shuffled pool of hidden ingredient
 * instances, and each accepted tap launches the next pool entry in turn. Tick moves every flying
 * entry along its spline and combines the jump tilt with the decaying spin. Spin, jump and launch
 * keep separate timing, so a tap can add spin without starting a jump or a throw.
 */
using UnityEngine;


public class TapPotWithObjects : SimpleAnimationInteractible
{
    /// <summary>
    /// One pooled ingredient instance and its one-second flight: FlyStart shows it and plays its
    /// voice, FlyUpdate advances the time, and FlyEnd splashes and hides it.
    /// </summary>
    private class FlyingStewIngredient
    {
        private GameObject _gameObject;
        private Transform _transform;
        private SAEffect _voiceSound;
        private SAEffect _splashSoundEffect;
        private ParticleSystem _splashParticles;
        private float _flyTime;
        private bool _fly;
        private Quaternion _initRot;
        private Vector3 _spinVector;
        private float _rndAngle;
        private STTouch _touch;

        public FlyingStewIngredient(GameObject gameObject, SAEffect voiceSound, SAEffect splashSoundEffect, ParticleSystem splashParticles)
        {
            _gameObject = gameObject;
            _transform = gameObject.transform;
            _initRot = _transform.rotation;
            _voiceSound = voiceSound;
            _splashSoundEffect = splashSoundEffect;
            _splashParticles = splashParticles;
        }

        public void FlyStart(STTouch touch)
        {
            _fly = true;
            _flyTime = 0;
            _spinVector = Vector3.forward;
            _rndAngle = Random.Range(-360f, 360f);
            _gameObject.SetActive(true);
            _touch = touch;
            
            // The voice is optional; a null voice skips the sound.
            if (_voiceSound != null)
            {
                AudioManager.PlayEffect(_voiceSound, _touch, -1, -1);
            }
        }

        public float FlyUpdate()
        {
            if (!_fly)
            {
                return 0;
            }
            
            _flyTime += Time.deltaTime;
            
            // Flight lasts one second of game time. The final call returns 1, so the caller places
            // the object at the spline's end as it is hidden.
            if (_flyTime >= 1)
            {
                FlyEnd();
                return 1;
            }

            return _flyTime;
        }

        private void FlyEnd()
        {
            AudioManager.PlayEffect(_splashSoundEffect, _touch, -1, -1);
            _splashParticles.Play();
            _fly = false;
            _gameObject.SetActive(false);
        }

        public void SetTransform(Vector3 position)
        {
            // One full turn per second of flight around the forward axis, offset by a random
            // starting angle; the result replaces the world rotation.
            float spin = _flyTime * 360;
            Quaternion  rot = Quaternion.AngleAxis(spin + _rndAngle, _spinVector);
            _transform.SetPositionAndRotation(position, rot);
        }

        public bool IsFlying()
        {
            return _fly;
        }
    }


    [Header("Sound")]
    public SAEffect hitSoundEffect;
    public SAEffect splashSoundEffect;

    [Header("Stew")]
    public StewIngredient[] stewIngredients;
    public PlaygroundSplines.PlaygroundSpline trajectorySpline;
    public PlaygroundSplines.PlaygroundSpline trajectorySpline2;
    public ParticleSystem splashParticles;

    [Header("Pot")] 
    public Transform potTransform;
    public AnimationCurve potJumpCurve;
    public AnimationCurve potJumpRotationCurve;
    
    [Header("Pot Spin")]
    [MinMaxRange(0,200)]
    public Vector2 velocityOnTouch;
    
    private FlyingStewIngredient[] _stewPool;
    private int _currentPoolIndex;
    private float _lastTimeObjectFlew;
    private float _lastTimePotJumped;
    private Vector3 _potInitPos;
    private Quaternion _potInitRot;
    public float minTimeBetweenFlyingObjects = 0.2f;
    private float _potJumpTime = -1f;
    private float _angularSpinVelocity;
    private float _currentSpinAngle;
    public float potJumpTime = 0.3f;
    public float minTimeBetweenJumps = 0.1f;
    public float jumpMultiplier = 0.1f;
    public float jumpRotationMultiplier = 1f;
    public float spinDampening = 500f;
    public float maxAngularVelocity = 1000f;

    public override void Setup()
    {
        base.Setup();

        // Sets
        var ingrPool = new System.Collections.Generic.List<FlyingStewIngredient>();

        for (int i = 0; i < stewIngredients.Length; i++)
        {
            StewIngredient stewIngr = stewIngredients[i];

            // Each ingredient type contributes amountInStew instances parented to trans, so three
            // types with the default of 3 give a pool of 9.
            for (int amount = 0; amount < stewIngr.amountInStew; amount++)
            {
                GameObject go = Instantiate(stewIngr.stewObject, trans);
                ingrPool.Add(new FlyingStewIngredient(go, stewIngr.voice, splashSoundEffect, splashParticles));
                go.SetActive(false);
            }
        }

        _stewPool = ingrPool.ToArray();

        // Shuffle
        for (int i = 0; i < _stewPool.Length; i++)
        {
            FlyingStewIngredient temp = _stewPool[i];
            int randomIndex = UnityEngine.Random.Range(i, _stewPool.Length);
            _stewPool[i] = _stewPool[randomIndex];
            _stewPool[randomIndex] = temp;
        }

        _potInitPos = potTransform.position;
        _potInitRot = potTransform.rotation;
    }

    public override void Tick()
    {
        base.Tick();

        // Stew Update
        for (int i = 0; i < _stewPool.Length; i++)
        {
            FlyingStewIngredient stewIngr = _stewPool[i];
            
            if (stewIngr.IsFlying())
            {
                // The parity of the pool index picks the spline. Because the shuffled order never
                // changes, each instance always follows the same trajectory.
                bool useFirstSpline = i % 2 == 0;
                float flyTime = stewIngr.FlyUpdate();
                Vector3 pos = useFirstSpline ? trajectorySpline.GetPoint(flyTime) : trajectorySpline2.GetPoint(flyTime);
                stewIngr.SetTransform(pos);
            }
        }


        Quaternion spinQuaternion = Quaternion.identity;

        // Pot Jump Update
        if (_potJumpTime >= 0)
        {
            // Dividing by potJumpTime makes the jump last that many seconds, separate from the tap
            // cooldown. With 0.3 and 0.1, a tap can restart a jump before it ends.
            _potJumpTime += Time.deltaTime / potJumpTime;
            float jump = potJumpCurve.Evaluate(_potJumpTime) * jumpMultiplier;
            potTransform.position = _potInitPos + new Vector3(0, jump);
            
            float rotAngle = potJumpRotationCurve.Evaluate(_potJumpTime) * jumpRotationMultiplier;
            // The tilt about the forward axis applies only while jumping and is then combined with
            // the spin, so neither overwrites the other.
            spinQuaternion = Quaternion.AngleAxis(rotAngle, Vector3.forward);

            if (_potJumpTime >= 1)
            {
                _potJumpTime = -1;
            }
        }
        
        // Pot Spin Update

        if (_angularSpinVelocity > 0)
        {
            // Spin speed falls linearly by spinDampening per second. The angle keeps its last
            // value once the speed reaches zero, so the pot stays where it came to rest.
            _angularSpinVelocity -= Time.deltaTime * spinDampening;
            _currentSpinAngle = (_currentSpinAngle + (_angularSpinVelocity * Time.deltaTime)) % 360;
 
        }
        else
        {
            _angularSpinVelocity = 0;
        }

        spinQuaternion *= Quaternion.AngleAxis(-_currentSpinAngle, Vector3.up);
        potTransform.rotation = _potInitRot * spinQuaternion;
    }

    public override void OnTouchStart(STTouch touch)
    {
        base.OnTouchStart(touch);

        // Spin Start
        _angularSpinVelocity += Random.Range(velocityOnTouch.x, velocityOnTouch.y);

        if (_angularSpinVelocity > maxAngularVelocity)
        {
            _angularSpinVelocity = maxAngularVelocity;
        }
        
        // Pot Jump Start
        if (Time.time > _lastTimePotJumped + minTimeBetweenJumps)
        {
            _potJumpTime = 0;
            _lastTimePotJumped = Time.time;
            AudioManager.PlayEffect(hitSoundEffect, potTransform.position, -1, -1);
        }

        // Stew Start
        if (Time.time > _lastTimeObjectFlew + minTimeBetweenFlyingObjects)
        {
            FlyingStewIngredient stewIngr = _stewPool[_currentPoolIndex];
            stewIngr.FlyStart(touch);
            bool useFirstSpline = _currentPoolIndex % 2 == 0;
            // Places the object at its spline start at once, using the same parity rule that Tick
            // applies to that index.
            Vector3 pos = useFirstSpline ? trajectorySpline.GetPoint(0) : trajectorySpline2.GetPoint(0);
            stewIngr.SetTransform(pos);
            _currentPoolIndex = (_currentPoolIndex + 1) % _stewPool.Length;
            _lastTimeObjectFlew = Time.time;
        }
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        base.OnTouchUpdate(touch);
    }

    public override void OnTouchEnd(STTouch touch)
    {
        base.OnTouchEnd(touch);
    }
}

/// <summary>
/// Per-type pool setup: the prefab to clone, an optional voice played at launch and how many copies
/// join the pool.
/// </summary>
[System.Serializable]
public class StewIngredient
{
    public GameObject stewObject;
    public SAEffect voice;
    public int amountInStew = 3;
}
