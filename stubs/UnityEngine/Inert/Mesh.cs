// Stand-in for the Unity engine (UnityEngine.Mesh, MeshFilter): vertex data kept in arrays, nothing uploaded or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds no data, unlike Unity's BoneWeight, which carries four bone indices and four weights.
	/// </summary>
	public struct BoneWeight
	{
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector3[] _normals = new Vector3[0];
		private Vector4[] _tangents = new Vector4[0];
		private Vector2[] _uv = new Vector2[0];
		private Color[] _colors = new Color[0];
		private int[] _triangles = new int[0];
		private Matrix4x4[] _bindposes = new Matrix4x4[0];
		private BoneWeight[] _boneWeights = new BoneWeight[0];
		private Bounds _bounds;
		private bool _boundsStale;

		// Like the engine, the arrays are copied on the way in and on the way out.
		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set
			{
				_vertices = Copy(value);
				_boundsStale = true;
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])_normals.Clone(); }
			set { _normals = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])_tangents.Clone(); }
			set { _tangents = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uv.Clone(); }
			set { _uv = Copy(value); }
		}

		public Color[] colors
		{
			get { return (Color[])_colors.Clone(); }
			set { _colors = Copy(value); }
		}

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[_colors.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = _colors[i];
				}
				return result;
			}
			set
			{
				Color[] result = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = value[i];
				}
				_colors = result;
			}
		}

		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set { _triangles = Copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return (Matrix4x4[])_bindposes.Clone(); }
			set { _bindposes = Copy(value); }
		}

		public BoneWeight[] boneWeights
		{
			get { return (BoneWeight[])_boneWeights.Clone(); }
			set { _boneWeights = Copy(value); }
		}

		public Bounds bounds
		{
			get
			{
				if (_boundsStale)
				{
					_boundsStale = false;
					_bounds = default(Bounds);
					if (_vertices.Length > 0)
					{
						_bounds = new Bounds(_vertices[0], Vector3.zero);
						for (int i = 1; i < _vertices.Length; i++)
						{
							_bounds.Encapsulate(new Bounds(_vertices[i], Vector3.zero));
						}
					}
				}
				return _bounds;
			}
			set
			{
				_bounds = value;
				_boundsStale = false;
			}
		}

		public void Clear()
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_tangents = new Vector4[0];
			_uv = new Vector2[0];
			_colors = new Color[0];
			_triangles = new int[0];
			_bindposes = new Matrix4x4[0];
			_boneWeights = new BoneWeight[0];
			_bounds = default(Bounds);
			_boundsStale = false;
		}

		public void MarkDynamic()
		{
		}

		// Only the first uv channel is kept.
		public void SetUVs(int channel, List<Vector2> uvs)
		{
			if (channel == 0)
			{
				_uv = uvs.ToArray();
			}
		}

		// No blend shapes are held, so the deltas stay zero.
		public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
		}

		public void RecalculateNormals()
		{
			Vector3[] result = new Vector3[_vertices.Length];
			for (int i = 0; i + 2 < _triangles.Length; i += 3)
			{
				int a = _triangles[i];
				int b = _triangles[i + 1];
				int c = _triangles[i + 2];
				Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
				result[a] += face;
				result[b] += face;
				result[c] += face;
			}
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = result[i].normalized;
			}
			_normals = result;
		}

		// All parts go into one submesh; normals and uvs/colors are kept when a part has them.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<Color> colors = new List<Color>();
			List<int> triangles = new List<int>();
			bool anyNormals = false;
			bool anyUv = false;
			bool anyColors = false;
			foreach (CombineInstance part in combine)
			{
				Mesh mesh = part.mesh;
				if (mesh == null)
				{
					continue;
				}
				int offset = vertices.Count;
				int count = mesh._vertices.Length;
				for (int i = 0; i < count; i++)
				{
					vertices.Add(useMatrices ? part.transform.MultiplyPoint3x4(mesh._vertices[i]) : mesh._vertices[i]);
					if (mesh._normals.Length == count)
					{
						anyNormals = true;
						normals.Add(useMatrices ? part.transform.MultiplyVector(mesh._normals[i]).normalized : mesh._normals[i]);
					}
					else
					{
						normals.Add(Vector3.zero);
					}
					anyUv |= mesh._uv.Length == count;
					uv.Add(mesh._uv.Length == count ? mesh._uv[i] : Vector2.zero);
					anyColors |= mesh._colors.Length == count;
					colors.Add(mesh._colors.Length == count ? mesh._colors[i] : Color.white);
				}
				// Every triangle of the part is taken whatever its subMeshIndex is, and
				// mergeSubMeshes and hasLightmapData are never read, whereas Unity takes only the
				// named submesh of each part.
				foreach (int index in mesh._triangles)
				{
					triangles.Add(index + offset);
				}
			}
			// Clear leaves tangents, bind poses and bone weights empty and nothing refills them,
			// so the result has no tangents, while Unity's combined mesh keeps the parts'
			// tangents.
			Clear();
			_vertices = vertices.ToArray();
			_normals = anyNormals ? normals.ToArray() : new Vector3[0];
			_uv = anyUv ? uv.ToArray() : new Vector2[0];
			_colors = anyColors ? colors.ToArray() : new Color[0];
			_triangles = triangles.ToArray();
			_boundsStale = true;
		}

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy._vertices = _vertices;
			copy._normals = _normals;
			copy._tangents = _tangents;
			copy._uv = _uv;
			copy._colors = _colors;
			copy._triangles = _triangles;
			copy._bindposes = _bindposes;
			copy._boneWeights = _boneWeights;
			copy._bounds = _bounds;
			copy._boundsStale = _boundsStale;
			return copy;
		}

		private static T[] Copy<T>(T[] values)
		{
			return values == null ? new T[0] : (T[])values.Clone();
		}
	}

	public class MeshFilter : Component
	{
		private Owned<Mesh> _instance;

		public Mesh sharedMesh { get; set; }

		// The first read gives this filter its own copy of the shared mesh, as in the engine.
		public Mesh mesh
		{
			get
			{
				Mesh instance = Owned<Mesh>.Get(ref _instance, this, original => null);
				if (instance == null || sharedMesh != instance)
				{
					instance = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
					sharedMesh = instance;
					Owned<Mesh>.Set(ref _instance, this, instance);
				}
				return instance;
			}
			set
			{
				sharedMesh = value;
				Owned<Mesh>.Set(ref _instance, this, value);
			}
		}
	}
}
