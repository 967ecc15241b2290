/*
 * Pools and drives blob shadows that follow game objects. DoShadowFor takes a Shadow from the pool
 * or builds one from shadowPrefab, then sets its size, mesh, plane lock and material and adds it
 * to the active list. LateUpdate ticks each active shadow once per frame and moves any whose Tick
 * returns false back to the pool. Each Shadow moves and rescales its own prefab instance. With
 * useStencilShadows, it keeps its renderer off and issues Graphics.DrawMesh calls itself. Destroy
 * or DestroyWithAnimation releases a shadow, and the manager reclaims it on a later tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShadowManager : SingleBehaviour< ShadowManager >
{
	[HeaderAttribute( "Config" )]
	public bool useStencilShadows = false;

    /// <summary>
    /// Read only in stencil mode. When set, each shadow is drawn twice, with the start-pass and
    /// end-pass materials, instead of once with stencilShadowMaterial.
    /// </summary>
    public bool splitStencilPasses = false;

	public ShadowShapeInfo[] shadowShapes;

	/// <summary>
	/// Has no effect in stencil mode, because LockShadowPlane skips the lock there unless it is
	/// forced.
	/// </summary>
	public bool setStartingLockPosition = false;

	public float startingLockPositionY;

	[HeaderAttribute( "Refs" )]
	public GameObject shadowPrefab;

	[HeaderAttribute( "Material refs" )]
	public Material defaultShadowMaterial;

	public Material shadowColorOnlyMaterial;
	public Material stencilShadowMaterial;
	public Material stencilShadowStartPassMaterial;
	public Material stencilShadowEndPassMaterial;

	/// <summary>
	/// DoShadowFor moves a shadow from the pool into _activeShadows, and LateUpdate moves it back
	/// once its Tick returns false.
	/// </summary>
	private List< Shadow > _activeShadows = new List< Shadow >();
	private List< Shadow > _shadowPool    = new List< Shadow >();

	private void LateUpdate()
	{
		// Walks backwards so that RemoveAt(i) cannot shift an unvisited shadow into the slot just
		// checked.
		for ( int i = _activeShadows.Count - 1; i >= 0; --i )
		{
			Shadow shadow = _activeShadows[ i ];
			if ( !shadow.Tick() )
			{
				_shadowPool.Add( shadow );
				_activeShadows.RemoveAt( i );
			}
		}
	}

	/// <summary>
	/// Returns null when no ShadowManager instance exists. Setup must run before SetMesh, because
	/// SetMesh sizes the mesh from the scale that Setup stores.
	/// </summary>
	public static Shadow DoShadowFor( GameObject go, Vector3 bounds, float initialScaleY = 0.01f, ShadowShapeEnum shadowType = ShadowShapeEnum.None )
	{
		ShadowManager instance = SingleBehaviour< ShadowManager >.Instance;

		if ( instance == null )
			return null;

        Shadow shadow = instance.GetShadow();
		if ( !instance.useStencilShadows )
		{
			// Flat mode replaces the height with initialScaleY, so bounds (2, 1, 2) become (2,
			// 0.01, 2) with the default.
			bounds.y = initialScaleY;
		}
        else
        {
			// Stencil mode stretches the height fourfold, for example 1 becomes 4. Tick later
			// lowers the shadow by 0.4 of that height, here 1.6.
			bounds.y *= 4.0f;
		}

		shadow.Setup( go, bounds );
		if ( shadowType != ShadowShapeEnum.None )
		{
			// An unmatched shape gives null, so the prefab mesh restored by Setup stays in place.
			Mesh shapeMesh = GetShadowMesh( shadowType );
			if ( shapeMesh != null )
			{
				shadow.SetMesh( shapeMesh );
			}
		}

        if ( instance.setStartingLockPosition )
        {
			shadow.LockShadowPlane( instance.startingLockPositionY );
		}
		// SetMaterial ignores a null defaultShadowMaterial, which leaves the prefab's own
		// material.
		shadow.SetMaterial( instance.defaultShadowMaterial );

		instance._activeShadows.Add( shadow );

		return shadow;
	}

	/// <summary>
	/// Returns the mesh of the first shadowShapes entry whose shape matches, or null when none
	/// does.
	/// </summary>
	public static Mesh GetShadowMesh( ShadowShapeEnum shadowShape )
	{
		foreach ( ShadowShapeInfo shadowShapeInfo in SingleBehaviour< ShadowManager >.Instance.shadowShapes )
		{
			if ( shadowShapeInfo.shadowShape == shadowShape )
			{
				return shadowShapeInfo.mesh;
			}
		}

		return null;
	}

	/// <summary>
	/// Reuses the most recently pooled shadow (last in, first out). It instantiates a new prefab
	/// copy only when the pool is empty.
	/// </summary>
	private Shadow GetShadow()
	{
		Shadow result;

		if ( _shadowPool.Count > 0 )
		{
			result = _shadowPool[ _shadowPool.Count - 1 ];
			_shadowPool.RemoveAt( _shadowPool.Count - 1 );
		}
		else
		{
			result = new Shadow();
		}

		return result;
	}

	/// <summary>
	/// Wraps one prefab instance and keeps it across releases so the manager can hand it to a new
	/// target.
	/// </summary>
	public class Shadow
	{
		public GameObject target;
		public GameObject shadow;
		public Transform transform;

		private ShadowManager _shadowManager;
		private Mesh          _mesh;
		private Renderer      _shadowRenderer;
		private MeshFilter    _shadowMeshFilter;
		private Renderer[]    _targetRenderer;
		private Vector3       _targetRendererScaleCorrection;
		private Material      _defaultMaterial;
		private float         _shadowScaleFactor = 1.0f;
		private Vector3       _shadowScale;
		private Vector3       _shadowOffset;
		private bool          _isFreeing;
		private Vector3       _lastActivePosition;
		private bool          _isLockingShadowPlane;
		private float         _shadowYPlane             = -1.0f;
		private float         _shadowAppearAnimationTime = -1.0f;

		/// <summary>
		/// Needs the manager instance and a prefab with a MeshRenderer and a MeshFilter. The
		/// prefab's material and mesh are kept as the defaults that Setup restores on reuse. In
		/// stencil mode the renderer stays off because Tick draws the mesh through
		/// Graphics.DrawMesh.
		/// </summary>
		public Shadow()
		{
			_shadowManager    = SingleBehaviour< ShadowManager >.Instance;
			shadow            = UnityEngine.Object.Instantiate( _shadowManager.shadowPrefab );
			transform         = shadow.transform;
			shadow.transform.parent = _shadowManager.transform;
			_shadowRenderer   = shadow.GetComponent< MeshRenderer >();
			_shadowMeshFilter = shadow.GetComponent< MeshFilter >();
			_defaultMaterial  = _shadowRenderer.sharedMaterial;
			_targetRendererScaleCorrection = Vector3.one;

			_mesh             = _shadowMeshFilter.sharedMesh;
			shadow.gameObject.SetActive( false );

            if ( _shadowManager.useStencilShadows )
            {
                _shadowRenderer.enabled = false;
            }
        }

		/// <summary>
		/// Call this after Setup, which clears the list. Null means every renderer under target,
		/// including its own. Tick then sizes the shadow from their combined bounds and reads entry
		/// 0, so the list needs at least one renderer.
		/// </summary>
		public void FollowRendererBounds( Renderer[] renderers = null )
		{
			_targetRenderer = renderers;
			if ( _targetRenderer == null )
			{
				_targetRenderer = target.GetComponentsInChildren< Renderer >();
			}
		}

		public void SetRendererBoundsScaleCorrection( Vector3 scaleCorrection )
		{
			_targetRendererScaleCorrection = scaleCorrection;
		}

        public void AnimateShadowAppear()
        {
            _shadowAppearAnimationTime = 0.0f;
        }

		/// <summary>
		/// Joins names from the root down with '&gt;', for example Root&gt;Arm&gt;Hand.
		/// </summary>
		private string GetTransformFullPath( GameObject gameObject, string name )
		{
			if ( gameObject.transform.parent != null )
			{
				return GetTransformFullPath( gameObject.transform.parent.gameObject, name ) + ">" + gameObject.name;
			}

			return gameObject.name;
		}

		/// <summary>
		/// Resets per-use state so a pooled shadow carries nothing over from its last target.
		/// SetMesh(_mesh) restores the prefab mesh and sizes it to scale.
		/// </summary>
		public void Setup( GameObject target, Vector3 scale )
		{
			_targetRenderer = null;

			shadow.gameObject.SetActive( true );
			this.target    = target;
			_shadowScale   = scale;
			_shadowOffset  = Vector3.zero;
			_shadowScaleFactor = 1.0f;
			_targetRendererScaleCorrection = Vector3.one;

			SetMesh( _mesh );

			_shadowRenderer.sharedMaterial = _defaultMaterial;

			_isLockingShadowPlane          = false;
			_isFreeing                     = false;
		}

		/// <summary>
		/// Pins the shadow's height to plane. In stencil mode this happens only with forceLocking.
		/// </summary>
		public void LockShadowPlane( float plane, bool forceLocking = false )
		{
			if ( !_shadowManager.useStencilShadows || forceLocking )
			{
				_shadowYPlane                 = plane;
				_isLockingShadowPlane         = true;
			}
		}

		public bool Tick()
		{
			// A destroyed target, or one whose own active flag is off, ends the shadow: it is
			// hidden, and false tells LateUpdate to pool it.
			if ( target == null || !target.activeSelf )
			{
				target = null;
				shadow.gameObject.SetActive( false );
				return false;
			}

			Vector3 position;

			// While freeing, the shadow stays where DestroyWithAnimation left it.
			if ( _isFreeing )
			{
				position = _lastActivePosition;
			}
			else
			{
				position = target.transform.position;
			}

			// yPlane keeps the unlocked height so the scale step can measure how far the target
			// sits above a locked plane.
			float yPlane = position.y;

			if ( _shadowManager.useStencilShadows )
			{
				position.y -= _shadowScale.y * 0.4f;
				yPlane = position.y;
			}

			float planePosYMultiplier = 1.0f;
			if ( _isLockingShadowPlane )
			{
				// Below the plane, flat shadows flatten. planePosYMultiplier runs from 1 to 0 over
				// 0.1 units, so 0.05 below gives 0.5. It shrinks the y scale here and the whole
				// target scale later.
				if ( position.y < _shadowYPlane && !_shadowManager.useStencilShadows )
				{
					Vector3 localScale = transform.localScale;

					planePosYMultiplier = Mathf.Lerp( 1.0f, 0.0f, ( _shadowYPlane - position.y ) / 0.1f );
					localScale.y *= 0.01f * planePosYMultiplier;

					transform.localScale = localScale;
				}

				position.y = _shadowYPlane;

				// The offset is applied only to locked shadows.
				position += _shadowOffset;
			}

			transform.position = position;

			if ( _isFreeing )
			{
				// Shrinks toward zero by a fraction deltaTime*20 each frame. Destroy runs once the
				// scale is exactly zero, and the next Tick then returns false because target is
				// null.
				Vector3 shadowScale = Vector3.Lerp( transform.localScale, Vector3.zero, Time.deltaTime * 20.0f );
				transform.localScale = shadowScale;
				if ( shadowScale.sqrMagnitude == 0.0f )
				{
					Destroy();
				}
			}
			else
			{
				Vector3 currentLocalScale = transform.localScale;
				Vector3 targetShadowScale = _shadowScale;

				if ( _targetRenderer != null )
				{
					Bounds bounds = _targetRenderer[ 0 ].bounds;
					for ( int i = 1; i < _targetRenderer.Length; ++i )
					{
						bounds.Encapsulate( _targetRenderer[ i ].bounds );
					}

		            targetShadowScale = bounds.size;
					targetShadowScale = Vector3.Scale( targetShadowScale, _targetRendererScaleCorrection );

					targetShadowScale.y = currentLocalScale.y;
				}

				// Height above a locked plane shrinks the shadow. With the plane at 0 and no
				// offset, a target at y 1 gives 1.0, y 2 gives 0.55, and y 3 or higher gives 0.1.
				// Unlocked, the term is -0.5, which clamps to 1.0.
				float planeScaleMultiplier = Mathf.Lerp( 1.0f, 0.1f, ( yPlane - position.y - 1.0f ) / 2.0f );

				float currentY = currentLocalScale.y;
                // Eases toward the target scale by deltaTime*10 per frame, about a sixth of the
                // gap at 60 fps. Stencil mode keeps y unchanged.
                Vector3 shadowScale = Vector3.Lerp( currentLocalScale, targetShadowScale * ( planeScaleMultiplier * planePosYMultiplier * _shadowScaleFactor ), Time.deltaTime * 10.0f );
                if (_shadowManager.useStencilShadows)
                {
	                shadowScale.y = currentY;
                }

				// Scales x and z from 0 to 1 over 0.5 seconds, so 0.25 s gives 0.5, then switches
				// itself off.
				if ( _shadowAppearAnimationTime >= 0.0f )
				{
                    _shadowAppearAnimationTime += Time.deltaTime;
                    float t = _shadowAppearAnimationTime / 0.5f;
                    float scaleMultiplier = Mathf.Lerp( 0.0f, 1.0f, t );
                    shadowScale.x *= scaleMultiplier;
                    shadowScale.z *= scaleMultiplier;
                    if ( t > 1.0f )
                    {
                        _shadowAppearAnimationTime = -1.0f;
                    }
                }

                transform.localScale = shadowScale;
			}

			// Stencil shadows are drawn here each tick with the shadow object's layer, since their
			// renderer is disabled.
			if ( _shadowManager.useStencilShadows )
			{
				Mesh    mesh    = _shadowMeshFilter.sharedMesh;
				Matrix4x4 matrix = transform.localToWorldMatrix;

				if ( _shadowManager.splitStencilPasses )
				{
					Graphics.DrawMesh( mesh, matrix, _shadowManager.stencilShadowStartPassMaterial, shadow.layer );
					Graphics.DrawMesh( mesh, matrix, _shadowManager.stencilShadowEndPassMaterial, shadow.layer );
				}
				else
				{
                    Graphics.DrawMesh( mesh, matrix, _shadowManager.stencilShadowMaterial, shadow.layer );
				}
			}

			return true;
		}

		public void Destroy()
		{
			shadow.gameObject.SetActive( false );
			target = null;
		}

		/// <summary>
		/// Freezes the position and lets Tick shrink the shadow to zero before Destroy.
		/// </summary>
		public void DestroyWithAnimation()
		{
			if ( transform != null )
			{
				_lastActivePosition = transform.position;
			}
			_isFreeing = true;
		}

		public void SetMaterial( Material material )
		{
			if ( material != null )
			{
				_shadowRenderer.sharedMaterial = material;
			}
		}

		public void SetMesh( Mesh mesh )
		{
			_shadowMeshFilter.sharedMesh = mesh;

			Vector3 boundsSize = mesh.bounds.size;
			// Scales the mesh so its bounds match _shadowScale. A mesh 2 units wide with
			// _shadowScale.x of 1 gets a local x of 0.5.
			transform.localScale = new Vector3( _shadowScale.x / boundsSize.x, _shadowScale.y / boundsSize.y, _shadowScale.z / boundsSize.z );
		}

		public void SetShadowOffset( Vector3 shadowOffset )
		{
			_shadowOffset = shadowOffset;
		}

		public void SetShadowScaleFactor( float factor )
		{
			_shadowScaleFactor = factor;
		}

		/// <summary>
		/// Zeroes x and z so the shadow regrows through Tick's easing.
		/// </summary>
		public void ResetScale()
		{
			Vector3 scale = transform.localScale;
			scale.x *= 0.0f;
			scale.z *= 0.0f;
			transform.localScale = scale;
		}
	}
}
