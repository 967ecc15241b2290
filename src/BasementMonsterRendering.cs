/*
 * Drives the monster's skin tint shader progress and shadow material values, and moves three
 * shadow transforms to follow animated joints. Init caches the shader property IDs and records
 * each shadow's starting joint positions, in play mode only; Tick and Unsetup rely on those IDs.
 * Tick eases the tint toward the target set by SetSkinTintTarget and writes it to all four skin
 * materials. LateTick runs after animation, updates the shadows and, while instruments are active,
 * fades in the shadow values stored by SetMonsterShadowMaterial.
 */
using System;
using UnityEngine;

[Serializable]
public class BasementMonsterRendering : MonsterSubComponent<BasementMonster>
{
	[Serializable]
	public class Shadow
	{
		public Transform shadowTransform;

		public Transform followJoint;

		public Vector3 positionOffset = new Vector3(0, -4.15f);

		/// <summary>
		/// Joint position refreshed by the base LateFrameUpdate, so subclasses must call it before
		/// reading this.
		/// </summary>
		protected Vector3 _followJointPosition;

		public virtual void Initialize()
		{
		}

		public virtual void LateFrameUpdate()
		{
			_followJointPosition = followJoint.position;
		}
	}

	[Serializable]
	public class HeadShadow : Shadow
	{
		public Transform scaleJoint;

		public float scaleMultiplier = 0.3f;

		private Vector3 _initScaleJointPos;

		public override void Initialize()
		{
			base.Initialize();
			_initScaleJointPos = scaleJoint.position;
		}

		public override void LateFrameUpdate()
		{
			// The base call runs first to refresh _followJointPosition, which is then dropped onto
			// the ground plane. A joint at (1, 3, 2) with the default offset puts the shadow at
			// (1, -4.15, 2).
			base.LateFrameUpdate();

			// Position
			shadowTransform.position = new Vector3(_followJointPosition.x, 0, _followJointPosition.z) + positionOffset;

			// Rotation
			Vector3 forward = followJoint.forward;
			// Dropping the y component keeps the shadow turning only about the vertical axis.
			Vector3 flatForward = new Vector3(forward.x, 0, forward.z);
			shadowTransform.localRotation = Quaternion.LookRotation(flatForward, Vector3.up);

			// Scale
			float scaleAmount = _initScaleJointPos.y - scaleJoint.position.y;
			// Lowering the scale joint grows the shadow. A drop of 1 unit below its start gives 1
			// + 1 * 0.3 = 1.3 on every axis.
			shadowTransform.localScale = Vector3.one + new Vector3(scaleAmount, scaleAmount, scaleAmount) * scaleMultiplier;
		}
	}

	[Serializable]
	public class EarShadow : Shadow
	{
		public Transform followJointTop;

		public Transform followJointLow;

		public bool inverseScaleDirection;

		private Vector3 _initFollowJointTop;

		private Vector3 _initFollowJointMid;

		private Vector3 _initFollowJointLow;

		public override void Initialize()
		{
			base.Initialize();
			_initFollowJointTop = followJointTop.position;
			_initFollowJointMid = followJoint.position;
			_initFollowJointLow = followJointLow.position;
		}

		public override void LateFrameUpdate()
		{
			base.LateFrameUpdate();

			// Scale
			float scaleTop = inverseScaleDirection ? followJointTop.position.x - _initFollowJointTop.x : _initFollowJointTop.x - followJointTop.position.x;
			// Each value is the joint's x displacement since Initialize, with its sign flipped
			// when inverseScaleDirection is set.
			float scaleMid = inverseScaleDirection ? followJoint.position.x - _initFollowJointMid.x : _initFollowJointMid.x - followJoint.position.x;
			float scaleLow = inverseScaleDirection ? followJointLow.position.x - _initFollowJointLow.x : _initFollowJointLow.x - followJointLow.position.x;

			// Takes the strictly largest of the three displacements; if two tie for largest, dif
			// stays 0.
			float dif = 0;
			if (scaleTop > scaleMid && scaleTop > scaleLow)
			{
				dif = scaleTop;
			}
			if (scaleMid > scaleTop && scaleMid > scaleLow)
			{
				dif = scaleMid;
			}
			if (scaleLow > scaleTop && scaleLow > scaleMid)
			{
				dif = scaleLow;
			}

			// Only x is stretched. With displacements 0.2, 0.1 and -0.1 the scale is (1.2, 1, 1),
			// and if all three are negative the least negative one shrinks it.
			shadowTransform.localScale = Vector3.one + new Vector3(dif, 0);
		}
	}

	public Material skinMaterialVertex;

	public Material skinMaterialBlendFade;

	public Material skinNoseBlendFade;

	public Material skinNoseShadow;

	public HeadShadow headShadow;

	public EarShadow leftEarShadow;

	public EarShadow rightEarShadow;

	public Material shadowMaterial;

