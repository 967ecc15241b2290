/*
 * Drives the basement background visuals from the beat instrument's audio markers and the pitch
 * instrument's master pitch. Each marker trigger runs OnBeat, which counts beats, sets an ambience
 * light pulse on even beats and, every fourth beat, restarts the bar progression and advances the
 * star pattern once its cycles run out. Tick advances that progression by BPM and pitch, then
 * writes star colour and size, ambience light and hue to the shared materials and the monster
 * shadow. StartSwitchTrack and EndSwitchTrack bracket a song change, during which colour and hue
 * follow the brain spin instrument's spin time instead of the beat. LateTick blends the
 * beat-shaken transforms toward their rest positions.
 */
using UnityEngine;
using System;

public class BasementBackground : MasterBehaviour
{
	[Header("References")]
	public InstrumentTrackObject beatInstrument;

	public InstrumentTrackObject pitchInstrument;

	public InteractionInstrumentDrag leftEarInstrument;
	public InteractionInstrumentDrag rightEarInstrument;

	[NonSerialized]
	private BasementSongSequencer _songSequencer;

	[NonSerialized]
	private BasementMonsterInteraction _monsterInteractionRef;

	[NonSerialized]
	private BasementMonsterRendering _monsterRendering;
	
	[NonSerialized]
	private InteractionInstrumentSpin _brainInteractionInstrument;

	/// <summary>
	/// A transform moved by the beat animation; Init records its rest position for LateTick and
	/// reparents its cave hole sprites under it.
	/// </summary>
	[Serializable]
	public class BeatAnimationTransform
	{
		public Transform transform;
		public Transform[] caveHoleSprites;
		[NonSerialized]
		public Vector3 initLocalPosition;
	}
	
	[Header("Animation")]
	public Animation beatAnimation;
	public Animation trackSwitchAnimation;

	public AnimationClip shakeClip;
	public AnimationClip switchTrackClip;

	public BeatAnimationTransform[] beatTransforms;

	[Header("Materials")]
	public Material basementBackground;
	
	/// <summary>
	/// Shader property IDs, looked up once in Init and used for every material write.
	/// </summary>
	private int _ambienceLightValueID;
	private int _ambienceHueOffsetID;
	private int _beatProgressionID;
	private int _starSizeID;
	private int _colorID;
	
	[Header("Star Light Beat Matching")]
	public SongProgressionEffectObject songEffectStars01;

	private float _stars01BeatProgress;
	private Color32 _stars01ColorLerp;

	/// <summary>
	/// The light shown is eased toward the target plus the beat pulse; the target itself is eased
	/// toward 0.6 times the pitch.
	/// </summary>
	private float _ambienceLightValue;
	private float _ambienceLightValueTarget;
	[Header("Ambience Light Beat Matching")]
	public float ambienceLightReturnSpeed = 0.5f;
	
	/// <summary>
	/// With alternation on, even beats swap between x and y scaled by pitch, e.g. 0.7, 0.8, 0.7 at
	/// pitch 1; with it off, each even beat uses y without pitch scaling.
	/// </summary>
	public bool ambienceAlternateBeatScale = true;
	[MinMaxRange(0, 1)]
	public Vector2 ambienceAlternatingBeatScale = new Vector2(0.7f, 0.8f);
	
	/// <summary>
	/// Beat pulse: the target is set on even beats and decays by one per second, and the value
	/// chases it, giving a short flash of extra light.
	/// </summary>
	private float _extraAmbienceOnBeatValue;
	private float _extraAmbienceOnBeatTarget;
	
	private float _ambienceHueOffset;

	/// <summary>
	/// Beat counter, reset on the first accepted beat and by EndSwitchTrack, so beat 0 always
	/// starts a bar.
	/// </summary>
	private int _currentBeat;
	private float _currentPitch;
	/// <summary>
	/// Runs from 0 to 1 over a bar of four beats and is clamped, so it holds at 1 if the next bar
	/// start arrives late.
	/// </summary>
	private float _beatProgression; // We want beatProgression to loop slightly before BPM to get the right rhythm.
	private bool _firstBeatHasHappened;
	
