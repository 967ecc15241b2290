using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one combined fur mesh by placing a copy of the chosen accessory mesh at every vertex of
/// the target's mesh, skipping vertices inside a no-fur area or with zero red vertex colour.
/// </summary>
public class MonsterFurCovering : MonoBehaviour
{
	[Serializable]
	public class NoFurAreaInfo
	{
		public Transform transform;

		public float radius;

		public bool useCustomDistance;

		[NonSerialized]
		public Vector3 noFurLocalPosition;
	}

	[Header("Config")]
	public float accessoryScale = 1f;

	public float scaleFactor = 1f;

	[Header("Refs")]
	public Mesh[] accessories;

	public GameObject targetGameObject;

	public float randomScale;

	[NonSerialized]
	public int blendShapeIndex = -1;

	public int currentAccessory;

	private SkinnedMeshRenderer _skinnedMeshRenderer;

	private Renderer _furRenderer;

	private GameObject _furGO;

	private Mesh _furMesh;

	public NoFurAreaInfo[] noFurAreas;

	private void Awake()
	{
		if (targetGameObject == null)
		{
			targetGameObject = base.gameObject;
		}
	}

	private void Start()
	{
		Furify();
	}

	public void Furify()
	{
		// A zero scale hides any fur built earlier instead of rebuilding it.
		if (accessoryScale == 0f)
		{
			if ((bool)_furRenderer)
			{
				_furRenderer.enabled = false;
			}
			return;
		}
		Mesh mesh = GetMesh();
		if (mesh == null)
		{
			return;
		}
		currentAccessory = Mathf.Clamp(currentAccessory, 0, accessories.Length - 1);
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		Vector3[] normals = mesh.normals;
		Vector4[] tangents = mesh.tangents;
		Vector2[] uv = mesh.uv;
		BoneWeight[] boneWeights = mesh.boneWeights;
		Transform[] bones = new Transform[0];
		Matrix4x4[] array = new Matrix4x4[0];
		if ((bool)_skinnedMeshRenderer)
		{
			bones = _skinnedMeshRenderer.bones;
			array = mesh.bindposes;
		}
		// Bakes the first frame of the chosen blend shape into the positions, normals and
		// tangents, so the fur follows that shape; tangent w keeps its sign.
		if (blendShapeIndex != -1)
		{
			Vector3[] array2 = new Vector3[vertices.Length];
			Vector3[] array3 = new Vector3[normals.Length];
			Vector3[] array4 = new Vector3[tangents.Length];
			mesh.GetBlendShapeFrameVertices(blendShapeIndex, 0, array2, array3, array4);
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] += array2[i];
				normals[i] += array3[i];
				tangents[i].x += array4[i].x;
				tangents[i].y += array4[i].y;
				tangents[i].z += array4[i].z;
			}
		}
		Matrix4x4 worldToLocalMatrix = targetGameObject.transform.worldToLocalMatrix;
		if (currentAccessory < 0)
		{
			currentAccessory = 0;
		}
		else if (currentAccessory >= accessories.Length)
		{
			currentAccessory = accessories.Length - 1;
		}
		Mesh mesh2 = accessories[currentAccessory];
		Vector3[] vertices2 = mesh2.vertices;
		Color[] colors2 = mesh2.colors;
		Vector3[] normals2 = mesh2.normals;
		Vector2[] uv2 = mesh2.uv;
		Vector4[] tangents2 = mesh2.tangents;
		int[] triangles = mesh2.triangles;
		Matrix4x4[] array5 = new Matrix4x4[array.Length];
		for (int j = 0; j < noFurAreas.Length; j++)
		{
			// No-fur centres are moved into the target's local space so they compare directly with
			// mesh vertices.
			noFurAreas[j].noFurLocalPosition = worldToLocalMatrix.MultiplyPoint3x4(noFurAreas[j].transform.position);
		}
		List<CombineInstance> list = new List<CombineInstance>();
		List<BoneWeight> list2 = new List<BoneWeight>(vertices.Length * uv2.Length);
		for (int k = 0; k < vertices.Length; k++)
		{
			// Red vertex colour scales each piece and a value of zero drops it; meshes without
			// colours get full size everywhere.
			float num = ((colors.Length <= 0) ? 1f : colors[k].r);
			float num2 = 1f;
			for (int l = 0; l < noFurAreas.Length; l++)
			{
				NoFurAreaInfo noFurAreaInfo = noFurAreas[l];
				if (!noFurAreaInfo.useCustomDistance)
				{
					num2 = Vector3.SqrMagnitude(vertices[k] - noFurAreas[l].noFurLocalPosition);
				}
				else
				{
					Vector3 vector = vertices[k] - noFurAreas[l].noFurLocalPosition;
					// The custom distance stretches y and shrinks x, so the bald area reaches half
					// as far vertically and twice as far sideways.
					vector.y *= 2f;
					vector.x *= 0.5f;
					num2 = vector.sqrMagnitude;
				}
				// The squared distance is divided by radius, not radius squared: with radius 4 a
				// vertex 1.9 away gives 3.61/4 < 1 and stays bald.
				num2 /= noFurAreas[l].radius;
				if (num2 < 1f)
				{
					num2 = 0f;
					break;
				}
				num2 = 1f;
			}
			// Pieces with a zero factor add no mesh and no bone weights, which keeps the weight
			// list aligned with the combined vertices.
			if (!(num * num2 > 0f))
			{
				continue;
			}
			Mesh mesh3 = new Mesh();
			mesh3.vertices = mesh2.vertices;
			mesh3.colors = colors2;
			mesh3.normals = normals2;
			mesh3.tangents = tangents2;
			mesh3.triangles = triangles;
			for (int m = 0; m < uv2.Length; m++)
			{
				// Every accessory vertex takes the UV of its host vertex, so each piece samples
				// the body texture at the spot it grows from.
				uv2[m] = uv[k];
				if ((bool)_skinnedMeshRenderer)
				{
					// One bone weight per accessory vertex, copied from the host vertex, so the
					// piece moves with that part of the skinned body.
					list2.Add(boneWeights[k]);
				}
			}
			if ((bool)_skinnedMeshRenderer)
			{
				for (int n = 0; n < array.Length; n++)
				{
					array5[n] = array[n];
				}
			}
			mesh3.uv = uv2;
			Vector3 vector2 = targetGameObject.transform.TransformPoint(vertices[k]);
			Vector4 vector3 = tangents[k];
			Vector3 forward = new Vector3(vector3.x, vector3.y, vector3.z);
			Quaternion rotation = Quaternion.LookRotation(targetGameObject.transform.TransformDirection(forward), targetGameObject.transform.TransformDirection(normals[k]));
			Vector3 s = Vector3.one * (num * accessoryScale * scaleFactor * UnityEngine.Random.Range(1f - randomScale, 1f + randomScale));
			CombineInstance item = default(CombineInstance);
			// Scaling happens in world space and the result is brought back to local space,
			// matching the fur object's identity local transform.
			item.transform = worldToLocalMatrix * Matrix4x4.TRS(vector2, rotation, s);
			item.mesh = mesh3;
			item.subMeshIndex = 0;
			list.Add(item);
		}
		Mesh mesh4 = new Mesh();
		// Merged into one submesh with the given transforms applied; lightmap data is not used.
		mesh4.CombineMeshes(list.ToArray(), true, true, false);
		for (int num3 = 0; num3 < list.Count; num3++)
		{
			Destroy(list[num3].mesh);
		}
		if (_furMesh != null)
		{
			Destroy(_furMesh);
		}
		_furMesh = mesh4;
		if (_furGO == null)
		{
			_furGO = new GameObject("Fur GameObject");
		}
		_furGO.transform.parent = targetGameObject.transform;
		_furGO.transform.localScale = Vector3.one;
		_furGO.transform.localPosition = Vector3.zero;
		_furGO.transform.localRotation = Quaternion.identity;
		if (_skinnedMeshRenderer == null)
		{
			MeshRenderer componentOrCreate = _furGO.GetComponentOrCreate<MeshRenderer>();
			MeshFilter componentOrCreate2 = _furGO.GetComponentOrCreate<MeshFilter>();
			componentOrCreate2.sharedMesh = mesh4;
			_furRenderer = componentOrCreate;
		}
		else
		{
			// Bind poses and bones are the source renderer's, so the per-vertex weights stay valid
			// for the same skeleton.
			mesh4.bindposes = array;
			mesh4.boneWeights = list2.ToArray();
			SkinnedMeshRenderer componentOrCreate3 = _furGO.GetComponentOrCreate<SkinnedMeshRenderer>();
			componentOrCreate3.sharedMesh = mesh4;
			componentOrCreate3.bones = bones;
			componentOrCreate3.quality = _skinnedMeshRenderer.quality;
			componentOrCreate3.rootBone = _skinnedMeshRenderer.rootBone;
			componentOrCreate3.updateWhenOffscreen = _skinnedMeshRenderer.updateWhenOffscreen;
			componentOrCreate3.skinnedMotionVectors = _skinnedMeshRenderer.skinnedMotionVectors;
			_furRenderer = componentOrCreate3;
		}
		_furRenderer.sharedMaterial = GetMaterial();
		_furRenderer.enabled = true;
	}

	private Material GetMaterial()
	{
		return targetGameObject.GetComponent<Renderer>().sharedMaterial;
	}

	private Mesh GetMesh()
	{
		// Cleared first, so a MeshFilter on the target always selects the static path even after a
		// skinned run.
		_skinnedMeshRenderer = null;
		MeshFilter component = targetGameObject.GetComponent<MeshFilter>();
		if (component != null)
		{
			return component.sharedMesh;
		}
		_skinnedMeshRenderer = targetGameObject.GetComponent<SkinnedMeshRenderer>();
		if ((bool)_skinnedMeshRenderer)
		{
			return _skinnedMeshRenderer.sharedMesh;
		}
		return null;
	}
}
