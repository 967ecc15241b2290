// Stand-in for the Unity engine (UnityEngine.ParticlePhysicsExtensions, ParticleCollisionEvent): particles never collide here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct ParticleCollisionEvent
	{
		public Component colliderComponent { get; }

		public Vector3 intersection { get; }

		public Vector3 normal { get; }

		public Vector3 velocity { get; }
	}

	public static class ParticlePhysicsExtensions
	{
		public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
		{
			collisionEvents.Clear();
			return 0;
		}
	}
}
