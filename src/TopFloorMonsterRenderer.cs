/*
 * Makes all rope renderers share one material instance and scrolls its UV offset over time. Other
 * components write cloth shader floats through SetClothFloat, which reach every rope at once.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorMonsterRenderer : MonsterSubComponent<TopFloorMonster>
{

    [Header("References")]
    public Renderer[] mainRopeRenderers;
    private Material _mainClothMaterial;

    private int _uvOffsetID;

    private float _time;
    private float _timeSpeed;


    public override void Setup()
    {
        // Using the renderers to instantiate the cloth material
        for (int i = 0; i < mainRopeRenderers.Length; i++)
        {
            Renderer renderer = mainRopeRenderers[i];
            if (_mainClothMaterial == null)
            {
                // Reading .material gives the first renderer its own instance. Assigning it as
                // sharedMaterial to all renderers means one SetFloat changes every rope.
                _mainClothMaterial = renderer.material;
            }
            renderer.sharedMaterial = _mainClothMaterial;
        }
        _uvOffsetID = Shader.PropertyToID("_UVOffset");

        _timeSpeed = 0.25f;
    }

    public override void Tick()
    {
        _time += Time.deltaTime * _timeSpeed;
        // The offset grows by 0.25 per second and wraps at 1. After 5 s, 1.25 becomes 0.25.
        _mainClothMaterial.SetFloat(_uvOffsetID, _time % 1.0f);
    }

    public void SetClothFloat(int id, float value)
    {
        _mainClothMaterial.SetFloat(id, value);
    }
    
}
