/*
 * Combinable blend-shape flags, one bit each; for example Triangle|Square gives 6.
 */
using System;

[Flags]
public enum LabMonsterBlendShapeEnum
{
	Normal = 1,
	Triangle = 2,
	Square = 4,
	ZigZag = 8
}
