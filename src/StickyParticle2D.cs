/*
 * A single quad particle that goes from None to Appearing, Idling and Dying after Birth, and back
 * to None through Obliviate. Update advances its timers, and UpdateParticleMatrix turns position,
 * rotation and scale into four world-space corner vertices, then sets the dirty flag for whoever
 * builds the mesh. Dynamic particles follow their collision transform through SafeTransform
 * snapshots refreshed by UpdateSafeTransforms. Attracted particles drift toward their attraction
 * transform as dying progresses.
 */
using UnityEngine;

public class StickyParticle2D
{
	private enum StickyParticleState
	{
		None      = 0,
		Appearing = 1,
		Idling    = 2,
		Dying     = 3,
	}

	/// <summary>
	/// Particles that are not alive are parked at y = -1000.
	/// </summary>
	private static Vector3 _deathPosition = new Vector3(0.0f, -1000.0f);

	private StickyParticleState  _particleState;

	public  float                appearTime;
	public  float                dyingTime;
	public  float                totalTimeAlive;

	private bool                 _isAttracted;

	private Transform            _attractionTransform;
	private SafeTransform        _safeAttractionTransform;
	private Vector3              _attractionEndOffset;

	public bool                  isWobbling;
	public float                 wobbleAmount;
	public float                 wobbleTime;

	public bool                  isSliding;
	public float                 slideTime;

	public Vector2               position;
	public Quaternion            rotation;
	public Vector3               scale;
	public Vector2               positionOffset;

	public float                 scaleMultiplier = 1.0f;

	public Vector3                collisionNormal;
	public Transform              collisionTransform;
	private SafeTransform         _safeCollisionTransform;
	private Vector3                _localCollisionTransformPosition;
	private Quaternion             _initCollisionTransformRotation;

	private Quaternion             _initRotation;

	private Vector3[]             _vertices;
	public  Vector3[]             verticesCalculated;
	public  Vector2[]             uvs;
	public  int[]                 triangles;

	public  float                 maxScale;
	public  float                 slideAmount;

	private Matrix4x4             _matrix = new Matrix4x4();

	private float                 _initAppearTime;
	private float                 _initDyingTime;
	private float                 _initSlideTime;
	private bool                  _isDynamic;
	private bool                  _useDynamicRotation;

	/// <summary>
	/// The particle starts in None. Birth copies the timers back from the stored initial values on
	/// each use.
	/// </summary>
	public StickyParticle2D( float appearTime, float dyingTime, float maxScale, Vector2 uvStartPosition, Vector2 uvEndPosition, bool useDynamicRotation, float slideTime, float slideAmount )
	{
		position               = _deathPosition;
		rotation               = Quaternion.identity;
		this.appearTime        = appearTime;
		_initAppearTime        = appearTime;
		this.dyingTime         = dyingTime;
		_initDyingTime         = dyingTime;
		this.maxScale          = maxScale;
		_useDynamicRotation    = useDynamicRotation;
		_initSlideTime         = slideTime;
		this.slideAmount       = slideAmount;

		_safeCollisionTransform                 = new SafeTransform();
		_safeAttractionTransform                = new SafeTransform();

		// Fixed for the particle's life, within ±0.2 on x and y, so attracted particles do not all
		// land on the same point.
		_attractionEndOffset                    = new Vector2( Random.Range( -0.2f, 0.2f ), Random.Range( -0.2f, 0.2f ) );

		// Unit quad centred on the origin, with corners at ±0.5.
		_vertices = new Vector3[]
		{
			new Vector3( -1.0f,  1.0f, 0.0f ) * 0.5f,
			new Vector3( -1.0f, -1.0f, 0.0f ) * 0.5f,
			new Vector3(  1.0f,  1.0f, 0.0f ) * 0.5f,
			new Vector3(  1.0f, -1.0f, 0.0f ) * 0.5f
		};

		verticesCalculated = new Vector3[ _vertices.Length ];
		for ( int i = 0, iMax = verticesCalculated.Length; i < iMax; ++i )
		{
			verticesCalculated[ i ] = _vertices[ i ];
		}

		// UV order matches the vertex order (top-left, bottom-left, top-right, bottom-right), with
		// uvEndPosition.y at the top.
		uvs = new Vector2[]
		{
			new Vector2( uvStartPosition.x, uvEndPosition.y ),
			new Vector2( uvStartPosition.x, uvStartPosition.y ),
			new Vector2( uvEndPosition.x, uvEndPosition.y ),
			new Vector2( uvEndPosition.x, uvStartPosition.y )
		};

		// Two triangles that share the diagonal between vertices 1 and 2.
		triangles = new int[] { 0, 1, 2, 2, 1, 3 };
	}

