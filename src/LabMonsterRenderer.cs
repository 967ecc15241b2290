/*
 * Manages the lab monster's look by swapping renderer materials for ones from a MaterialCache,
 * driving shader properties across the cached materials, attaching a floor shadow and applying
 * body and arm blend shapes. Init builds the cache and shader IDs only in play mode, and Setup
 * must follow it, since Setup fills the cache and prepares the blend-shape data. Tick, LateTick
 * and the setters then work on those cached materials and that data. The helper types hold
 * serialized blend-shape and material-filter data; BlendShapesInfo.Setup records each
 * repositionable transform's pose relative to its target's parent, which SetBlendShape and
 * LateTick reapply.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LabMonsterRenderer : MonsterRenderer<LabMonster> {
	public Material shadowColor;
	private ShadowManager.Shadow _shadow;
	public MaterialCache materialCache;

	public BlendShapesInfo blendShapesInfo;
	public ColorSetInfo colorSetsInfo;

    /// <summary>
    /// Runtime-only copies of the last values passed to the setters, not saved with the component.
    /// </summary>
    [System.NonSerialized]
    public int colorSet;
    [System.NonSerialized]
    public Color rimColor;
    [System.NonSerialized]
    public Texture mainTexture;
    [System.NonSerialized]
    public LabMonsterBlendShapeEnum blendShape;
    [System.NonSerialized]
    public LabMonsterArmBlendShapeEnum armShapes;

	/// <summary>
	/// Shader property IDs: the first three are resolved in Init, the two pan IDs in Setup.
	/// </summary>
	private int _colorSetID;
	private int _mainTexID;
	private int _rimColorID;
	private int _panTimeID;
    private int _pannerSpeedID;
	
	private BlendShapeInfo _currentBlendShapeInfo;
	private List<ArmBlendShapeInfo> _currentArmBlendShapesInfo = new List<ArmBlendShapeInfo>(2);

	//--------------------------------------------------------------------------

    // lifecycle ---------------------------------------------------------------

	public override void Init() {
		base.Init();
        // Outside play mode no cache or IDs are created, so Setup and Tick rely on Init having run
        // while playing.
        if (Application.isPlaying) {
			materialCache = new MaterialCache();
            InitShaderVars();
        }
	}

	public override void Setup () {
		blendShapesInfo.Setup();
		colorSetsInfo.Setup(9,16,1);
		
		for (int i = 0; i < _renderers.Length; ++i) {
			var r = _renderers[i];
			// Renderers whose shader matches the IgnoreParameterSetting filter keep their shared
			// material; the rest take one from materialCache, whose materials Tick and the setters
			// update.
			if (!PassesFilter(r.sharedMaterial, MonsterMaterilFilterEnum.IgnoreParameterSetting)) {
				r.material = materialCache.Get(r.sharedMaterial);
			}
		}
		_shadow = ShadowManager.DoShadowFor(monster.gameObject, Vector3.one, 0.01f, ShadowShapeEnum.None);
		// The shadow is pinned to the floor pivot's height and then follows the renderers' bounds.
		_shadow.LockShadowPlane(RootBehaviour<Game>.Instance.laboratoryRoom.floorLevelPivotTransform.position.y, false);
		
		_shadow.SetMaterial(shadowColor);
		_shadow.FollowRendererBounds(_renderers);

		_panTimeID = Shader.PropertyToID("_PanTime");
		_pannerSpeedID = Shader.PropertyToID("_pannerSpeed");
	}

	public override void Unsetup () {
		// Null-checked because the cache exists only after Init in play mode.
		if ( materialCache != null ) materialCache.Destroy();
	}

	public override void Tick () {
		// _PanTime cycles through 0..1, scaled by each material's _pannerSpeed; e.g. speed 2 at 15
		// s gives 15 / 20 * 2 = 1.5, and 1.5 mod 1 = 0.5.
		materialCache.ForEachMaterial((material) => {
			if (material.HasProperty(_panTimeID))
				material.SetFloat(_panTimeID, (Time.time / 20f) * material.GetFloat(_pannerSpeedID) % 1f);
		});
	}

	public override void LateTick() {
		// Reapplies the recorded local positions late in every frame, so the repositioned
		// transforms hold their place after animation.
		if (_currentBlendShapeInfo != null) {
			for (int i = 0; i < _currentBlendShapeInfo.reposisionableTransforms.Length; ++i) {
				var repo = _currentBlendShapeInfo.reposisionableTransforms[i];
				repo.targetTransform.localPosition = repo.localPosition;
			}
		}
	}
	
	/// <summary>
	/// Union of all renderer bounds, seeded from the first; with no renderers it is an empty box at
	/// the origin.
	/// </summary>
	public Bounds GetBounds() {
		var b = new Bounds();
		var notFirst = false;
		for (int i = 0; i < _renderers.Length; ++i) {
			if (!notFirst) {
				notFirst = true;
				b = _renderers[i].bounds;
			} else {
				b.Encapsulate(_renderers[i].bounds);
			}
		}
		return b;
	}

    // init helpers ------------------------------------------------------------
    private void InitShaderVars() {
		_colorSetID = Shader.PropertyToID("_colorSet");
		_mainTexID = Shader.PropertyToID("_MainTex");
		_rimColorID = Shader.PropertyToID("_rimColor");
    }

    // state modification ------------------------------------------------------
	public void SetColorSet(int colorSet) {
        // The stored index is capped at the last color set so GetColorSet stays within colorSets.
        this.colorSet = Mathf.Min(colorSetsInfo.colorSets.Length - 1, colorSet);
		materialCache.ForEachMaterial((material) => {
			material.SetInt(_colorSetID, colorSet);
		});
	}
    
    public ColorSetInfo.ColorSet GetColorSet() {
		return colorSetsInfo.colorSets[colorSet];
    }

	public void SetRimColor(Color color) {
        rimColor = color;
		materialCache.ForEachMaterial((material) => {
			material.SetColor(_rimColorID, color);
		});
	}

	public void SetMainTex(Texture texture) {
        mainTexture = texture;
		materialCache.ForEachMaterial((material) => {
			material.SetTexture(_mainTexID, texture);
		});
	}

	public void SetMaterial(Material material, MonsterMaterilFilterEnum filter = MonsterMaterilFilterEnum.Switchable) {
		for (int i = 0; i < _renderers.Length; ++i) {
			// Only renderers whose shared material's shader belongs to the chosen filter are
			// switched.
			if (PassesFilter(_renderers[i].sharedMaterial, filter)) {
				_renderers[i].material = materialCache.Get(material);
			}
		}
	}

	public void SetBlendShape(LabMonsterBlendShapeEnum blendShapeEnum) {
		blendShape = blendShapeEnum;
		_currentArmBlendShapesInfo.Clear();

		// No matching entry leaves _currentBlendShapeInfo null, which stops LateTick's
		// repositioning while blendShape keeps the new value.
		_currentBlendShapeInfo = blendShapesInfo.GetBlendShape(blendShapeEnum);
		if (_currentBlendShapeInfo != null) {
			monster.monsterAttachments.SetFurBlendShape(_currentBlendShapeInfo.blendShapeIndex);
			// blend shape with local transform
			if (_currentBlendShapeInfo.blendShapeTransform != null) {
				monster.monsterTransformer.AnimateTransform(_currentBlendShapeInfo.blendShapeTransform, default(Vector3), default(Quaternion), Vector3.one);
			}
			for (int i = 0; i < _currentBlendShapeInfo.reposisionableTransforms.Length; ++i) {
				var repo = _currentBlendShapeInfo.reposisionableTransforms[i];
				repo.targetTransform.localPosition = repo.localPosition;
			}
		}
	}

	public void SetArmBlendShapes(LabMonsterArmBlendShapeEnum armBlendShapeEnum) {
		armShapes = armBlendShapeEnum;
		_currentArmBlendShapesInfo.Clear();
		
		// Treats the enum as flags: every defined value sharing a bit with the argument is looked
		// up, so a value combining two flags adds both entries that exist.
		var enums = System.Enum.GetValues(typeof(LabMonsterArmBlendShapeEnum)) as LabMonsterArmBlendShapeEnum[];
		for (int i = 0; i < enums.Length; ++i) {
			var e = enums[i];
			if ((e & armBlendShapeEnum) != 0) {
				var info = blendShapesInfo.GetArmBlendShape(e);
				if (info != null) {
					_currentArmBlendShapesInfo.Add(info);
					// blend shape with local transform
					if (info.blendShapeTransform != null) {
						monster.monsterTransformer.AnimateTransform(info.blendShapeTransform, default(Vector3), default(Quaternion), Vector3.one);
					}
				}
			}
		}
	}
    
    // Ultilities
	private bool PassesFilter(Material material, MonsterMaterilFilterEnum filter) {
		// Materials are compared by shader, not by identity: the result is true when any entry of
		// the given filter kind lists a material with the same shader.
		for (int j = 0; j < materialFilters.Length; ++j) {
			var f = materialFilters[j];
			if (f.filter == filter) {
				for (int k = 0; k < f.sharedMaterials.Length; ++k) {
					if (f.sharedMaterials[k].shader == material.shader) {
						return true;
					}
				}
			}
		}
		return false;
	}
}

[System.Serializable]
public class MonsterMaterialFilter {
	public MonsterMaterilFilterEnum filter;
	public Material[] sharedMaterials;
}

[System.Serializable]
public class BlendShapesInfo {
	public BlendShapeInfo[] blendShapes;
	public ArmBlendShapeInfo[] armBlendShapes;



	/// <summary>
	/// Records each repositionable transform's pose in the space of its target's parent; this must
	/// run before SetBlendShape or LateTick use localPosition.
	/// </summary>
	public void Setup() {
		for (int i = 0; i < blendShapes.Length; ++i) {
			var blendShape = blendShapes[i];
			for (int j = 0; j < blendShape.reposisionableTransforms.Length; ++j) {
				var repo = blendShape.reposisionableTransforms[j];
				repo.localPosition = repo.targetTransform.parent.InverseTransformPoint(repo.repositionableTransform.position);
				repo.localRotation = Quaternion.Inverse(repo.targetTransform.parent.rotation) * repo.repositionableTransform.rotation;
			}
		}
	}

	public BlendShapeInfo GetBlendShape(LabMonsterBlendShapeEnum blendShapeEnum) {
		for (int i = 0; i < blendShapes.Length; ++i) {
			var blendShape = blendShapes[i];
			if (blendShape.blendShapeEnum == blendShapeEnum) {
				return blendShape;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Called with one flag at a time by SetArmBlendShapes; like GetBlendShape, it returns the
	/// first match or null.
	/// </summary>
	public ArmBlendShapeInfo GetArmBlendShape(LabMonsterArmBlendShapeEnum blendShapeEnum) {
		for (int i = 0; i < armBlendShapes.Length; ++i) {
			var blendShape = armBlendShapes[i];
			if (blendShape.blendShapeEnum == blendShapeEnum) {
				return blendShape;
			}
		}
		return null;
	}
}


[System.Serializable]
public class BlendShapeInfo {
	public LabMonsterBlendShapeEnum blendShapeEnum;
	public Transform blendShapeTransform;
	public int blendShapeIndex = -1;
	public RepositionableTransform[] reposisionableTransforms;
}

[System.Serializable]
public class ArmBlendShapeInfo {
	public LabMonsterArmBlendShapeEnum blendShapeEnum;
	public Transform blendShapeTransform;
	public SkinnedMeshRenderer skinnedMesh;
}

[System.Serializable]
public class RepositionableTransform {
	public Transform repositionableTransform;
	public Transform targetTransform;
	/// <summary>
	/// Filled by BlendShapesInfo.Setup at runtime rather than serialized.
	/// </summary>
	[System.NonSerialized]
	public Vector3 localPosition;
	[System.NonSerialized]
	public Quaternion localRotation;
}
