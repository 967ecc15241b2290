/*
 * Routes SimplyTouch input to the monster. Before wakeup, touches that hit the monster's collider
 * count toward waking it. Afterwards, each held, unused touch is claimed by an interaction
 * instrument or a tooth, or is handed to the sprite touch controller. Claimed touches are tracked
 * in two lists and driven through start, update and end until they are released. Setup must run
 * first, because it caches the camera, collider and instruments and registers the touch delegate.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BasementMonsterInteraction : MonsterSubComponent<BasementMonster>
{
	[Header("References")]
	public TeethPlayer teethPlayer;
	private Camera _cam;

	[System.NonSerialized]
	private SpriteTouchController _spriteTouchController;

	[Header("Settings")]
	public STTouchPriorityEnum touchPriority = STTouchPriorityEnum.Prio8;
	/// <summary>
	/// Set to true only by a successful wakeup in TryWakeUpMonster.
	/// </summary>
	public bool instrumentsAreActive = false;
	public float maxTouchDistance = 2.0f;

	/// <summary>
	/// Touches still needed to wake the monster. At 1, the first touch on the collider wakes it
	/// straight away.
	/// </summary>
	private int _touchesBeforeActive = 1;

	private InteractionInstrument[] _interactionInstruments;

	private List<InteractionInstrument> _activeTouchInstruments = new List<InteractionInstrument>();
	private List<STTouch> _activeTeethTouches = new List<STTouch>();

	private Collider _wakeUpCollider;

	public override void Init()
	{
		base.Init();
	}

	public override void Setup()
	{
		base.Setup();

		if (!Application.isPlaying)
		{
			return;
		}

		_wakeUpCollider = monster.gameObject.GetComponent<Collider>();
		_cam = Game.Instance.mainCamera;
		_spriteTouchController = Game.Instance.basement.spriteManager.spriteTouchController;

		_interactionInstruments = monster.gameObject.GetComponentsInChildren<InteractionInstrument>();
		for (int i = 0; i < _interactionInstruments.Length; i++)
		{
			_interactionInstruments[i].Initialize();
		}

		// Suscribe to touch manager
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, (int)touchPriority);
	}

	private void OnTouch(List<STTouch> touches)
	{
		// A static value shared by all instruments, refreshed on each callback to the
		// camera-to-monster distance.
		InteractionInstrument.TouchDistance = Vector3.Distance(monster.transform.position, Game.Instance.mainCamera.transform.position);

		for (int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];
			if (touch != null && touch.State == STTouchState.Hold && !touch.Used)
			{
				// Before wakeup, the first held unused touch goes to the wake-up check and the
				// callback returns, so the tracked lists are not updated that time.
				if (!instrumentsAreActive)
				{
					// Monster may wake up
					TryWakeUpMonster(touch);
					return;
				}
				else
				{
					InteractionInstrument interactionInstrument = GetInteractionInstrument(touch);
					if (interactionInstrument != null && interactionInstrument.touch == null)
					{
						if (instrumentsAreActive)
						{
							touch.Used = true;
							interactionInstrument.touch = touch;
							_activeTouchInstruments.Add(interactionInstrument);
							OnTouchStart(interactionInstrument);
						}
					}
				}
			}

			// A touch no instrument claimed goes to a tooth if it is on one; otherwise it goes to
			// the sprite touch controller.
			if (touch != null && touch.State == STTouchState.Hold && !touch.Used)
			{
				if (teethPlayer.IsTouchingTooth(touch))
				{
					if (!instrumentsAreActive)
					{
						continue;
					}

					touch.Used = true;
					_activeTeethTouches.Add(touch);
					Tracking.CatchTouches(Tracking.FeatureTouches.Teeth);
				}
			 	else
				{
					_spriteTouchController.AddActiveTouch(touch);
				}
			}
		}

		// Walks backwards so RemoveAt does not skip entries. Instruments whose touch was cleared
		// elsewhere are dropped; held touches update, and released ones end and free the
		// instrument.
		for (int i = _activeTouchInstruments.Count - 1; i > -1; i--)
		{
			InteractionInstrument instrument = _activeTouchInstruments[i];

			// make sure it has been reset
			if (instrument == null || instrument.touch == null)
			{
				_activeTouchInstruments.RemoveAt(i);
				continue;
			}

			// work with the touch
			if (instrument.touch.State == STTouchState.Hold)
			{
				OnTouchUpdate(instrument);
			}
			else if (instrument.touch.State == STTouchState.Release)
			{
				OnTouchEnd(instrument);

				// reset instrument so it can be used by an active touch again
				instrument.touch = null;

				// Remove from list
				_activeTouchInstruments.RemoveAt(i);
			}
			else
			{
				continue;
			}
		}

		// Teeth touches follow the same backward walk; on release, the touch is removed from the
		// teeth.
		for (int i = _activeTeethTouches.Count - 1; i > -1; i--)
		{
			STTouch teethTouch = _activeTeethTouches[i];

			// make sure it has been reset
			if (teethTouch == null)
			{
				_activeTeethTouches.RemoveAt(i);
				continue;
			}

			// work with the touch
			if (teethTouch.State == STTouchState.Hold)
			{
				if (teethPlayer.TryPlayNote(teethTouch))
				{

				}
			}
			else if (teethTouch.State == STTouchState.Release)
			{
				teethPlayer.TryRemoveTouchFromTeeth(teethTouch);

				// Remove from list
				_activeTeethTouches.RemoveAt(i);
			}
			else
			{
				continue;
			}
		}
	}

	/// <summary>
	/// Only touches whose ray hits the monster's collider count. While touches are still needed,
	/// the monster is poked and grunts. On the last one, the camera wakes, the skin tint changes,
	/// the small bounce (which plays the wakeup clip) starts, the scream plays and the instruments
	/// turn on.
	/// </summary>
	private void TryWakeUpMonster(STTouch touch)
	{
		if (!IsWakeUpColliderInterestedInTouch(touch))
		{
			return;
		}

		_touchesBeforeActive -= 1;
		if (_touchesBeforeActive > 0)
		{
			monster.monsterAnimation.Poke();

			AudioManager.PlayEffect(AudioHub.basementAudioHub.wakeupGrunt);
		}
		else
		{
			Game.Instance.basement.basementCamera.Wakeup();

			monster.monsterRendering.SetSkinTintTarget(0.0f, 1.0f);
			monster.monsterAnimation.SetBaseAnimationState(BasementMonsterAnimation.BaseAnimationState.IdleBounceSmall);

			AudioManager.PlayEffect(AudioHub.basementAudioHub.wakeupScream);

			instrumentsAreActive = true;

			Tracking.OnMonsterWakeUp = 1;
		}
	}

	private void OnTouchStart(InteractionInstrument instrument)
	{
		instrument.OnTouchStart();
	}

	private void OnTouchUpdate(InteractionInstrument instrument)
	{
		instrument.OnTouchUpdate();
	}

	private void OnTouchEnd(InteractionInstrument instrument)
	{
		instrument.OnTouchEnd();
	}

	/// <summary>
	/// A free instrument whose collider the touch ray hits wins first, in array order. Otherwise
	/// the touch is measured in viewport space (0 to 1) against the nearest tooth. Example: a tooth
	/// 0.08 away and an instrument 0.05 away returns the instrument; if the instrument is 0.1 away,
	/// the result is null and the teeth can take the touch.
	/// </summary>
	private InteractionInstrument GetInteractionInstrument(STTouch touch)
	{
		for (int i = 0; i < _interactionInstruments.Length; i++)
		{
			InteractionInstrument interactionInstrument = _interactionInstruments[i];

			if (interactionInstrument.isAvailableForTouches && interactionInstrument.touch == null)
			{
				if (IsInterestedInTouch(touch, interactionInstrument))
				{
					return interactionInstrument;
				}
			}
		}

		Vector2 touchPos = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);

		float closestTooth = float.PositiveInfinity;
		for (int i = 0; i < teethPlayer.playableTeeth.Length; i++)
		{
			TeethPlayer.PlayableTooth tooth = teethPlayer.playableTeeth[i];

			Vector3 toothPos = _cam.WorldToViewportPoint(tooth.toothTransform.position);

			// Vector2.Distance drops the viewport depth (z) of the tooth, so only screen position
			// counts.
			float d = Vector2.Distance(touchPos, toothPos);
			if (d < closestTooth)
			{
				closestTooth = d;
			}
		}

		float closestDistance = float.PositiveInfinity;
		int closestIndex = -1;
		for (int i = 0; i < _interactionInstruments.Length; i++)
		{
			InteractionInstrument interactionInstrument = _interactionInstruments[i];

			if (interactionInstrument.isAvailableForTouches && interactionInstrument.receiveTouchByDistance && interactionInstrument.touch == null)
			{
				Vector3 vp = _cam.WorldToViewportPoint(interactionInstrument.transformRef.position);

				float d = Vector2.Distance(touchPos, vp);
				if (d < closestDistance && d < maxTouchDistance && d < closestTooth)
				{
					closestDistance = d;
					closestIndex = i;
				}
			}
		}

		if (closestIndex > -1)
		{
			return _interactionInstruments[closestIndex];
		}

		return null;
	}

	private bool IsInterestedInTouch(STTouch touch, InteractionInstrument interactionInstrument)
	{
		RaycastHit hit;
		// Only hits within 100 units along the touch ray count.
		return interactionInstrument.col.Raycast(touch.ToRay(), out hit, 100.0f);
	}

	private bool IsWakeUpColliderInterestedInTouch(STTouch touch)
	{
		RaycastHit hit;
		return _wakeUpCollider.Raycast(touch.ToRay(), out hit, 100.0f);
	}

	public override void LateTick()
	{
		for (int i = 0; i < _interactionInstruments.Length; i++)
		{
			InteractionInstrument interactionInstrument = _interactionInstruments[i];
			interactionInstrument.FrameLateUpdate();
		}
	}

	public void BrainReset()
	{
		for (int i = 0; i < _interactionInstruments.Length; i++)
		{
			InteractionInstrument interactionInstrument = _interactionInstruments[i];
			interactionInstrument.BrainReset();
		}
	}

	/// <summary>
	/// BasementMonsterAnimation uses this to hold off blinks and bounce breakers while an
	/// instrument is held.
	/// </summary>
	public bool HasInstrumentTouch()
	{
		return _activeTouchInstruments.Count > 0;
	}
}
