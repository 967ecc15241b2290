/*
 * Combinable fluid component bits; Yellow is implicitly 2, so Pink|Yellow equals 3 and Pink|Cyan
 * equals 5.
 */
using System;

[Flags]
public enum LabFluidComponentType
{
	Pink = 1,
	Yellow,
	Cyan = 4,
	Salt = 8,
	Flower = 16,
	Eye = 32,
	All = 64
}
