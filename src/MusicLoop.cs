/*
 * Plain holder for one music layer: its clip, its source, and the target volume and pan that
 * MusicPlayer eases toward.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicLoop
{
	public AudioClip clip;
	public AudioSource source;
	public float volume;
	public float pan;
}
