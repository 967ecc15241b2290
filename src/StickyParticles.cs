/*
 * Simulates a fixed pool of flat quads stuck to surfaces and draws them all as one dynamic mesh.
 * Setup sizes the pool and the per-particle vertex, UV and triangle caches. Emit reuses a slot to
 * birth a particle at a hit point. LateTick uploads the mesh if the last pass changed vertices,
 * then runs ParticleCalculationRoutine on a pool thread or inline to age particles, apply the
 * scale curves and write changed vertices. WobbleParticles and AttractParticles arm one-shot
 * effectors that the next pass uses up.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Custom.ThreadPool;

public class StickyParticles : MasterBehaviour 
{
	[Serializable]
	public class VectorCurve2D
	{
		public AnimationCurve x, y;
	
		public VectorCurve2D()
		{
			// The default curves map 0 to 0 and 1 to 1 on both axes.
			x = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			y = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		}
		
		public Vector2 Evaluate(float time)
		{
			return new Vector2(x.Evaluate(time), y.Evaluate(time));
		}
	}

	[Header("General")]
	[Range(0, 200)] public int particleCount = 100;
	/// <summary>
	/// Once more than particleCount minus this many are alive, each Emit kills the oldest idle
	/// particle; for example with 100 and 10, that starts above 90.
	/// </summary>
	public int deathBufferCount = 10;

	[Header("Birth")]
	[MinMaxRange(0, 1)] public Vector2 appearTime = new Vector2(0.3f, 0.5f);
	[Header("Death")]
	[MinMaxRange(0, 1)] public Vector2 deathTime = new Vector2(0.3f, 0.6f);

	[Header("Sliding")]
	public bool slidingOnGravity = true;
	[MinMaxRange(0, 2)] public Vector2 slideTime = new Vector2(1f, 1.2f);
	[MinMaxRange(0, 1)] public Vector2 slideAmount = new Vector2(0.2f, 0.5f);
	public LayerMask slidingSurfaceLayer;
	public AnimationCurve slideTargetCurve;

	[Header("Position")]
	public float normalOffset = -0.1f;
	public float dynamicNormalOffset = -0.2f;
	public LayerMask dynamicLayer;

	[Header("Rotation")]
	public bool setRotationAlongNormal = true;
	public bool dynamicRotation = true;
	public VectorCurve2D appearScaleCurve;
	public VectorCurve2D deathScaleCurve;

	[Header("Scale")]
	[MinMaxRange(.01f, 10f)] public Vector2 particleScale = new Vector2(.05f, .1f);

	[Header("Wobble")]
	public VectorCurve2D wobbleScaleCurve;

	[Header("Rendering")]
	public Material material;
	public int textureSheetX = 2;
	public int textureSheetY = 2;
	
	[System.NonSerialized]
	public StickyParticle2D[] particles;

	/// <summary>
	/// Dead slots are queued by the calculation pass and taken again by Emit.
	/// </summary>
	private Queue<int> _birthQueue = new Queue<int>();
	/// <summary>
	/// _oldestIndex and _particlesAlive are copied from the last finished pass; _birthIndex is the
	/// round-robin cursor.
	/// </summary>
	private int _birthIndex, _oldestIndex, _particlesAlive;

	[Header("Advanced")]
	public bool useMultithreading = true;

	private Vector3[] _meshVerticesCache;
	private Vector2[] _meshUvsCache;
	private int[] _meshTrianglesCache;
	private MeshFilter _meshFilter;
	private MeshRenderer _meshRenderer;
	private Mesh _mesh;
	private bool _meshUpdateRequired;

	public override void Setup()
	{
		_meshFilter = GetComponent<MeshFilter>() ? GetComponent<MeshFilter>() : gameObject.AddComponent<MeshFilter>();
		_meshRenderer = GetComponent<MeshRenderer>() ? GetComponent<MeshRenderer>() : gameObject.AddComponent<MeshRenderer>();
		_mesh = new Mesh();
		_mesh.MarkDynamic();
		_meshFilter.sharedMesh = _mesh;
		_meshRenderer.sharedMaterial = material;

		InitMeshCache();

		// The pool and caches are sized once here, so later changes to particleCount don't resize
		// them.
		particles = new StickyParticle2D[particleCount];

		Vector2 tileSize = new Vector2(1f / textureSheetX, 1f / textureSheetY);

		for (int i = 0; i < particles.Length; i++) 
		{ 
			// Each particle gets a sprite-sheet tile. On a 2x2 sheet, i = 0, 1, 2, 3 get tiles
			// (0,0), (1,0), (0,1), (1,1), and i = 4 wraps back to (0,0); with a 0.5 tile size,
			// particle 3 covers UVs (0.5,0.5) to (1,1).
			int x = i % textureSheetX;
			int y = (i / textureSheetX) % textureSheetY;

			Vector2 renderAreaMin = new Vector2(tileSize.x * x, tileSize.y * y);
			Vector2 renderAreaMax = new Vector2(tileSize.x * (x + 1), tileSize.y * (y + 1));

			StickyParticle2D particle = new StickyParticle2D(
				UnityEngine.Random.Range(appearTime.x, appearTime.y),
				UnityEngine.Random.Range(deathTime.x, deathTime.y),
				UnityEngine.Random.Range(particleScale.x, particleScale.y),
				renderAreaMin, renderAreaMax, dynamicRotation,
				UnityEngine.Random.Range(slideTime.x, slideTime.y),
				UnityEngine.Random.Range(slideAmount.x, slideAmount.y)
			);
			particles[i] = particle;

			int UVStartPosition = i * 4;
			for (int vertexIndex = 0; vertexIndex < particle.uvs.Length; vertexIndex++)
			{
				_meshUvsCache[UVStartPosition + vertexIndex] = particle.uvs[vertexIndex];
			}
			
			int trianglesStartPosition = i * 6;
			// Both branches give i*4, which shifts the quad's local indices into its own block of
			// four vertices; particle 2's indices start at vertex 8.
			int trianglesIndexOffset = i > 0 ? i * 4 : 0;
			for (int triangleIndex = 0; triangleIndex < particle.triangles.Length; triangleIndex++)
			{
				_meshTrianglesCache[trianglesStartPosition + triangleIndex] = particle.triangles[triangleIndex] + trianglesIndexOffset;
			}
		}

		// The first upload has all-zero vertices until a pass fills them.
		UpdateMesh();
	}

	public override void Unsetup()
	{
		CustomThreadPool.Dispose();
	}

	public override void LateTick()
	{
		if (_meshUpdateRequired)
		{
			UpdateMesh();
		}

		for (int i = 0; i < particles.Length; i++)
		{
			// Runs on the main thread for every particle before the pass starts.
			particles[i].UpdateSafeTransforms();
		}
		
		// Time.deltaTime is read here on the main thread and handed to the pass through this
		// field.
		_deltaTime = Time.deltaTime;
		// Cleared before the pass and set again only at its end, so IsDoneThread reports
		// completion.
		_isDoneThread = false;
		
		if (useMultithreading)
		{
			if (_threadedActionDelegate == null)
			{
				// The delegate is cached so a new one isn't made each frame.
				_threadedActionDelegate = ThreadedActionDelegate;
			}
			
			CustomThreadPool.RunAsync(_threadedActionDelegate);
		}
		else
		{
			ThreadedActionDelegate();
		}
	}

	private Action _threadedActionDelegate;

	private void ThreadedActionDelegate()
	{
		try
		{
			// While a scene is loading the pass is skipped, and _isDoneThread stays false until a
			// later pass completes.
			if (!SingleBehaviour<LevelManager>.Instance.IsLoadingScene())
			{
				ParticleCalculationRoutine();
			}
		}
		catch (Exception e)
		{
			// Any exception in the pass is logged and ends the application.
			Debug.LogException(e);
			Debug.Log("Terminating application due to exception in the asynchronous thread.");
			Application.Quit();
		}
		finally {}
	}

	private float _deltaTime;

	private class StickyParticleEffector
	{
		public bool enabled;
		public Vector2 effectorPosition;
		public float radius;
	}

	private class WobbleEffector : StickyParticleEffector {} 
	private WobbleEffector _wobbleEffector = new WobbleEffector();

	private class AttractionEffector : StickyParticleEffector 
	{
		public Transform targetTransform;
	}
	private AttractionEffector _attractionEffector = new AttractionEffector();

	private void ParticleCalculationRoutine()
	{
		bool didUpdate = false;

		float maxAge = 0f;
		int oldestIndex = 0;
		int particlesAlive = 0;
		
		bool checkWobble = false,
		     checkAttract = false;

		for (int i = 0; i < particles.Length; i++)
		{
			StickyParticle2D particle = particles[i];

			// Ignore if no longer an active particle
			if (!particle.Update(_deltaTime))
			{
				continue;
			}

			particlesAlive++;
			bool requiresScaleUpdate = false;
			Vector3 particleScale = particle.scale;

			if (particle.IsAppearing())
			{
				float normalizedAppearTime = particle.GetNormalizedAppearTime();
				// Scale follows the appear curve times maxScale; a curve value of 0.5 with
				// maxScale 0.1 gives 0.05.
				particleScale = appearScaleCurve.Evaluate(normalizedAppearTime) * particle.maxScale;
				requiresScaleUpdate = true;
			}
			else if (particle.IsIdling())
			{
				if (_wobbleEffector.enabled)
				{
					float distanceToEffector = Vector2.Distance(particle.position, _wobbleEffector.effectorPosition);
					if (distanceToEffector < _wobbleEffector.radius)
					{
						// Strength is how deep the particle sits inside the radius: radius 1 at
						// distance 0.3 gives 0.7.
						particle.Wobble(_wobbleEffector.radius - distanceToEffector);
					}
					
					// These flags are set only when an idle particle exists, so with none the
					// effector stays armed into the next pass.
					checkWobble = true;
				}

				if (_attractionEffector.enabled)
				{
					float distanceToEffector = Vector2.Distance(particle.position, _attractionEffector.effectorPosition);
					// Idle particles in the inner half are attracted and killed, and those in the
					// outer half wobble; with radius 2 that is under 1 and 1 to 2.
					if (distanceToEffector < _attractionEffector.radius * 0.5f)
					{
						particle.Attract(_attractionEffector.targetTransform);
						particle.Die();
					}
					else if (distanceToEffector < _attractionEffector.radius)
					{
						particle.Wobble(_attractionEffector.radius - distanceToEffector);
					}

					checkAttract = true;
				}

				bool isWobbling = particle.isWobbling;

				if (isWobbling)
				{
					float wobbleTime = particle.wobbleTime;
					float wobbleAmount = particle.wobbleAmount;
					float particleMaxScale = particle.maxScale;
					// A wobbleAmount of 0 keeps uniform maxScale and 1 uses the full curve value,
					// because Lerp clamps it.
					particleScale = Vector2.Lerp(new Vector2(particleMaxScale, particleMaxScale), wobbleScaleCurve.Evaluate(wobbleTime) * particleMaxScale, wobbleAmount);
				}
				
				if (particle.IsDynamic() || isWobbling)
				{
					requiresScaleUpdate = true;
				}

				// Check if this idle particle is the oldest
				if (particle.totalTimeAlive > maxAge)
				{
					oldestIndex = i;
					maxAge = particle.totalTimeAlive;
				}
			}
			else if (particle.IsDying())
			{
				float normalizedDeathTime = particle.GetNormalizedDeathTime();
				particleScale = deathScaleCurve.Evaluate(normalizedDeathTime) * particle.maxScale;
				requiresScaleUpdate = true;
			}

			if (slidingOnGravity && particle.isSliding)
			{
				float normalizedSlideTime = particle.GetNormalizedSlideTime();
				// The offset is the slide curve value scaled by the particle's slideAmount.
				particle.positionOffset.y = slideTargetCurve.Evaluate(normalizedSlideTime) * particle.slideAmount;
				requiresScaleUpdate = true;
			}

			// Queue particles for rebirth when reaching max lifetime
			if (particle.IsDead() && !particle.IsObliviated())
			{
				_birthQueue.Enqueue(i);
				// Obliviate keeps a dead slot from being queued twice.
				particle.Obliviate();
			}

			// Dynamic particles checks the matrix every update
			// Also required for wobbles
			if (requiresScaleUpdate)
			{
				particleScale.z = 1f; // To keep in plane
				particle.UpdateParticleMatrix(particleScale);
			}

			// Recalculate vertices only when necessary
			// This is expensive so we need to be careful here
			if (particle.IsDirty())
			{
				// Each particle owns four consecutive vertices starting at i*4.
				int verticesStartPosition = i * 4;
				for (int vertexIndex = 0; vertexIndex < particle.verticesCalculated.Length; vertexIndex++)
				{
					_meshVerticesCache[verticesStartPosition + vertexIndex] = particle.verticesCalculated[vertexIndex];
				}
				
				particle.SetDirty(false);
				didUpdate = true;
			}
		}

		// Check if mesh should be updated manually later
		if (didUpdate)
		{
			// The mesh is uploaded on the main thread in the next LateTick, not here.
			_meshUpdateRequired = true;
		}
		
		// Disable effectors until next tick once they have been checked
		
		if (checkWobble)
		{
			_wobbleEffector.enabled = false;
		}

		if (checkAttract)
		{
			_attractionEffector.enabled = false;
		}
		
		// Mark temporary cache values

		_oldestIndex = oldestIndex;
		_particlesAlive = particlesAlive;
		_isDoneThread = true;
	}

	void UpdateMesh()
	{
		// Each upload replaces the whole vertex, UV and triangle arrays and recomputes normals.
		_mesh.Clear();
		_mesh.vertices = _meshVerticesCache;
		_mesh.uv = _meshUvsCache;
		_mesh.triangles = _meshTrianglesCache;
		_mesh.RecalculateNormals();
		_meshUpdateRequired = false;
	}
	
	void InitMeshCache()
	{
		_meshVerticesCache = new Vector3[particleCount * 4];
		_meshUvsCache = new Vector2[particleCount * 4];
		_meshTrianglesCache = new int[particleCount * 6];
	}

	public void Emit(Vector3 position, Vector3 collisionNormal, Transform collisionTransform, LayerMask collisionLayer, float scaleMultiplier = 1f)
	{
		// A queued free slot is used first. Otherwise the cursor slot is used and the cursor
		// advances and wraps, so with 100 particles 99 is followed by 0; dequeuing leaves the
		// cursor alone.
		int index = _birthIndex;
		
		if (_birthQueue.Count > 0) 
		{
			index = _birthQueue.Dequeue();
		}
		else
		{
			_birthIndex = (_birthIndex + 1) % particles.Length;
		}

		// collisionLayer is used as a layer index, so the test is whether its bit (layer 8 gives
		// 256) is set in dynamicLayer.
		bool isDynamic = dynamicLayer == (dynamicLayer | (1 << collisionLayer));
		
		// Sliding is allowed only when it is enabled and the hit layer is in slidingSurfaceLayer.
		bool canSlideOnGravity = slidingOnGravity ? slidingSurfaceLayer == (slidingSurfaceLayer | (1 << collisionLayer)) : false;
		
		Quaternion normalRotation = setRotationAlongNormal ? Quaternion.FromToRotation(Vector3.up, collisionNormal) : Quaternion.identity;

		StickyParticle2D particle = particles[index];
		particle.Birth(position, collisionNormal, isDynamic ? dynamicNormalOffset : normalOffset, collisionTransform, normalRotation, isDynamic, canSlideOnGravity, scaleMultiplier);
		
		// Make sure the oldest and least lifetime particle dies when the particles are about to run out
		if (_particlesAlive > particleCount - deathBufferCount)
		{
			particles[_oldestIndex].Die();
		}
	}

	public void AttractParticles(Vector2 centerPosition, Transform targetTransform, float radius)
	{
		// There is one attraction effector, so the last call before a pass wins.
		_attractionEffector.enabled = true;
		_attractionEffector.effectorPosition = centerPosition;
		_attractionEffector.targetTransform = targetTransform;
		_attractionEffector.radius = radius;
	}

	public void WobbleParticles(Vector2 centerPosition, float radius)
	{
		_wobbleEffector.enabled = true;
		_wobbleEffector.effectorPosition = centerPosition;
		_wobbleEffector.radius = radius;
	}

	private bool _isDoneThread = true;

	public bool IsDoneThread()
	{
		return _isDoneThread;
	}

	public void RemoveParticlesOnObject(Transform objectTransform)
	{
		for (int i = 0; i < particles.Length; i++)
		{
			StickyParticle2D particle = particles[i];
			
			// Only living particles attached to that exact transform are killed.
			if (!particle.IsAlive()) continue;
			
			if (particle.collisionTransform == objectTransform)
			{
				particle.Die();
			}
		}
	}
}
