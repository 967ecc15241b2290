/*
 * Turns particle collisions into sticky slime. For each collision event it emits a sticky particle
 * at the hit point, offset along the surface normal, then fires a small burst of splat particles
 * away from the surface. The sticky and splat systems come from the kitchen room in Setup, so
 * Setup must run before collisions arrive.
 */
using System.Collections.Generic;
using UnityEngine;

public class StickyOnShurikenCollision : MasterBehaviour
{
	public ParticleSystem   shurikenSystem;
	public float            normalOffset = -0.5f;

	private StickyParticles                 _stickyParticles;
	private ParticleSystem                  _splatParticleSystem;
	private List< ParticleCollisionEvent >  _collisionEvents;

	public override void Setup()
	{
		base.Setup();

		_collisionEvents = new List< ParticleCollisionEvent >();

		if ( shurikenSystem == null )
		{
			// Falls back to the ParticleSystem on this object.
			shurikenSystem = GetComponent< ParticleSystem >();
		}

		Kitchen kitchenRoom = RootBehaviour< Game >.Instance.kitchenRoom;
		_stickyParticles     = kitchenRoom.stickyParticles;
		_splatParticleSystem = kitchenRoom.slimeSplatParticles;
	}

	/// <summary>
	/// OnParticleCollision is called when a particle hits a collider.
	/// </summary>
	/// <param name="other">The GameObject hit by the particle.</param>
	private void OnParticleCollision( GameObject other )
	{
		if ( !Application.isPlaying ) return;

		// Refills the reused list and handles only the returned count of events.
		int collisionEventCount = ParticlePhysicsExtensions.GetCollisionEvents( shurikenSystem, other, _collisionEvents );
		for ( int j = 0; j < collisionEventCount; ++j )
		{
			ParticleCollisionEvent collisionEvent = _collisionEvents[ j ];

			Vector3     normal   = collisionEvent.normal;
			// The default normalOffset of -0.5 moves the point half a unit against the normal.
			Vector3     position = collisionEvent.intersection + normal * normalOffset;

			_stickyParticles.Emit( position, normal, collisionEvent.colliderComponent.transform, (LayerMask) collisionEvent.colliderComponent.gameObject.layer );

			// The upper bound is exclusive, so this emits 4 or 5 splats.
			int count = Random.Range( 4, 6 );
			ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
			for ( int i = 0; i < count; ++i )
			{
				emitParams.position = position + new Vector3( Random.Range( -0.1f, 0.1f ), Random.Range( -0.1f, 0.1f ) );
				// Speed grows with squared impact speed and is capped at 6: a speed of 10 gives
				// 100 * 0.03 = 3, and a speed of 15 gives 6.75, which is capped to 6.
				float velocityMagnitude = Mathf.Min( collisionEvent.velocity.sqrMagnitude * 0.03f, 6.0f );
				// Jitter applies to x and y only, because the two-argument Vector3 leaves z at 0.
				emitParams.velocity = normal * velocityMagnitude + new Vector3( Random.Range( -1.0f, 1.0f ), Random.Range (-1.0f, 1.0f ) );
				_splatParticleSystem.Emit( emitParams, 1 );
			}
		}
	}
}
