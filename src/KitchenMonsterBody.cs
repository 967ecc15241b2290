/*
 * Animates a blob's visual body every LateTick. A spring chases a rest point taken from the
 * parent's original local position, and impulse forces and suction push it further. The result
 * goes both to the transform and into vectors on a per-monster material: position with squish in
 * w, planar velocity with speed in z, light direction, and impact axis. ApplyForce and the
 * OnSuction callbacks only store inputs, which LateTick consumes. Setup caches the transform,
 * shader IDs and node manager before any LateTick. The material instance is created on the first
 * LateTick, and Reset and SetNodeTypeMaterial write keywords to it.
 */
using System;
using UnityEngine;

[Serializable]
public class KitchenMonsterBody : KitchenMonsterSubComponent
{
	[Header("Refs")]
	public Renderer targetRenderer;
	public Renderer highlightRenderer;

	private Material _material;
	private Transform _transform;
	[NonSerialized] private KitchenNodeMonsterManager _nodesManager;

	/// <summary>
	/// Upper stiffness. The effective stiffness is lerped from 1 up to this value as the spring
	/// offset grows toward 1.5 units.
	/// </summary>
	private float _springFactor = 1500f;
	/// <summary>
	/// Fraction of spring velocity removed per second. It is clamped so a single frame never
	/// removes more than all of it.
	/// </summary>
	private float _damp = 0.95f;
	private Vector3 _floorDirectionTarget = Vector3.down;
	/// <summary>
	/// Starts different from the target, so the first frames blend toward it.
	/// </summary>
	private Vector3 _floorDirection = Vector3.left;
	[Header("Animation")]
	public AnimationCurve forceCurve;
	public AnimationCurve suctionCurve;
	public AnimationCurve suctionSizeCurve;
	public AnimationCurve blobOffsetCurve;
	private Vector3 _springVelocity = Vector3.zero;
	private Vector3 _originalLocalPos = Vector3.zero;
	private Vector3 _originalLocalScale = Vector3.zero;
	private Vector3 _positionOffset;
	private Vector3 _pos;
	private Vector3 _prevPos;
	private Vector3 _velocity;
	private Vector3 _forceTarget;
	private Vector3 _force;
	private float _forceFactor;
	private float _forceAnimationTime;
	private Vector3 _suctionOrigin;
	private Vector3 _suctionDirection;
	private float _suctionLerp;
	private float _suctionTime;
	private bool _isSuctioning;
	private float _squishFactor;
	private int _localPositionID;
	private int _localVelocityID;
	private int _impactDirectionID;
	/// <summary>
	/// A value of -1 marks the phase as inactive. StartShapeChange and StopShapeChange set it to 0
	/// to run it.
	/// </summary>
	private float _shapeChangeLoopAnimationTime = -1;
	private float _shapeChangeAnimationTime = -1;
	private float _highlightLerp;
	private float _highlightTarget;
	private Material _highlightMaterialInstance;
	private Material _highlightMaterial;
	private int _fadeHighlightID;
	private int _glossinessID;
	private int _stencilOpID;
	private int _lightDirectionID;
	private float _originalGlossiness;
	private float _originalFade;
	private Vector3 _shapeChangeScale;
	private float _shapeChangeAnimationDuration;

	public KitchenMonsterBody()
	{
	}

	public override void Setup()
	{
		// The animated transform is the renderer's parent, and its own parent defines the space of
		// the stored rest position and scale.
		_transform = targetRenderer.transform.parent;
		_originalLocalPos = _transform.localPosition;
		_originalLocalScale = _transform.localScale;
		_localPositionID = Shader.PropertyToID("_LocalPosition");
		_localVelocityID = Shader.PropertyToID("_LocalVelocity");
		_stencilOpID = Shader.PropertyToID("_StencilOp");
		_lightDirectionID = Shader.PropertyToID("_LightDirection");
		_impactDirectionID = Shader.PropertyToID("_ImpactDirection");
		if (highlightRenderer != null)
		{
			_fadeHighlightID = Shader.PropertyToID("_Fade");
			_glossinessID = Shader.PropertyToID("_glossiness");
			// The renderer keeps the shared material while idle. The private instance from
			// .material is swapped in only during a highlight fade, and its fade and glossiness
			// are read once as the full-highlight values.
			_highlightMaterial = highlightRenderer.sharedMaterial;
            _highlightMaterialInstance = highlightRenderer.material;
			highlightRenderer.material = _highlightMaterial;
			_originalGlossiness = _highlightMaterialInstance.GetFloat(_glossinessID);
			_originalFade = _highlightMaterialInstance.GetFloat(_fadeHighlightID);
		}
		_nodesManager = Game.Instance.kitchenRoom.nodesManager;
		// Cached so the decay phase of the shape-change scaling knows when to stop.
		_shapeChangeAnimationDuration = _nodesManager.onShapeChangeSizeCurve.Duration();
	}

