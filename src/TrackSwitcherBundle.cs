/*
 * Groups track switchers so their clips can be preloaded, unloaded, or all swapped into their
 * instrument tracks in one call, each method walking the array in order; it also holds a star
 * light pattern asset.
 */
using UnityEngine;

[CreateAssetMenu]
public class TrackSwitcherBundle : ScriptableObject
{
    [Header("Instruments (Audio)")]
    public TrackSwitcherObject[] trackSwitcherObjects;

    [Header("Light Patterns")]
    public SongProgressionEffectObject starPattern01;

    public void PreloadAll()
    {
        for (int i = 0; i < trackSwitcherObjects.Length; i++)
        {
            trackSwitcherObjects[i].Preload();
        }
    }
    
    public void UnloadAll()
    {
        for (int i = 0; i < trackSwitcherObjects.Length; i++)
        {
            trackSwitcherObjects[i].Unload();
        }
    }

    public void SwitchAll()
    {
        for (int i = 0; i < trackSwitcherObjects.Length; i++)
        {
            trackSwitcherObjects[i].Switch();
        }
    }
}
