/*
 * Instrument flags; Synth02 is implicitly 2, so Synth01|Synth02 equals 3 and Synth01|Arpeggio
 * equals 5.
 */
using System;

[Flags]
public enum TopFloorInstrumentType
{
	Synth01 = 1,
	Synth02,
	Arpeggio = 4,
	PedalSteel = 8,
	Jussi = 16,
	Drums = 32,
	DrumsFiddly = 64
}