    public void OnShapeChange()
    {
        SetNodeTypeMaterial();
    }

	public override void LateTick()
	{
		// make sure each monster has its own material
		if (_material == null)
		{
			_material = monster.monsterRenderer.materialCache.Get(targetRenderer.sharedMaterial);
			targetRenderer.material = _material;
			SetNodeTypeMaterial();
		}

		// spring animation
		Vector3 target = _transform.parent.TransformPoint(_originalLocalPos);
		Vector3 globalPos = target;
		// Is 1 at rest and falls to 0 once squared speed reaches 10, about 3.16 units/s, because
		// Lerp clamps. At rest the target therefore sinks 0.25 along the floor direction.
		float speedWeight = Mathf.Lerp(1f, 0f, monster._rigidbody.velocity.sqrMagnitude / 10f);
		target -= _floorDirection * (0.25f * speedWeight);
		// Step capped at 1/30 s so a long frame cannot overshoot the spring.
		float animationTimeStep = Mathf.Min(0.033333335f, Time.deltaTime);
		_pos = Vector3.Lerp(_pos, target, Time.deltaTime * 10f);
		_pos += _springVelocity * animationTimeStep;
		Vector3 diff = target - _pos;
		_springVelocity -= _springVelocity * Mathf.Clamp01(_damp * Time.deltaTime);
		// Stiffness rises with distance. For example, an offset of 0.75 gives Lerp(1, 1500, 0.5) =
		// 750.5.
		_springVelocity += diff * Mathf.Lerp(1f, _springFactor, diff.magnitude / 1.5f) * animationTimeStep;
		_springVelocity = Vector3.ClampMagnitude(_springVelocity, 30f);
		float mag = diff.magnitude;
		float maxDisplacementDistance = 0.3f;
		// Keeps the body within 0.3 of the target. An offset of 0.5 is pulled in to 0.3 along the
		// same line.
		if (mag > maxDisplacementDistance)
		{
			_pos = target - diff / mag * maxDisplacementDistance;
		}
		// force animation
		_force = Vector3.Lerp(_force, _forceTarget, Time.deltaTime * 20f);
		// The curve runs on time since the last ApplyForce, which resets it to 0.
		_forceFactor = forceCurve.Evaluate(_forceAnimationTime);
		_forceAnimationTime += Time.deltaTime;
		Vector3 adjustedPos = _pos + _force * _forceFactor;
		// Depth is pulled 75% back to rest, so forces mostly move the body in-plane.
		adjustedPos.z = Mathf.Lerp(adjustedPos.z, globalPos.z, 0.75f);
		// A Heavy shape pins the transform at the rest point, but the shader still receives the
		// adjusted position below.
		_transform.position = Vector3.Lerp(adjustedPos, globalPos, monster.nodeShape == NodeShapeEnum.Heavy ? 1 : 0);
		_floorDirection = Vector2.Lerp(_floorDirection, _floorDirectionTarget, Time.deltaTime * 30f);
		_squishFactor = Mathf.Lerp(_squishFactor, _floorDirection.sqrMagnitude > 0f ? 1f : 0f, Time.deltaTime * 10f);
		// The shader position is nudged 0.05 along the floor direction at rest, and w carries the
		// squish factor.
		var localPos = _transform.parent.InverseTransformPoint(adjustedPos) + _transform.InverseTransformVector(_floorDirection * (0.05f * speedWeight));
		var newPos = new Vector4(localPos.x, localPos.y, localPos.z, _squishFactor);
		// suction animation
		_suctionLerp = Mathf.MoveTowards(_suctionLerp, _isSuctioning ? 1f : 0f, Time.deltaTime * 8f);
		// Moves the point away from the suction origin by at most the suction size curve's value
		// at the current suction time.
		var suctionPos = adjustedPos + -Vector3.ClampMagnitude(_suctionOrigin - adjustedPos, suctionSizeCurve.Evaluate(_suctionTime));
		// Half of that shift is kept for GetOffset.
		_positionOffset = (suctionPos - adjustedPos) * 0.5f;
		var suctionLocalPos = (Vector4)_transform.parent.InverseTransformPoint(suctionPos);
		// A curve value of 1 gives w = 1, and a value of -1 gives 0.8.
		suctionLocalPos.w = Mathf.Lerp(0.8f, 1f, suctionCurve.Evaluate(Time.time) * 0.5f + 0.5f);
		// The suction blend moves at 8 per second, so a full blend takes 1/8 s.
		newPos = Vector4.Lerp(newPos, suctionLocalPos, _suctionLerp);
		if (monster.nodeShape == NodeShapeEnum.Heavy)
		{
			newPos.w = 0.1f;
		}
		_material.SetVector(_localPositionID, newPos);
		// Measured against last frame's adjusted position, stored at the end of this block.
		Vector3 vel = (adjustedPos - _prevPos) / Time.deltaTime;
		_velocity = Vector3.Slerp(_velocity, vel, Time.deltaTime * 20f);
		// XY is normalized to a direction and the planar speed goes into z. For example, (3, 4)
		// becomes (0.6, 0.8, 5). At zero speed, xy is left unscaled.
		float magnitude = ((Vector2)_velocity).magnitude;
		if (magnitude != 0f)
		{
			_velocity.x /= magnitude;
			_velocity.y /= magnitude;
		}
		_velocity.z = magnitude;
		Vector4 localVelocity = _transform.InverseTransformVector(_velocity);
		_material.SetVector(_localVelocityID, localVelocity);
		_prevPos = adjustedPos;
		// light to canvas
		if (monster.IsAtBigMonster())
		{
			// Points from the body toward a fixed world point. w ramps from 0.1 at depth -1.52 to
			// 1 at depth -0.03, clamped outside that range.
			var light = (Vector4)Vector3.Normalize(new Vector3(4.344f, 10.779f, -2.1f) - _prevPos);
			var toDepth = -0.03f;
			var fromDepth = -1.52f;
            light.w = Mathf.Lerp(0.1f, 1f, (adjustedPos.z - fromDepth) / (toDepth - fromDepth));
			_material.SetVector(_lightDirectionID, light);
		}
		else
		{
			_material.SetVector(_lightDirectionID, new Vector4(0f, 1f, 0f, 1f));
		}
		Vector4 impactDirection = Vector4.zero;
		// One-hot on the dominant floor axis (x = 0, y = 1), converted into trans's local space.
		// The conversion drops w, so w is set afterward from beadedFactor and fades smoothly to 0
		// as planar speed reaches 10.
		impactDirection[GetImpactDirection()] = 1f;
		impactDirection = trans.InverseTransformDirection(impactDirection);
		impactDirection.w = monster.beadedFactor * Mathf.SmoothStep(1f, 0f, magnitude / 10f);
		_material.SetVector(_impactDirectionID, impactDirection);
		
		// highlight animation
		if (!monster.IsAtBigMonster() && highlightRenderer != null && monster.group.monsterNodes != null)
		{
			float newHighlightTarget = monster.group.ShouldHaveHighlight(monster) ? 1 : 0;
			// On a target change, the private instance is swapped in and the renderer enabled so
			// the fade is visible.
			if (newHighlightTarget != _highlightTarget)
			{
				_highlightTarget = newHighlightTarget;
				highlightRenderer.material = _highlightMaterialInstance;
				highlightRenderer.enabled = true;
			}
			float nextHighlightLerp = Mathf.Lerp(_highlightLerp, _highlightTarget, Time.deltaTime * 15f);
			
			// Lerp only approaches its target, so crossing 0.99 or 0.01 ends the fade. The shared
			// material is restored, and the renderer stays on only for target 1.
			if (_highlightTarget == 1 && _highlightLerp < 0.99f && nextHighlightLerp >= 0.99f ||
			    _highlightTarget == 0 && _highlightLerp > 0.01f && nextHighlightLerp <= 0.01f)
			{
				highlightRenderer.material = _highlightMaterial;
				highlightRenderer.enabled = _highlightTarget == 1;
				_highlightLerp = _highlightTarget;
			}
			_highlightLerp = nextHighlightLerp;
			
			// At lerp 0, fade is 0 and glossiness is 80% of the original. At lerp 1, both are the
			// original values.
			if (_highlightLerp != _highlightTarget)
			{
				_highlightMaterialInstance.SetFloat(_fadeHighlightID, _highlightLerp * _originalFade);
				_highlightMaterialInstance.SetFloat(_glossinessID, Mathf.Lerp(0.8f, 1f, _highlightLerp) * _originalGlossiness);
			}
			if (_highlightTarget == 1 && !highlightRenderer.enabled)
			{
				highlightRenderer.enabled = true;
			}
		}
		// scaling effect
		if (_shapeChangeLoopAnimationTime >= 0)
		{
            _shapeChangeLoopAnimationTime += Time.deltaTime;
            Vector3 loopScale = this._originalLocalScale;
			float loopScaleOffset = _nodesManager.shapeChangeLoopSizeCurve.Evaluate(_nodesManager.shapeChangeLoopSizeTimeSpeedCurve.Evaluate(_shapeChangeLoopAnimationTime));
            loopScaleOffset += _nodesManager.shapeChangeOverallSizeCurve.Evaluate(_shapeChangeAnimationTime);
            loopScale.x += loopScaleOffset;
            loopScale.y += loopScaleOffset;
            _shapeChangeScale.x = loopScaleOffset;
            _shapeChangeScale.y = loopScaleOffset;
            this._transform.localScale = loopScale;
        }
		if (_shapeChangeAnimationTime >= 0)
		{
			_shapeChangeAnimationTime += Time.deltaTime;
			Vector3 localScale = this._originalLocalScale;
			// The stored loop offset fades linearly over the first quarter of the duration. With a
			// duration of 2, it is gone at 0.5 s, because Lerp clamps.
			localScale += this._shapeChangeScale * Mathf.Lerp(1f, 0f, this._shapeChangeAnimationTime / (this._shapeChangeAnimationDuration * 0.25f));
			float shapeChangeGrowth = this._nodesManager.onShapeChangeSizeCurve.Evaluate(this._shapeChangeAnimationTime);
			localScale.y += shapeChangeGrowth;
			// A Heavy shape widens by half of its height growth.
			if (monster.nodeShape == NodeShapeEnum.Heavy)
			{
				shapeChangeGrowth *= 0.5f;
			}
			localScale.x += shapeChangeGrowth;
			this._transform.localScale = localScale;
			// After the full duration the phase ends and the stored offset is cleared. The last
			// scale written stays on the transform.
			if (this._shapeChangeAnimationTime > this._shapeChangeAnimationDuration)
			{
				this._shapeChangeAnimationTime = -1f;
				this._shapeChangeScale *= 0f;
			}
		}
	}

