/*
 * Coordinates the end of a puzzle. It picks a TopFloorEndOfSequence by type and then steps a State
 * machine in LateTick: travellers eat, the food disappears, the travellers stop eating, show their
 * pattern, the visual sequence stops, and the ending ritual plays. Each state first waits its
 * configured delay, because SetState puts _stateTime at minus that delay and the state's one-time
 * actions fire on the tick it crosses zero. StartSequence runs the chain up to Eating, which waits
 * for an outside StopSequence call. The fading quads are held here for the sequences, particles
 * and ritual to share.
 */
using UnityEngine;

public class TopFloorEndOfSequenceManager : MasterBehaviour
{
  public TopFloorEndOfSequence[] sequences;
  [System.NonSerialized]



  TopFloorEndOfSequence _selectedSequence;
  [System.NonSerialized]
  TopFloorPlateManager _plateManager;
  [System.NonSerialized]
  TopFloorMusicSequencer _musicSequencer;

  public TopFloorEndOfSequenceFadingQuad fadingQuadBack;
  public TopFloorEndOfSequenceFadingQuad fadingQuadFront;

  public TopFloorEndOfSequenceFadingQuad overlayLightingQuad;

  [Header("Debug")]

  public SequenceType sequenceType;

  TopFloorMonsterManager _travellersManager;
  TopFloorMagicObjectSelector _magicObjectSelector;
  TopFloorEnterRoomRitual _enterRoomRitual;

  State _state;
  float _stateTime;

  [Header("State delays")]

  public StateInfo[] stateInfos;

  TopFloorMonsterEatingOption _eatingOption;

  [Header("Ending events configuration")]
  public float platesOnAirTime = 0.5f;
  public float platesOnTableTime = 1.4f;
  public float startOfTransitionToSelectedShape = 3.76f;

  float _endRitualAnimationTime = -1.0f;

  public override void Setup ()
  {
    TopFloor topFloor = Game.Instance.topFloor;
    _magicObjectSelector = topFloor.magicObjectSelector;
    _travellersManager = topFloor.travellersManager;
    _enterRoomRitual = topFloor.enterRoomRitual;
    _plateManager = topFloor.plateManager;
    _musicSequencer = topFloor.musicSequencer;
  }

  public override void LateTick ()
  {
    if (_state != State.None)
    { 
      float lastStateTime = _stateTime;
      _stateTime += Time.deltaTime;

      // True on exactly one tick per state. For example, a 0.5 s delay starts at -0.5, and the
      // first tick that lifts the time above 0 triggers. With a zero delay, the first tick
      // triggers because the previous value 0 counts as not started.
      bool justTriggered = lastStateTime <= 0.0f && _stateTime > 0.0f;

      if(_stateTime >= 0.0f) //Process after the delay
      {
        switch (_state)
        {
          // StartingEndSequence and FoodDisappearing do nothing but wait out their delay before
          // moving on.
          case State.StartingEndSequence:
            SetState(State.Eating);
            break;

          // Eating has no exit here; only StopSequence leaves it.
          case State.Eating:
            if (justTriggered){
              _travellersManager.StartEating(_eatingOption);
              _plateManager.StartEating();
            }
            break;

          case State.FoodDisappearing:
            SetState(State.TravellersStoppingEating);
            break;

          case State.TravellersStoppingEating:
            if (justTriggered){
              _travellersManager.StopEating();
            }
            
            if (_travellersManager.HasFullyStoppedEating())
            {
              SetState(State.TravellersShowingPattern);
            }
            break;

          case State.TravellersShowingPattern:
            if (justTriggered){
              _travellersManager.ShowPattern();
              AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.traveler_patternAppear);
            } 

            if (_travellersManager.HasFullyStoppedShowingPattern())
            {
              SetState(State.StoppingEndSequence);
            }
            break;

          case State.StoppingEndSequence:
            if (justTriggered){ _selectedSequence.StopSequence(); }
            
            if (_selectedSequence.HasFullyStopped())
            {
              _enterRoomRitual.StartEndRitual();
              _magicObjectSelector.OnEndingRitualStarted();
              Game.Instance.topFloor.window.CloseWindow();
              _musicSequencer.NextPuzzleTrackSequence();
              SetState(State.DoingEndingRitual);
            }
            break;

          case State.DoingEndingRitual:

            // The ritual clock is reset only on entry, and each threshold below fires once, on the
            // tick the clock first crosses it. For example, with platesOnAirTime 0.5 the mask is
            // shown on the tick that passes 0.5 s.
            if (justTriggered){ _endRitualAnimationTime = 0.0f; }
            float lastEndRitualTime = _endRitualAnimationTime;
            _endRitualAnimationTime += Time.deltaTime;

            if (lastEndRitualTime < platesOnAirTime && _endRitualAnimationTime >= platesOnAirTime)
            {
              _enterRoomRitual.ShowMagicObjectMask();
            }

            if (lastEndRitualTime < platesOnTableTime && _endRitualAnimationTime >= platesOnTableTime)
            {
              _magicObjectSelector.HideMagicObject();
              _enterRoomRitual.HideMagicObjectMask();
            }

            // The ritual object reports not animating once its animation finishes, which ends the
            // whole chain.
            if ( !_enterRoomRitual.IsAnimating() )
            {
              _magicObjectSelector.OnEndingRitualEnded(_enterRoomRitual.mainObjectRenderer.transform.position);
              SetState(State.None);
            }

            break;

          
        }
      }
  
    }
 }

  void SetState (State state)
  {
    _state = state;
    // stateInfos is indexed by the enum's numeric value, so it needs one entry per State in
    // declaration order (eight, None through DoingEndingRitual). The entry's own state field is
    // not consulted.
    _stateTime = -stateInfos[(int)_state].startDelay;
  }

  /// <summary>
  /// The sequence must be selected before it is started. The eating option is stored here and used
  /// only when Eating triggers.
  /// </summary>
  public void StartSequence(SequenceType sequenceType, TopFloorMonsterEatingOption eatingOption = TopFloorMonsterEatingOption.SendOutEyes)
  {
    SetSequence(sequenceType);
    _selectedSequence.StartSequence();
    _plateManager.StartEndSequence();
    _eatingOption = eatingOption;
    SetState(State.StartingEndSequence);
  }

  public void StopSequence ()
  {
    _plateManager.StopEating();
    SetState(State.FoodDisappearing);
  }

  /// <summary>
  /// Uses the first sequence with a matching type. If none matches it falls back to sequences[0],
  /// so the array must not be empty.
  /// </summary>
  void SetSequence (SequenceType sequenceType)
  {
    for (int i = 0; i < sequences.Length; i++)
    {

      if (sequences[i].sequenceType == sequenceType)
      {
       
        _selectedSequence = sequences[i];
        return;
      }
    }

    _selectedSequence = sequences[0];
  }

  public enum SequenceType
  {
    None,
    Spacial,
    Phase,
    Fl3x
  }

  public enum State
  {
    None,
    StartingEndSequence,
    Eating,
    FoodDisappearing,
    TravellersStoppingEating,
    TravellersShowingPattern,
    StoppingEndSequence,
    DoingEndingRitual
  }

  [System.Serializable]
  public class StateInfo
  {
    public State state;
    public float startDelay;
  }
}
