/*
 * An asset describing one level. LevelManager reads its scene build index, type, predecessor,
 * back-button mode and overlay transition colour and time; it also carries music settings.
 */
using UnityEngine;

[CreateAssetMenu]
public class LevelData : ScriptableObject
{
	[Header("Scene Info")]
	public string levelName;

	public int levelIndex;

	public float musicHighpassFrequency;

	[Header("Misc")]
	public LevelData connectedPreviousLevel;

	public LevelType levelType = LevelType.MonsterRoom;

	[Header("GUI Settings")]
	public Color transitionColor = Color.white;

	public float transitionTime = 0.4f;

	public BackButtonType backButtonType = BackButtonType.BackToPreviousLevel;

	[Header("Audio Settings")]
	public float musicVolume = 1f;

	public float musicLowpassFrequency = 1f;

	public float musicHighpassFrequencyOnTransition = 0.1f;
}
