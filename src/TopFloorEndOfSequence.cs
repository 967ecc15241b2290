/*
 * Runs one end-of-sequence visual effect as a four-step state machine (None, Intro, Middle, Outro)
 * advanced by _Tick. StartSequence fades the manager's back quad in to backgroundColor, and when
 * that fade completes the middle phase hides the scene background object and the back quad and
 * starts every particle effect. StopSequence shows the background again, fades the front quad to
 * backgroundColor over one second and fades the particles out. When the front fade completes, the
 * back quad takes over, fading from backgroundColor to transparent while the particles stop, and
 * the sequence returns to None once that fade is done. Setup must run before StartSequence because
 * it fetches the manager whose quads every phase uses.
 */
using UnityEngine;

[System.Serializable]

public class TopFloorEndOfSequence : MasterBehaviour
{
  [Header("Config")]

  public TopFloorEndOfSequenceManager.SequenceType sequenceType = TopFloorEndOfSequenceManager.SequenceType.None;
  public Color backgroundColor;
  public Color lightingOverlayColor;
    
  

  [Header("Particles")]
  
  public TopFloorEndOfSequenceParticles[] particles;

  protected float _sequenceTime = 0.0f;
  bool _isRunning = false;

  public float fadeTime = 4.0f;

  protected State _state = State.None;
  protected TopFloorEndOfSequenceManager _manager;


  bool _frontQuadFadeDone = false;

  public override void Setup ()
  {
    base.Setup();
   _manager = Game.Instance.topFloor.endOfSequenceManager;

    
  }

  public override void _Tick ()
  {
    base._Tick();

    if (_state != State.None)
    {
      // _sequenceTime and OnSequenceUpdate advance on every tick while any phase is active,
      // including Middle, which has no exit of its own and waits for StopSequence.
      _sequenceTime += Time.deltaTime;
      OnSequenceUpdate();

    }

    // The else-if allows at most one phase change per tick.
    if (_state == State.Intro && IsStartFinnished())
    {
      _state = State.Middle;
      OnMiddleStart();
    }

    else if (_state == State.Outro && IsOutroFinished())
    {
      _state = State.None;
      _isRunning = false;
      OnSequenceStop();
    }

    // Runs once per outro, because the flag blocks repeats. IsOutroFinished also needs the flag,
    // so the outro can only end after the front quad has been swapped for the back quad. Because
    // this block follows the Outro check, that finish is detected on a later tick at the earliest.
    if (_state == State.Outro && _manager.fadingQuadFront.IsFadingDone() && _frontQuadFadeDone == false)
    {
        _manager.fadingQuadFront.Hide();
        _manager.fadingQuadBack.Show();
        Color newColor = backgroundColor;
        newColor.a = 0.0f;
        _manager.fadingQuadBack.FadeFromAndToColor(backgroundColor, newColor, fadeTime);

        for(int i=0;i<particles.Length;i++)
        {
            particles[i].StopSequence();
        }
        
        _frontQuadFadeDone = true;
    }
  }

  public void StartSequence ()
  {
    _sequenceTime = 0.0f;
    _state = State.Intro;
    _isRunning = true;
      
    OnSequenceStart();
    OnIntroStart();

  }

  public void StopSequence()
  {
    _state = State.Outro;
    OnOutroStart();
  }

  protected virtual void OnSequenceStart ()
  {


  }

  protected virtual void OnSequenceUpdate ()
  {
  }

  protected virtual void OnSequenceStop ()
  {
  }

  protected virtual void OnIntroStart ()
  {
    _manager.fadingQuadBack.FadeToColor(backgroundColor, fadeTime);
  }

  protected virtual bool IsStartFinnished ()
  {
    return _manager.fadingQuadBack.IsFadingDone();
  }

  protected virtual void OnMiddleStart ()
  {
    Game.Instance.topFloor.backgroundColor.gameObject.SetActive(false);
    _manager.fadingQuadBack.Hide();

    for(int i=0;i<particles.Length;i++)
    {
        particles[i].StartSequence();
    }

    

  }

  protected virtual void OnOutroStart ()
  {

      Game.Instance.topFloor.backgroundColor.gameObject.SetActive(true);

      _manager.fadingQuadFront.FadeToColor(backgroundColor, 1.0f);


      for(int i=0;i<particles.Length;i++)
      {
          particles[i].FadeOutSequence();
      }

    // Cleared here so that each outro performs its own front-to-back quad handoff.
    _frontQuadFadeDone = false;

   
  }

  protected virtual bool IsOutroFinished ()
  {
    return _frontQuadFadeDone && _manager.fadingQuadBack.IsFadingDone();
  }


  public bool HasFullyStopped ()
  {
    return _state == State.None;
  }


  protected enum State
  {
    None,
    Intro,
    Middle,
    Outro
  }

}
