/*
 * Two combinable arm flags; RightArmBig is implicitly 2, so both arms together give 3.
 */
using System;

[Flags]
public enum LabMonsterArmBlendShapeEnum
{
	LeftArmBig = 1,
	RightArmBig
}
