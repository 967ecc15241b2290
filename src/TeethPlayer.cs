/*
 * Turns the monster's teeth into a playable instrument. Init binds each PlayableTooth to a bone:
 * entries below upperTeethCount go to the upper jaw and the rest to the lower. Each tooth gets a
 * collider, a kinematic rigidbody and its own panned audio source. Teeth, gums and inner mouth
 * start hidden until SwitchToPlayableTeeth shows them. TryPlayNote starts a note on the first
 * tooth a touch hits and fires particles and a monster reaction. LateTick fades released notes and
 * animates press rotations, and TryRemoveTouchFromTeeth ends a touch's ownership of a note.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;

public class TeethPlayer : MasterBehaviour
{
    public Transform upperTeethParent;
    public Transform lowerTeethParent;

    public SkinnedMeshRenderer upperGumRenderer;
    public SkinnedMeshRenderer lowerGumRenderer;
    public SkinnedMeshRenderer innerMouthRenderer;

    public int upperTeethCount = 8;
    public int lowerTeethCount = 10;
    public PlayableTooth[] playableTeeth;

    public AudioMixerGroup mixerGroup;

    public AnimationCurve panCurve;
    public AnimationCurve pressRotationCurve;

    public float pressRotationTime = 0.5f;
    public float releaseRotationTime = 0.2f;

    [System.NonSerialized]
    private BasementSongSequencer _songSequencer;
    [System.NonSerialized]
    private ParticleSystem _teethMusicalParticles;
    [System.NonSerialized]
    private BasementMonsterAnimation _monsterAnimation;

    public override void Init()
    {   
        // Outside play mode nothing is set up, so the component additions and reparenting below
        // happen only at play time.
        if (Application.isPlaying == false)
        {
            return;
        }

        _songSequencer = RootBehaviour<Game>.Instance.basement.songSequencer;
        _teethMusicalParticles = RootBehaviour<Game>.Instance.basement.teethMusicalParticles;
        _monsterAnimation = RootBehaviour<Game>.Instance.basement.basementMonster.monsterAnimation;

        for (int i = 0; i < playableTeeth.Length; i++)
        {
            Transform parent;

            float pan = 0.0f;
            Vector3 rotDirection;
            // Pan comes from the tooth's index within its own row. With 8 upper teeth, index 4
            // evaluates panCurve at 0.5; with 10 lower teeth, index 13 evaluates it at 0.3. Upper
            // teeth rotate about +X and lower teeth about -X.
            if (i < upperTeethCount)
            {
                pan = panCurve.Evaluate((float)i / (float)upperTeethCount);    
                parent = upperTeethParent;
                rotDirection = Vector3.right;
            }
            else
            {
                pan = panCurve.Evaluate((float)(i - upperTeethCount) / (float)lowerTeethCount);    
                parent = lowerTeethParent;
                rotDirection = -Vector3.right;
            }

            var tooth = playableTeeth[i];
            tooth.Initialize(parent, this, _songSequencer, mixerGroup, pan, rotDirection);
        }

        // Gums and inner mouth stay hidden until SwitchToPlayableTeeth.
        upperGumRenderer.enabled = false;
        lowerGumRenderer.enabled = false;

        innerMouthRenderer.enabled = false;
    }

    /// <summary>
    /// Every tooth updates every frame, so released notes keep fading and teeth keep rotating back
    /// with no touch present.
    /// </summary>
    public override void LateTick()
    {
        for (int i = 0; i < playableTeeth.Length; i++)
        {
            var tooth = playableTeeth[i];
            tooth.PlayNoteUpdate();
        }
    }

    /// <summary>
    /// Stops at the first tooth whose TryPlayNote returns true, so one call triggers at most one
    /// note. Teeth before it still update their hold state; teeth after it do not.
    /// </summary>
    public bool TryPlayNote(STTouch touch)
    {
        for (int i = 0; i < playableTeeth.Length; i++)
        {
            var tooth = playableTeeth[i];
            if (tooth.TryPlayNote(touch))
            {
                // Particles go halfway between the tooth and the touch's point at depth 4, taking
                // that point's z.
                Vector3 touchPos = touch.ScreenPositionAtZ(4.0f);
                Vector3 particlePos = (tooth.toothTransform.position + touchPos) / 2.0f;
                particlePos.z = touchPos.z;
                _teethMusicalParticles.transform.position = particlePos;
                _teethMusicalParticles.Play(true);
                
                _monsterAnimation.PlayTeethReaction();
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every tooth is given the touch, and only the tooth owning it clears its state.
    /// </summary>
    public void TryRemoveTouchFromTeeth(STTouch touch)
    {
        for (int i = 0; i < playableTeeth.Length; i++)
        {
            var tooth = playableTeeth[i];
            tooth.TryRemoveTouch(touch);
        }
    }

    public bool IsTouchingTooth(STTouch touch)
    {
        for (int i = 0; i < playableTeeth.Length; i++)
        {
            var tooth = playableTeeth[i];
            if (tooth.IsTouchingTooth(touch))
            {
                return true;
            }
        }

        return false;
    }

    public void SwitchToPlayableTeeth()
    {
        upperGumRenderer.enabled = true;
        lowerGumRenderer.enabled = true;
        innerMouthRenderer.enabled = true;

        for (int i = 0; i < playableTeeth.Length; i++)
        {
            var tooth = playableTeeth[i];
            tooth.toothGO.SetActive(true);
        }
    }

    /// <summary>
    /// Per-tooth state. _touch is the touch that owns the note, and it survives sliding off and
    /// back on. _hasTouchOnNote says whether a touch is over the tooth right now, and it drives
    /// volume and press rotation.
    /// </summary>
    [Serializable]
    public class PlayableTooth
    {
        [Header("References")]
        public string toothName;
        public BoneHookupEnum toothHookup;
        public AudioClip toothNote;

        [NonSerialized]
        public GameObject toothGO;
        [NonSerialized]
        public Transform toothTransform;
        [NonSerialized]
        public Collider toothCollider;
        [NonSerialized]
        private TeethPlayer _teethPlayer;
        private AudioSource _audioSource;
        private STTouch _touch;
        private bool _hasTouchOnNote;
        private float _touchVelocity;
        private float _touchT;
        private Quaternion _initialRotation;
        private Vector3 _rotationDirection;

        public void Initialize(Transform parent, TeethPlayer teethPlayer, BasementSongSequencer songSequencer, AudioMixerGroup mixerGroup, float pan, Vector3 rotationDir)
        {
            // Without an explicit hookup, the bone is found by parsing toothName.
            if (toothHookup == BoneHookupEnum.none)
            {
                toothHookup = RootBehaviour<Game>.Instance.basement.basementMonster.monsterBoneHookup.ParseHookupEnum(toothName);
            }

            toothTransform = RootBehaviour<Game>.Instance.basement.basementMonster.monsterBoneHookup.GetBone(toothHookup);
            // If no bone is found, setup stops here and the tooth's other references stay unset.
            if (toothTransform == null)
            {
                return;
            }

            toothTransform.parent = parent;
            toothGO = toothTransform.gameObject;
            // The box collider is grown by 0.1 in x and 0.15 in y beyond its default size,
            // widening the touch target.
            toothCollider = toothGO.AddComponent<BoxCollider>();
           
            (toothCollider as BoxCollider).size = (toothCollider as BoxCollider).size + new Vector3(0.1f, 0.15f);
            
            Rigidbody rigidbody = toothGO.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;

            _teethPlayer = teethPlayer;
            // Each tooth has its own AudioSource on the song sequencer's GameObject. With
            // spatialBlend 0 it is fully 2D, so panStereo alone places it.
            _audioSource = songSequencer.gameObject.AddComponent<AudioSource>();
            _audioSource.clip = toothNote;
            _audioSource.spatialBlend = 0.0f;
            _audioSource.panStereo = pan;
            _audioSource.outputAudioMixerGroup = mixerGroup;

            _initialRotation = toothTransform.localRotation;

            _rotationDirection = rotationDir;

            toothGO.SetActive(false);
        }

        public bool IsTouchingTooth(STTouch touch)
        {
            RaycastHit hit;
            if (toothCollider.Raycast(touch.ToRay(), out hit, 100.0f))
            {
                return true;
            }

            return false;
        }

        public bool TryPlayNote(STTouch touch)
        {
            RaycastHit hit;
            if (toothCollider.Raycast(touch.ToRay(), out hit, 100.0f))
            {
                // A note starts when no touch owns the tooth, or when the owning touch slid off
                // and returns. Play is called only if the source stopped. Time is rewound only
                // when no touch owned the tooth, so sliding back onto a still-sounding tooth
                // continues the note and returns false.
                if (_touch == null || !_hasTouchOnNote)
                {
                    bool didPlay = false;

                    if (_audioSource.isPlaying == false)
                    {
                        _audioSource.Play();
                        didPlay = true;
                    }

                    if (_touch == null)
                    {
                        _audioSource.time = 0.0f;
                        didPlay = true;
                    }

                    _touchVelocity = 1.0f;
                    _audioSource.volume = 1.0f;

                    _hasTouchOnNote = true;

                    // The touch that lands here becomes the owner, replacing any earlier touch
                    // that had slid off.
                    _touch = touch;

                    
                    return didPlay;
                }
                else
                {
                    _touchVelocity = 1.0f;
                    _audioSource.volume = 1.0f;

                    _hasTouchOnNote = true;
                    return false;
                }
            }
            else
            {
                // A miss releases the tooth for this frame, which starts its fade and release
                // rotation, but keeps _touch so a return does not rewind the clip.
                _hasTouchOnNote = false;
                return false;
            }
        }

        public void PlayNoteUpdate()
        {
            if (_hasTouchOnNote)
            {
                _touchVelocity = 1.0f;
                _audioSource.volume = _touchVelocity;
            }
            else
            {
                if (_touchVelocity > 0.0f)
                {
                    // The fade runs at 4 per second: from full volume, the note stops after 0.25
                    // s, about 15 frames at 60 fps.
                    _touchVelocity -= Time.deltaTime * 4.0f;
                    _audioSource.volume = _touchVelocity;
                    if (_touchVelocity < 0.0f)
                    {
                        _touchVelocity = 0.0f;
                        _audioSource.Stop();
                    }
                }
            }
        
            if(_hasTouchOnNote)
            {
                // _touchT goes from 0 to 1 over pressRotationTime while held, and back over
                // releaseRotationTime when released (0.5 s and 0.2 s by default). The curve value
                // is an angle in degrees about the row's axis, applied on top of the initial
                // rotation.
                if(_touchT < 1.0f)
                {
                    _touchT += Time.deltaTime / _teethPlayer.pressRotationTime;
                    if(_touchT > 1.0f)
                    {
                        _touchT = 1.0f;
                    }

                    float value = _teethPlayer.pressRotationCurve.Evaluate(_touchT);
                    toothTransform.localRotation = _initialRotation * Quaternion.AngleAxis(value, _rotationDirection);
                }
            }
            else
            {
                if(_touchT > 0.0f)
                {
                    _touchT -= Time.deltaTime / _teethPlayer.releaseRotationTime;
                    if(_touchT < 0.0f)
                    {
                        _touchT = 0.0f;
                    }

                    float value = _teethPlayer.pressRotationCurve.Evaluate(_touchT);
                    toothTransform.localRotation = _initialRotation * Quaternion.AngleAxis(value, _rotationDirection);
                }
            }
        }

        public void TryRemoveTouch(STTouch touch)
        {
            // Only the owning touch clears the tooth; other touches leave it unchanged.
            if (touch == _touch)
            {
                _touch = null;
                _hasTouchOnNote = false;
            }
        }
    }
}
