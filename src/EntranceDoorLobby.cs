/*
 * Lobby entrance door with a second leaf that follows the main door's opening curve at a smaller
 * angle. All touch handlers do nothing while the level manager is preparing to load. A tap without
 * dragging either loads the connected level or closes the door, depending on whether the door was
 * more than half open when the touch began.
 */
using UnityEngine;

public class EntranceDoorLobby : Door
{
		[Header("Secondary Door Config")]
		public float secondaryMaxOpenAngle = 20f;
		public Vector3 secondaryHingeAxis = Vector3.up;
		public Transform secondaryHingeTransform;
		private Quaternion _secondaryHingeInitRot;

		private bool _isOpening;

		private bool _isInOpenStateOnTouchStart;

		public override void Setup()
		{
				base.Setup();
				_secondaryHingeInitRot = secondaryHingeTransform.localRotation;
		}

		public override void OnTouchStart(STTouch touch)
		{
				if (SingleBehaviour<LevelManager>.Instance.IsPreparingToLoadLevel())
				{
						return;
				}
				base.OnTouchStart(touch);
				// Recorded at touch start so that OnTouchEnd can choose between loading the level
				// and closing.
				_isInOpenStateOnTouchStart = _visualOpenAmount > 0.5f;
		}

		public override void OnTouchUpdate(STTouch touch)
		{
				if (SingleBehaviour<LevelManager>.Instance.IsPreparingToLoadLevel())
				{
						return;
				}
				base.OnTouchUpdate(touch);
				if (_visualOpenAmount > 0.8f)
				{
						_isOpening = true;
				}
		}

		public override void OnTouchEnd(STTouch touch)
		{
				base.OnTouchEnd(touch);
				// A tap counts only if there was no drag and the door is over 0.2 open. For
				// example, a touch that began at 0.6 open loads the level and opens; one that
				// began at 0.4 closes.
				if (!SingleBehaviour<LevelManager>.Instance.IsPreparingToLoadLevel() && _visualOpenAmount > 0.2f && !_playerDidDrag)
				{
						_isOpening = true;
						if (_isInOpenStateOnTouchStart)
						{
								LoadLevel();
								Open();
						}
						else
						{
								Close();
						}
				}
		}

		public override void Tick()
		{
				base.Tick();
				// The secondary leaf uses the same curve and smoothed fraction, scaled by its own
				// maximum angle, so both leaves move in step.
				float secondaryOpenAngle = openingCurve.Evaluate(_smoothedOpenT) * secondaryMaxOpenAngle;
				secondaryHingeTransform.localRotation = _secondaryHingeInitRot * Quaternion.AngleAxis(secondaryOpenAngle, secondaryHingeAxis);
				if (SingleBehaviour<LevelManager>.Instance.IsPreparingToLoadLevel())
				{
						// While the next level is preparing, the main and secondary maximum angles
						// grow by 30 and 20 degrees per second, so both leaves swing wider.
						maxOpenAngle += Time.deltaTime * 30f;
						secondaryMaxOpenAngle += Time.deltaTime * 20f;
				}
		}

		private void LoadLevel()
		{
				connectedLevelLoader.LoadLevel();
		}
}