	/// <summary>
	/// Does nothing in None. Refreshes the collision snapshot only for dynamic particles, and the
	/// attraction snapshot only once Attract has set a transform.
	/// </summary>
	public void UpdateSafeTransforms()
	{
		if ( _particleState == StickyParticleState.None ) return;

		if ( _isDynamic )
		{
			_safeCollisionTransform.Update( collisionTransform, true, false, false, true );
		}

		if ( _attractionTransform != null )
			_safeAttractionTransform.Update( _attractionTransform, false, false, true, false );
	}

	/// <summary>
	/// Returns false only in None. Dying counts dyingTime down but never changes the state; IsDead
	/// reports when the timer turns negative.
	/// </summary>
	public bool Update( float deltaTime )
	{
		if ( _particleState == StickyParticleState.None )
			return false;
		
		if ( _particleState == StickyParticleState.Appearing )
		{
			appearTime -= deltaTime;
			if ( appearTime < 0.0f )
			{
				_particleState = StickyParticleState.Idling;
			}
		}
		else if ( _particleState == StickyParticleState.Idling )
		{
			totalTimeAlive += deltaTime;
		}
		else if ( _particleState == StickyParticleState.Dying )
		{
			dyingTime -= deltaTime;
		}

		if ( isWobbling )
		{
			// wobbleTime wraps within [0, 1) and advances at wobbleAmount per second. wobbleAmount
			// drops by 10 per second, so an amount of 5 stops wobbling after 0.5 s.
			wobbleTime = ( wobbleTime + deltaTime * wobbleAmount ) % 1.0f;
			wobbleAmount -= deltaTime * 10.0f;
			if ( wobbleAmount < 0.0f )
			{
				isWobbling = false;
			}
		}

		if ( isSliding )
		{
			slideTime -= deltaTime;
			if ( slideTime < 0.0f )
			{
				isSliding = false;
			}
		}

		return true;
	}

	/// <summary>
	/// Order: follow the collider, apply scale, pull toward the attraction point, then build the
	/// matrix.
	/// </summary>
	public void UpdateParticleMatrix( Vector3 scale )
	{
		if ( _safeCollisionTransform.IsSet() && _isDynamic )
		{
			// Rebuilds the world position from the local point stored at Birth, so the particle
			// moves with its collider.
			position = _safeCollisionTransform.TransformPoint( _localCollisionTransformPosition );

			if ( _useDynamicRotation )
			{
				// Applies the collider's rotation change since Birth on top of the birth rotation.
				rotation = _initRotation * _safeCollisionTransform.rotation * Quaternion.Inverse( _initCollisionTransformRotation );
			}
		}

		this.scale = scale;
		// localScale is taken here, before the attraction step, so the matrix uses scale times
		// scaleMultiplier.
		Vector3 localScale = this.scale * scaleMultiplier;

		// Uses dying progress: with an initial dying time of 1 and 0.25 left, t is 0.75. Before
		// dying, dyingTime equals its initial value, so t is 0.
		float positionLerpT = _isAttracted ? GetNormalizedDeathTime() : 0.0f;
		if ( _isAttracted && _safeAttractionTransform.IsSet() )
		{
			position = Vector3.Lerp( position, _safeAttractionTransform.position + _attractionEndOffset, positionLerpT );
			this.scale *= 1.0f - positionLerpT;
		}

		// positionOffset is a Vector2, so it adds nothing on z.
		_matrix.SetTRS( position + positionOffset, rotation, localScale );

		for ( int i = 0; i < verticesCalculated.Length; ++i )
		{
			verticesCalculated[ i ] = _matrix.MultiplyPoint3x4( _vertices[ i ] );
		}

		_isDirty = true;
	}

