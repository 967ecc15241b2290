/*
 * Settings for the background's star and ambience effects: each song asset holds materials,
 * colours, a base hue and an ordered list of beat patterns with speed, bar count, curves and
 * target colour. Its NonSerialized fields hold playback state that is written while it plays.
 */
using UnityEngine;
using System;

[Serializable]
public class BeatProgressionEffect
{
	[Header("Speed & Beat Settings")]
	public float effectSpeed = 1f;
	public int cyclesUntilNext = 4;
	
	[Header("Ambience Hue")]
	public AnimationCurve ambienceHueOffsetCurve;


	[Header("Star Lights")]
	public AnimationCurve effectCurve;
	public Color32 targetColor = Color.white;

	[NonSerialized]
	public int currentCycle;
}

[CreateAssetMenu]
public class SongProgressionEffectObject : ScriptableObject
{
	public Material effectMaterial;
	public Material effectMaterial02;
	public float effectMaterial02AlphaMultiplier = 0.5f;

	public float ambienceHueOffset;

	public Color32 startColor;
	
	[NonSerialized]
	public Color32 previousColor;

	[NonSerialized]
	public float colorLerpT;

	public BeatProgressionEffect[] progressionEffectPatterns;

	[NonSerialized]
	public BeatProgressionEffect currectEffectPattern;

	[NonSerialized]
	public int currentEffectIndex;
}
