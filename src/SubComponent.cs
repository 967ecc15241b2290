/*
 * Plain, non-Unity object whose empty virtual hooks are called by its owning MasterBehaviour,
 * which also fills master and trans when adding it.
 */
using UnityEngine;

public class SubComponent
{		
	[HideInInspector]
	public MasterBehaviour master;

	[HideInInspector]
	public Transform trans;		
	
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

	/// <summary>
	/// Gives subclasses the print shortcut MonoBehaviour has, writing through Debug.Log.
	/// </summary>
	protected void print(object message)
	{
		Debug.Log(message);
	}
}
