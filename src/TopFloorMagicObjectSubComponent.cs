/*
 * Binds sub-components to the magic object on their master and adds a None, Active and Completed
 * sequence state on top. Init looks up the master's component of type T, and the tea machine,
 * fruit pot and cube variants then cast it to their concrete type. Derived sequences override
 * OnActivated, ActiveTick and OnCompleted, which SetState and SequenceTick invoke.
 */
using UnityEngine;

public class TopFloorMagicObjectSubComponent<T> : TopFloorMagicObjectBaseSubComponent where T : TopFloorMagicObject
{
	[System.NonSerialized]
	public T magicObject;

	public override void Init()
	{
		magicObject = master.GetComponent<T>();
	}
}

public class TopFloorTeaMachineSequenciableSubComponent : TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>
{
    [System.NonSerialized]
    public TopFloorTeaMachine teaMachine;

    public override void Init()
    {
        base.Init();
        // base.Init must run first because it sets magicObject; the cast yields null if the
        // master's component is not a tea machine.
        teaMachine = this.magicObject as TopFloorTeaMachine;
    }
}

public class TopFloorFruitPotSequenciableSubComponent : TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>
{
    [System.NonSerialized]
    public TopFloorFruitPot fruitPot;

    public override void Init()
    {
        base.Init();
        fruitPot = this.magicObject as TopFloorFruitPot;
    }
}

public class TopFloorCubeSequenciableSubComponent : TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>
{
    [System.NonSerialized]
    public TopFloorCube cube;

    public override void Init()
    {
        base.Init();
        cube = this.magicObject as TopFloorCube;
    }
}

public class TopFloorMagicObjectSequenciableSubComponent<T> : TopFloorMagicObjectSubComponent<T> where T : TopFloorMagicObject
{
	public TopFloorSequenceState state { get; private set; }
	public void SetState(TopFloorSequenceState state)
	{
		// Setting the current state again is ignored, so each hook fires once per transition.
		if(this.state != state)
		{
			this.state = state;
			switch (this.state)
			{
				case TopFloorSequenceState.Active:
                    OnActivated();
					break;
				case TopFloorSequenceState.Completed:
					OnCompleted();
					break;
			}
		}
	}

	public void SequenceTick()
	{
		if(state == TopFloorSequenceState.Active)
		{
			ActiveTick();
		}
	}

	public virtual void OnActivated()
	{
	}

	public virtual void ActiveTick()
	{
    }

	public virtual void OnCompleted()
	{
    }

	/// <summary>
	/// Returns to None without any callback, since SetState has no case for None.
	/// </summary>
	public void ResetState()
	{
		SetState(TopFloorSequenceState.None);
	}

	public bool IsCompleted()
	{
		return state == TopFloorSequenceState.Completed;
	}

	public bool IsActive()
	{
		return state == TopFloorSequenceState.Active;
	}

	public virtual bool CanOpenTeaMachine() { return true; }
}
