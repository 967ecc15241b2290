/*
 * Scatters copies of an accessory mesh over the vertices of a target's mesh and merges them into
 * one fur mesh, shown by a child object. Start calls Furify, which reads the host mesh through
 * GetMesh; GetMesh also decides whether the host is skinned, and that choice steers bone, bindpose
 * and renderer handling later on. Each kept host vertex gets one accessory copy, oriented by its
 * tangent and normal and scaled by its red vertex colour. Calling Furify again replaces the
 * previous fur mesh and reuses the same child object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterFurCovering : MonoBehaviour
{
	/// <summary>
	/// A region around a transform where no fur is placed; Furify refills noFurLocalPosition on
	/// every run with the transform's position in the target's local space.
	/// </summary>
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
		// A zero scale hides any existing fur and returns before rebuilding, so the old mesh is
		// kept.
		if (accessoryScale == 0f)
		{
			if (_furRenderer)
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
		Matrix4x4[] bindposes = new Matrix4x4[0];
		if (_skinnedMeshRenderer)
		{
			bones = _skinnedMeshRenderer.bones;
			bindposes = mesh.bindposes;
		}
		if (blendShapeIndex != -1)
		{
			Vector3[] deltaVertices = new Vector3[vertices.Length];
			Vector3[] deltaNormals = new Vector3[normals.Length];
			Vector3[] deltaTangents = new Vector3[tangents.Length];
			mesh.GetBlendShapeFrameVertices(blendShapeIndex, 0, deltaVertices, deltaNormals, deltaTangents);
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] += deltaVertices[i];
				normals[i] += deltaNormals[i];
				tangents[i].x += deltaTangents[i].x;
				tangents[i].y += deltaTangents[i].y;
				tangents[i].z += deltaTangents[i].z;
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
		Mesh accessoryMesh = accessories[currentAccessory];
		Vector3[] accessoryVertices = accessoryMesh.vertices;
		Color[] accessoryColors = accessoryMesh.colors;
		Vector3[] accessoryNormals = accessoryMesh.normals;
		Vector2[] accessoryUV = accessoryMesh.uv;
		Vector4[] accessoryTangents = accessoryMesh.tangents;
		int[] triangles = accessoryMesh.triangles;
		Matrix4x4[] bindposesCopy = new Matrix4x4[bindposes.Length];
		for (int j = 0; j < noFurAreas.Length; j++)
		{
			noFurAreas[j].noFurLocalPosition = worldToLocalMatrix.MultiplyPoint3x4(noFurAreas[j].transform.position);
		}
		List<CombineInstance> combineInstances = new List<CombineInstance>();
		List<BoneWeight> furBoneWeights = new List<BoneWeight>(vertices.Length * accessoryUV.Length);
		for (int k = 0; k < vertices.Length; k++)
		{
			// Red vertex colour both gates and scales fur: 0 removes it and 0.5 halves the piece
			// size, while meshes without colours count as 1.
			float vertexColorFactor = ((colors.Length <= 0) ? 1f : colors[k].r);
			float noFurFactor = 1f;
			for (int l = 0; l < noFurAreas.Length; l++)
			{
				NoFurAreaInfo noFurAreaInfo = noFurAreas[l];
				if (!noFurAreaInfo.useCustomDistance)
				{
					noFurFactor = Vector3.SqrMagnitude(vertices[k] - noFurAreas[l].noFurLocalPosition);
				}
				else
				{
					// An offset of (1, 0.3, 0) becomes (0.5, 0.6, 0), with squared length 0.61.
					Vector3 offset = vertices[k] - noFurAreas[l].noFurLocalPosition;
					offset.y *= 2f;
					offset.x *= 0.5f;
					noFurFactor = offset.sqrMagnitude;
				}
				// The squared distance is divided by the radius, so a vertex 0.5 away from an area
				// of radius 0.5 gives 0.25 / 0.5 = 0.5, which is below 1, so that vertex gets no
				// fur.
				noFurFactor /= noFurAreas[l].radius;
				if (noFurFactor < 1f)
				{
					noFurFactor = 0f;
					break;
				}
				noFurFactor = 1f;
			}
			if (!(vertexColorFactor * noFurFactor > 0f))
			{
				continue;
			}
			Mesh pieceMesh = new Mesh();
			pieceMesh.vertices = accessoryMesh.vertices;
			pieceMesh.colors = accessoryColors;
			pieceMesh.normals = accessoryNormals;
			pieceMesh.tangents = accessoryTangents;
			pieceMesh.triangles = triangles;
			// Every vertex of a piece takes the host vertex's UV, so it samples the texture at
			// that point; for skinned hosts, the host bone weight is added once per accessory UV
			// entry, in the same order the pieces are combined.
			for (int m = 0; m < accessoryUV.Length; m++)
			{
				accessoryUV[m] = uv[k];
				if (_skinnedMeshRenderer)
				{
					furBoneWeights.Add(boneWeights[k]);
				}
			}
			if (_skinnedMeshRenderer)
			{
				for (int n = 0; n < bindposes.Length; n++)
				{
					bindposesCopy[n] = bindposes[n];
				}
			}
			pieceMesh.uv = accessoryUV;
			Vector3 worldPosition = targetGameObject.transform.TransformPoint(vertices[k]);
			Vector4 tangent = tangents[k];
			Vector3 forward = new Vector3(tangent.x, tangent.y, tangent.z);
			Quaternion rotation = Quaternion.LookRotation(targetGameObject.transform.TransformDirection(forward), targetGameObject.transform.TransformDirection(normals[k]));
			// With vertex colour 0.5, scales 1 and 2 and randomScale 0.2, the piece scale falls
			// between 0.8 and 1.2.
			Vector3 scale = Vector3.one * (vertexColorFactor * accessoryScale * scaleFactor * UnityEngine.Random.Range(1f - randomScale, 1f + randomScale));
			CombineInstance combineInstance = default(CombineInstance);
			// The piece is placed in world space and then brought into target-local space, which
			// matches the child object reset to the identity local transform below.
			combineInstance.transform = worldToLocalMatrix * Matrix4x4.TRS(worldPosition, rotation, scale);
			combineInstance.mesh = pieceMesh;
			combineInstance.subMeshIndex = 0;
			combineInstances.Add(combineInstance);
		}
		Mesh furMesh = new Mesh();
		// The pieces are merged into one submesh with their matrices applied; the temporary pieces
		// and the previous fur mesh are destroyed afterwards.
		furMesh.CombineMeshes(combineInstances.ToArray(), true, true, false);
		for (int i = 0; i < combineInstances.Count; i++)
		{
			Destroy(combineInstances[i].mesh);
		}
		if (_furMesh != null)
		{
			Destroy(_furMesh);
		}
		_furMesh = furMesh;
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
			MeshRenderer meshRenderer = _furGO.GetComponentOrCreate<MeshRenderer>();
			MeshFilter meshFilter = _furGO.GetComponentOrCreate<MeshFilter>();
			meshFilter.sharedMesh = furMesh;
			_furRenderer = meshRenderer;
		}
		else
		{
			// The host bones and bindposes are reused so the fur deforms with the host.
			furMesh.bindposes = bindposes;
			furMesh.boneWeights = furBoneWeights.ToArray();
			SkinnedMeshRenderer skinnedRenderer = _furGO.GetComponentOrCreate<SkinnedMeshRenderer>();
			skinnedRenderer.sharedMesh = furMesh;
			skinnedRenderer.bones = bones;
			skinnedRenderer.quality = _skinnedMeshRenderer.quality;
			skinnedRenderer.rootBone = _skinnedMeshRenderer.rootBone;
			skinnedRenderer.updateWhenOffscreen = _skinnedMeshRenderer.updateWhenOffscreen;
			skinnedRenderer.skinnedMotionVectors = _skinnedMeshRenderer.skinnedMotionVectors;
			_furRenderer = skinnedRenderer;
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
		// This field is cleared first, so a MeshFilter on the target wins and keeps Furify
		// non-skinned; a null return makes Furify exit.
		_skinnedMeshRenderer = null;
		MeshFilter meshFilter = targetGameObject.GetComponent<MeshFilter>();
		if (meshFilter != null)
		{
			return meshFilter.sharedMesh;
		}
		_skinnedMeshRenderer = targetGameObject.GetComponent<SkinnedMeshRenderer>();
		if (_skinnedMeshRenderer)
		{
			return _skinnedMeshRenderer.sharedMesh;
		}
		return null;
	}
}
