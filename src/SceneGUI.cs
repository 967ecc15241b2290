/*
 * Runs the scene's back button through a GUI-priority touch callback. The callback claims a press
 * that lands on the button and follows that touch while it is held. On release over the button it
 * loads the configured level with a transition.
 */
using UnityEngine;

public class SceneGUI : MasterBehaviour
{
    public Camera guiCamera;

    public OverlayGUI overlayGui;
    public UiAnimationCurveButton backButton;
    public LevelData levelToLoadOnBackButton;

    private STTouch _touch;

    public override void Setup()
    {
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI);
        SetBackButton();
    }

    /// <summary>
    /// Static, so every SceneGUI shares this visibility and it lasts across scene loads; nothing
    /// shown here sets it to anything but true.
    /// </summary>
    private static bool _renderBackButton = true;

    private void SetBackButton()
    {
        backButton.ccRenderer.enabled = _renderBackButton;
    }

    private void OnTouch(System.Collections.Generic.List<STTouch> touches)
    {
        // Only one touch is tracked at a time; new presses are looked at only while none is held.
        if (_touch == null)
        {
            STTouch firstTouch = SimplyTouch.FilterTouch(STTouchState.Press, false);
            if (firstTouch != null && backButton.InterestedInTouch(firstTouch, false, guiCamera))
            {
                firstTouch.Used = true;
                _touch = firstTouch;
                backButton.Press(false, true);
            }
        }
        else
        {
            bool touchingButton = backButton.InterestedInTouch(_touch, false, guiCamera);
            
            // Tracking ends on release whether or not the finger is still over the button, so the
            // next press can be claimed.
            if (_touch.State == STTouchState.Release)
            {
                if (touchingButton)
                {
                    backButton.Release(false);
                    LevelManager.Instance.LoadLevelWithTransition(levelToLoadOnBackButton, Vector3.zero, true);
                }
                else
                {
                    backButton.ReleaseOutside(false);
                }
                
                _touch = null;
            }
            else
            {
                // While held, the button is told whether the finger is still over it.
                backButton.UpdateOnButton(touchingButton);
            }
        }
    }
}
