using UnityEngine;

/// <summary>
/// Scene singleton: Instance is the enabled object of type T, or null while none is enabled.
/// </summary>
public class SingleBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			return _instance;
		}
	}

	protected virtual void OnEnable()
	{
		_instance = this as T;
	}

	protected virtual void OnDisable()
	{
		// Only the registered object clears it, so a second copy being disabled leaves the first.
		if (ReferenceEquals(_instance, this))
		{
			_instance = null;
		}
	}
}
