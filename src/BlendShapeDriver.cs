/*
 * Each frame, copies the x scale of driver transforms onto the blend shape weights of skinned
 * meshes. Drivers are grouped, and within a group the driver at array index i sets blend shape i
 * on every renderer in that group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BlendShapeDriver : MonoBehaviour {

	[Serializable]
	public class BlendShapeDriverGroup {
		public Transform[] blendShapeDrivers;
		public SkinnedMeshRenderer[] renderers;
	}

	public List<BlendShapeDriverGroup> drivers = new List<BlendShapeDriverGroup>();

	public void AddBlendShapeDriver( Transform[] blendShapeDrivers, SkinnedMeshRenderer[] renderers ) {
		drivers.Add( new BlendShapeDriverGroup() {
			blendShapeDrivers = blendShapeDrivers,
			renderers = renderers
		} );
	}

	public void AddBlendShapeDriver( Transform blendShapeDriver, SkinnedMeshRenderer renderer ) {
		AddBlendShapeDriver( new Transform[] { blendShapeDriver }, new SkinnedMeshRenderer[] { renderer } );
	}

	void Update() {
		for ( int j = 0; j < drivers.Count; ++j ) {
			BlendShapeDriverGroup driver = drivers[j];

			for ( int i = 0; i < driver.blendShapeDrivers.Length; ++i ) {
				Transform blendShapeDriver = driver.blendShapeDrivers[i];
				for ( int k = 0; k < driver.renderers.Length; ++k ) {
					// The x scale is multiplied by 100, so a scale of 0.5 gives a weight of 50.
					// The blend shape is picked by the driver's array position, not by name.
					driver.renderers[k].SetBlendShapeWeight( i, blendShapeDriver.localScale.x * 100f );
				}
			}
		}
	}
}
