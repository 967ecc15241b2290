/*
 * Root component that registers itself in Root on Awake and drives every registered
 * MasterBehaviour from Unity's Update, LateUpdate and FixedUpdate. Each underscore override runs
 * the root's own hooks and subcomponents first, then each master in Root's list in registration
 * order. A coroutine delays LateSetup by one frame, so masters started in the first frame have
 * registered by then. The root overrides _Init so it never adds itself as a master.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RootBehaviour<T> : MasterBehaviour where T : MasterBehaviour
{
	public static float fixedDeltaTime = 0.02f;

	public static T Instance
	{
		get
		{
			// Null when no root is set or the root is not a T.
			return Root.root as T;
		}
	}

	protected void Awake()
	{
		Root.SetRoot(this);
		_Init();
		if (!Application.isPlaying)
		{
			return;
		}
		_Setup();
	}

	void Update()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		_Tick();
	}

	void LateUpdate()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		_LateTick();
	}

	void CustomFixedTick()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		_FixedTick();
	}

	void FixedUpdate()
	{
		_FixedTick();
	}

	/// <summary>
	/// Hides MasterBehaviour.Start, so the root does not run _Init and _Setup a second time after
	/// Awake.
	/// </summary>
	protected new void Start()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		this.StartCoroutine(LateSetupCR());
	}

	IEnumerator LateSetupCR()
	{
		// Resumes on the next frame, after every Start of the current frame.
		yield return null;
		_LateSetup();
	}

	protected override void _Init()
	{
		trans = transform;

		components = new List<SubComponent>();

		Init();
	}

	public override void _LateSetup()
	{
		base._LateSetup();

		for (int i = 0; i < Root.MasterBehaviours.Count; i++)
		{
			MasterBehaviour masterBehaviour = Root.MasterBehaviours[i];
			masterBehaviour._LateSetup();
		}
	}

	public override void _Tick()
	{
		base._Tick();

		for (int i = 0; i < Root.MasterBehaviours.Count; i++)
		{
			MasterBehaviour masterBehaviour = Root.MasterBehaviours[i];
			masterBehaviour._Tick();
		}
	}

	public override void _LateTick()
	{
		base._LateTick();

		for (int i = 0; i < Root.MasterBehaviours.Count; i++)
		{
			MasterBehaviour masterBehaviour = Root.MasterBehaviours[i];
			masterBehaviour._LateTick();
		}
	}

	public override void _FixedTick()
	{
		base._FixedTick();

		for (int i = 0; i < Root.MasterBehaviours.Count; i++)
		{
			MasterBehaviour masterBehaviour = Root.MasterBehaviours[i];
			masterBehaviour._FixedTick();
		}
	}

}
