/*
 * Builds a mesh that repeats baseMesh along a spline, bending each copy to the curve; Start turns
 * the component off in play mode. Update rebuilds when UpdateMesh has set the trigger flag or the
 * spline's lastChangeHash differs from the stored one. A rebuild first samples the spline into a
 * table from parameter to normalized distance, then steps the parameter with GetNextTime and
 * places one copy between each pair of steps using GetTRS. The copies are combined into one mesh
 * whose UV.x follows distance along the path and whose UV.y comes from ComputeUVY.
 */
using System.Collections.Generic;

using UnityEngine;

using PlaygroundSplines;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class MeshFollowPath : MonoBehaviour
{
    public enum MeshDistributionMode
    {
        SpatiallyDistributed,
        TemporalDistributed,
    }

    [Header("Refs")]
    public Mesh baseMesh;
    public PlaygroundSpline path;

    [Header("Config")]
    public Vector3 scale = Vector3.one;
	[Range(0.02f, 1f)]
    [ConditionalHide(typeof(MeshDistributionMode), (int)MeshDistributionMode.TemporalDistributed)]
    // distance from one piece to the next, in time
    public float temporalInterval = 0.1f;
    [Range(0.01f, 10f)]
    [ConditionalHide(typeof(MeshDistributionMode), (int)MeshDistributionMode.SpatiallyDistributed)]
    // distance from one piece to the next, in distance
    public float spatialInterval = 0.1f;
    public Vector3 offset;
    public MeshDistributionMode distributionMode = MeshDistributionMode.SpatiallyDistributed;

    [SerializeField, HideInInspector]
    bool _initialized = false;
    bool _triggerUpdate = false;
    [SerializeField, HideInInspector]
    int _splineChangeHash;

    const float MAX_CLAMPED_VALUE = 0.9999f;

    /// <summary>
    /// One side of the base mesh's UV layout: the reference point nearest a vertex's UV picks the
    /// side, and the vertex position along mappingDimension is lerped from startOffset to
    /// endOffset.
    /// </summary>
    struct UVRemap
    {
        public Vector2 referencePoint;
        public float startOffset;
        public float endOffset;
        public int mappingDimension;
    }

    private void Start()
    {
        if (Application.isPlaying)
        {
            enabled = false;
        }
        else if (!_initialized)
        {
            _initialized = true;
            Init();
        }
    }
    private void Init()
    {
    }

    public void UpdateMesh()
    {
        _triggerUpdate = true;
    }

    void Update()
    {
        if (path == null)
            return;

        if (_splineChangeHash != path.lastChangeHash)
        {
            _triggerUpdate = true;
            _splineChangeHash = path.lastChangeHash;
        }

        // Without a base mesh the trigger is left set, so the rebuild runs once a mesh is
        // assigned.
        if (baseMesh == null || !_triggerUpdate)
        {
            return;
        }
        _triggerUpdate = false;
        var mf = GetComponent<MeshFilter>();
        var finalMesh = new Mesh();
        Vector3[] points = baseMesh.vertices;
        Vector3[] normals = baseMesh.normals;
        Color32[] colors = baseMesh.colors32;
        Vector2[] uvs = baseMesh.uv;
        int[] triangles = baseMesh.triangles;
        Bounds bounds = baseMesh.bounds;
        Vector3[] vertices = new Vector3[points.Length];
        List<Vector2> UVs = new List<Vector2>();

        var combiners = new List<CombineInstance>();

        // Applied to every copy: shifts by offset, then maps through worldToLocalMatrix into this
        // object's space.
        Matrix4x4 localTRS = transform.worldToLocalMatrix * Matrix4x4.Translate(offset);

        float time = 0f;
        // Caps the number of copies so the loop ends even if the steps never reach the end.
        int limit = 10000;

        // The spline is sampled 20 times per node section; times holds each parameter and dists
        // the running path length there.
        int vecPerSection = 20;
        int pathSections = path.NodeCount;
        float[] dists = new float[pathSections*vecPerSection];
        float[] times = new float[pathSections*vecPerSection];

        float totalPathDistance = 0f;
        Vector3 prevVec = Vector3.zero;
        for (int pathSection = 0; pathSection < pathSections; pathSection++)
        {
            float start_t = (float)pathSection/(float)pathSections;
            float end_t = (float)(pathSection+1)/(float)pathSections;
            for (int i = 0; i < vecPerSection; i++)
            {
                // t runs evenly across the section, with the last section's end capped; with 4
                // nodes, section 1 spans 0.25 to 0.5 and i=10 lands near 0.382.
                float t = Mathf.Lerp(start_t, Mathf.Min(end_t, MAX_CLAMPED_VALUE), (float)i/(float)(vecPerSection-1));
                Vector3 currVec = path.GetPoint(t);
                // A section's first sample sits at the previous section's end parameter, so no
                // length is added for it.
                if (i > 0) totalPathDistance += Vector3.Distance(prevVec, currVec);
                prevVec = currVec;
                times[pathSection*vecPerSection+i] = t;
                dists[pathSection*vecPerSection+i] = totalPathDistance;
            }
        }
        // normalize dists
        for (int i = 0; i < dists.Length; i++)
        {
            // After this the last entry is 1, so dists works directly as UV.x along the path.
            dists[i] = dists[i]/totalPathDistance;
        }

        Matrix4x4 scaleTRS = Matrix4x4.Scale(scale);

        // Each pass emits one copy stretched from parameter time to nextTime.
        while (true)
        {
            var combine = new CombineInstance();
            float nextTime = GetNextTime(time);
            for (int i = 0; i < points.Length; ++i)
            {
                float pointZ = points[i].z;
                // A vertex's depth within the bounds picks where it falls between time and
                // nextTime; a vertex at mid-depth lands halfway.
                float pointNormalizedZ = (pointZ - bounds.min.z)/(bounds.size.z);
                float curvedTime = Mathf.Lerp(time, nextTime, pointNormalizedZ);
                Matrix4x4 matrix = GetTRS(curvedTime) * scaleTRS;
                Vector3 vertex = points[i];
                // Depth is now carried by the TRS translation, so z is dropped before
                // transforming.
                vertex.z = 0;
                vertices[i] = matrix.MultiplyPoint3x4(vertex);
                // compute UV.x by evaluating the distance at curvedTime from dists[], and times[]
                float uvx = -1f;
                // Linear search for the first sample past curvedTime; times[0] is 0 and curvedTime
                // is not negative, so j is at least 1 when j-1 is read.
                for (int j = 0; j < dists.Length; j++)
                {
                    if (times[j] > curvedTime)
                    {
                        float progress = (curvedTime - times[j-1])/(times[j] - times[j-1]);
                        uvx = Mathf.Lerp(dists[j-1], dists[j], progress);
                        break;
                    }
                }
                // Near the end no sample exceeds curvedTime, so these vertices take UV.x 1.
                if (uvx == -1)
                {
                    uvx = 1f;
                }
                // Vertices without a source UV use (1,1) when choosing a side.
                UVs.Add(new Vector2(uvx, ComputeUVY(points[i], i < uvs.Length ? uvs[i] : Vector2.one, bounds)));
            }
            
            // Copies share the base topology, normals and colors; only positions differ.
            combine.mesh = new Mesh()
            {
                vertices = vertices,
                normals = normals,
                colors32 = colors,
                triangles = triangles
            };
            combine.transform = localTRS;
            combine.subMeshIndex = 0;
            combiners.Add(combine);
            
            // A looping path stops after the pass that began at the cap; an open path stops once
            // the next step reaches it, so its last copy ends there.
            if ((path.Loop && time >= MAX_CLAMPED_VALUE) || (!path.Loop && nextTime >= MAX_CLAMPED_VALUE))
                break;

            time = nextTime;
            --limit;
            if (limit < 0)
                break;

            if (time > MAX_CLAMPED_VALUE) time = MAX_CLAMPED_VALUE;  // make sure we always do at least one iteration with t == 1f
        }

        // Merges every copy into one submesh with its transform applied; UVs are set afterwards,
        // in the same vertex order as the copies were added.
        finalMesh.CombineMeshes(combiners.ToArray(), true, true, false);
        finalMesh.SetUVs(0, UVs);
        mf.sharedMesh = finalMesh;
    }

    /// <summary>
    /// Picks the remap whose reference point is nearest uv, the first one winning a tie, then lerps
    /// its offsets by the vertex's fraction across the bounds on that axis; a UV near (1,0.5) at
    /// mid-height gives 0.625.
    /// </summary>
    float ComputeUVY(Vector3 vert, Vector2 uv, Bounds bounds)
    {
        var uvRemaps = new UVRemap[]
        {
            new UVRemap // top
            {
                referencePoint = new Vector2(0f, 0.5f),
                startOffset = .25f,
                endOffset = 0f,
                mappingDimension = 1
            },
            new UVRemap // left
            {
                referencePoint = new Vector2(.5f, 1f),
                startOffset = .75f,
                endOffset = 1f,
                mappingDimension = 0
            },
            new UVRemap // right
            {
                referencePoint = new Vector2(1f, .5f),
                startOffset = .5f,
                endOffset = .75f,
                mappingDimension = 1
            },
            new UVRemap // bottom
            {
                referencePoint = new Vector2(.5f, .5f),
                startOffset = .5f,
                endOffset = .25f,
                mappingDimension = 0
            }
        };

        int closestIndex = 0;
        float closestDist = float.PositiveInfinity;
        for (int i = 0; i < uvRemaps.Length; i++)
        {
            float dist = Vector2.Distance(uvRemaps[i].referencePoint, uv);
            if (dist < closestDist)
            {
                closestIndex = i;
                closestDist = dist;
            }
        }

        int dimension = uvRemaps[closestIndex].mappingDimension;
        float interpFrac = (vert[dimension] - bounds.min[dimension])/bounds.size[dimension];
        float value = Mathf.Lerp(uvRemaps[closestIndex].startOffset, uvRemaps[closestIndex].endOffset, interpFrac);
        return value;
    }

    /// <summary>
    /// Frame at parameter t, capped first, facing along the path direction with world up as the up
    /// hint.
    /// </summary>
    Matrix4x4 GetTRS(float t, float zScale = 1f)
    {
        t = Mathf.Min(t, MAX_CLAMPED_VALUE);

        return Matrix4x4.TRS(
            path.GetPoint(t),
            Quaternion.LookRotation(path.GetDirection(t, true), Vector3.up),
            new Vector3(1f, 1f, zScale)
        );
    }

    /// <summary>
    /// Spatial mode advances in 0.001 steps, summing chord lengths until spatialInterval, clamped
    /// to 0.001..10, is covered or the parameter passes 1; temporal mode adds temporalInterval
    /// clamped to 0.001..1, so 0.1 from 0.3 gives 0.4.
    /// </summary>
    public float GetNextTime(float time)
    {
        if (distributionMode == MeshDistributionMode.SpatiallyDistributed)
        {
            Vector3 last = path.GetPoint(time);
            Vector3 point = last;
            float targetDistance = Mathf.Clamp(spatialInterval, 0.001f, 10f);
            float currentDistance = 0f;

            while(currentDistance < targetDistance && time <= 1f)
            {
                time += 0.001f;
                point = path.GetPoint(time);
                currentDistance += Vector3.Distance(last, point);
                last = point;
            }
        }
        else
        {
            time += Mathf.Clamp(temporalInterval, 0.001f, 1f);
        }

        return time;
    }
}