	private bool _largeAmbienceBeat = true;

	[Header("Brain Spin Behaviour")]
	public AnimationCurve starSizeCurve;

	private SongProgressionEffectObject _nextLightEffects;

	private Color32 _colorOnSwitch;
	private Color32 _targetColorOnSwitch;
	
	/// <summary>
	/// After a switch ends, the target hue offset stays as the current song's base hue, and Tick
	/// keeps easing toward it outside switches too.
	/// </summary>
	private float _ambienceHueOffsetOnSwitch;
	private float _targetAmbienceHueOffsetOnSwitch;

	private bool _isSwitchingSong;

	/// <summary>
	/// Smoothed average of the two ear instruments' values, used by LateTick as the blend weight.
	/// </summary>
	private float _smoothBeatShakeWeight;
	
	/// <summary>
	/// Latch so the switch animation plays only once, when the monster's instruments first become
	/// active.
	/// </summary>
	private bool _instrumentsAreActive;

	/// <summary>
	/// Outside play mode it returns early and caches nothing; in play mode it caches scene
	/// references and property IDs, turns the ambience light off and starts the star effect on its
	/// first pattern.
	/// </summary>
	public override void Init()
	{
		base.Init();

		if(!Application.isPlaying)
			return;

		_songSequencer = Game.Instance.basement.songSequencer;
		_monsterInteractionRef = Game.Instance.basement.basementMonster.monsterInteraction;
		_monsterRendering = Game.Instance.basement.basementMonster.monsterRendering;

		_brainInteractionInstrument = _songSequencer.trackSwitcher.spinSwitch;

		_ambienceHueOffsetID = Shader.PropertyToID("_HueOffset");
		_ambienceLightValueID = Shader.PropertyToID("_Value");
		_beatProgressionID = Shader.PropertyToID("_BeatProgression");
		_starSizeID = Shader.PropertyToID("_Size");
		_colorID = Shader.PropertyToID("_Color");
		
		_ambienceLightValue = 0f; 
		basementBackground.SetFloat(_ambienceLightValueID, _ambienceLightValue);

		songEffectStars01.effectMaterial.SetColor(_colorID, songEffectStars01.startColor);

		songEffectStars01.previousColor = songEffectStars01.startColor;
		songEffectStars01.currectEffectPattern = songEffectStars01.progressionEffectPatterns[0];
		
		_ambienceHueOffset = 0f;
		_ambienceHueOffsetOnSwitch = _ambienceHueOffset;
		_targetAmbienceHueOffsetOnSwitch = songEffectStars01.ambienceHueOffset;

		// Parenting the cave hole sprites under each beat transform makes them move with its
		// shake.
		for(int i = 0; i < beatTransforms.Length; i++)
		{
			BeatAnimationTransform beatTransform = beatTransforms[i];

			beatTransform.initLocalPosition = beatTransform.transform.localPosition;
			
			for(int j = 0; j < beatTransform.caveHoleSprites.Length; j++)
			{
				beatTransform.caveHoleSprites[j].parent = beatTransform.transform;
			}
		}
	}

	public override void Setup()
	{
		base.Setup();

		// Setup and Unsetup both skip the subscription when there is no marker data, so an
		// instrument without markers never drives beats.
		if(beatInstrument.audioMarkerData != null)
			beatInstrument.audioMarkerData.OnMarkerTrigger += this.OnBeat;
	}

	public override void Unsetup()
	{
		if(beatInstrument.audioMarkerData != null)
			beatInstrument.audioMarkerData.OnMarkerTrigger -= this.OnBeat;
	}
	
