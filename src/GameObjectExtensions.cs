/*
 * Fetches a component of type T from a GameObject, adding one if absent.
 */
using UnityEngine;

public static class GameObjectExtensions {
	public static T GetComponentOrCreate<T>( this GameObject go ) where T : Component {
		var c = go.GetComponent<T>();
		if ( c == null ) {
			c = go.AddComponent<T>();
		}
		return c;
	}
}
