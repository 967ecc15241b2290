/*
 * Asset that groups named lookup tables for the render, transform, attachment and animation parts
 * of a mix. Each entry pairs a name with a value such as a texture, material, blend shape,
 * transform pattern, scale or mesh index. These classes hold only serialized data and have no
 * behaviour.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class MixingValues : ScriptableObject
{
    public RenderModificationValuesInfo renderValues;
    public TransformModificationValuesInfo transformValues;
    public AttachmentsModificationValuesInfo attachmentValues;
    public AnimationModificationValuesInfo animationValues;
}

[Serializable]
public class RenderModificationValuesInfo
{
    [Serializable]
    public class TextureInfo
    {
        public string name;
        public Texture2D texture;
    }

    [Serializable]
    public class MaterialInfo
    {
        public string name;
        public Material material;
    }

    [Serializable]
    public class BlendShapeInfo
    {
        public string name;
        /// <summary>
        /// Each entry holds one head blend shape value, which can be added to the flag set the
        /// render part accumulates.
        /// </summary>
        public LabMonsterBlendShapeEnum blendShape;
    }

    public TextureInfo[] textures;
    public MaterialInfo[] materials;
    public BlendShapeInfo[] blendShapes;
}

[Serializable]
public class TransformModificationValuesInfo
{
    [Serializable]
    public class TransformInfo
    {
        public string name;
        /// <summary>
        /// This field stores a pattern string; these types do not compile or apply it.
        /// </summary>
        public string regExp;
    }

    [Serializable]
    public class ScaleInfo
    {
        public string name;
        public float scale;
    }

    public TransformInfo[] transformInfos;
    public ScaleInfo[] scaleInfo;
}

[Serializable]
public class AttachmentsModificationValuesInfo
{
    [Serializable]
    public class FurMeshInfo
    {
        public string name;
        public int meshIndex;
    }

    [Serializable]
    public class FurScaleInfo
    {
        public string name;
        public float scale;
    }

    public FurMeshInfo[] furMeshInfos;
    public FurScaleInfo[] furScaleInfos;
}

[Serializable]
public class AnimationModificationValuesInfo
{
    [Serializable]
    public class AnimationHitInfo
    {
        public string name;
        public float scale;
    }
}