	private void OnBeat()
	{
		// Beats that arrive while the instruments are inactive or a song switch is running are
		// dropped entirely, so the counter and patterns stay frozen.
		if(!_monsterInteractionRef.instrumentsAreActive || _isSwitchingSong)
			return;
		
		// The first accepted beat starts the progression clock that Tick's star updates wait for.
		if(!_firstBeatHasHappened)
		{
			_firstBeatHasHappened = true;
			_beatProgression = 0f;
			_currentBeat = 0;
		}
		
		
		if(_currentBeat % 2 == 0)
		{
			if(ambienceAlternateBeatScale)
			{
				_extraAmbienceOnBeatTarget = (_largeAmbienceBeat ? ambienceAlternatingBeatScale.x : ambienceAlternatingBeatScale.y) * _currentPitch;
				_largeAmbienceBeat = !_largeAmbienceBeat;
			}
			else
			{
				_extraAmbienceOnBeatTarget = ambienceAlternatingBeatScale.y;
			}
		}

		// Every fourth beat is a bar start: the progression restarts and the current pattern's
		// cycle count is checked.
		if(_currentBeat % 4 == 0)
		{
			_beatProgression = 0f;

			// Cycles are checked before they are incremented, so a pattern entered here lasts
			// cyclesUntilNext + 1 bars, e.g. five bars with the default of 4.
			if(songEffectStars01.currectEffectPattern.currentCycle > songEffectStars01.currectEffectPattern.cyclesUntilNext)
			{
				// Fading starts from the outgoing pattern's colour, and the reset lerp lets Tick
				// blend to the new target at 4 per second, about a quarter second.
				songEffectStars01.previousColor = songEffectStars01.currectEffectPattern.targetColor;
				songEffectStars01.colorLerpT = 0f;
				
				songEffectStars01.currentEffectIndex = (songEffectStars01.currentEffectIndex + 1) % songEffectStars01.progressionEffectPatterns.Length;
				
				songEffectStars01.currectEffectPattern = songEffectStars01.progressionEffectPatterns[songEffectStars01.currentEffectIndex];
				songEffectStars01.currectEffectPattern.currentCycle = 0;
			}
			
			songEffectStars01.currectEffectPattern.currentCycle++;

		}

		PlayBackgroundAnimation(shakeClip);
		_currentBeat++;
	}

	private void PlayBackgroundAnimation(AnimationClip clip)
	{
		// The switch clip plays on its own Animation component, so cross-fading it never stops the
		// beat shake, and a new shake stops only the previous shake.
		if(clip == switchTrackClip)
		{
			trackSwitchAnimation.CrossFade(clip.name, 0.1f, PlayMode.StopSameLayer);
		}
		else
		{
			beatAnimation.CrossFade(clip.name, 0.1f, PlayMode.StopSameLayer);
		}
	}

	public void SetBeatInstrument(InstrumentTrackObject newBeatInstrument)
	{
		// Unlike Setup, this moves the OnBeat subscription without null checks, so both
		// instruments must already have marker data.
		beatInstrument.audioMarkerData.OnMarkerTrigger -= this.OnBeat;
		beatInstrument = newBeatInstrument;
		newBeatInstrument.audioMarkerData.OnMarkerTrigger += this.OnBeat;
	}

	public void StartSwitchTrack(SongProgressionEffectObject nextLightEffects)
	{
		// Current star colour and hue are captured as start points, and the targets come from the
		// next song's first pattern and base hue; the active effects object is not replaced until
		// EndSwitchTrack.
		_nextLightEffects = nextLightEffects;

		_colorOnSwitch = _stars01ColorLerp;
		_targetColorOnSwitch = nextLightEffects.progressionEffectPatterns[0].targetColor;

		_ambienceHueOffsetOnSwitch = _ambienceHueOffset;
		_targetAmbienceHueOffsetOnSwitch = nextLightEffects.ambienceHueOffset;

		_isSwitchingSong = true;

		PlayBackgroundAnimation(switchTrackClip);
	}

