/*
 * Gives a sub-component a typed spriteManager, fetched from master in Init.
 */
using UnityEngine;

public class CreatureSpriteSubComponent<T> : SubComponent
{
    [System.NonSerialized]
    public T spriteManager;

    public override void Init()
    {
        spriteManager = master.GetComponent <T>();
    }
}
