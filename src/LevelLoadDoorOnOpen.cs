/*
 * A door whose opening also triggers the connected level loader, at most once, through _isOpening.
 */
using UnityEngine;

/// <summary>
/// Works just like a normal Door, but loads a level automatically as soon as it's opened. 
/// </summary>
public class LevelLoadDoorOnOpen : Door
{
    private bool _isOpening;
    
    public override void OnTouchStart(STTouch touch)
    {
        if (_isOpening)
            return;

        base.OnTouchStart(touch);
    }
    
    public override void OnTouchUpdate(STTouch touch)
    {
        if (_isOpening)
            return;

        base.OnTouchUpdate(touch);

        // Dragging past 80% open starts loading at once, before the touch is released.
        if (_visualOpenAmount > 0.8f)
        {
            _isOpening = true;
            
            LoadLevel();   
        }
    }

    public override void OnTouchEnd(STTouch touch)
    {
        // Base release handling always runs, even after loading has begun.
        base.OnTouchEnd(touch);

        if (_isOpening)
            return;

        // Releasing past 20% open, or tapping without a drag, opens the door and loads; anything
        // else springs the door shut.
        if (_visualOpenAmount > 0.2f || !_playerDidDrag)
        {
            _isOpening = true;
            
            LoadLevel();
            
            Open();
        }
        else
        {
            Close();
        }
    }

    private void LoadLevel()
    {
        connectedLevelLoader.LoadLevel();
    }
}
