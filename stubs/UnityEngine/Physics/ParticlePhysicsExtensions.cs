// Stand-in for the Unity engine (UnityEngine.ParticlePhysicsExtensions, ParticleCollisionEvent): particles never collide here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct ParticleCollisionEvent
	{
		public Component colliderComponent { get; set; }

		public Vector3 intersection { get; set; }

		public Vector3 normal { get; set; }

		public Vector3 velocity { get; set; }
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
