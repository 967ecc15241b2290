/*
 * A body for the pot scene that the player drags, flings into orbit and can plant in the pot. Tick
 * runs the hide animation: the scale follows the manager's hideScale curve over hideTime, a
 * disappear particle plays once 85% of the way through, and then the object deactivates. LateTick
 * keeps a trail particle system on the body, playing it while dragged and letting it linger for a
 * countdown after a release or an orbit change. OnSpawn must run before LateTick or Reset, since
 * they use the particles it creates. While planted the orbit is off and touches are ignored;
 * OnPlantEnd shoots the body back into orbit.
 */
using UnityEngine;
using System.Collections.Generic;

public class TopFloorFruitPotAstronomicalBody : TopFloorFruitPotObject {
    public bool isPlantable;

    #region Components

    [Header("Components")]
    public TopFloorOrbitObject orbit;

    #endregion

    #region Sound Fx

    [Header("Sound Fx")]
    public SAEffect touchPressEffect;
    public SAEffect touchReleaseEffect;

    #endregion

    private ParticleSystem _particles;

    private float _inOrbitTimer;

	private bool _isDragged;
	private bool _isInOrbit;

    private bool _isPlantedInPot;

    /// <summary>
    /// Fraction of the manager's hide time at which the disappear particle plays; with a hideTime
    /// of 2 it fires at 1.7 seconds.
    /// </summary>
    private float DISAPEAR_TIME = .85f;
    private bool _isHiding;
    /// <summary>
    /// -1 while idle; Hide sets it to 0, and it counts up in seconds.
    /// </summary>
    private float _hideTime = -1;

    public bool IsHiding()
	{
		return _isHiding;
	}

    public bool IsPlantedInPlot()
    {
        return _isPlantedInPot;
    }

    #region UnityAPI

    public override void Setup()
    {
        base.Setup();

        InitSubComponent(ref orbit);
    }




    public override void Tick()
	{
		base.Tick ();

		if (_isHiding)
		{
            float prevTime = _hideTime;
			_hideTime += Time.deltaTime;


			Vector3 scale = _originalScale;
			// The curve is sampled with normalized time from 0 to 1 and gives a per-axis
			// multiplier on the original scale.
			scale.Scale(_objectManager.hideScale.Evaluate(_hideTime / _objectManager.hideTime));
            transform.localScale = scale;

            float time = DISAPEAR_TIME * _objectManager.hideTime;
            if(prevTime < time && _hideTime >= time){
                _objectManager.PlayDisapearParticle(transform.position);
            }

            // The object deactivates once the hide time has passed; _isHiding stays true until
            // Reset.
            if (_hideTime > _objectManager.hideTime)
            {
                _hideTime = -1;
                gameObject.SetActive(false);
            }
		}
	}




	public override void LateTick(){
        _particles.transform.position = trans.position;


		bool isDragged = orbit.IsDragged();
		bool isInOrbit = orbit.IsInOrbit();

		if (isDragged != _isDragged)
		{
			_isDragged = isDragged;
			// Starting a drag plays the trail unless the body is hiding; otherwise a release emits
			// a burst of 5, and the countdown below stops the trail later.
			if (_isDragged && !_isHiding)
			{
                _particles.Play();
			}else{
                _particles.Emit(5);
                if(_inOrbitTimer < 0){
                    _particles.Stop();
                }
			}
		}

		if (isInOrbit != _isInOrbit)
		{
			_isInOrbit = isInOrbit;
            // Entering orbit bursts 10 particles and leaving bursts 5; either way the trail then
            // lingers for 3 seconds.
            _particles.Emit(_isInOrbit ? 10 : 5);
                 
            _inOrbitTimer = 3f;
		}

        if(_isDragged){
            // While dragging, at least 1.5 seconds remain, so the trail always lingers for that
            // long after release.
            _inOrbitTimer = Mathf.Max(_inOrbitTimer, 1.5f);
        }else if (_inOrbitTimer > 0)
        {
            _inOrbitTimer -= Time.deltaTime;
            // The trail stops on the frame the countdown crosses zero.
            if(_inOrbitTimer <= 0){
                _particles.Stop();

            }
        }
	}
	#endregion

    public void OnSpawn(){

        // The trail is created once and reused on later spawns.
        if(_particles == null){
            InitParticles();
        }

        _particles.gameObject.SetActive(true);
    }

    private void InitParticles()
    {
        // The instance is not parented to the body, which is why LateTick moves it to the body's
        // position every frame.
        _particles = Instantiate<ParticleSystem>(Game.Instance.topFloor.particlesHub.fruitPotParticles.planetTrailParticlesPrefab);
        _particles.gameObject.SetActive(false);
    }

    public override void Reset()
    {
        base.Reset();
        _particles.gameObject.SetActive(false);
        _isPlantedInPot = false;
        _isInOrbit = false;
        _isHiding = false;      


        orbit.SetActive(true);
        // Reset re-enables the orbit and resets it, returning the body to a draggable state.
        orbit.Reset();
    }

    public virtual void OnPlantStart(){
        orbit.SetActive(false);
        // This flag makes IsInterestedInTouch reject every touch while the body sits in the pot.
        _isPlantedInPot = true;
    }

    public virtual void OnPlantUpdate(){
    }

    public virtual void OnPlantEnd()
    {
        orbit.SetActive(true);
        // Launched straight back into orbit as planting ends, which is why the pot's OnOrbitStart
        // guards against listing the same orbit twice.
        orbit.ShootUpIntoOrbit();
        _isPlantedInPot = false;
    }

    #region Touch

    protected override void OnTouchUpdate(STTouch touch)
    {
    }

    protected override void OnTouchStart(STTouch touch)
    {
        orbit.OnTouchStart(touch, new Vector3());
        _objectManager.PlayTouchParticles(transform.position);
		AudioManager.PlayEffect(touchPressEffect);
	}

    protected override void OnTouchEnd(STTouch touch)
    {
		AudioManager.PlayEffect(touchReleaseEffect);
    }

    public override void OnTouch(List<STTouch> touches)
    {
        base.OnTouch(touches);
        orbit.OnTouchUpdate(touches);
    }

    #endregion

    public void Hide()
	{
		_hideTime = 0;
		_isHiding = true;
        _isInOrbit = false;
        orbit.SetActive(false);
        // Particles are null if the body was never spawned.
        if(_particles != null){
            _particles.Stop();
        }
	}

	public void StopParticles()
	{
        if(_particles != null){
            _particles.Stop();
        }
	}

	#region InterestedInTouch

	public override bool IsInterestedInTouch (STTouch touch, out float distanceToTouch)
	{
		// Set first, so the out value is defined even when the body is planted and refuses the
		// touch.
		distanceToTouch = float.MaxValue;
		
        if(!_isPlantedInPot){
            return base.IsInterestedInTouch(touch, out distanceToTouch);
		}
		
		return false;
	}

	#endregion
}
