/*
 * Elevator body that initialises its shaking and impact sub-components. It forwards two impact
 * requests to the impact component: one with a random side and one chance-based.
 */
using UnityEngine;

public class Elevator : MasterBehaviour
{
	public ElevatorShaking shaking;

	public ElevatorImpact impact;

	public override void Init()
	{
		base.Init();
		InitSubComponent(ref shaking);
		InitSubComponent(ref impact);
	}

	public override void Setup()
	{
		base.Setup();
	}

	public override void Tick()
	{
		base.Tick();
	}

	public void ImpactElevator()
	{
		impact.ImpactElevator(ElevatorImpact.Direction.Random);
	}

	public void ImpactElevatorRandom()
	{
		impact.ImpactElevatorRandom();
	}
}
