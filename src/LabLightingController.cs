/*
 * Builds and drives the lab's lighting groups. Outside play mode it fills each group's renderer
 * list from a named scene object. In play mode it hands each group to InitSubComponent, and
 * AddLightingColor forwards a colour flash to every group whose enum matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabLightingController : MasterBehaviour
{
    public LightingGroup[] lightingGroups;
    
    public override void Init()
    {
        // The editor branch only fills renderers. Play mode leaves that list as it stands.
        if (!Application.isPlaying)
        {
            //I do this setup in the editor just once and don't want to save it or save stuff in it
            for (int i = 0; i < lightingGroups.Length; i++)
            {
                LightingGroup group = lightingGroups[i];
                
                // Collects the transforms under the named parent whose names fit the given
                // pattern. GameObject.Find must find that parent.
                List<Transform> list = GameObject.Find(group.mainParentName).transform
                    .FindAllMatchingRecursively(".*additive.*_mesh");
                Renderer[] renderers = new Renderer[list.Count];
                for (int j = 0; j < list.Count; j++)
                {
                    // GetComponent gives null when a transform has no Renderer.
                    // LightingGroup.Setup skips those null entries.
                    renderers[j] = list[j].gameObject.GetComponent<Renderer>();
                }
                group.renderers = renderers;
            }
        }
        else
        {
            for (int i = 0; i < lightingGroups.Length; i++)
            {
                // Passed by ref, so whatever InitSubComponent does lands in the array slot itself.
                InitSubComponent(ref lightingGroups[i]);
            }    
        }
    }
    
    public void AddLightingColor(Color color, LightingGroupEnum lightingGroup)
    {
        for (int i = 0; i < lightingGroups.Length; i++)
        {
            LightingGroup group = lightingGroups[i];
            // Every group with a matching enum gets the colour. None match means nothing happens.
            if (group.lightingGroupEnum == lightingGroup)
            {
                group.AddColor(color);
            }
        }   
    }
}