	private Color32 _shadowAmbienceLightColor;

	/// <summary>
	/// Shadow fade-in progress from 0 to 1; it only grows in this class, so the fade runs once.
	/// </summary>
	private float _shadowColorLerpT;

	private int _shadowHueOffsetID;

	private int _shadowLightValueID;

	private float _shadowHueOffset;

	private float _shadowLightValue;

	private int _skinTintAmountID;

	private float _skinTintTargetTime;

	private Color32 _skinColorTarget;

	public float shadowDarknessWeight = 0.5f;

	private float _currentSkinTintAmount = 1;

	private float _skinTintAmountTarget = 1;

	public override void Init()
	{
		base.Init();

		if (!Application.isPlaying)
		{
			return;
		}

		_shadowHueOffsetID = Shader.PropertyToID("_HueOffset");
		_shadowLightValueID = Shader.PropertyToID("_Value");
		_skinTintAmountID = Shader.PropertyToID("_Progress");

		// Only two of the skin materials are set here; Tick writes all four every frame.
		skinMaterialVertex.SetFloat(_skinTintAmountID, 1);
		skinNoseShadow.SetFloat(_skinTintAmountID, 1);
		shadowMaterial.SetFloat(_shadowLightValueID, 0);

		headShadow.Initialize();
		leftEarShadow.Initialize();
		rightEarShadow.Initialize();
	}

	public override void Unsetup()
	{
		base.Unsetup();

		skinMaterialVertex.SetFloat(_skinTintAmountID, 0);
		skinMaterialBlendFade.SetFloat(_skinTintAmountID, 0);
		skinNoseBlendFade.SetFloat(_skinTintAmountID, 0);
		skinNoseShadow.SetFloat(_skinTintAmountID, 0);

		// Fixed hue and light values are written back onto the shared shadow material.
		shadowMaterial.SetFloat(_shadowHueOffsetID, 0.9598928f);
		shadowMaterial.SetFloat(_shadowLightValueID, 0.5064787f);
	}

	public override void Tick()
	{
		base.Tick();

		// Moves toward the target at 1 / _skinTintTargetTime per second, clamped so it never
		// overshoots. With a time of 2 s, going from 1 to 0 takes 2 s, and a time of 0 makes the
		// jump in one frame.
		if (_currentSkinTintAmount < _skinTintAmountTarget)
		{
			_currentSkinTintAmount += Time.deltaTime / _skinTintTargetTime;
			if (_currentSkinTintAmount > _skinTintAmountTarget)
			{
				_currentSkinTintAmount = _skinTintAmountTarget;
			}
		}
		else if (_currentSkinTintAmount > _skinTintAmountTarget)
		{
			_currentSkinTintAmount -= Time.deltaTime / _skinTintTargetTime;
			if (_currentSkinTintAmount < _skinTintAmountTarget)
			{
				_currentSkinTintAmount = _skinTintAmountTarget;
			}
		}

		skinMaterialVertex.SetFloat(_skinTintAmountID, _currentSkinTintAmount);
		skinMaterialBlendFade.SetFloat(_skinTintAmountID, _currentSkinTintAmount);
		skinNoseBlendFade.SetFloat(_skinTintAmountID, _currentSkinTintAmount);
		skinNoseShadow.SetFloat(_skinTintAmountID, _currentSkinTintAmount);
	}

	public override void LateTick()
	{
		headShadow.LateFrameUpdate();
		leftEarShadow.LateFrameUpdate();
		rightEarShadow.LateFrameUpdate();

		// When instruments are inactive, the shadow material is left untouched.
		if (monster.monsterInteraction.instrumentsAreActive)
		{
			if (_shadowColorLerpT < 1)
			{
				_shadowColorLerpT += Time.deltaTime;
				if (_shadowColorLerpT > 1)
				{
					_shadowColorLerpT = 1;
				}

				// The applied value lerps from 0 to the stored value over the first second. With a
				// value of 0.5, after 0.5 s it is 0.25 and it reaches 0.5 at 1 s.
			}

			// The hue is applied at once, while only the light value ramps.
			shadowMaterial.SetFloat(_shadowHueOffsetID, _shadowHueOffset);
			shadowMaterial.SetFloat(_shadowLightValueID, Mathf.Lerp(0, _shadowLightValue, _shadowColorLerpT));
		}
	}

	public void SetSkinTintTarget(float targetAmount, float targetTime)
	{
		_skinTintAmountTarget = targetAmount;
		_skinTintTargetTime = targetTime;
	}

	public void SetMonsterShadowMaterial(float hueOffset, float lightValue)
	{
		_shadowHueOffset = hueOffset;
		// The light value is weighted by shadowDarknessWeight, so 0.8 * 0.5 = 0.4. It only reaches
		// the material in LateTick while instruments are active.
		_shadowLightValue = lightValue * shadowDarknessWeight;
	}
}
