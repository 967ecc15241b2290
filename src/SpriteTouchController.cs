/*
 * Binds player touches to the TouchSprite objects in spriteManager.touchSprites. AddActiveTouch
 * raycasts a touch against each sprite collider, and on the first hit it marks the touch Used,
 * keeps it and starts that sprite's touch. Each Tick walks the kept touches. Released or
 * no-longer-Used touches end the sprites bound to them and are dropped, presses push unbound
 * sprites away, and any other state updates the sprites bound to the touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SpriteTouchController : CreatureSpriteSubComponent<BasementSpriteManager>
{
    [Header("Touch Settings")]
    public float pushAwayTouchDistance = 1f;  

    private List<STTouch> _activeTouches = new List<STTouch>();
    

    public override void Setup()
    {
        if (!Application.isPlaying)
            return;
    }

    public override void Tick()
    {
        TouchUpdate();
    }

    public void AddActiveTouch(STTouch touch)
    {
        // Sprites are tested in array order and the first collider hit within 100 units wins, so
        // array order decides between overlapping sprites. With no hit, the touch is left unused
        // for other handlers.
        TouchSprite s = GetSpriteFromTouch(touch);
        if (s != null)
        {
            touch.Used = true;
            _activeTouches.Add(touch);
            s.TouchStart(touch);
        }
    }

    #region private methods

    private void TouchUpdate()
    {
        // Iterates backwards because entries are removed inside the loop.
        for (int i = _activeTouches.Count - 1; i > -1; i--)
        {
            STTouch touch = _activeTouches[i];

            // A touch whose Used flag was cleared elsewhere is dropped just like a released one.
            if (touch == null ||touch.State == STTouchState.Release || !touch.Used)
            {
                //Detach from any bound sprites
                for(int s = 0; s < spriteManager.touchSprites.Length; ++s)
                {
                    TouchSprite currentSprite = spriteManager.touchSprites[s];
                    if(currentSprite.touchRef == touch)
                    {
                        currentSprite.TouchEnd(); 
                    }
                }
                // Removal comes after the sprites are ended, so none keeps a reference to a touch
                // this list no longer updates.
                _activeTouches.RemoveAt(i);
            }
            else if (touch.State == STTouchState.Press)
            {
                PushAwaySpritesFromTouch(touch);
            }
            else
            {
                // A held touch updates the sprites bound to it, e.g. a cave singer's voice.
                for(int s = 0; s < spriteManager.touchSprites.Length; ++s)
                {
                    if(spriteManager.touchSprites[s].touchRef == touch)
                    {
                        spriteManager.touchSprites[s].OnTouchUpdate();
                    }
                }
            }
        }
    }

    private void PushAwaySpritesFromTouch(STTouch touch)
    {
        for(int i = 0; i < spriteManager.touchSprites.Length; ++i)
        {
            TouchSprite currentSprite = spriteManager.touchSprites[i];

            //Dont push sprites that are currently bound to touches 
            if(currentSprite.touchRef != null)
            {
                continue;
            }

            currentSprite.PushAwayFromTouch(touch);
        }
    }

    #endregion

    #region helper methods

    private TouchSprite GetSpriteFromTouch(STTouch touch)
    {
        for (int i = 0; i < spriteManager.touchSprites.Length; i++)
        {
            RaycastHit hit;
            TouchSprite s = spriteManager.touchSprites[i];

            if (s.spriteColliderRef.Raycast(touch.ToRay(), out hit, 100f))
                return s;
        }

        return null;
    }

    private TouchSprite GetSpriteWithCollider(Collider col)
    {
        for(int i = 0; i < spriteManager.touchSprites.Length; i++)
        {
            TouchSprite s = spriteManager.touchSprites[i];

            if (s.spriteColliderRef == col)
                return s;
        }

        return null;
    }
    #endregion



}
