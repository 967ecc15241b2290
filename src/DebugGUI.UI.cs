using UnityEngine;
using UnityEngine.UI;

public partial class DebugGUI
{
	/// <summary>
	/// Instantiates prefab under parent, named after label, shows label on its Text if it has
	/// one, and returns its T.
	/// </summary>
	T CreateUI<T>(string label, GameObject prefab, Transform parent) where T : Component
	{
		GameObject instance = Instantiate(prefab, parent);
		instance.name = label;
		Text labelText = instance.GetComponentInChildren<Text>();
		if (labelText != null)
		{
			labelText.text = label;
		}
		return instance.GetComponentInChildren<T>();
	}
}
