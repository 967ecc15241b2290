/*
 * Makes the monster stick to surfaces in stickyMask on impact, using a joint anchored at the
 * contact point. Hit starts sticking and sets the joint's max force from impact speed. Each Tick
 * then blends the hold by distance from the anchor and releases with an impulse at breakDistance.
 * Setup configures the joint beforehand.
 */
using UnityEngine;

[System.Serializable]
public class KitchenMonsterSticker : MonsterSubComponent<KitchenNodeMonster>
{

	[Header("Will stick to")]
	public LayerMask stickyMask;

	[Header("Stickyness")]
	[Tooltip("The initial sticky force depending on velocity")]
	public AnimationCurve initialStickForceToVelocity;
	[Range(0, 1000)]
	public float minStickyForce = 950;
	[Tooltip("The initial sticky force depending on velocity")]
	public AnimationCurve stickyForceToDistance;
	[Range(0, 10)]
	public float breakDistance = 1;

	private bool _isSticking = false;

	private float _startStickyness;
	private Vector2 _stickDir;

	[Header("ReleaseForces")]
	[Range(0, 100)]
	public float releaseForce = 20f;

	/// <summary>
	/// One buffer is shared across all instances; only the first contact is read.
	/// </summary>
	private static ContactPoint2D[] _contact = new ContactPoint2D[1];

	public bool isSticking()
	{
		return _isSticking;
	}

	public Vector2 GetSticky2DPosition()
	{
		if (_isSticking)
		{
			return monster._stickyJoint.connectedAnchor;
		}

		return monster.transform.position;
	}

	public Vector3 GetStickyPosition()
	{
		Vector3 transformPos = monster.transform.position;
		if (_isSticking)
		{
			transformPos.Insert(monster._stickyJoint.connectedAnchor);
		}

		return transformPos;
	}

	public override void Setup()
	{
		base.Setup();
		monster._stickyJoint.enableCollision = true;
		monster._stickyJoint.autoConfigureConnectedAnchor = false;
		monster._stickyJoint.maxForce = 1000;
		monster._stickyJoint.maxTorque = 1000;
	}

	public override void Tick()
	{

		if (_isSticking)
		{
			float distance = DistanceToStickyPoint();
			if (distance >= breakDistance)
			{
				OnStickyEnd();
			}
			else
			{
				OnStickyTick(distance);
			}

		}
	}

	public void UnStick()
	{
		monster._stickyJoint.enabled = false;
		monster.monsterRenderer.SetCollisionDirection(Vector3.up);
		_isSticking = false;
	}

	public void Hit(Collision2D collision)
	{
		if (Utils.IsInMask(stickyMask, collision.gameObject.layer))
		{
			int contacts = collision.GetContacts(_contact);
			if (contacts > 0)
			{
				Vector2 collisionPoint = _contact[0].point;
				// The relative impact speed goes through initialStickForceToVelocity to set the
				// starting hold.
				float stickyStrength = collision.relativeVelocity.magnitude;
				OnStickyStart(collisionPoint, stickyStrength);
			}
		}
	}

	private void OnStickyStart(Vector2 stickyPoint, float stickyMagnitute)
	{
		_isSticking = true;
		Vector2 nodePosition = monster.transform.position;
		// The direction points from the contact to the monster and is reused for the release
		// impulse and the renderer's collision direction.
		_stickDir = (nodePosition - stickyPoint).normalized;
		monster._rigidbody.velocity = Vector3.zero;
		monster._stickyJoint.enabled = true;
		monster._stickyJoint.connectedAnchor = stickyPoint;
		_startStickyness = initialStickForceToVelocity.Evaluate(stickyMagnitute);
		monster._stickyJoint.maxForce = _startStickyness;
		monster.monsterRenderer.SetCollisionDirection(_stickDir);
	}

	private void OnStickyTick(float distanceToStickyPoint)
	{
		// The curve value at the current distance blends from minStickyForce at 0 to the starting
		// force at 1.
		float lerpedStickyness = Mathf.Lerp(minStickyForce, _startStickyness, stickyForceToDistance.Evaluate(distanceToStickyPoint));
		monster._stickyJoint.maxForce = lerpedStickyness;
	}

	private void OnStickyEnd()
	{
		UnStick();
		monster._rigidbody.AddForce(_stickDir * releaseForce, ForceMode2D.Impulse);
	}

	private float DistanceToStickyPoint()
	{
		Vector2 nodePosition = monster.transform.position;
		return Vector2.Distance(monster._stickyJoint.connectedAnchor, nodePosition);
	}

}
