using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the magic objects on the top-floor table. Its sequenciable sub-components are its stages,
/// run one at a time in the order they were initialised; finishing the last one marks the object
/// completed in the save data. Touches arrive through its touch controller and go to every
/// magic-object sub-component, each of which checks its own state.
/// </summary>
public class TopFloorMagicObject : MasterBehaviour
{
	/// <summary>
	/// Saved as an int; None is the empty value and gets no save entry.
	/// </summary>
	public enum TopFloorMagicObjectType
	{
		None,
		Cube,
		FruitPot,
		TeaMachine
	}

	[Header("Magic object")]
	public TopFloorMagicObjectType magicObjectType;
	public Transform selectorTargetPivot;
	public Transform selectorTargetPivotAtEndOfSequence;

	[Header("Music")]
	public TopFloorPuzzleMusicTrack puzzleMusicTrack;

	protected List<TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>> _sequence;

	private List<TopFloorMagicObjectBaseSubComponent> _magicObjectComponents;
	private TopFloorMagicObjectTouchController _touchController;
	private int _currentSequenceIndex;
	private bool _isActive;

	/// <summary>
	/// Subclasses list their sub-components in Init and do not all call the base, so the touch
	/// controller, the stages and the touch receivers are gathered here, once Init has run.
	/// </summary>
	protected override void _Init()
	{
		base._Init();

		InitSubComponent(ref _touchController);

		_sequence = new List<TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>>();
		_magicObjectComponents = new List<TopFloorMagicObjectBaseSubComponent>();
		for (int i = 0; i < components.Count; i++)
		{
			TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject> stage = components[i] as TopFloorMagicObjectSequenciableSubComponent<TopFloorMagicObject>;
			if (stage != null)
			{
				_sequence.Add(stage);
			}

			TopFloorMagicObjectBaseSubComponent component = components[i] as TopFloorMagicObjectBaseSubComponent;
			if (component != null && component != _touchController)
			{
				_magicObjectComponents.Add(component);
			}
		}
	}

	public override void Tick()
	{
		if (!_isActive)
		{
			return;
		}

		_sequence[_currentSequenceIndex].SequenceTick();
		AdvanceCompletedSequences();
	}

	#region Sequence

	/// <summary>
	/// Starts the first stage, with every stage back to None, and this object's puzzle music; the
	/// music takes a step as each stage starts.
	/// </summary>
	public void StartSequence()
	{
		Game.Instance.topFloor.musicSequencer.SetPuzzleTracks(puzzleMusicTrack);

		for (int i = 0; i < _sequence.Count; i++)
		{
			_sequence[i].ResetState();
		}

		_currentSequenceIndex = 0;
		_isActive = true;
		_sequence[0].SetState(TopFloorSequenceState.Active);
		Game.Instance.topFloor.musicSequencer.NextPuzzleTrackSequence();
		AdvanceCompletedSequences();
	}

	/// <summary>
	/// Completes the running stage at once and moves on, as if it had been solved.
	/// </summary>
	public void NextSequence()
	{
		if (!_isActive)
		{
			return;
		}

		_sequence[_currentSequenceIndex].SetState(TopFloorSequenceState.Completed);
		AdvanceCompletedSequences();
	}

	/// <summary>
	/// Index into _sequence of the running stage; after the last stage it stays on that one.
	/// </summary>
	public int GetCurrentSequenceIndex()
	{
		return _currentSequenceIndex;
	}

	/// <summary>
	/// True from StartSequence until the last stage ends or the object is hidden.
	/// </summary>
	public bool IsActive()
	{
		return _isActive;
	}

	/// <summary>
	/// A stage can complete from its tick or from a touch, and the next one can complete as soon as
	/// it is activated, so every completed stage in a row is reported and passed here.
	/// </summary>
	private void AdvanceCompletedSequences()
	{
		while (_isActive && _sequence[_currentSequenceIndex].IsCompleted())
		{
			Achievements.CheckPuzzleCompletion(magicObjectType, _currentSequenceIndex);

			if (_currentSequenceIndex + 1 >= _sequence.Count)
			{
				FinishAllSequences();
			}
			else
			{
				_currentSequenceIndex++;
				_sequence[_currentSequenceIndex].SetState(TopFloorSequenceState.Active);
				Game.Instance.topFloor.musicSequencer.NextPuzzleTrackSequence();
			}
		}
	}

	private void FinishAllSequences()
	{
		_isActive = false;
		Game.Instance.topFloor.saveDataController.SetObjectCompleted(magicObjectType);
		OnFinishAllSequences();
	}

	public virtual void OnFinishAllSequences()
	{
	}

	#endregion

	#region Show and hide

	public virtual void OnShowMagicObject()
	{
	}

	/// <summary>
	/// Hiding ends any run and resets every stage and part, so the next showing starts fresh.
	/// </summary>
	public virtual void OnHideMagicObject()
	{
		_isActive = false;
		_currentSequenceIndex = 0;

		for (int i = 0; i < _sequence.Count; i++)
		{
			_sequence[i].ResetState();
		}

		for (int i = 0; i < _magicObjectComponents.Count; i++)
		{
			_magicObjectComponents[i].OnResetMagicObject();
		}
	}

	#endregion

	#region Touch

	public virtual bool CanReceiveTouches()
	{
		return true;
	}

	public void OnTouchStart(STTouch touch)
	{
		for (int i = 0; i < _magicObjectComponents.Count; i++)
		{
			_magicObjectComponents[i].OnTouchStart(touch);
		}
	}

	public void OnTouchUpdate(STTouch touch)
	{
		for (int i = 0; i < _magicObjectComponents.Count; i++)
		{
			_magicObjectComponents[i].OnTouchUpdate(touch);
		}
	}

	public void OnTouchEnd(STTouch touch)
	{
		for (int i = 0; i < _magicObjectComponents.Count; i++)
		{
			_magicObjectComponents[i].OnTouchEnd(touch);
		}
	}

	#endregion

	#region Disappearance

	/// <summary>
	/// The ending ritual's mask hides the object, and these renderers outside its hierarchy, through
	/// their own materials; nothing here needs to change for that.
	/// </summary>
	public void SetDisappearMaterials(Renderer[] renderers)
	{
	}

	public void SetMainMaterialsForDisappearance()
	{
	}

	#endregion
}