	public void SetFloorDirection(Vector3 direction)
	{
		_floorDirectionTarget = direction;
	}

	public int GetImpactDirection()
	{
		// Returns 1 when vertical dominates or the components tie, and 0 when horizontal
		// dominates.
		return (Mathf.Abs(_floorDirection.x) > Mathf.Abs(_floorDirection.y)) ? 0 : 1;
	}

	public Vector3 GetOffset()
	{
		return _positionOffset * blobOffsetCurve.Evaluate(_suctionTime);
	}

	public void ApplyForce(Vector3 force)
	{
		_forceTarget = force;
		// If the current force has no weight, it snaps to the new value instead of easing in at
		// rate 20.
		if (_forceFactor == 0f)
		{
			_force = _forceTarget;
		}
		_forceAnimationTime = 0f;
	}

	public override void OnSuctionStart(SuctionInfo suctionInfo)
	{
		_isSuctioning = true;
	}

	public override void OnSuctionUpdate(SuctionInfo suctionInfo)
	{
		// The origin sits 2.5 units back along the suction direction.
		_suctionOrigin = suctionInfo.position - suctionInfo.direction * 2.5f;
		_suctionTime = suctionInfo.suctionTime;
		_isSuctioning = true;
	}

	public override void OnSuctionEnd(SuctionInfo suctionInfo)
	{
		_isSuctioning = false;
		_suctionTime = 0f;
	}

