// Stand-in for the Unity engine (UnityEngine.Renderer and its kinds): keeps materials and settings, draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps renderer settings and materials in plain fields and draws nothing; no camera or render
	/// pipeline is involved.
	/// </summary>
	public class Renderer : Component
	{
		private Material _sharedMaterial;
		private Owned<Material> _instance;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Always true here, whereas in Unity it is true only while some camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return true; } }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get { return _sharedMaterial; }
			set
			{
				_sharedMaterial = value;
				Owned<Material>.Set(ref _instance, this, null);
			}
		}

		// The first read makes a per-renderer copy of the shared material, which then becomes the shared one.
		public Material material
		{
			get
			{
				Material instance = Owned<Material>.Get(ref _instance, this, original => null);
				if (instance == null)
				{
					instance = new Material(_sharedMaterial ?? new Material((Shader)null));
					_sharedMaterial = instance;
					Owned<Material>.Set(ref _instance, this, instance);
				}
				return instance;
			}
			set
			{
				_sharedMaterial = value;
				Owned<Material>.Set(ref _instance, this, value);
			}
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = GetBoundsMesh();
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Bounds local = mesh.bounds;
				Matrix4x4 matrix = transform.localToWorldMatrix;
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					world.Encapsulate(new Bounds(matrix.MultiplyPoint3x4(corner), Vector3.zero));
				}
				return world;
			}
		}

		internal virtual Mesh GetBoundsMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		/// <summary>
		/// Leaves the block untouched, while Unity copies the renderer's property overrides into
		/// it.
		/// </summary>
		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public enum SkinQuality
	{
		Auto = 0
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private Owned<Dictionary<int, float>> _blendShapeWeights;

		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public SkinQuality quality { get; set; }
		public bool skinnedMotionVectors { get; set; } = true;
		public bool updateWhenOffscreen { get; set; }

		public void SetBlendShapeWeight(int index, float value)
		{
			BlendShapeWeights()[index] = value;
		}

		public float GetBlendShapeWeight(int index)
		{
			float value;
			return BlendShapeWeights().TryGetValue(index, out value) ? value : 0f;
		}

		private Dictionary<int, float> BlendShapeWeights()
		{
			return Owned<Dictionary<int, float>>.Get(ref _blendShapeWeights, this, original => original == null ? new Dictionary<int, float>() : new Dictionary<int, float>(original));
		}

		internal override Mesh GetBoundsMesh()
		{
			return sharedMesh;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class SpriteMask : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public float widthMultiplier { get; set; } = 1f;

		public int positionCount
		{
			get { return _positions.Length; }
			set { System.Array.Resize(ref _positions, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			_positions[index] = position;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;

		/// <summary>
		/// Does nothing here because no trail points are kept, whereas Unity removes every point of
		/// the trail.
		/// </summary>
		public void Clear()
		{
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
		public Material trailMaterial { get; set; }
	}
}
