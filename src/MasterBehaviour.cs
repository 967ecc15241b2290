/*
 * Base component that runs a lifecycle of Init, Setup, LateSetup, Tick, LateTick, FixedTick and
 * Unsetup, both for itself and for the plain SubComponent objects it owns. On Start it initialises
 * and registers with Root, and it runs Setup only in play mode. Each underscore method calls the
 * overridable hook first, then each subcomponent in the order they were added. Ticks come from
 * RootBehaviour, which calls them on every registered master. OnDestroy unwinds the subcomponents
 * before the master's own Unsetup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MasterBehaviour : MonoBehaviour
{
	protected List<SubComponent> components;
	protected Transform trans;

	protected void Start()
	{
		_Init();
		if (!Application.isPlaying)
		{
			return;
		}
		_Setup();
	}

	protected virtual void _Init() {
		trans = transform;

		components = new List<SubComponent>();
		// Registration is ignored while no root is set, so a master that starts before the root's
		// Awake is never ticked.
		Root.AddMaster(this);

		Init();
	}

	void OnDestroy()
	{
		// Runs in edit mode too, where Setup never ran.
		_Unsetup();
		Root.RemoveMaster(this);
	}
	
	protected virtual void _Setup()
	{
		Setup();
		// Subcomponents added during Init are set up after the master's own Setup.
		for (int i = 0; i < this.components.Count; i++)
		{
			this.components[i].Setup();
		}
	}

	protected virtual void _Unsetup()
	{
		if (components != null)
		{
			for (int i = 0; i < this.components.Count; i++)
			{
				this.components[i].Unsetup();
			}
		}
		Unsetup();
	}

	public virtual void _LateSetup()
	{
		LateSetup();
		for (int i = 0; i < this.components.Count; i++)
		{
			this.components[i].LateSetup();
		}
	}
	
	public virtual void _Tick()
	{
		// The check uses activeSelf, not activeInHierarchy, so a master under an inactive parent
		// still ticks.
		if (enabled && gameObject.activeSelf)
		{
			this.Tick();
			for (int i = 0; i < this.components.Count; i++)
			{
				this.components[i].Tick();
			}
		}
	}
	
	public virtual void _LateTick()
	{
		if (enabled && gameObject.activeSelf)
		{
			this.LateTick();
			for (int i = 0; i < this.components.Count; i++)
			{
				this.components[i].LateTick();
			}
		}
	}
	
	public virtual void _FixedTick()
	{
		if (enabled && gameObject.activeSelf)
		{
			this.FixedTick();
			for (int i = 0; i < this.components.Count; i++)
			{
				this.components[i].FixedTick();
			}
		}
	}

	public virtual void Init()
	{
	}

	public virtual void Setup()
	{
	}

	public virtual void LateSetup()
	{
	}
	
	public virtual void Tick()
	{
	}
	
	public virtual void LateTick()
	{
	}
	
	public virtual void FixedTick()
	{
	}

	public virtual void Unsetup()
	{
	}

	protected T InitComponent<T>(ref T comp) where T : Component
	{
		// Reuses a T already on this GameObject or adds one. comp is assigned either way.
		comp = gameObject.GetComponent<T>();
		if (comp != null)
		{
			return comp;
		}
		comp = this.gameObject.AddComponent(typeof(T)) as T;
		return comp;
	}

	protected T InitChildComponent<T>(ref T comp) where T : Component
	{
		// Searches this object and its children. Unlike InitComponent it adds nothing, so comp may
		// be left null.
		comp = gameObject.GetComponentInChildren<T>();
		if (comp != null)
		{
			return comp;
		}
		return comp;
	}

	protected T InitSubComponent<T>(ref T sub) where T : SubComponent, new()
	{
		if (sub == null)
		{
			sub = new T();
		}
		// Needs the components list that _Init creates, so call this from Init or later.
		AddSubComponent(sub);
		return sub;
	}

	public T InitPublicSubComponent<T>(ref T sub) where T : SubComponent, new()
	{
		if (sub == null)
		{
			sub = new T();
		}
		AddSubComponent(sub);
		return sub;
	}

	void AddSubComponent(SubComponent sub)
	{
		sub.master = this;
		sub.trans = transform;

		// Init runs on every call, even for a subcomponent already in the list. The Contains check
		// only keeps it from being ticked twice.
		sub.Init();
		if (!components.Contains(sub))
		{
			components.Add(sub);
		}
	}
}
