/*
 * Asset holding a puzzle's ordered instrument-mask steps and the step index the sequencer last
 * wrote.
 */
using UnityEngine;
using System;

[CreateAssetMenu]
public class TopFloorPuzzleMusicTrack : ScriptableObject
{
    public int currentIndex;
    public TopFloorPuzzleMusic[] puzzleMusic;
}

[System.Serializable]
public class TopFloorPuzzleMusic
{
    public string sequenceName;
    [EnumFlags] public TopFloorInstrumentType trackType;
}
