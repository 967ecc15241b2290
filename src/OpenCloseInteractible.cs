/*
 * Drives a touch-operated open/close control whose openness _currentOpenT runs from 0 (closed) to
 * 1 (open). Setup registers OnTouch with the touch system, and OnTouch claims a press that
 * raycasts onto one of interactionColliders, then forwards that touch's updates and its release. A
 * tap toggles _playerWantsOpen and Tick animates toward it over openingTime. A vertical drag sets
 * the value directly, and releasing the drag leaves a decaying slide. A sideways swipe hands the
 * touch to character movement, and Tick also keeps a smoothed value that GetSpeed compares against
 * the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpenCloseInteractible : MasterBehaviour {
	
	[Header("Config")]
	public float openingTime = 1.5f;
	public bool canBeDragged = true;
	
	/// <summary>
	/// Drag and post-release slide values are clamped into this x..y range.
	/// </summary>
	protected Vector2 _dragMinMax = new Vector2(0.0f, 1.0f);

	[Header("References")]
	public Collider[] interactionColliders;
	public AnimationCurve openingCurve;

	protected STTouch _touch;
	protected Vector2 _initTouchPosition;
	protected bool _invertDrag;

	protected bool _playerTouchCollider;
	protected bool _playerWantsOpen;
	protected bool _playerDragging;
	protected bool _playerDidDrag;
	
	protected float _currentOpenT;
	protected float _smoothedOpenT;
	
	protected float _dragOpenT;
	protected float _smoothedDragOpenT;
	
	protected float _slamSlideValue;

	protected float _visualOpenAmount;
	
	protected float _waitBeforeClose;

	public override void Setup() {
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_DOOR);
	}
	
	public override void Tick() {
		// While this timer is positive, Tick only counts down and nothing else moves.
		if(_waitBeforeClose > 0) {
			_waitBeforeClose -= Time.deltaTime;
			return;
		}
		
		// Auto-animation runs only after a tap, with no finger on the control, at 1/openingTime
		// per second, so 1.5 s covers the full travel.
		if(!_playerDidDrag) {
			if(_playerWantsOpen && !_playerTouchCollider && _currentOpenT < 1f) {
				_currentOpenT += (Time.deltaTime / openingTime);
				_currentOpenT = Mathf.Clamp01(_currentOpenT);
			} else if(!_playerWantsOpen && !_playerTouchCollider && _currentOpenT > 0f) {
				_currentOpenT -= (Time.deltaTime / openingTime);
				_currentOpenT = Mathf.Clamp01(_currentOpenT);
			}
		}
		
		// While held without dragging, the value snaps to at least 0.15 from near closed, or to at
		// most 0.85 from near open.
		if(!_playerDragging) {
			if(!_playerWantsOpen && _playerTouchCollider && _currentOpenT < 0.15f) {
				_currentOpenT += (Time.deltaTime / openingTime);
				_currentOpenT = Mathf.Max(_currentOpenT, 0.15f);
			} else if(_playerWantsOpen && _playerTouchCollider && _currentOpenT > 0.85f) {
				_currentOpenT -= (Time.deltaTime / openingTime);
				_currentOpenT = Mathf.Min(_currentOpenT, 0.85f);
			}
		}
		
		if(_playerTouchCollider && _playerDragging) {
			// The displayed value follows the finger at no more than 2 units per second.
			_smoothedDragOpenT = Mathf.MoveTowards(_smoothedDragOpenT, _dragOpenT, 2f * Time.deltaTime);
			_currentOpenT = _smoothedDragOpenT;
		}
		
		// After a drag release, the slide is added every frame and decays toward zero by 0.1 per
		// second. The flag stays set until a tap ends or the touch is handed away, which blocks
		// auto-animation until then.
		if(_playerDidDrag) {
			_currentOpenT += _slamSlideValue;
			_currentOpenT = Mathf.Clamp(_currentOpenT, _dragMinMax.x, _dragMinMax.y);
			
			_slamSlideValue = Mathf.MoveTowards(_slamSlideValue, 0, Time.deltaTime * 0.1f);
		}

		// Exponential smoothing at a rate of 16 per second toward the target.
		_smoothedOpenT = Mathf.Lerp(_smoothedOpenT, _currentOpenT, 16f * Time.deltaTime);
	}

	protected virtual void OnTouch(List<STTouch> touches) {
		if (SingleBehaviour<LevelManager>.Instance.IsTransitioning()) {
			return;
		}
		
		if(_touch == null) {
			for(int i = 0; i < touches.Count; i++) {
				STTouch touch = touches[i];
				// Each unused press that hits a collider is claimed and marked used, and with
				// several such presses the last one becomes _touch.
				if(!touch.Used && touch.State == STTouchState.Press && IsInterestedInTouch(touch)) {
					OnTouchStart(touch);
				}
			}
		} else {
			if(_touch.State == STTouchState.Release) {
				OnTouchEnd(_touch);
			} else {
				OnTouchUpdate(_touch);
			}
		}
	}
	
	public virtual void OnTouchStart(STTouch touch) {
		if(SingleBehaviour<LevelManager>.Instance.IsLoadingScene()) {
			return;
		}
		
		touch.Used = true;
		_touch = touch;
		_initTouchPosition = _touch.Position;
		
		// A drag starts from the current openness, clamped into the drag range.
		_dragOpenT = _currentOpenT;
		_dragOpenT = Mathf.Clamp(_dragOpenT, _dragMinMax.x, _dragMinMax.y);
		
		_smoothedDragOpenT = _dragOpenT;
		_slamSlideValue = 0;
	}

	public virtual void OnTouchUpdate(STTouch touch) {
		if(SingleBehaviour<LevelManager>.Instance.IsLoadingScene()) {
			_playerDidDrag = false;
			_playerDragging = false;
			_playerTouchCollider = false;
			return;
		}
		
		if(touch == _touch) {
			_playerTouchCollider = true;

			// Offsets from the start point are fractions of the screen size, e.g. 0.05 of a 1920
			// px height is 96 px.
			float verticalDragNormalized = Mathf.Abs((_initTouchPosition.y - _touch.Position.y) / Screen.height);
			float horizontalDragNormalized = Mathf.Abs((_initTouchPosition.x - _touch.Position.x) / Screen.width);

			if(Mathf.Abs(verticalDragNormalized) > 0.05f && canBeDragged) {
				_playerDragging = true;
			}

			if(_playerDragging) {
				
				// Each frame adds the finger's vertical movement as a fraction of screen height
				// times 1.2, so moving 1/1.2 of the height crosses the full range. _invertDrag
				// flips the direction.
				_dragOpenT += ((_invertDrag ? _touch.PrevPosition.y - _touch.Position.y : _touch.Position.y - _touch.PrevPosition.y) / Screen.height) * 1.2f;
				
				_dragOpenT = Mathf.Clamp(_dragOpenT, _dragMinMax.x, _dragMinMax.y);
			} else {
				_dragOpenT = _currentOpenT;
				_smoothedDragOpenT = _dragOpenT;
			}

			bool atMinEdge = (_playerDragging && _currentOpenT <= _dragMinMax.x);
			bool atMaxEdge = (_playerDragging && _currentOpenT >= _dragMinMax.y);
			
			bool dragOnEdges = atMinEdge || atMaxEdge;

			// The touch is released when a non-drag moves sideways more than 5%, a drag moves
			// sideways more than 12%, or a drag moves more than 10% vertically while pinned at an
			// edge, in which case the wanted state becomes that edge.
			if(
				(!_playerDragging && horizontalDragNormalized > 0.05f)
				||  ((_playerDragging && horizontalDragNormalized > 0.12f 
				||  (_playerDragging && (verticalDragNormalized > 0.1f && dragOnEdges))))
			) {
				if(atMaxEdge) {
					_playerWantsOpen = true;
				} else if(atMinEdge) {
					_playerWantsOpen = false;
				}

				// The same finger is passed on to character movement.
				if(RootBehaviour<Game>.Instance.character != null && RootBehaviour<Game>.Instance.character.movement != null) {
					RootBehaviour<Game>.Instance.character.movement.StartTouchFromElsewhere(touch);
				}
				
				_touch = null;

				_playerTouchCollider = false;
				_playerDidDrag = false;
				_playerDragging = false;
			}
		}
	}
	
	public virtual void OnTouchEnd(STTouch touch) {
		if(_playerDragging) {
			_currentOpenT = _dragOpenT;
			_dragOpenT = 0f;
			_smoothedDragOpenT = 0;

			_playerDidDrag = true;
			// The slide is the last frame's vertical finger delta, with the same sign rule as
			// dragging.
			_slamSlideValue = (_invertDrag ? _touch.PrevPosition.y - _touch.Position.y : _touch.Position.y - _touch.PrevPosition.y) / Screen.height;
		} else {
			_slamSlideValue = 0;
			_playerDidDrag = false;
		}
		
		if(IsInterestedInTouch(touch)) {
			if(_playerDidDrag) {
				// Example: a drag released at 0.45 with a slide of 0.1 gives 0.55 > 0.5, so it
				// opens. A tap toggles, and a release off the colliders leaves the wanted state
				// unchanged.
				_playerWantsOpen = (_currentOpenT + _slamSlideValue) > 0.5f;
			} else {
				_playerWantsOpen = !_playerWantsOpen;
			}
		}

		_touch = null;
		_playerTouchCollider = false;
		_playerDragging = false;
	}
	
	public virtual bool IsInterestedInTouch(STTouch touch) {
		RaycastHit hit;
		for(int i = 0, count = interactionColliders.Length; i < count; i++) {
			// Any collider hit within 100 units counts.
			if(interactionColliders[i].Raycast(touch.ToRay(), out hit, 100.0f)) {
				return true;
			}
		}

		return false;
	}

	public virtual float GetOpenAmount() {
		// Values near the ends snap slightly outside [0,1], e.g. 0.9995 becomes 1.001.
		if(_visualOpenAmount < 0.001f) {
			_visualOpenAmount = -0.001f;
		} else if(_visualOpenAmount > 0.999f) {
			_visualOpenAmount = 1.001f;
		}
		
		return _visualOpenAmount;
	}

	public virtual float GetSpeed() {
		// This is the gap between the smoothed and target values per second. It is negative while
		// the target is above the smoothed value, as when opening.
		return (Mathf.Abs(_smoothedOpenT) - Mathf.Abs(_currentOpenT)) / Time.deltaTime;
	}
}
