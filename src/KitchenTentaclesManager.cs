/*
 * Builds the tentacle template and the colored tentacle materials for the kitchen monster. Awake
 * runs only in play mode, where it clones the tentacle prefab, rewrites the UVs of that clone's
 * meshes, and creates a pool that makes new tentacles from the clone. Materials are built lazily
 * on the first call to GetSharedMaterial, with one tinted copy of tentacleMaterial for each node
 * type in the game's node manager. GetTentacle hands out pooled instances.
 */
using UnityEngine;

public class KitchenTentaclesManager : MasterBehaviour
{
    [Header("Refs")]
    public KitchenMonsterTentacle tentaclePrefab;
    public AnimationCurve shadowCurve;

    [Header("Material mapper")]
    public Material tentacleMaterial;
    /// <summary>
    /// Stays null until SetMaterialInfos runs, which GetSharedMaterial checks before it searches.
    /// </summary>
    private MaterialInfo[] _materialInfos;


    private ReusePool<KitchenMonsterTentacle> _tentaclesPool;

    public class MaterialInfo
    {
        public NodeShapeEnum shapeEnum;
        public Material sharedMaterial;
    }

    public void Awake()
    {
        if (Application.isPlaying)
        {
            FixMeshes();
            _tentaclesPool = new ReusePool<KitchenMonsterTentacle>(3, 10, HandleInitReusableDelegate);
        }
    }

    public void SetMaterialInfos()
    {
        KitchenNodeMonsterManager nodesManager = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager;
        // The array is sized and ordered to match nodesManager.typeInfos.
        _materialInfos = new MaterialInfo[nodesManager.typeInfos.Length];
        for (int i = 0; i < _materialInfos.Length; i++)
        {
            KitchenNodeMonster nodePrefab = nodesManager.typeInfos[i].nodePrefab;
            MaterialInfo newMaterialInfo = new MaterialInfo()
            {
                shapeEnum = nodePrefab.nodeShape, 
                sharedMaterial = new Material(tentacleMaterial)
            };
            newMaterialInfo.sharedMaterial.color = nodePrefab.color;
            _materialInfos[i] = newMaterialInfo;
        }
    }
    private void FixMeshes()
    {
        // Replaces the prefab field with a scene copy placed away from the play area, so the mesh
        // changes below and every pooled tentacle use that copy.
        tentaclePrefab = Instantiate(tentaclePrefab, Vector3.down * 42, Quaternion.identity);
        Renderer[] renderers = tentaclePrefab.GetComponentsInChildren<Renderer>();
        // Needs at least one Renderer. The combined bounds' depth is used to normalize z for every
        // renderer except the last.
        Bounds tentacleBounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            tentacleBounds.Encapsulate(renderers[i].bounds);
        }

        for (int r = 0; r < renderers.Length; r++)
        {
            Renderer currentRenderer = renderers[r];
            MeshFilter meshFilterComponent = currentRenderer.GetComponent<MeshFilter>();
            // Reading .mesh gives this renderer its own mesh instance, so writing the UVs does not
            // change the shared asset.
            Mesh currentMesh = meshFilterComponent.mesh;
            Vector3[] vertices = currentMesh.vertices;
            Vector2[] uv = currentMesh.uv;

            for (int j = 0; j < vertices.Length; j++)
            {
                if (r == renderers.Length - 1)
                {
                    // For the last renderer the curve is sampled past 1 from the vertex's local z.
                    // For example, z = 0.5 samples at 1.1 and z = -0.5 samples at 1.0.
                    uv[j].x = shadowCurve.Evaluate(1+(vertices[j].z+0.5f)*0.1f);
                }
                else
                {
                    // Sample point is the world z divided by the total bounds depth. The template
                    // was moved only along y, so z is not shifted by where it was placed.
                    uv[j].x = shadowCurve.Evaluate(currentRenderer.transform.TransformPoint(vertices[j]).z / tentacleBounds.size.z);
                }
            }
            currentMesh.uv = uv;
        }
        // Disables the component on the template so it stays inactive. Pooled copies turn theirs
        // back on.
        tentaclePrefab.enabled = false;
    }

    private KitchenMonsterTentacle HandleInitReusableDelegate()
    {
        // Pool factory that clones the UV-adjusted template, not the original asset, and parents
        // each copy under this manager.
        KitchenMonsterTentacle newTentacle =  Instantiate(tentaclePrefab, Vector3.down*666, Quaternion.identity);
        newTentacle.enabled = true;
        newTentacle.Unretain();
        newTentacle.transform.parent = this.trans;
        return newTentacle;
    }

    public KitchenMonsterTentacle GetTentacle()
    {
        return _tentaclesPool.GetRetainedReusable();
    }

    public Material GetSharedMaterial(NodeShapeEnum nodeShape)
    {
        if (_materialInfos == null)
        {
            SetMaterialInfos();
        }
        // Linear search that returns the first entry with a matching shape, or null if no node
        // type has that shape.
        for (int i = 0; i < _materialInfos.Length; i++)
        {
            MaterialInfo materialInfo = _materialInfos[i];
            if (materialInfo.shapeEnum == nodeShape)
            {
                return materialInfo.sharedMaterial;
            }
        }
        return null;
    }

  
}
