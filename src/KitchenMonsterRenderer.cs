/*
 * Computes the monster's blob size, wobble and deform values and sets its material colours. Tick
 * combines a touch curve chosen on each touch change, a collision curve scaled by the last hit, a
 * decaying wobble and a smoothed suction size, and the Get methods read these results. Init
 * creates the material cache in play mode, before RegisterRenderers or SetColor use it.
 */
using UnityEngine;

public class KitchenMonsterRenderer : KitchenMonsterSubComponent
{
	private bool _hasTouch = true;
	public MaterialCache materialCache;
	private int _colorID;
	private int _lightColorID;
	private KitchenNodeMonsterManager _nodesManager;
	private float _touchBlobSizeAnimationTime = 0;
	private float _collisionBlobSizeAnimationTime = 0;
	private float _blobSuctionSize = 1f;
	private float _blobSuctionSizeTarget = 1f;
	float _blobSize;
	float _blobCollisionSize;
	float _collisionStrength;
	AnimationCurve _blobSizeCurve;
	float _blobSizeCurveDuration;
	float _collisionWobble = 0f;
	float _k = 25f;
	int _impactAxis;
	Vector2 _lerpedDeform;

	public override void Init()
	{
		base.Init();
		if (Application.isPlaying)
		{
			InitShaderVars();
			materialCache = new MaterialCache();
			_nodesManager = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager;
		}
	}

	public override void Setup()
	{
		_blobSuctionSizeTarget = _blobSuctionSize;
	}

	public override void Tick()
	{
		var touching = monster.dragger.HasTouch();
		if (touching != _hasTouch)
		{
			_hasTouch = touching;
			// A touch change restarts the size animation on the matching curve; a time of -1 marks
			// the curve finished, so the last size stays.
			_touchBlobSizeAnimationTime = 0;
			_blobSizeCurve = _hasTouch ? _nodesManager.onTouchStartBlobSizeCurve : _nodesManager.onTouchEndBlobSizeCurve;
			_blobSizeCurveDuration = _hasTouch ? _nodesManager.onTouchStartBlobSizeCurveDuration : _nodesManager.onTouchEndBlobSizeCurveDuration;
		}
		
		if (_touchBlobSizeAnimationTime >= 0)
		{
			_touchBlobSizeAnimationTime += Time.deltaTime;
			_blobSize = _blobSizeCurve.Evaluate(_touchBlobSizeAnimationTime);
			if (_touchBlobSizeAnimationTime > _blobSizeCurveDuration)
			{
				_touchBlobSizeAnimationTime = -1;
			}
		}

		_collisionBlobSizeAnimationTime += Time.deltaTime;
		_blobCollisionSize = _nodesManager.onCollisionBlobSizeCurve.Evaluate(_collisionBlobSizeAnimationTime) * _collisionStrength;


		// Exponential decay at rate _k per second: at 60 fps each frame keeps about 58% of the
		// wobble.
		_collisionWobble -= _collisionWobble * Time.deltaTime * _k;

		// At 60 fps this moves a third of the remaining way toward the target each frame.
		_blobSuctionSize = Mathf.Lerp(_blobSuctionSize, _blobSuctionSizeTarget, Time.deltaTime * 20f);

	}

	void InitShaderVars()
	{
		_colorID  = Shader.PropertyToID("_Color");
		_lightColorID = Shader.PropertyToID("_BubbleColor");
	}

	public void SetColor(Color color, Color lightColor)
	{
		materialCache.ForEachMaterial((Material material) => {
			material.SetColor(_colorID, color);
			material.SetColor(_lightColorID, lightColor);
		});
	}

	public float GetNormalizedBlobSize()
	{

		return (_blobSize + _blobCollisionSize + -Mathf.Lerp(0.5f, 0.5f, _collisionWobble * 0.5f + 0.5f));
	}

	public float GetBlobSizeFactor()
	{
		return _blobSuctionSize;
	}
	
	public Vector2 GetBlobNormalizedDeform()
	{
		// Lerp clamps its t to 0..1. A suction size of 0.5 or more gives no deform, (1, 1), while
		// 0.25 gives (1.25, 0.75).
		var factor = _blobSuctionSize / 0.5f;
		var deform = new Vector2(Mathf.Lerp(1.5f, 1f, factor), Mathf.Lerp(.5f, 1f, factor));

		if (monster.nodeShape == NodeShapeEnum.Heavy)
		{
			// For Heavy shapes the component on the impact axis is pulled toward 1.1 by
			// beadedFactor, and the result is smoothed across frames in _lerpedDeform.
			deform[monster.body.GetImpactDirection()] = Mathf.Lerp(deform[monster.body.GetImpactDirection()], 1.1f, monster.beadedFactor);
			_lerpedDeform = Vector2.Lerp(_lerpedDeform, deform, Time.deltaTime * 20f);
			deform = _lerpedDeform;
		}

		return deform;
	}

	public void RegisterRenderers(Transform transform)
	{

		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			// Each child renderer gets the material the cache returns for its shared material;
			// SetColor changes materials through the same cache.
			renderers[i].material = materialCache.Get(renderers[i].sharedMaterial);

		}
	}
	/// <summary>
	/// Pushes the wobble further in its current direction (positive if zero) and clamps it to
	/// -1..1: a wobble of 0.5 hit by 0.8 gives 1, and -0.2 hit by 0.5 gives -0.7.
	/// </summary>
	public void Hit(float hitStrength)
	{
		_collisionStrength = hitStrength;
		_collisionBlobSizeAnimationTime = 0;
		float wobbleDir = Mathf.Sign(_collisionWobble);
		if (wobbleDir == 0)
		{
			wobbleDir = 1;
		}
		_collisionWobble +=  wobbleDir * hitStrength;
		_collisionWobble = Mathf.Clamp(_collisionWobble, -1f, 1f);
	}
	
	public void SetCollisionDirection(Vector3 direction)
	{
		monster.body.SetFloorDirection(direction);
	}

	public override void OnSuctionStart(SuctionInfo suctionInfo)
	{
	}

	public override void OnSuctionUpdate(SuctionInfo suctionInfo)
	{
		// During suction the size follows the curve directly, and setting the target equal keeps
		// Tick's lerp from moving it.
		_blobSuctionSize = _nodesManager.onSuctionBlobSizeCurve.Evaluate(suctionInfo.suctionTime);
		_blobSuctionSizeTarget = _blobSuctionSize;
	}

	public override void OnSuctionEnd(SuctionInfo suctionInfo)
	{
		_blobSuctionSizeTarget = 1f;
	}
	public override void Reset(bool atBigMonster)
	{
		// The size starts at half and grows back to 1 through Tick.
		_blobSuctionSize = .5f;
		_blobSuctionSizeTarget = 1f;
	}

	public bool IsVisible()
	{
		return monster.body.targetRenderer.isVisible;
	}
}
