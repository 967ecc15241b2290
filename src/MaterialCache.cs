/*
 * Maps shared materials to private copies made on first request, so each shared material gets one
 * instance that later calls reuse. Lookups scan the list linearly in both directions.
 * ForEachMaterial visits the copies in creation order, and Destroy destroys every copy and empties
 * the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialCache {
	public delegate void ForEachDelegate( Material material );

	private class MaterialCacheEntry {
		public Material		sharedMaterial;
		public Material		materialInstance;

		public MaterialCacheEntry( Material sharedMaterial ) {
			this.sharedMaterial = sharedMaterial;
			// The copy is made once here and belongs to the cache until Destroy.
			materialInstance = new Material( sharedMaterial );
		}

		public void Destroy() {
			sharedMaterial = null;
			GameObject.DestroyImmediate( materialInstance );
		}
	}
	private List<MaterialCacheEntry>	_materials;

	public MaterialCache() {
		_materials = new List<MaterialCacheEntry>();
	}

	public Material Get( Material sharedMaterial ) {
		for ( int i = 0; i < _materials.Count; ++i ) {
			MaterialCacheEntry entry = _materials[i];
			if ( entry.sharedMaterial == sharedMaterial ) {
				return entry.materialInstance;
			}
		}

		MaterialCacheEntry newEntry = new MaterialCacheEntry( sharedMaterial );
		_materials.Add( newEntry );
		return newEntry.materialInstance;
	}

	public Material GetShared( Material cachedMaterial ) {
		for ( int i = 0; i < _materials.Count; ++i ) {
			if ( _materials[i].materialInstance == cachedMaterial )
				return _materials[i].sharedMaterial;
		}

		// Returns null when the material did not come from this cache.
		return null;
	}
	
	public void ForEachMaterial( ForEachDelegate action ) {
		for ( int i = 0; i < _materials.Count; ++i ) {
			action.Invoke( _materials[i].materialInstance );
		}
	}

	public void Destroy() {
		for ( int i = 0; i < _materials.Count; ++i ) {
			_materials[i].Destroy();
		}

		_materials.Clear();
	}
}