	public override void Reset(bool atBigMonster)
	{
		// Seeding both positions at the current transform avoids a jump and a velocity spike on
		// the next LateTick.
		_pos = trans.position;
		_prevPos = _pos;
		_force *= 0f;
		_forceTarget *= 0f;
		_forceAnimationTime = 0f;
		_suctionLerp = 0f;
		SetFloorDirection(Vector3.down * 0.1f);
		if (highlightRenderer != null)
		{
			highlightRenderer.enabled = !atBigMonster;
		}
		if (atBigMonster)
		{
			// Inside the big monster, the keyword and stencil op value 8 are set. Otherwise the
			// keyword is cleared and the value is 0.
			_material.EnableKeyword("INSIDE_BIG_BLOB");
			_material.SetInt(_stencilOpID, 8);
		}
		else
		{
			_material.DisableKeyword("INSIDE_BIG_BLOB");
			_material.SetInt(_stencilOpID, 0);
		}
	}

	public void StartShapeChange()
	{
		// Only starts the loop if it is idle, so repeated calls don't restart it.
		if (_shapeChangeLoopAnimationTime < 0f)
		{
			_shapeChangeLoopAnimationTime = 0f;
		}
	}

	public void StopShapeChange()
	{
		// Switches from the loop phase to the decay phase, which begins from the last loop offset.
		this._shapeChangeAnimationTime = 0f;
		this._shapeChangeLoopAnimationTime = -1f;
	}

	public void SetNodeTypeMaterial()
	{
        // Keeps the two keywords mutually exclusive.
        if (monster.nodeShape == NodeShapeEnum.Heavy)
		{
            _material.EnableKeyword("HEAVY_BLOB");
			_material.DisableKeyword("HEAVY_BLOB_OFF");
		}
		else
		{
            _material.DisableKeyword("HEAVY_BLOB");
			_material.EnableKeyword("HEAVY_BLOB_OFF");
		}
	}
}
