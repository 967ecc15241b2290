// Stand-in for the Unity engine (UnityEngine.Joint, Joint2D and their kinds): data holders, no simulation.
using System;

namespace UnityEngine
{
	public struct JointMotor2D
	{
		public float motorSpeed { get; set; }
	}

	public struct JointTranslationLimits2D
	{
		public float min { get; set; }

		public float max { get; set; }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }

		/// <summary>
		/// Only stored here: connectedAnchor keeps whatever was set. Unity computes it from the
		/// anchor while this is true.
		/// </summary>
		public bool autoConfigureConnectedAnchor { get; set; } = true;

		public Vector3 connectedAnchor { get; set; }

		public float breakForce { get; set; } = float.PositiveInfinity;

		// A joint requires a Rigidbody on its object, which the engine adds with it.
		internal override void OnAttached()
		{
			if (GetComponent<Rigidbody>() == null)
			{
				gameObject.AddComponent<Rigidbody>();
			}
		}
	}

	public class HingeJoint : Joint
	{
	}

	public class SpringJoint : Joint
	{
		public float spring { get; set; } = 10f;

		public float damper { get; set; } = 0.2f;
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }

		public bool enableCollision { get; set; }

		// A 2D joint requires a Rigidbody2D on its object, which the engine adds with it.
		internal override void OnAttached()
		{
			if (GetComponent<Rigidbody2D>() == null)
			{
				gameObject.AddComponent<Rigidbody2D>();
			}
		}
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }

		public Vector2 connectedAnchor { get; set; }

		/// <summary>
		/// Stored only, as for Joint: connectedAnchor is never computed in this stub.
		/// </summary>
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class FixedJoint2D : AnchoredJoint2D
	{
	}

	public class FrictionJoint2D : AnchoredJoint2D
	{
		public float maxForce { get; set; } = 1f;

		public float maxTorque { get; set; } = 1f;
	}

	public class HingeJoint2D : AnchoredJoint2D
	{
		public bool useMotor { get; set; }

		public JointMotor2D motor { get; set; }
	}

	public class SliderJoint2D : AnchoredJoint2D
	{
		public bool useLimits { get; set; }

		public JointTranslationLimits2D limits { get; set; }
	}

	public class SpringJoint2D : AnchoredJoint2D
	{
		/// <summary>
		/// Only stored: distance keeps its value here. Unity sets it from the bodies' separation
		/// while this is true.
		/// </summary>
		public bool autoConfigureDistance { get; set; } = true;

		public float distance { get; set; } = 1f;

		public float frequency { get; set; } = 1f;

		public float dampingRatio { get; set; }
	}

	public class WheelJoint2D : AnchoredJoint2D
	{
		public bool useMotor { get; set; }

		public JointMotor2D motor { get; set; }
	}

	public class RelativeJoint2D : Joint2D
	{
		public float maxForce { get; set; } = 10000f;

		public bool autoConfigureOffset { get; set; } = true;
	}

	public class TargetJoint2D : Joint2D
	{
		public Vector2 target { get; set; }

		public float frequency { get; set; } = 5f;
	}
}
