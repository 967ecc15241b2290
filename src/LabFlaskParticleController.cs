/*
 * Plays, stops and moves the particle systems tied to the lab's mixing flask. Setup caches the
 * flask and initialises each configured system. PlayParticleReaction starts or stops the systems
 * whose reaction type shares bits with the reaction's flags. On each Tick, playing systems follow
 * the flask and scale their size, radius, speed and colour from its normalized liquid level. Idle
 * systems that have a target transform just follow that transform.
 */
using UnityEngine;

[System.Serializable]
public class LabFlaskParticleController : SubComponent
{
	public LabFlaskParticleSystem[] flaskParticles;

	[System.NonSerialized] private Flask _mixingFlask;

	public override void Setup()
	{
		_mixingFlask = RootBehaviour<Game>.Instance.laboratoryRoom.flaskReactionController.mixingFlask;
		for (int i = 0; i < flaskParticles.Length; i++)
		{
			flaskParticles[i].Initialize();
		}
	}

	public void PlayParticleReaction(FlaskEffectReaction effectReaction, bool play = true)
	{
		// The flags are matched bitwise, so one reaction can start several systems, and a system
		// fires for any shared bit.
		int effectFlag = (int)effectReaction.flaskParticleReaction;

		for (int i = 0; i < flaskParticles.Length; ++i)
		{
			var reactionSystem = flaskParticles[i];
			if ((effectFlag & (int)reactionSystem.reactionType) != 0)
			{
				if (play)
				{
					reactionSystem.particleSystem.Play();
				}
				else
				{
					reactionSystem.particleSystem.Stop();
				}
			}
		}
	}

	public void StopParticleReaction(FlaskEffectReaction effectReaction)
	{
		PlayParticleReaction(effectReaction, false);
	}

	public override void Tick()
	{
		UpdateParticleSystems();
	}

	private void UpdateParticleSystems()
	{
		Vector3 mixingPosition = _mixingFlask.transform.position;
		float mixingAmount = _mixingFlask.GetNormalizedLiquidLevel();

		for (int i = 0, j = flaskParticles.Length; i < j; ++i)
		{
			LabFlaskParticleSystem reactionSystem = flaskParticles[i];
			// Only playing systems are reshaped; idle ones are moved so they start in place when
			// played.
			if (reactionSystem.particleSystem.isPlaying)
			{
				reactionSystem.UpdateSettings(mixingPosition, mixingAmount, _mixingFlask.liquid.color);
			}
			else if (reactionSystem.targetTransform != null)
			{
				reactionSystem.particleSystem.transform.position = reactionSystem.targetTransform.position;
			}
		}
	}
}

[System.Serializable]
public class LabFlaskParticleSystem
{
	[Header("General")]
	public string name;
	public LabFlaskParticleReaction reactionType;
	public ParticleSystem particleSystem;
	public Vector3 baseOffset;

	[Header("Size Over Liquid Amount")]
	public bool setSizeOverLiquidAmount = true;
	public AnimationCurve sizeOverLiquidAmount;

	[Header("Shape Over Liquid Amount")]
	public bool setShapeOverLiquidAmount = true;
	public AnimationCurve shapeOverLiquidAmount;

	[Header("Position Over Liquid Amount")]
	public bool setPositionOverLiquidAmount = true;
	public AnimationCurve heightOffsetOverLiquidAmount;

	[Header("Start Speed Over Liquid Amount")]
	public bool setStartSpeedOverLiquidAmount;
	public AnimationCurve startSpeedFactorOverLiquidAmount;
	
	[Header("Mixing Colors")]
	public bool inheritFlaskMixColor;
	public float colorBrightness = 1f;

	[Header("Option")]
	public Transform targetTransform;

	private ParticleSystem.MainModule _psMainModule;
	private ParticleSystem.ShapeModule _psShapeModule;
	private float _initRadius;
	private float _initSize;
	private float _initSpeed;

	/// <summary>
	/// Does nothing for a system without a particle system. It records the starting radius, size
	/// and speed so UpdateSettings can scale from them, and gives each child renderer the material
	/// returned by the reaction controller for its shared material.
	/// </summary>
	public void Initialize()
	{
		if (particleSystem == null)
		{
			return;
		}

		_psMainModule = particleSystem.main;
		_psShapeModule = particleSystem.shape;

		_initRadius = _psShapeModule.radius;
		_initSize = _psMainModule.startSizeMultiplier;
		_initSpeed = _psMainModule.startSpeedMultiplier;

		var psArray = particleSystem.gameObject.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0, j = psArray.Length; i < j; ++i)
		{
			var ps = psArray[i];
			var psr = ps.GetComponent<ParticleSystemRenderer>();
			psr.material = RootBehaviour<Game>.Instance.laboratoryRoom.labFlaskReactionController.GetMaterial(psr.sharedMaterial);
		}
	}

	/// <summary>
	/// Each curve is sampled at liquidAmount divided by that curve's Duration(). A target transform
	/// replaces the flask position as the base.
	/// </summary>
	public void UpdateSettings(Vector3 basePosition, float liquidAmount, Color color)
	{
		if (targetTransform != null)
		{
			basePosition = targetTransform.position;
		}

		float heightOffset = heightOffsetOverLiquidAmount.Evaluate(liquidAmount / heightOffsetOverLiquidAmount.Duration());
		Vector3 particlePosition = basePosition + baseOffset;

		if (setPositionOverLiquidAmount)
		{
			// With position enabled, the particles rise by the level plus the curve offset; for
			// example, level 0.5 and offset 0.1 lift them 0.6 above base plus baseOffset.
			particlePosition += new Vector3(0f, liquidAmount + heightOffset);
		}

		particleSystem.transform.position = particlePosition;

		// Each multiplier is reset to its initial value before scaling, so repeated frames do not
		// compound.
		_psMainModule.startSizeMultiplier = _initSize;
		if (setSizeOverLiquidAmount)
		{
			_psMainModule.startSizeMultiplier *= sizeOverLiquidAmount.Evaluate(liquidAmount / sizeOverLiquidAmount.Duration());
		}

		_psShapeModule.radius = _initRadius;
		if (setShapeOverLiquidAmount)
		{
			_psShapeModule.radius *= shapeOverLiquidAmount.Evaluate(liquidAmount / shapeOverLiquidAmount.Duration());
		}

		_psMainModule.startSpeedMultiplier = _initSpeed;

		if (setStartSpeedOverLiquidAmount)
		{
			_psMainModule.startSpeedMultiplier *= startSpeedFactorOverLiquidAmount.Evaluate(liquidAmount / startSpeedFactorOverLiquidAmount.Duration());
		}

		if (inheritFlaskMixColor)
		{
			// The colour is scaled by colorBrightness, alpha included.
			_psMainModule.startColor = color * colorBrightness;
		}
	}
}
