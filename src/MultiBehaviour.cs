using UnityEngine;

/// <summary>
/// Base for behaviours of which any number may exist at once, unlike SingleBehaviour.
/// </summary>
public class MultiBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
}
