using UnityEngine;
using System;

/// <summary>
/// Handles reactions to lab flask. Quick node that connects between lab flask particles and how their materials are mix.
/// </summary>
public class LabFlaskReactionController : MasterBehaviour
{
    /// <summary>
    /// Initialised through InitSubComponent in Init; every effect reaction below is played through
    /// this controller.
    /// </summary>
    public LabFlaskParticleController particleController;

    /// <summary>
    /// Flask where liquid is mixed and visualized.
    /// </summary>
    public Flask mixingFlask;

    /// <summary>
    /// Overfill effect reaction visualized via nodes in scene.
    /// </summary>
    public FlaskEffectReaction overfillReaction;

    /// <summary>
    /// Transform effect reaction visualized via nodes in scene.
    /// </summary>
    public FlaskEffectReaction transformReaction;

    /// <summary>
    /// Information used to do proper material change to all liquids in scene.
    /// </summary>
    public MaterialInfo[] materialInfos;

    /// <summary>
    /// Selects which MaterialInfo SetColor writes to; the lookup takes the first entry whose type
    /// matches.
    /// </summary>
    public enum MaterialType
    {
        None = 0,
        Flask = 1,
        Throw = 2
    }

    [Serializable]
    public class MaterialInfo
    {
        public MaterialType materialType;
        public Material sharedMaterial;
        /// <summary>
        /// Per-controller copy, created lazily by GetMaterial; NonSerialized so it is rebuilt each
        /// session and never saved into the asset.
        /// </summary>
        [NonSerialized] public Material materialInstance;
    }

    // =================================================================
    // Core
    // =================================================================
    public override void Init()
    {
        InitSubComponent(ref particleController);
    }

    // =================================================================
    // Effect reactions
    // =================================================================
    /// <summary>
    /// Start transform effect reaction.
    /// </summary>
    public void DoTransformEffectReaction()
    {
        particleController.PlayParticleReaction(transformReaction, true);
    }

    /// <summary>
    /// Start overfill effect reaction.
    /// </summary>
    public void DoOverfillEffectReaction()
    {
        particleController.PlayParticleReaction(overfillReaction, true);
    }

    /// <summary>
    /// Do a flask effect reaction.
    /// </summary>
    /// <param name="effectReaction">Effect reaction containing all Particle systems</param>
    public void DoEffectReaction(FlaskEffectReaction effectReaction)
    {
        Laboratory laboratory = Game.Instance.laboratoryRoom;
        // Each added ingredient shakes the table with a random strength between 0.5 and 1 and
        // shakes the camera before the particles start.
        laboratory.tableAreaController.Explode(UnityEngine.Random.Range(0.5f, 1f));
        laboratory.cameraController.ScreenShake(0.05f, 0.02f, 0.015f);
        particleController.PlayParticleReaction(effectReaction, true);
    }

    /// <summary>
    /// Stop a flask effect reaction.
    /// </summary>
    /// <param name="effectReaction">Effect reaction containing all Particle systems</param>
    public void StopEffectReaction(FlaskEffectReaction effectReaction)
    {
        particleController.StopParticleReaction(effectReaction);
    }

    // =================================================================
    // Material managing
    // =================================================================
    public void SetColor(int colorID, Color color, MaterialType type = MaterialType.Flask)
    {
        // Writes to the material instance, so GetMaterial must already have been called for this
        // type's shared material, or materialInstance is still null.
        var materialInfo = GetMaterialInfo(type);
        materialInfo.materialInstance.SetColor(colorID, color);
    }

    /// <summary>
    /// Every caller asking for the same listed shared material gets the one instance, so a colour
    /// change reaches all liquids using it. Materials not in the list come back unchanged as the
    /// shared asset.
    /// </summary>
    public Material GetMaterial(Material sharedMaterial)
    {
        for (int i = 0; i < materialInfos.Length; i++)
        {
            MaterialInfo materialInfo = materialInfos[i];

            if (sharedMaterial == materialInfo.sharedMaterial)
            {
                // The copy is made once, on the first request; later calls return that same
                // instance.
                if (materialInfo.materialInstance == null)
                {
                    materialInfo.materialInstance = new Material(materialInfo.sharedMaterial);
                }
                return materialInfo.materialInstance;
            }
        }

        return sharedMaterial;
    }

    private MaterialInfo GetMaterialInfo(MaterialType type)
    {
        for (int i = 0; i < materialInfos.Length; i++)
        {
            MaterialInfo materialInfo = materialInfos[i];

            if (materialInfo.materialType == type)
            {
                return materialInfo;
            } 
        }

        return null;
    }
}
