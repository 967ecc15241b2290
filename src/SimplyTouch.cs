using System.Collections.Generic;
using UnityEngine;

public delegate void STTouchDelegate(List<STTouch> touches);

/// <summary>
/// Turns the engine's touches (or, when there are none, the left mouse button) into STTouch
/// records and offers them every frame to the registered delegates, highest priority first. A
/// delegate claims a touch by setting Used, which later delegates are expected to respect.
/// </summary>
public class SimplyTouch : SingleBehaviour<SimplyTouch>
{
	private const int MouseFingerId = -1;

	private class DelegateEntry
	{
		public STTouchDelegate handler;
		public int priority;
		public bool removed;
	}

	private readonly List<STTouch> _touches = new List<STTouch>();
	private readonly List<DelegateEntry> _delegates = new List<DelegateEntry>();
	private readonly List<DelegateEntry> _offering = new List<DelegateEntry>();
	// Fingers whose touch was ended by ReleaseAll; they are ignored until lifted.
	private readonly HashSet<int> _ignoredFingers = new HashSet<int>();
	private readonly HashSet<int> _downFingers = new HashSet<int>();
	private Camera _mainCamera;
	private bool _isActive = true;
	private bool _releaseAllRequested;

	/// <summary>
	/// Camera that touch rays and projections use; Camera.main while unset or destroyed.
	/// </summary>
	public Camera MainCamera
	{
		get
		{
			return _mainCamera != null ? _mainCamera : Camera.main;
		}
		set
		{
			_mainCamera = value;
		}
	}

	/// <summary>
	/// True in the frame in which ReleaseAll has turned every touch into a Release.
	/// </summary>
	public bool IsReleasingTouches { get; private set; }

	public void AddTouchDelegate(STTouchDelegate touchDelegate, int priority)
	{
		// A delegate is held once; adding it again only moves it to the new priority.
		RemoveTouchDelegate(touchDelegate);

		DelegateEntry entry = new DelegateEntry();
		entry.handler = touchDelegate;
		entry.priority = priority;

		// Inserted after every entry of the same or a higher priority, so equal priorities keep
		// the order in which they were added.
		int index = 0;
		while (index < _delegates.Count && _delegates[index].priority >= priority)
		{
			index++;
		}
		_delegates.Insert(index, entry);
	}

	public void RemoveTouchDelegate(STTouchDelegate touchDelegate)
	{
		for (int i = _delegates.Count - 1; i >= 0; i--)
		{
			if (_delegates[i].handler == touchDelegate)
			{
				_delegates[i].removed = true;
				_delegates.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Stops offering touches to the delegates. Touches are still tracked meanwhile.
	/// </summary>
	public void Deactivate()
	{
		_isActive = false;
	}

	public void Reactivate()
	{
		_isActive = true;
	}

	/// <summary>
	/// In the next frame every current touch is offered as a Release, with IsReleasingTouches
	/// set; fingers still down are then ignored until they are lifted.
	/// </summary>
	public void ReleaseAll()
	{
		_releaseAllRequested = true;
	}

	/// <summary>
	/// First touch in the given state, or null.
	/// </summary>
	public static STTouch FilterTouch(List<STTouch> touches, STTouchState state)
	{
		for (int i = 0; i < touches.Count; i++)
		{
			if (touches[i].State == state)
			{
				return touches[i];
			}
		}
		return null;
	}

	/// <summary>
	/// First touch in the given state whose Used flag equals used, or null.
	/// </summary>
	public static STTouch FilterTouch(List<STTouch> touches, STTouchState state, bool used)
	{
		for (int i = 0; i < touches.Count; i++)
		{
			if (touches[i].State == state && touches[i].Used == used)
			{
				return touches[i];
			}
		}
		return null;
	}

	/// <summary>
	/// As above, on this frame's touches.
	/// </summary>
	public static STTouch FilterTouch(STTouchState state, bool used)
	{
		return FilterTouch(Instance._touches, state, used);
	}

	private void Update()
	{
		IsReleasingTouches = false;

		// Touches released last frame are dropped; the others stay claimed once Used was set.
		_touches.RemoveAll(touch => touch.State == STTouchState.Release);

		if (_releaseAllRequested)
		{
			_releaseAllRequested = false;
			IsReleasingTouches = true;
			for (int i = 0; i < _touches.Count; i++)
			{
				_touches[i].ForceRelease();
				_ignoredFingers.Add(_touches[i].FingerId);
			}
		}

		ReadInput();

		if (_isActive)
		{
			OfferTouches();
		}
	}

	private void ReadInput()
	{
		_downFingers.Clear();

		int touchCount = Input.touchCount;
		if (touchCount > 0)
		{
			for (int i = 0; i < touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				bool isDown = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
				UpdateFinger(touch.fingerId, touch.position, isDown);
			}
		}
		else
		{
			Vector3 mousePosition = Input.mousePosition;
			UpdateFinger(MouseFingerId, new Vector2(mousePosition.x, mousePosition.y), Input.GetMouseButton(0));
		}

		// Fingers that are no longer reported end their touch at the last known position.
		for (int i = 0; i < _touches.Count; i++)
		{
			STTouch touch = _touches[i];
			if (touch.State != STTouchState.Release && !_downFingers.Contains(touch.FingerId))
			{
				touch.Release(touch.Position);
			}
		}

		_ignoredFingers.IntersectWith(_downFingers);
	}

	private void UpdateFinger(int fingerId, Vector2 position, bool isDown)
	{
		STTouch touch = FindLiveTouch(fingerId);
		if (isDown)
		{
			_downFingers.Add(fingerId);
			if (touch != null)
			{
				touch.Hold(position);
			}
			else if (!_ignoredFingers.Contains(fingerId))
			{
				_touches.Add(new STTouch(this, fingerId, position));
			}
		}
		else if (touch != null)
		{
			touch.Release(position);
		}
	}

	private STTouch FindLiveTouch(int fingerId)
	{
		for (int i = 0; i < _touches.Count; i++)
		{
			if (_touches[i].FingerId == fingerId && _touches[i].State != STTouchState.Release)
			{
				return _touches[i];
			}
		}
		return null;
	}

	private void OfferTouches()
	{
		// Delegates added while offering wait for the next frame; removed ones are skipped.
		_offering.Clear();
		_offering.AddRange(_delegates);
		for (int i = 0; i < _offering.Count; i++)
		{
			if (!_offering[i].removed)
			{
				_offering[i].handler(_touches);
			}
		}
		_offering.Clear();
	}
}
