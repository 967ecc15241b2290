/*
 * Animates and handles the call button on the basement elevator door. OnTouch claims one touch
 * whose ray hits the button collider. Tick then pushes the button in and, at full press, calls
 * OpenOrCallElevator on the owning door. The glow rises while the button is pressed or the door
 * reports movement, and it fades only when both have ended. Setup must run before Tick because it
 * caches the door, the rest position and the colour property.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BasementElevatorLobbyDoorButton : SubComponent
{
		[Header("Refs")]
		public Collider buttonCollider;

		public Transform buttonPivot;

		public Renderer buttonRenderer;

		[Header("Animation")]
		public Gradient activeColorGradiant;

		public AnimationCurve activeColorAnimation;

		public AnimationCurve pressCurve;

		/// <summary>
		/// Press and glow both change by deltaTime / 0.1 per tick, so each goes from 0 to 1 in a
		/// tenth of a second, about six frames at 60 fps.
		/// </summary>
		private float PRESS_DOWN_TIME = 0.1f;

		private BasementElevatorLobbyDoor _door;

		private Plane _touchPlane;

		private STTouch _touch;

		private bool _pressed;

		private bool _clicked;

		private float _pressedTime;

		private float _activeTime;

		private Vector3 _buttonOrigLocalPos;

		private int _buttonChangeID;

		public override void Setup()
		{
				_door = master as BasementElevatorLobbyDoor;
				_buttonOrigLocalPos = buttonPivot.localPosition;
				_touchPlane = new Plane(buttonPivot.forward, buttonPivot.position);
				_buttonChangeID = Shader.PropertyToID("_Color");
		}

		public override void Tick()
		{
				base.Tick();
				if (_pressed || _door.IsInMovement())
				{
						_activeTime = Mathf.Clamp01(_activeTime + Time.deltaTime / PRESS_DOWN_TIME);
				}
				else if (_touch == null && _pressedTime < 0.01f && !_door.IsInMovement())
				{
						_activeTime = Mathf.Clamp01(_activeTime - Time.deltaTime / PRESS_DOWN_TIME);
				}
				if (_pressed || _touch != null)
				{
						_pressedTime = Mathf.Clamp01(_pressedTime + Time.deltaTime / PRESS_DOWN_TIME);
						// While the touch stays held, _pressedTime stays clamped at 1, so this
						// call repeats on each tick until release.
						if (_pressedTime >= 1f)
						{
								_pressed = false;
								_door.OpenOrCallElevator();
						}
				}
				else if (_touch == null && _pressedTime > 0f)
				{
						_pressedTime = Mathf.Clamp01(_pressedTime - Time.deltaTime / PRESS_DOWN_TIME);
						// _clicked makes the stop sound play once per press, on the first tick
						// after release.
						if (_clicked)
						{
								_clicked = false;
								AudioManager.PlayEffect(AudioHub.lobby.basementElevatorButtonStop, buttonPivot.position);
						}
				}
				// The pivot sinks up to 0.14 units along local -Z as pressCurve goes from 0 to 1.
				buttonPivot.localPosition = _buttonOrigLocalPos + -0.14f * pressCurve.Evaluate(_pressedTime) * Vector3.forward;
				// Renderer.material gives this renderer its own material instance, so only this
				// button's colour changes.
				buttonRenderer.material.SetColor(_buttonChangeID, activeColorGradiant.Evaluate(activeColorAnimation.Evaluate(activeColorAnimation.Evaluate(_activeTime))));
		}

		public void OnTouch(List<STTouch> touches)
		{
				for (int i = 0; i < touches.Count; i++)
				{
						STTouch touch = touches[i];
						// Only one touch is held at a time; later touches are ignored until the
						// held one is released.
						if (_touch == null && IsIntrestedInTouch(touch))
						{
								touch.Used = true;
								_touch = touch;
								_pressed = true;
								_clicked = true;
								AudioManager.PlayEffect(AudioHub.lobby.basementElevatorButtonStart, buttonPivot.position);
								if (RootBehaviour<Game>.Instance.character != null && RootBehaviour<Game>.Instance.character.movement != null)
								{
										RootBehaviour<Game>.Instance.character.movement.StartTouchFromElsewhere(touch);
								}
						}
				}
				// Clearing the touch on release lets a new touch be claimed and lets the press
				// ease back out.
				if (_touch != null && _touch.State == STTouchState.Release)
				{
						_touch = null;
				}
		}

		private bool IsIntrestedInTouch(STTouch touch)
		{
				if (touch.Used && touch.State != 0)
				{
						return false;
				}
				Ray ray = touch.ToRay();
				RaycastHit hitInfo;
				// A touch is claimed only if its ray hits the button collider within 100 units.
				if (buttonCollider.Raycast(ray, out hitInfo, 100f))
				{
						return true;
				}
				return false;
		}
}
