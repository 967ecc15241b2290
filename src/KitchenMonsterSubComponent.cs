/*
 * Base for kitchen monster parts, giving empty hooks for suction, pull, grab and reset events, so
 * each subclass overrides only the ones it uses.
 */
using UnityEngine;

public class KitchenMonsterSubComponent : MonsterSubComponent<KitchenNodeMonster>
{
	public virtual void OnSuctionStart(SuctionInfo suctionInfo)
	{
	}

	public virtual void OnSuctionUpdate(SuctionInfo suctionInfo)
	{
	}

	public virtual void OnSuctionEnd(SuctionInfo suctionInfo)
	{
	}

	public virtual void OnPullStart(PulledInfo pulledInfo)
	{
	}

	public virtual void OnPullUpdate(PulledInfo pulledInfo)
	{
	}

	public virtual void OnPullEnd(PulledInfo pulledInfo)
	{
	}

	public virtual void Reset(bool atBigMonster = false)
	{

	}

	public virtual void OnGrabStart(KitchenToy toy)
	{
	}

	public virtual void OnGrabUpdate(KitchenToy toy)
	{
	}

	public virtual void OnGrabEnd(KitchenToy toy)
	{
	}
}
