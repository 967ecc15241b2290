/*
 * Explodes every vial spawner with strength fading along the array, then explodes the lab's liquid
 * tube at full strength.
 */
using UnityEngine;

[System.Serializable]
public class LabTableAreaController : SubComponent
{
    public VialSpawner[] vialSpawners;

    public void Explode(float strength = 1f)
    {
        for (int i = 0; i < vialSpawners.Length; i++)
        {
            // With three spawners the factors are 1, 0.6 and 0.2.
            vialSpawners[i].Explode(strength * Mathf.Lerp(1f, 0.2f, i / (vialSpawners.Length - 1f)));
        }

        Game.Instance.laboratoryRoom.liquidTube.Explode(strength);
    }
}
