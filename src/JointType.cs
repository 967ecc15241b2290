/// <summary>
/// Joint a blob makes when it grabs a toy (KitchenNodeMonsterManager.CreateJoint); a combination no
/// branch takes gets a fixed joint.
/// </summary>
public enum JointType
{
	SpringJoint,
	SliderJoint,
	RelativeJoint,
	WheelJoint,
	HingeJoint
}
