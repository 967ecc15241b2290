/*
 * Base class for touchable sprites. Initialize caches the manager references and the body's
 * initial local position, scale and rotation, plus the face position when a face renderer is set.
 * TouchStart stores the bound touch and the time it began, and TouchEnd clears it.
 * SpriteTouchController matches sprites to touches through touchRef, and subclasses extend the
 * virtual hooks.
 */
using System;
using UnityEngine;


public class TouchSprite : MasterBehaviour
{
    [Header("References")]
    public Renderer spriteBodyRef;
    public Renderer spriteFaceRef;
    public Collider spriteColliderRef;

    [NonSerialized] protected BasementSpriteManager spriteManager;
    [NonSerialized] protected SpriteMusicController spriteMusicController;
    /// <summary>
    /// Non-null only while a touch is bound. SpriteTouchController compares it against each touch
    /// and skips sprites that hold a touch when pushing them away.
    /// </summary>
    [NonSerialized] public STTouch touchRef;

    protected Transform spriteBodyTransRef;
    protected Transform spriteHeadTransRef;
    protected Transform spriteFaceTransRef;

    protected Vector3 spriteBodyInitLocalPos;
    protected Vector3 spriteHeadInitLocalPos;
    protected Vector3 spriteFaceInitLocalPos;
    protected Vector3 spriteBodyInitLocalScale;
    protected Quaternion spriteBodyInitLocalRot;

    /// <summary>
    /// Time.time at TouchStart, which subclasses use to measure how long a touch lasted.
    /// </summary>
    protected float timeOnTouchStart;

    public virtual void Initialize()
    {
        spriteManager = Game.Instance.basement.spriteManager;
        spriteMusicController = spriteManager.spriteMusicController;

        spriteBodyTransRef = spriteBodyRef.transform;
        spriteBodyInitLocalPos = spriteBodyTransRef.localPosition;

        // The face renderer is optional; without it the face fields keep their defaults.
        if(spriteFaceRef != null)
        {
            spriteFaceTransRef = spriteFaceRef.transform;
            spriteFaceInitLocalPos = spriteFaceTransRef.localPosition;
        }

        spriteBodyInitLocalScale = spriteBodyTransRef.localScale;
        spriteBodyInitLocalRot = spriteBodyTransRef.localRotation;
    }

    public virtual void OnDisable() { }

    public virtual void FrameUpdate() { }

    public virtual void TouchStart(STTouch touch)
    {
        touchRef = touch;
        timeOnTouchStart = Time.time;
    }

    public virtual void OnTouchUpdate() { }

    public virtual void TouchEnd()
    {
        touchRef = null;
    }
    
    public virtual void PushAwayFromTouch(STTouch touch) { }

    /// <summary>
    /// True exactly when touchRef is set.
    /// </summary>
    public virtual bool HasTouch() => touchRef == null ? false : true;

}
