using UnityEngine;
using System;
using System.Collections.Generic; // contiene la classe List

/// <summary>
/// Routes player touches to pooled liquid balloons: a touch that begins on a grabbable balloon owns
/// it until that same touch is released or the app pauses.
/// </summary>
public class TouchControllerShootableLiquid : MasterBehaviour
{
    public ShootablePool shootablePool;

    private LabMonster _monster;

    private int _shootableLayerMask;

    private List<ShootableLiquidObject> _touchedShootables;

    private ShootableLiquidObject _mostRecentDraggedBalloon;

    public override void Init()
    {
        if( Application.isPlaying )
        {
            Game.Instance.laboratoryRoom.touchControllerBalloons = this;
        }
    }

    public override void Setup()
    {
        // Bit mask with only the "Shootable" layer set, so the raycast ignores every other
        // collider.
        _shootableLayerMask = ( 1 << LayerMask.NameToLayer( "Shootable" ) );

        // Registered at PLAYER priority, so delegates with a higher priority value are offered the
        // touches first and can mark them Used.
        SimplyTouch.Instance.AddTouchDelegate( OnTouch, STTouchPriority.PLAYER );

        _monster = Game.Instance.laboratoryRoom.labMonster;

        _touchedShootables = new List<ShootableLiquidObject>();     
    }

    // quando ci sono delle touches che non vengono mangiate da hud
    protected void OnTouch( List<STTouch> touches ) // Types of Touch for throw balloons - swipes
    {
        int i = 0;
        // A single touch can pass through Begin, Hold and Release checks in one pass, because each
        // state check is a separate if.
        while( i < touches.Count)
        {
            var touch = touches[ i ];

            //se la tocca la aggiunge alla lista ed è quella draggata e setta anims
            if( touch.State == STTouchState.Press && !touch.Used ) // Begin = the balloon is touched the first time,  
            {
                var touchedCollider = GetTouchableCollider( touch );

                // If we hit anything
                if( touchedCollider != null )
                {
                    // Is it a balloon?
                    ShootableLiquidObject touchedShootable = shootablePool.GetActiveShootableLiquidObject(touchedCollider);

                    // Only balloons the pool reports as active and grabbable are taken; the same
                    // balloon is added again if two touches begin on it.
                    if( touchedShootable != null && touchedShootable.canGrab )
                    {
                        _touchedShootables.Add( touchedShootable );

                        touchedShootable.StartTouch( touch );

                        _mostRecentDraggedBalloon = touchedShootable;

                        // Update animation stuff
                        int touchedShootableCount = _touchedShootables.Count;
                        // The animator gets the count after the add, so two fingers on two
                        // balloons report 2.
                        UpdateGrabbedBalloons( touchedShootableCount );
                    }
                }
            }

            //se l'abbiamo già rigirato e la tocca di nuovo (in generale c'è un touchedshootaball? aggiorna come è andata la touch)
            if( touch.State == STTouchState.Hold && _touchedShootables.Count > 0 ) // Hold = When the touch is continuous
            {
                // Each balloon only follows the touch it was grabbed with, which keeps
                // multi-finger drags apart.
                for( var d = 0; d < _touchedShootables.Count; d++ )
                {
                    var touchedShootable = _touchedShootables[ d ];

                    // Not sure why, but we need this check to fix a bug, where dragging balloons will break upon release.
                    // Sometimes we get multiple 'release' touches, even if we only have one 'release' on touch event.
                    if( touchedShootable.CompareTouch( touch ) )
                    {
                        touchedShootable.UpdateTouch( touch );
                    }
                }
            }

            //la balloon viene rigiocata (release)
            if( ( touch.State == STTouchState.Release ) && _touchedShootables.Count > 0 ) // Release = The player releases the touch
            {
                // Iterates backwards because matching balloons are removed from the list inside
                // the loop.
                for( var d = _touchedShootables.Count - 1; d > -1; d-- )
                {
                    var touchedShootable = _touchedShootables[ d ];

                    // Not sure why, but we need this check to fix a bug, where dragging balloons will break upon release.
                    // Sometimes we get multiple 'release' touches, even if we only have one 'release' on touch event.
                    if( touchedShootable.CompareTouch( touch ) )
                    {
                        touchedShootable.EndTouch( touch );
                        _touchedShootables.Remove( touchedShootable );

                        // Update animation stuff
                        int touchedShootableCount = _touchedShootables.Count;
                        UpdateGrabbedBalloons( touchedShootableCount );
                    }
                }
            }

            i++;
        }
    }

    public override void Tick()
    {
        // One active shootable is left out of the rail count; with 4 active balloons the animator
        // gets 3, and with none it gets -1.
        _monster.monsterAnimator.SetBalloonsInRailCount( shootablePool.ActiveShootableCount() - 1 );
    }

    private void UpdateGrabbedBalloons( int touchedBalloons ) // Animazion dell'icea
    {
        _monster.monsterAnimator.SetGrabbedBalloons( touchedBalloons );
    }

    protected Collider GetTouchableCollider( STTouch touch )
    {
        Ray ray = touch.ToRay();
        RaycastHit hit;

        // Hits beyond 100 units are ignored.
        if( Physics.Raycast( ray, out hit, 100.0f, _shootableLayerMask ) )
        {
            return( hit.collider );
        }

        return( null );
    }

    // dice se stiamo draggando almeno una balloon
    public bool PlayerIsDraggingBalloon()
    {
        return( _touchedShootables.Count > 0 );
    }

    public ShootableLiquidObject GetMostRecentDraggedBalloon()
    {
        return( _mostRecentDraggedBalloon );
    }

    public Vector3 GetMostRecentDraggedBalloonPosition()
    {
        // Throws if no balloon has been grabbed yet; the field keeps the last balloon even after
        // it is released.
        return( _mostRecentDraggedBalloon.transform.position );
    }

    private void OnApplicationPause( bool pauseStatus )
    {
        // Pausing drops every grab, since release touches sent while paused are not seen; the list
        // is null before Setup runs.
        if( pauseStatus && _touchedShootables != null )
        {
            for( var i = _touchedShootables.Count - 1; i > -1; i-- )
            {
                var touchedShootable = _touchedShootables[ i ];

                touchedShootable.EndTouch();
                _touchedShootables.Remove( touchedShootable );

                // Update animation stuff
                int touchedShootableCount = _touchedShootables.Count;
                // Called once per removed balloon, so the animator counts down to 0.
                UpdateGrabbedBalloons( touchedShootableCount );
            }
        }
    }
}
