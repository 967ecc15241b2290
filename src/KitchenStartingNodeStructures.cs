/*
 * Asset, made from the editor's create menu, that holds a list of saved kitchen node layouts.
 */
using UnityEngine;

[CreateAssetMenu]
public class KitchenStartingNodeStructures : ScriptableObject {
	public SerializedKitchenNodeStructure[] nodeStructures;
}
