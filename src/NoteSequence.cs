/*
 * Asset type holding a named list of note names, plus shared helpers. A static table maps note
 * names to indexes 0–5, and GetPitchFromNote turns an index into a pitch multiplier.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class NoteSequence : ScriptableObject
{
  public string sequenceName;
  public string[] notes;


  public static Dictionary<string, int> noteDictionary = new Dictionary<string, int>
  {
    { "B2", 0 },
    { "F#3", 1 },
    { "A3", 2 },
    { "C#4", 3 },
    { "E4", 4 },
    { "F#4", 5 },
  };

  /// <summary>
  /// Computes 1.05946 raised to the note. For example, 0 gives 1, 5 gives about 1.335, and 12 gives
  /// about 2.0.
  /// </summary>
  public static float GetPitchFromNote (float note)
  {
    return (1f * Mathf.Pow(1.05946f, note));
  }
}
