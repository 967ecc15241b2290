/*
 * Plays a touch animation, a particle burst and a sound effect when the object is touched or
 * released, depending on touchBehaviour, and queues an idle loop behind the touch clip. Init fills
 * any missing clips by name from the Animation component, and Setup caches the main camera and
 * starts clips marked playOnStart. A single timestamp, set to when the current touch clip
 * finishes, gates all three effects, so any effect not marked spammable is refused until that clip
 * has run out.
 */
using UnityEngine;

public class SimplePlayInteractible : SimpleAnimationInteractible
{
	public bool spammableAnimation;
	public bool spammableParticles;
	public bool spammableSound;

	[Header ("Animation")]
	public SimpleAnimationClip touchAnimation;
	public SimpleAnimationClip idleAnimationLoop;

	/// <summary>
	/// Time.time at which the last touch clip ends: a 1.5 s clip played at t=10 sets it to 11.5,
	/// and non-spammable effects are refused until then.
	/// </summary>
	private float _lastPlayedTouchAnimationTime = 0f;

	[Header ("Particles")]
	public ParticleSystem particles;
	public bool playChildren;

	[Header ("Sound")]
	public SAEffect soundEffect;
	[Tooltip ("Handles the case in which the sound needs to be in sync with the animation")]
	public bool playSoundInSyncWithAnimation;
	public bool alterPitchWithY;

	public bool alterWithDepth;
	[Tooltip ("Furthest distance of an object from the player for maping volume ranges")]
	public float originalMinZDepth = -2f;
	private Transform playerTransform;

	public TouchInteractionBehaviour touchBehaviour = TouchInteractionBehaviour.OnTouch;

	public enum TouchInteractionBehaviour
	{
		None,
		OnTouch,
		OnRelease
	}

	public override void Init ()
	{
		base.Init ();

		if (animationRef != null) {
			if (touchAnimation.animationClip == null) {
				touchAnimation.animationClip = animationRef.GetClip ("Touch");
			}

			if (idleAnimationLoop.animationClip == null) {
				idleAnimationLoop.animationClip = animationRef.GetClip ("Idle");
			}
		}
	}

	public override void Setup ()
	{
		base.Setup ();

		playerTransform = Camera.main.transform;

		// PlaySound runs from PlayTouchAnimation after the end time has already been pushed
		// forward, so without this a non-spammable synced sound would always be refused.
		if (playSoundInSyncWithAnimation) {
			spammableSound = true;
		}

		if(touchAnimation.playOnStart) {
			animationRef.Play (touchAnimation.animationClip.name, touchAnimation.playMode);
		}

	   if(idleAnimationLoop.playOnStart) {
			animationRef.PlayQueued (idleAnimationLoop.animationClip.name, idleAnimationLoop.queueMode, idleAnimationLoop.playMode);
		}
	}

	public override void OnTouchStart (STTouch touch)
	{ 
		base.OnTouchStart (touch);

		if (touchBehaviour == TouchInteractionBehaviour.OnTouch)
			TryPlayAll (touch);
	}

	public override void OnTouchEnd (STTouch touch)
	{
		base.OnTouchEnd (touch);

		if (touchBehaviour == TouchInteractionBehaviour.OnRelease)
			TryPlayAll (touch);
	}

	/// <summary>
	/// Particles and sound check the gate before PlayTouchAnimation moves it forward, so they see
	/// the end time of the previous clip, not the one about to start.
	/// </summary>
	void TryPlayAll (STTouch touch)
	{
		PlayParticles ();

		if (!playSoundInSyncWithAnimation)
			PlaySound (touch);
		PlayTouchAnimation (touch);
	}

	bool PlayTouchAnimation (STTouch touch = null)
	{
		if (touchAnimation.animationClip == null) {
			return false;
		}

		if (spammableAnimation) {
			// Rewinds the clip's state so a repeated touch restarts it from the beginning instead
			// of continuing.
			animationRef [touchAnimation.animationClip.name.ToString ()].time = 0; //add this if we want to reset animation on every trigger 
		} else {
			if (Time.time < _lastPlayedTouchAnimationTime) {
				return false;
			}
		}

		_lastPlayedTouchAnimationTime = Time.time + touchAnimation.animationClip.length;

		animationRef.Play (touchAnimation.animationClip.name, touchAnimation.playMode);

		if (playSoundInSyncWithAnimation) {
			PlaySound (touch);
		}

		// Queued behind the touch clip so the idle loop resumes when it finishes.
		if (idleAnimationLoop.animationClip != null) { 
			animationRef.PlayQueued (idleAnimationLoop.animationClip.name, idleAnimationLoop.queueMode, idleAnimationLoop.playMode);
		}

		return true;
	}

	bool PlayParticles ()
	{
		if (particles == null)
			return false;

		if (!spammableParticles) {
			if (Time.time < _lastPlayedTouchAnimationTime) {
				return false;
			}
		}

		particles.Play (playChildren);

		return true;
	}

	bool PlaySound (STTouch touch = null)
	{
		if (soundEffect == null) {
			return false;
		}

		if (!spammableSound) {
			if (Time.time < _lastPlayedTouchAnimationTime) {
				return false;
			}	
		}

		float volumeMod = 0f;

		if (alterWithDepth) {
			float objectZ = transform.position.z;
			float playerZ = playerTransform.position.z;

			// The mapped depth value is added to BaseVolume below, so depth only shifts the volume
			// by that amount.
			float depthAlterPercent = Utils.Remap (objectZ, originalMinZDepth, playerZ, 0f, 1f);

			volumeMod = depthAlterPercent;
		} else {
			volumeMod = 0f;	
		}

		if (touch != null) {
			if (alterPitchWithY) {
				// Vertical offset of the touch from the object, scaled by 0.01: a touch at y 250
				// over an object at y 50 gives 2.
				float pitch = (touch.Position.y - transform.position.y) * 0.01f;

				AudioManager.PlayEffect (soundEffect, touch, soundEffect.BaseVolume + volumeMod, pitch);
			} else {
				AudioManager.PlayEffect (soundEffect, 0f, soundEffect.BaseVolume + volumeMod, -1f);	
			}
		} else {
			AudioManager.PlayEffect (soundEffect, 0f, soundEffect.BaseVolume + volumeMod, -1f);	
		}

		return true;
	}
}

[System.Serializable]
public class SimpleAnimationClip
{
	public AnimationClip animationClip;
	public QueueMode queueMode;
	public PlayMode playMode;
	public bool playOnStart;
}
