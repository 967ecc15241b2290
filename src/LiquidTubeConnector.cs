/*
 * Feeds liquid from the mixing flask through a tube into a balloon hanging from endJoint, and
 * hands the balloon on when pouring stops. Each Tick attaches a fresh pooled balloon when none
 * hangs, then advances a two-value colour band in the tube shader. Fill is called every frame
 * while pouring and sets _isFilling, which Tick consumes and clears, so pouring lasts only while
 * those calls keep coming. The balloon is filled only once the band's end reaches 1. When the
 * band's start catches up after pouring stops, ReleaseBall sends the balloon off.
 */
using UnityEngine;

public class LiquidTubeConnector : LiquidFillable
{
    [Header("Refs")]
    public Joint endJoint;

    public LiquidContainer liquidContainer;
    public ShootablePool shootablePool;

    public Renderer insideLiquidRenderer;

    public Transform parentPivot;
    private Laboratory _laboratory;

    [Header("Audio")] public AnimationCurve FillSoundCurve;
    
    private LiquidContainer _containerToFill;

    #region inside liquid shader props

    private int _colorStartID;
    private int _colorEndID;
    private int _timePannerID;

    #endregion

    /// <summary>
    /// _colorStart and _colorEnd are the tube shader's band limits in 0..1; start at 1 with end at
    /// 0 is the idle state, and _colorEnd reaching exactly 1 is what lets Tick fill the balloon.
    /// </summary>
    private float _colorStart = 1.0f;
    private float _colorEnd;

    /// <summary>
    /// Frame number of the last Fill call; a gap of more than one frame marks the start of a new
    /// pour.
    /// </summary>
    private float _lastFillFrame;

    private bool _isFilling;

    /// <summary>
    /// True once the current balloon has had its first filling frame; after that the mix is no
    /// longer passed and the flask's look is no longer copied to it.
    /// </summary>
    private bool _hasMixed;

    private Liquid _fillingLiquid;
    private LabMix _fillingMix;

    private Quaternion _originalLocalRotation;

    private Liquid _emptyLiquid;
    private Flask _flask;

    private SASource _balloonFillLoop;
    private SASource _flaskEmptying;

    private LabMix trackerRecipe;
    /// <summary>
    /// Guards the potion tracking event; cleared when the event is sent and set again when a mixed
    /// balloon is released.
    /// </summary>
    private bool _hasRecipe = true;

    #region explosion params

    private float _explosionTimer;
    private float _explosionForce;

    #endregion

    private float _bubbleSpeed;

    public override void Setup()
    {
        _colorStartID = Shader.PropertyToID("_ColorStart");
        _colorEndID = Shader.PropertyToID("_ColorEnd");
        _timePannerID = Shader.PropertyToID("_TimePanner");
        _originalLocalRotation = trans.localRotation;
        // Translucent white liquid used when Fill is called with no liquid, which happens once the
        // flask has run dry.
        _emptyLiquid = new Liquid();
        _emptyLiquid.color = new Color(1.0f, 1.0f, 1.0f, 0.2f);

        _laboratory = RootBehaviour<Game>.Instance.laboratoryRoom;
        _flask = _laboratory.mainFlask;

        _bubbleSpeed = insideLiquidRenderer.material.GetFloat("_BubbleSpeed");
    }

