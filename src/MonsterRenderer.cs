using UnityEngine;

/// <summary>
/// Gathers the monster's renderers under one group transform.
/// </summary>
[System.Serializable]
public class MonsterRenderer<T> : MonsterSubComponent<T> where T : Monster
{
	// Declare variables ---------------------------------------------------------------------------
	public Transform rendererGroupTransform; // Typically geo_GRP

	protected Renderer[] _renderers;

	public MonsterMaterialFilter[] materialFilters;

	// Public methods ------------------------------------------------------------------------------
	public override void Init()
	{
		base.Init();

		HookReferences();

		// Renderers are cached only in play mode, so _renderers is null in the editor.
		if( Application.isPlaying )
		{
			// Find all the renderers we need to apply our properties to.
			_renderers = rendererGroupTransform.GetComponentsInChildren<Renderer>();
		}
	}

	public void HookReferences()
	{
		if( rendererGroupTransform == null )
		{
			// Falls back to "geo_GRP" and then to this object itself, so the group is never left
			// null here.
			rendererGroupTransform = trans.FindRecursively( "geo_GRP" );
			if( rendererGroupTransform == null ) rendererGroupTransform = trans;
		}
	}
}
