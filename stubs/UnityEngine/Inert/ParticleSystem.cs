// Stand-in for the Unity engine (UnityEngine.ParticleSystem): module settings and play state are kept; no particle is ever simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopAction
	{
		None = 0,
		Disable = 1,
		Destroy = 2
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public enum ParticleSystemTriggerEventType
	{
		Inside = 0,
		Enter = 2
	}

	public class ParticleSystem : Component
	{
		// The module structs read and write these fields of their system.
		private MinMaxGradient _startColor = Color.white;
		private MinMaxCurve _startSize = 1f;
		private MinMaxCurve _startSpeed = 5f;
		private MinMaxCurve _startLifetime = 5f;
		private bool _playOnAwake = true;
		private ParticleSystemStopAction _stopAction;
		private float _rateOverTimeMultiplier = 10f;
		private float _shapeRadius = 1f;
		private bool _trailsEnabled;
		private MinMaxGradient _colorOverTrail = new Gradient();
		private MinMaxCurve _forceX;
		private readonly Dictionary<int, Component> _triggerColliders = new Dictionary<int, Component>();
		private bool _playing;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(this); }
		}

		public TrailModule trails
		{
			get { return new TrailModule(this); }
		}

		public TriggerModule trigger
		{
			get { return new TriggerModule(this); }
		}

		public ForceOverLifetimeModule forceOverLifetime
		{
			get { return new ForceOverLifetimeModule(this); }
		}

		public bool isPlaying
		{
			get { return _playing; }
		}

		public bool isStopped
		{
			get { return !_playing; }
		}

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Targets(withChildren))
			{
				system._playing = true;
			}
		}

		// With nothing simulated the last particle is gone at once, so the stop action runs on Stop.
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (ParticleSystem system in Targets(withChildren))
			{
				bool wasPlaying = system._playing;
				system._playing = false;
				if (!wasPlaying)
				{
					continue;
				}
				if (system._stopAction == ParticleSystemStopAction.Disable)
				{
					system.gameObject.SetActive(false);
				}
				else if (system._stopAction == ParticleSystemStopAction.Destroy)
				{
					Destroy(system.gameObject);
				}
			}
		}

		public void Emit(int count)
		{
		}

		public void Emit(EmitParams emitParams, int count)
		{
		}

		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
		{
			particles.Clear();
			return 0;
		}

		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
		{
		}

		private ParticleSystem[] Targets(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		/// <summary>
		/// Holds a single constant, whereas Unity's MinMaxCurve also carries a mode, curves and a
		/// min/max pair, so random or curve-based values cannot be expressed here.
		/// </summary>
		public struct MinMaxCurve
		{
			public float constant { get; set; }

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }
			public Gradient gradient { get; set; }

			public MinMaxGradient(Color color)
			{
				this.color = color;
				gradient = null;
			}

			public MinMaxGradient(Gradient gradient)
			{
				color = Color.white;
				this.gradient = gradient;
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}

			public static implicit operator MinMaxGradient(Gradient gradient)
			{
				return new MinMaxGradient(gradient);
			}
		}

		public struct Particle
		{
			/// <summary>
			/// Has no setter and always reads as zero, while Unity lets scripts set a particle's
			/// position.
			/// </summary>
			public Vector3 position { get; }

			/// <summary>
			/// Returns the system's start colour, which is white when a gradient was set, whereas
			/// Unity gives the particle's own colour after its start colour and
			/// colour-over-lifetime settings are applied.
			/// </summary>
			public Color32 GetCurrentColor(ParticleSystem system)
			{
				return system._startColor.color;
			}
		}

		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Vector3 axisOfRotation { get; set; }
			public bool applyShapeToPosition { get; set; }
		}

		public struct MainModule
		{
			private readonly ParticleSystem _system;

			internal MainModule(ParticleSystem system)
			{
				_system = system;
			}

			public MinMaxGradient startColor
			{
				get { return _system._startColor; }
				set { _system._startColor = value; }
			}

			public MinMaxCurve startSize
			{
				get { return _system._startSize; }
				set { _system._startSize = value; }
			}

			public float startSizeMultiplier
			{
				get { return _system._startSize.constant; }
				set { _system._startSize.constant = value; }
			}

			public float startSpeedMultiplier
			{
				get { return _system._startSpeed.constant; }
				set { _system._startSpeed.constant = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return _system._startLifetime; }
				set { _system._startLifetime = value; }
			}

			public bool playOnAwake
			{
				get { return _system._playOnAwake; }
				set { _system._playOnAwake = value; }
			}

			public ParticleSystemStopAction stopAction
			{
				get { return _system._stopAction; }
				set { _system._stopAction = value; }
			}
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem _system;

			internal EmissionModule(ParticleSystem system)
			{
				_system = system;
			}

			public float rateOverTimeMultiplier
			{
				get { return _system._rateOverTimeMultiplier; }
				set { _system._rateOverTimeMultiplier = value; }
			}
		}

		public struct ShapeModule
		{
			private readonly ParticleSystem _system;

			internal ShapeModule(ParticleSystem system)
			{
				_system = system;
			}

			public float radius
			{
				get { return _system._shapeRadius; }
				set { _system._shapeRadius = value; }
			}
		}

		public struct TrailModule
		{
			private readonly ParticleSystem _system;

			internal TrailModule(ParticleSystem system)
			{
				_system = system;
			}

			/// <summary>
			/// Has no setter and nothing writes the field, so trails always read as disabled, while
			/// Unity lets scripts switch them on.
			/// </summary>
			public bool enabled
			{
				get { return _system._trailsEnabled; }
			}

			public MinMaxGradient colorOverTrail
			{
				get { return _system._colorOverTrail; }
				set { _system._colorOverTrail = value; }
			}
		}

		public struct TriggerModule
		{
			private readonly ParticleSystem _system;

			internal TriggerModule(ParticleSystem system)
			{
				_system = system;
			}

			public void SetCollider(int index, Component collider)
			{
				_system._triggerColliders[index] = collider;
			}
		}

		public struct ForceOverLifetimeModule
		{
			private readonly ParticleSystem _system;

			internal ForceOverLifetimeModule(ParticleSystem system)
			{
				_system = system;
			}

			public MinMaxCurve x
			{
				get { return _system._forceX; }
				set { _system._forceX = value; }
			}
		}
	}
}