    public override void Tick()
    {
        if (_containerToFill != null)
        {
            // Keys F and G pour into or drain the hanging balloon straight from the keyboard,
            // without the flask.
            if (Input.GetKey(KeyCode.F))
            {
                Fill();
            }
            else if (Input.GetKey(KeyCode.G))
            {
                _containerToFill.Empty(Time.deltaTime, LiquidContainer.DisappearDirectionEnum.None);
            }
        }
        else
        {
            // While no balloon hangs, one is requested on every Tick; null means the pool gave
            // none this frame.
            ShootableLiquidObject balloon = shootablePool.CreateNewShootable(liquidContainer.liquid);
            if (balloon != null)
            {
                // The balloon becomes a physical, non-trigger body so it can swing from the joint,
                // while its shootable behaviour stays disabled as it hangs.
                balloon.enabled = false;
                Rigidbody rigidbody = balloon.GetComponent<Rigidbody>();
                rigidbody.isKinematic = false;
                balloon.colliderRef.isTrigger = false;

                _containerToFill = balloon.GetComponent<LiquidContainer>();
                if (_containerToFill != null)
                {
                    _hasMixed = false;

                    _containerToFill.transform.position = endJoint.transform.position;
                    _containerToFill.transform.rotation = Quaternion.identity;

                    LiquidBalloon liquidBalloon = _containerToFill.GetComponent<LiquidBalloon>();
                    // The pooled balloon is drained to empty and tinted with the empty colour
                    // before it is attached, so a reused balloon carries no old liquid. It gets a new
                    // mix, as the monster may still hold the old one from its throw.
                    liquidBalloon.Empty(liquidBalloon.liquidCapacity, LiquidContainer.DisappearDirectionEnum.None);
                    liquidBalloon.labMix = new LabMix();
                    liquidBalloon.connectedJoint = endJoint;
                    liquidBalloon.SetColor(_emptyLiquid.color);

                    endJoint.connectedBody = rigidbody;
                }
            }
        }

        Quaternion newLocalRotation = _originalLocalRotation;

        if (_isFilling)
        {
            // While pouring, the band's end advances at 5 per second, so from 0 it reaches 1 after
            // 0.2 s; the start is held at 0 and the flag cleared, so the next Fill call must set
            // it again.
            _colorEnd = Mathf.MoveTowards(_colorEnd, 1.0f, Time.deltaTime * 5.0f);
            _colorStart = 0.0f;
            _isFilling = false;

            // A small random tilt makes the tube jitter while liquid runs through it.
            newLocalRotation *= Quaternion.Euler(Utils.RandomDirection() * 0.2f);
        }
        else
        {
            // After pouring stops, the start chases the end at 2 per second: from 0 it needs 0.5 s
            // to reach 1, then the band goes back to idle and the balloon is released.
            if (_colorStart < 1.0f)
            {
                _colorStart = Mathf.MoveTowards(_colorStart, 1.0f, Time.deltaTime * 2.0f);
                _colorEnd = Mathf.MoveTowards(_colorEnd, 1.0f, Time.deltaTime * 2.0f);
                if (_colorStart == 1.0f)
                {
                    _colorEnd = 0.0f;
                    ReleaseBall();
                }
            }
        }

        // The explosion shake is multiplied onto the rest rotation on top of any fill jitter.
        if (_explosionTimer > 0.0f)
        {
            _explosionTimer -= Time.deltaTime;

            newLocalRotation *= Quaternion.Euler(Utils.RandomDirection() * _explosionForce);
        }

        transform.localRotation = newLocalRotation;

        // Exact equality works because MoveTowards lands exactly on its target.
        bool hasFilled = _colorEnd == 1.0f;
        if (_containerToFill != null && hasFilled)
        {
            // Only on the first filling frame of this balloon is the flask's look copied to its
            // material, and only if the flask still holds liquid.
            if (!_hasMixed && _flask.GetNormalizedLiquidLevel() > 0.0f)
            {
                _flask.GetRenderInfo().ApplyToMaterial(
                    _containerToFill.GetComponent<LiquidBalloon>().GetLiquidMaterial());
            }

            // The mix is passed only on that first frame; later frames add liquid without it.
            _containerToFill.Fill(Time.deltaTime, _fillingLiquid, _hasMixed ? null : _fillingMix);

            // _hasRecipe is reset when a mixed balloon is released, so the potion event is sent
            // once per balloon that gets a mix.
            if(_hasRecipe && _fillingMix.ToString() != "")
            {
                Tracking.SendEvent(Tracking.UserCreatedPotionBall, "Location Name",
                    SingleBehaviour<LevelManager>.Instance.GetCurrentLevel().levelName, "Potion Ingredient",
                    _fillingMix.ToString());
                _hasRecipe = false;
            }
            
            _hasMixed = true;
        }

        insideLiquidRenderer.material.SetFloat(_colorStartID, _colorStart);
        insideLiquidRenderer.material.SetFloat(_colorEndID, _colorEnd);
        insideLiquidRenderer.material.SetFloat(_timePannerID, (Time.time * _bubbleSpeed) % 1.0f);
    }

