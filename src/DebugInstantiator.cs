/*
 * Instantiates each listed prefab as a child of this object during Awake, in array order.
 */
using UnityEngine;

public class DebugInstantiator : MonoBehaviour
{
    public GameObject[] prefabsToInstantiate;

    void Awake()
    {
        for(int i = 0; i < prefabsToInstantiate.Length; ++i)
        {
            Instantiate(prefabsToInstantiate[i], transform);
        }
    }

}
