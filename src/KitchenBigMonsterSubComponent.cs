/*
 * Base for big-monster parts: node add and remove hooks and touch start, update and end hooks that
 * do nothing unless overridden.
 */
using UnityEngine;
using UnityEngine.UI;

public class KitchenBigMonsterSubComponent : MonsterSubComponent<KitchenBigMonster>
{
    public virtual void OnNodeAdd(KitchenNodeMonster node)
    {

    }

    public virtual void OnNodeRemove(KitchenNodeMonster node)
    {

    }

    public virtual void OnTouchStart(STTouch touch)
    {

    }

    public virtual void OnTouchUpdate(STTouch touch)
    {

    }

    public virtual void OnTouchEnd(STTouch touch)
    {

    }
}