	/// <summary>
	/// Progress from 0 to 1. An initial time of 0.5 with 0.2 left gives 0.6; a value above 1 means
	/// the timer went negative.
	/// </summary>
	public float GetNormalizedAppearTime() { return ( _initAppearTime - appearTime ) / _initAppearTime; }
	public float GetNormalizedDeathTime() { return ( _initDyingTime - dyingTime ) / _initDyingTime; }
	public float GetNormalizedSlideTime() { return ( _initSlideTime - slideTime ) / _initSlideTime; }

	public bool IsAlive() { return _particleState != StickyParticleState.None; }
	public bool IsAppearing() { return _particleState == StickyParticleState.Appearing; }
	public bool IsIdling() { return _particleState == StickyParticleState.Idling; }
	public bool IsDying() { return _particleState == StickyParticleState.Dying; }
	/// <summary>
	/// Depends only on the timer, not on the state.
	/// </summary>
	public bool IsDead() { return dyingTime < 0.0f; }
	public bool IsObliviated() { return _particleState == StickyParticleState.None; }

	public bool IsDynamic() { return _isDynamic; }

	private bool _isDirty;

	public bool IsDirty() { return _isDirty; }
	public void SetDirty( bool isDirty ) { _isDirty = isDirty; }

	/// <summary>
	/// Places the particle off the surface along the normal and restarts every timer. Both
	/// SafeTransforms are reset, and UpdateParticleMatrix follows them only while IsSet is true.
	/// </summary>
	public void Birth( Vector3 position, Vector3 collisionNormal, float normalOffset, Transform collisionTransform, Quaternion rotation, bool isDynamic, bool slide, float scaleMultiplier = 1.0f )
	{
		this.position = position + collisionNormal * normalOffset;
		this.rotation = rotation;
		this.collisionNormal = collisionNormal;
		this.collisionTransform = collisionTransform;
		_isDynamic = isDynamic;
		isSliding = slide;
		positionOffset = Vector2.zero;
		this.scaleMultiplier = scaleMultiplier;

		if ( _isDynamic )
		{
			// Stores the point in the collider's local space for UpdateParticleMatrix.
			_localCollisionTransformPosition = collisionTransform.InverseTransformPoint( this.position );

			if ( _useDynamicRotation )
			{
				_initCollisionTransformRotation = collisionTransform.rotation;
				_initRotation = rotation;
			}
		}

		_particleState = StickyParticleState.Appearing;
		appearTime = _initAppearTime;
		dyingTime = _initDyingTime;
		slideTime = _initSlideTime;
		totalTimeAlive = 0.0f;
		_isAttracted = false;
		isWobbling = false;

		_safeAttractionTransform.Reset();
		_safeCollisionTransform.Reset();
	}

	public void Attract( Transform attractionTransform )
	{
		_isAttracted = true;
		_attractionTransform = attractionTransform;
	}

	public void Wobble( float amount )
	{
		isWobbling = true;
		wobbleAmount = amount;
	}

	/// <summary>
	/// dyingTime counts down from the value Birth reset it to.
	/// </summary>
	public void Die()
	{
		_particleState = StickyParticleState.Dying;
		totalTimeAlive = 0.0f;
	}

	/// <summary>
	/// Restoring dyingTime makes IsDead false again for the next Birth.
	/// </summary>
	public void Obliviate()
	{
		_particleState = StickyParticleState.None;
		position = _deathPosition;
		dyingTime = _initDyingTime;
	}
}