	public void EndSwitchTrack()
	{
		songEffectStars01 = _nextLightEffects;


		// Setting previousColor to the first pattern's target means the new song starts on that
		// colour with no fade.
		songEffectStars01.currectEffectPattern = songEffectStars01.progressionEffectPatterns[0];
		songEffectStars01.previousColor = _targetColorOnSwitch;
		songEffectStars01.currectEffectPattern.currentCycle = 0;

		_isSwitchingSong = false;
		// With the count at 0, the next accepted beat is a bar start and resets the progression.
		_currentBeat = 0;
		_largeAmbienceBeat = true;
	}

	public override void Tick()
	{
		// Pitch is read every frame and scales both the progression speed and the ambience levels.
		_currentPitch = pitchInstrument.masterPitch;

		if(_monsterInteractionRef.instrumentsAreActive && !_instrumentsAreActive )
		{
			PlayBackgroundAnimation(switchTrackClip);
			_instrumentsAreActive = true;
		}

		if(_firstBeatHasHappened)
		{
			if(!_isSwitchingSong)
			{
				// Advances a quarter of the beats per second, so a bar takes four beats: at 120
				// BPM and pitch 1 it gains 2 * 0.25 = 0.5 per second and fills in two seconds.
				_beatProgression += Time.deltaTime * (beatInstrument.audioMarkerData.bpm / 60f) * 0.25f * _currentPitch;	
			}
			else
			{ 
				// During a switch the rate doubles, filling the bar in two beats.
				_beatProgression += Time.deltaTime * (beatInstrument.audioMarkerData.bpm / 60f) * 0.5f * _currentPitch;
			}

			_beatProgression = Mathf.Clamp01(_beatProgression);

			// effectSpeed repeats the curve within a bar; with speed 2 the curve plays twice, and
			// the modulo wraps it back to 0 at each repeat.
			_stars01BeatProgress = ((_beatProgression * songEffectStars01.currectEffectPattern.effectSpeed) % 1f);
			float stars01EffectVal = songEffectStars01.currectEffectPattern.effectCurve.Evaluate(_stars01BeatProgress);

			// The negated curve value goes to both star materials so they pulse together.
			songEffectStars01.effectMaterial.SetFloat(_beatProgressionID, -stars01EffectVal);
			songEffectStars01.effectMaterial02.SetFloat(_beatProgressionID, -stars01EffectVal);

			if(!_isSwitchingSong)
			{
				// Outside a switch the colour fades from previous to target at 4 per second,
				// capped at 1.
				songEffectStars01.colorLerpT = Mathf.Min( songEffectStars01.colorLerpT + Time.deltaTime * 4f, 1f);
				_stars01ColorLerp = Color32.Lerp(songEffectStars01.previousColor, songEffectStars01.currectEffectPattern.targetColor, songEffectStars01.colorLerpT);
			}
			else
			{
				// During a switch the colour follows the brain instrument's spin time directly;
				// Color32.Lerp clamps it to 0..1.
				_stars01ColorLerp = Color32.Lerp(_colorOnSwitch, _targetColorOnSwitch, _brainInteractionInstrument.GetCurrentSpinTime());
			}
			
			// The second material gets a colour part way from the start colour toward the current
			// one, e.g. halfway with the default multiplier of 0.5.
			Color32 songEffect02ColorLerp = Color32.Lerp(songEffectStars01.startColor, _stars01ColorLerp, songEffectStars01.effectMaterial02AlphaMultiplier);

			songEffectStars01.effectMaterial.SetColor(_colorID, _stars01ColorLerp);
			songEffectStars01.effectMaterial02.SetColor(_colorID, songEffect02ColorLerp);

			// Star size follows starSizeCurve only while the brain is spinning and falls back to
			// 0.1 otherwise.
			if(_brainInteractionInstrument.IsSpinning())
			{
				float spinTime = _brainInteractionInstrument.GetCurrentSpinTime();
				songEffectStars01.effectMaterial.SetFloat(_starSizeID, starSizeCurve.Evaluate(spinTime));
			}
			else
			{
				songEffectStars01.effectMaterial.SetFloat(_starSizeID, 0.1f);
			}
		}

		if(_monsterInteractionRef.instrumentsAreActive)
		{
			// Rest level is 0.6 times pitch; the target rises toward it at 1 per second and falls
			// toward it at ambienceLightReturnSpeed, stopping exactly on it, e.g. from 0 to 0.6 in
			// 0.6 s at pitch 1.
			float normalAmbienceLightValue = 0.6f * _currentPitch;
			
			if(_ambienceLightValueTarget < normalAmbienceLightValue)
			{
				_ambienceLightValueTarget += Time.deltaTime;
				
				if(_ambienceLightValueTarget > normalAmbienceLightValue)
					_ambienceLightValueTarget = normalAmbienceLightValue;
			}
			
			if(_ambienceLightValueTarget > normalAmbienceLightValue)
			{
				_ambienceLightValueTarget -= (Time.deltaTime * ambienceLightReturnSpeed);
				
				if(_ambienceLightValueTarget < normalAmbienceLightValue)
					_ambienceLightValueTarget = normalAmbienceLightValue;
			}
			
			// The pulse value chases its target at 8 times deltaTime while the target decays, so
			// each beat flashes and fades.
			_extraAmbienceOnBeatValue = Mathf.Lerp(_extraAmbienceOnBeatValue, _extraAmbienceOnBeatTarget, 8f * Time.deltaTime);
			if(_extraAmbienceOnBeatTarget > 0f)
				_extraAmbienceOnBeatTarget -= Time.deltaTime;

			
			// Same phase as the star effect, so the hue curve stays in step with the stars.
			float t = (_beatProgression * songEffectStars01.currectEffectPattern.effectSpeed) % 1f;
			float ambienceHueOffsetVal = songEffectStars01.currectEffectPattern.ambienceHueOffsetCurve.Evaluate(t);

			if(!_isSwitchingSong)
			{
				_ambienceHueOffset = Mathf.Lerp(_ambienceHueOffset, _targetAmbienceHueOffsetOnSwitch + ambienceHueOffsetVal, Time.deltaTime * 2f);
			}
			else
			{
				// During a switch the hue moves from the captured offset to the new base plus
				// curve by spin time, instead of easing.
				_ambienceHueOffset = Mathf.Lerp(_ambienceHueOffsetOnSwitch, _targetAmbienceHueOffsetOnSwitch + ambienceHueOffsetVal, _brainInteractionInstrument.GetCurrentSpinTime());
			}
		}

		// These writes run every frame, even while instruments are inactive, so the light keeps
		// settling toward its last target plus pulse.
		_ambienceLightValue = Mathf.Lerp(_ambienceLightValue, _ambienceLightValueTarget + _extraAmbienceOnBeatValue, 4f * Time.deltaTime);
		
		basementBackground.SetFloat(_ambienceLightValueID, _ambienceLightValue);
		basementBackground.SetFloat(_ambienceHueOffsetID, _ambienceHueOffset);

		_monsterRendering.SetMonsterShadowMaterial(_ambienceHueOffset, _ambienceLightValue);
	}

	public override void LateTick()
	{
		// Skipped during a switch so the switch animation's positions are left untouched.
		if(_isSwitchingSong)
			return;

		
		float beatShakeT = (leftEarInstrument.GetRepositionOverMaxClamp() + rightEarInstrument.GetRepositionOverMaxClamp()) * .5f;
		
		_smoothBeatShakeWeight = Mathf.Lerp(_smoothBeatShakeWeight, beatShakeT, 4f * Time.deltaTime);
		
		for(int i = 0; i < beatTransforms.Length; i++)
		{
			BeatAnimationTransform beatTransform = beatTransforms[i];
			
			// A weight of 0 pins each transform at rest, 1 keeps the animated position, and values
			// between pull the animation toward rest.
			beatTransform.transform.localPosition =  Vector3.Lerp(beatTransform.initLocalPosition, beatTransform.transform.localPosition, _smoothBeatShakeWeight);
		}
	}
}