    public void Explode(float strength)
    {
        // Lerp clamps strength to 0..1: strength 0 gives 0.2 s of shake at 0.1, strength 1 gives
        // 0.5 s at 0.3, and 0.5 gives 0.35 s at 0.2.
        _explosionTimer = Mathf.Lerp(0.2f, 0.5f, strength);
        _explosionForce = Mathf.Lerp(0.1f, 0.3f, strength);
    }

    /// <summary>
    /// Detaches the hanging balloon through its own joint reference and returns its shootable, or
    /// null if none hangs; clearing _containerToFill makes the next Tick attach a new balloon.
    /// </summary>
    public ShootableLiquidObject ReleaseHangingBall()
    {
        ShootableLiquidObject shootable = null;

        if (_containerToFill)
        {
            shootable = _containerToFill.GetComponent<ShootableLiquidObject>();
            
            var balloon = shootable.GetComponent<LiquidBalloon>();
            balloon.connectedJoint.connectedBody = null;
            balloon.connectedJoint = null; // to prevent any odd wierdness in the future
        }

        _containerToFill = null;

        return shootable;
    }

    /// <summary>
    /// Called from Tick once the tube has drained. A balloon without combined liquid flies away;
    /// one with combined liquid is introduced by the pool as a shootable and rearms the potion
    /// event. A tutorial pan follows during the throwing tutorial when the camera controller
    /// reports ID 0.
    /// </summary>
    public void ReleaseBall()
    {
        if (_containerToFill != null)
        {
            endJoint.connectedBody = null;

            if (!_containerToFill.HasCombinedLiquid())
            {
                _containerToFill.GetComponent<LiquidBalloon>().FlyAway();
            }
            else
            {
                shootablePool.StartIntroduction(_containerToFill.GetComponent<ShootableLiquidObject>(), false);
                _hasRecipe = true;

                if (_laboratory.labSaveData.IsDoingThrowingTutorial() && _laboratory.cameraController.GetCameraCurrentID() == 0)
                {
                    _laboratory.labCCameraTargetController.DoTutorialPan();
                }
            }

            _containerToFill = null;
        }
    }

    /// <summary>
    /// Recycling and the balloon symbol flash happen only when the tube's own container holds
    /// liquid; the tube material takes the flask's look in every case.
    /// </summary>
    public override void FillStart()
    {
        if (liquidContainer.GetNormalizedLiquidLevel() > 0.0f)
        {
            shootablePool.TryRecycleFirstIfNeeded();
            RootBehaviour<Game>.Instance.laboratoryRoom.mixPanel.StartBalloonSymbolFlash();
        }

        _flask.GetRenderInfo().ApplyToMaterial(insideLiquidRenderer.material);
    }

    public override void Fill(Liquid liquid = null, LabMix mix = null)
    {
        // A gap of more than one frame means a new pour, which is ignored until the previous
        // pour's band end has been reset to 0, that is, until Tick has released that balloon.
        if (Time.frameCount - _lastFillFrame > 1.0f && _colorEnd != 0.0f)
        {
            return;
        }

        _fillingLiquid = liquid;
        _fillingMix = mix;

        _isFilling = true;

        // The tube colour is set only at the start of a pour; a null liquid takes the empty
        // liquid's colour.
        if (Time.frameCount - _lastFillFrame > 1.0f)
        {
            if (liquid != null)
            {
                insideLiquidRenderer.material.color = liquid.color;
            }
            else
            {
                _fillingLiquid = _emptyLiquid;
                insideLiquidRenderer.material.color = _fillingLiquid.color;
            }
        }

        _lastFillFrame = Time.frameCount;
        
        if (_containerToFill != null)
        {
            // The inflation loop's volume follows the balloon's fill level through FillSoundCurve;
            // both loops are kept going only while a balloon hangs.
            _balloonFillLoop = AudioManager.PlayLoop(AudioHub.lab.balloonInflatingLoop, _balloonFillLoop, 0f, FillSoundCurve.Evaluate(_containerToFill.GetNormalizedLiquidLevel()), float.MinValue);
            _flaskEmptying = AudioManager.PlayLoop(AudioHub.lab.mixFlaskEmptyingLook, _flaskEmptying, 0f);
        }

    }

    public override void FillEnd()
    {
    }

    public bool HasMixed()
    {
        return _hasMixed;
    }

    public LiquidContainer GetCurrentContrainerToFill()
    {
        return _containerToFill;
    }
}
