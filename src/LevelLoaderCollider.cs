using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads a level when a touch begins and ends on this collider, after an optional door is open.
/// </summary>
public class LevelLoaderCollider : MasterBehaviour
{
	/// <summary>
	/// The door that is required to open before the level can be entered.
	/// </summary>
	public DoorBase requiredDoor;

	/// <summary>
	/// The level to load when a door has been opened, and this collider has been hit.
	/// </summary>
	public LevelData levelToLoad;

	/// <summary>
	/// The collider that should be used for detecting touches.
	/// </summary>
	private Collider _thisCollider;

	private STTouch _touch;

	private Vector2 _initTouchPosition;

	public override void Setup()
	{
		_thisCollider = GetComponent<Collider>();
		SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.LEVEL_LOADER);
	}

	private void OnTouch(List<STTouch> touches)
	{
		// Claims at most one touch at a time; later touches are ignored until it ends.
		if (_touch == null)
		{
			for (int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];
				if (!touch.Used && touch.State == STTouchState.Press && IsInterestedInTouch(touch))
				{
					OnTouchStart(touch);
				}
			}
		}
		else if (_touch.State == STTouchState.Release)
		{
			OnTouchEnd(_touch);
		}
		else
		{
			OnTouchUpdate(_touch);
		}
	}

	private void OnTouchStart(STTouch touch)
	{
		touch.Used = true;
		_touch = touch;
		_initTouchPosition = _touch.Position;
	}

	private void OnTouchUpdate(STTouch touch)
	{
		if (touch != _touch)
		{
			return;
		}
		Vector2 normalizedPosition = new Vector2(_touch.Position.x / Screen.width, _touch.Position.y / Screen.height);
		Vector2 normalizedStartPosition = new Vector2(_initTouchPosition.x / Screen.width, _initTouchPosition.y / Screen.height);
		// Moving more than 5% of the screen hands the touch to character movement, so drags still
		// walk.
		if (!(Vector2.Distance(normalizedPosition, normalizedStartPosition) <= 0.05f))
		{
			RootBehaviour<Game>.Instance.character.movement.StartTouchFromElsewhere(touch);
			_touch = null;
		}
	}

	private void OnTouchEnd(STTouch touch)
	{
		// The release must still hit the collider, and a required door must be open.
		if (IsInterestedInTouch(touch) && (requiredDoor == null || requiredDoor.IsOpen()))
		{
			if (requiredDoor != null)
			{
				requiredDoor.Open();
			}
			LoadLevel();
		}
		_touch = null;
	}

	public void LoadLevel()
	{
		// Arrival point is two units below this collider.
		LevelManager.Instance.LoadLevelWithTransition(levelToLoad, base.transform.position + new Vector3(0f, -2f));
	}

	public bool IsInterestedInTouch(STTouch touch)
	{
		// Ray length 100 limits how far away the collider may be.
		return _thisCollider.Raycast(touch.ToRay(), out var _, 100f);
	}
}
