/*
 * Shows the ingredients of a mix as a row of symbols joined by plus signs. A new ingredient first
 * flashes in its own renderer while a light bulb is lit. When the flash ends, or another
 * ingredient arrives, a pooled symbol takes its place and slides into a slot in the row. Each
 * frame, Tick steps every active PooledMixSymbol through appear, idle, disappear and dead, lerps
 * it to its slot, and drops it once dead. Adding past maxIngredients sends the oldest ones to
 * disappear. Emptying the flask makes every symbol disappear, in an order set by the liquid's
 * direction. PooledMixSymbol reads its curves and times from this panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class MixPanel : MasterBehaviour
{
    [Header("Config")]
    public int maxIngredients = 5;
    public float ingredientSpacing = 0.54f;

    [Header("Animation")] 
    public AnimationCurve appearOffsetXCurve;
    public AnimationCurve appearCurve;
    public AnimationCurve disappearCurve,disappearTrashCurve;
    public AnimationCurve plusAppearCurve,plusDisappearCurve,plusDisappearTrashCurve;
    [Header("Refs")] 
    public GameObject symbolPrefab;
    public GameObject plusPrefab, removePrefab;
    public Transform initSymbolPosition;
    public MixSymbol[] symbols;
    public SpriteRenderer balloonSymbolRenderer;
    [Header("Balloon Symbol")] public float balloonSymbolFlashTime = 2.0f;
    public AnimationCurve balloonSymbolAlphaCurve;
    private bool _isFlashingBalloonSymbol;
    private float _currentBalloonFlashTime;
    
    
    public SpriteRenderer newIngredientRenderer;
    [Header("Flashing Ingredient")] public float newIngredientFlashTime = 2.0f;
    public AnimationCurve newIngredientAlphaCurve;
    public AnimationCurve newIngredientOffsetXCurve;


    /// <summary>
    /// Setup makes this many symbol/plus/remove object sets, and they are handed out in turn.
    /// </summary>
    public int symbolPoolCount = 10;

    public float appearTime = 0.5f;
    public float disappearTime = 0.5f, disappearPlusTime = 0.25f;

    
    
    
    /// <summary>
    /// While this button is pressed and ingredients are shown, the balloon symbol flash keeps
    /// looping.
    /// </summary>
    public MixingButton mixingToBalloonButton;
    private bool _isFlashingNewIngredient = false;
    private float _currentNewIngredientFlashTime = 0;
    private LabFluidComponentType _newIngredientType;
    private Transform _newIngredientTransform;
    private Vector3 _newIngredientInitLocalPos;
    
    /// <summary>
    /// _activeIngredients is in row order. Index 0 is the oldest and sits furthest right. Symbols
    /// that are fading out stay in the list until they are dead.
    /// </summary>
    private PooledMixSymbol[] _mixSymbolsPool;
    private List<PooledMixSymbol> _activeIngredients;
    /// <summary>
    /// Next pool slot to hand out. It wraps back to 0 after the last one.
    /// </summary>
    private int _currentPoolPointer;


    public override void Setup()
    {
        _activeIngredients = new List<PooledMixSymbol>();
        _mixSymbolsPool = new PooledMixSymbol[symbolPoolCount];

        for (int i = 0; i < _mixSymbolsPool.Length; i++)
        {
            GameObject symbolObject = Instantiate(symbolPrefab, transform);
            symbolObject.name = symbolPrefab.name + i;
            GameObject plusObject = Instantiate(plusPrefab, transform);
            plusObject.name = plusPrefab.name + i;
            GameObject removeObject = Instantiate(removePrefab, transform);
            removeObject.name = removePrefab.name + i;
            // Each pooled symbol owns its three objects for the life of the panel.
            _mixSymbolsPool[i] = new PooledMixSymbol(this, symbolObject, plusObject, removeObject);
        }
        
        balloonSymbolRenderer.enabled = false;
        newIngredientRenderer.enabled = false;
        lightBulb.sprite = lightBulbOff;
        lightHalo.enabled = false;
        // The flash renderer's starting local position is stored so the flash can move it by a
        // curve offset and put it back.
        _newIngredientTransform = newIngredientRenderer.transform;
        _newIngredientInitLocalPos = _newIngredientTransform.localPosition;
    }

    public override void Tick()
    {
        int killCount = 0;
        for (int i = 0; i < _activeIngredients.Count; i++)
        {
            PooledMixSymbol symbol = _activeIngredients[i];
            // Counts symbols that are fading out but not yet dead and not part of a flask
            // emptying.
            if (symbol.IsDisappearing() && !symbol.IsDead() && !symbol.IsEmptiedFromFlask())
            {
                killCount++;
            }
            else if(symbol.IsDead())
            {
                _activeIngredients.Remove(symbol);
                if (i > 0) i--;
            }
        }

        // If more than one symbol is fading out at once, the first killCount list entries end now
        // and the plus on the entry after each is removed, instead of each finishing its own
        // animation.
        if (killCount > 1)
        {
            for (int i = 0; i < killCount; i++)
            {
                _activeIngredients[i].KillNow();
                _activeIngredients[i+1].RemovePlusImmediate();
            }
        }
        
        for (int i = 0; i < _activeIngredients.Count; i++)
        {
            PooledMixSymbol symbol = _activeIngredients[i];
            // KeepUpdating moves the symbol's animation on and gives false once it is dead. Live
            // symbols lerp toward slot i.
            if (symbol.KeepUpdating())
            {
                 PositionActiveSymbol(symbol, i, false);
            }
            else
            {
                _activeIngredients.Remove(symbol);
                if (i > 0) i--;
            }
        }

        if (_isFlashingNewIngredient)
        {
            _currentNewIngredientFlashTime += Time.deltaTime;

            if (_currentNewIngredientFlashTime > newIngredientFlashTime)
            {
                // This commits the flashing ingredient to the row. The alpha and offset code below
                // still runs this frame with flashT above 1, on a renderer that is now disabled.
                EndAddNewIngredient();
            }

            float flashT = _currentNewIngredientFlashTime / newIngredientFlashTime;
            Color32 c = newIngredientRenderer.color;
            // The curve value maps to a byte: 1 gives 255, 0.5 gives 127.
            c.a = (byte)(newIngredientAlphaCurve.Evaluate(flashT) * 255.0f);
            newIngredientRenderer.color = c;

            float offsetX = newIngredientOffsetXCurve.Evaluate(flashT);
            _newIngredientTransform.localPosition = _newIngredientInitLocalPos + new Vector3(offsetX, 0);
            
            Color32 lightColor = lightHalo.color;
            lightColor.a = (byte)(lightHaloAlphaCurve.Evaluate(flashT) * 255.0f);
            lightHalo.color = lightColor;
        }

        if (_isFlashingBalloonSymbol)
        {
            _currentBalloonFlashTime += Time.deltaTime;

            // With balloonSymbolFlashTime 2, each time the loop restarts, the alpha curve resumes
            // at 0.666 / 2 = 0.333 of its length, not at 0.
            if (_currentBalloonFlashTime > balloonSymbolFlashTime)
            {
                if (mixingToBalloonButton.IsPressed() && _activeIngredients.Count > 0)
                {
                    _currentBalloonFlashTime = 0.666f;
                }
                else
                {
                    StopBalloonSymbolFlash();
                }
            }
            Color32 c = balloonSymbolRenderer.color;
            c.a = (byte) (balloonSymbolAlphaCurve.Evaluate(_currentBalloonFlashTime / balloonSymbolFlashTime) * 255.0f);
            balloonSymbolRenderer.color = c;
        }
    }

    public void SetLabMix(LabMix labMix)
    {
        // Each AddIngredient ends the previous flash. So every ingredient but the last is
        // committed to the row at once, and only the last one flashes.
        for (int i = 0; i < labMix.mix.Count; i++)
        {
            AddIngredient(labMix.mix[i]);
        }
    }
    
    public void AddIngredient(LabFluidComponentType componentType)
    {
        Sprite newIngredientSymbol = null;
        for (int i = 0; i < symbols.Length; i++)
        {
            MixSymbol symbol = symbols[i];
            // Matching is bitwise, so the first entry in symbols that shares any flag with
            // componentType wins, and the order of the array matters.
            if ((componentType & symbol.componentType) != 0)
            {
                newIngredientSymbol = symbol.spriteSymbol;
                break;
            }
        }

        // A type with no matching symbol is ignored, and no flash starts.
        if (newIngredientSymbol == null) return;

        StartAddNewIngredient(newIngredientSymbol, componentType);
    }

    public void EmptyAllIngredients(LiquidContainer.DisappearDirectionEnum liquidDisappearDirection)
    {
        bool emptyFromBottom = liquidDisappearDirection == LiquidContainer.DisappearDirectionEnum.Downwards;
        // A pending flash is committed first so it empties along with the rest.
        if (_isFlashingNewIngredient)
        {
            EndAddNewIngredient();
        }
        for (int i = 0; i < _activeIngredients.Count; i++)
        {
            // Downwards walks from the oldest entry. Any other direction walks from the newest.
            int index = emptyFromBottom ? i : _activeIngredients.Count - i - 1;
            // This staggers the downward starts. With disappearTime 0.5, _disappearT rises by 2
            // per second, so entry 1 (−0.08) waits 0.04 s and entry 2 (−0.16) waits 0.08 s. Upward
            // emptying starts all entries together.
            float negativeDisappearTime = emptyFromBottom ? -0.08f * i : 0;
            // keepMix true picks Keep mode, which slides symbols by the disappear curve rather
            // than shrinking them. Symbols already disappearing keep their mode, because Disappear
            // returns early.
            _activeIngredients[index].Disappear(negativeDisappearTime, emptyFromBottom, true);
        }
    }

    private void StartAddNewIngredient(Sprite newIngredientSymbol, LabFluidComponentType fluidComponentType)
    {
        if (_isFlashingNewIngredient)
        {
            EndAddNewIngredient();
        }

        if (_activeIngredients.Count >= maxIngredients)
        {
            // For example, with maxIngredients 5 and 5 active, one entry is removed. With 6
            // active, because one is still fading, two are removed.
            int ingredientsToRemove = _activeIngredients.Count - maxIngredients + 1; //we're adding a new one
            for (int i = 0; i < ingredientsToRemove; i++)
            {
                PooledMixSymbol symbol = _activeIngredients[i];
                if (symbol.IsDisappearing())
                {
                    symbol.KillNow(); //already dissappearing, just remove now
                }
                else
                {
                    // Trash mode shrinks the symbol and shows its remove icon. Its plus goes at
                    // once.
                    symbol.Disappear(0, false);    
                    symbol.RemovePlusImmediate();
                }
            }

            // The first entry that stays loses its plus with an animation, because nothing sits
            // before it any more.
            _activeIngredients[ingredientsToRemove].RemovePlus();
        }
        
        _currentNewIngredientFlashTime = 0;
        _isFlashingNewIngredient = true;
        _newIngredientType = fluidComponentType;
        newIngredientRenderer.enabled = true;
        newIngredientRenderer.sprite = newIngredientSymbol;
        _newIngredientTransform.localPosition = _newIngredientInitLocalPos;
        
        lightBulb.sprite = lightBulbOn;
        lightHalo.enabled = true;
    }

    private void EndAddNewIngredient()
    {
        int emptiedIngredients = 0;
        for (int i = 0; i < _activeIngredients.Count ; i++)
        {
            if (_activeIngredients[i].IsEmptiedFromFlask())
            {
                emptiedIngredients++;
            }
        }
        
        PooledMixSymbol mixSymbol = _mixSymbolsPool[_currentPoolPointer];
        // Pool slots are reused in turn, and SetAndAppear resets all of the slot's earlier state.
        mixSymbol.SetAndAppear(_newIngredientType, newIngredientRenderer.sprite);
        _activeIngredients.Add(mixSymbol);

        // The new symbol gets a plus only if at least one earlier entry is not being emptied. With
        // 3 earlier entries that are all emptied from the flask, no plus is shown.
        if (_activeIngredients.Count > 1 && _activeIngredients.Count - 1 > emptiedIngredients)
        {
            _activeIngredients[_activeIngredients.Count - 1].ActivatePlus();
        }

        // The symbol starts where the flash renderer is now. From the next Tick it lerps to its
        // slot.
        PositionActiveSymbol(mixSymbol, _activeIngredients.Count-1, true);

        // With a pool of 10, the pointer goes 8, 9, 0.
        _currentPoolPointer = (_currentPoolPointer + 1) % _mixSymbolsPool.Length;
        
        _isFlashingNewIngredient = false;
        newIngredientRenderer.enabled = false;
        
        lightBulb.sprite = lightBulbOff;
        lightHalo.enabled = false;
    }

    public void StartBalloonSymbolFlash()
    {
        // With nothing shown and nothing flashing, the request is ignored.
        if (_activeIngredients.Count > 0 || _isFlashingNewIngredient)
        {
            _currentBalloonFlashTime = 0;
            _isFlashingBalloonSymbol = true;
            balloonSymbolRenderer.enabled = true;
        }
    }

    void StopBalloonSymbolFlash()
    {
        _isFlashingBalloonSymbol = false;
        balloonSymbolRenderer.enabled = false;
    }

    private void PositionActiveSymbol(PooledMixSymbol symbol, int index, bool setImmediately)
    {
        // The index is clamped to the range −1 to maxIngredients, which limits the offset to just
        // outside the row's ends.
        index = Mathf.Clamp(index, -1, maxIngredients);
        float width = ingredientSpacing * maxIngredients;
        // With 5 slots and spacing 0.54, the width is 2.7. Index 0 gives 0 − 1.08 = −1.08, so the
        // symbol sits 1.08 right of initSymbolPosition. Index 4 gives 2.16 − 1.08 = 1.08, so it
        // sits 1.08 left. The row is centred on that point.
        float offsetX = width * ((float) index / maxIngredients);
        offsetX -= width / 2 - ingredientSpacing / 2;
        Vector3 targetPos = initSymbolPosition.localPosition - new Vector3(offsetX, 0);
        // The plus sits half a spacing to the right, between this symbol and the older one before
        // it.
        Vector3 plusOffset = new Vector3(ingredientSpacing / 2, 0);
        if (setImmediately)
        {
            // Target and current position are both set to the flash position, so there is no jump
            // this frame.
            symbol.SetLocalPosition(_newIngredientTransform.localPosition, plusOffset);    
        }
        else
        {
            symbol.UpdateLocalPositionTarget(targetPos, plusOffset);
        }
    }
    
    [System.Serializable]
    public class MixSymbol
    {
        public LabFluidComponentType componentType;
        public Sprite spriteSymbol;
    }

    
    
    /// <summary>
    /// One reusable symbol with its plus sign and remove icon, and its own appear and disappear
    /// timers and state. The constructor hides everything. SetAndAppear starts a new life, and the
    /// panel's Tick calls KeepUpdating once per frame until the symbol is dead.
    /// </summary>
    public class PooledMixSymbol
    {
        public LabFluidComponentType componentType;
        private GameObject _gameObject;
        private Transform _transform;
        private Renderer _renderer;
        private SpriteRenderer _spriteRenderer;

        private int _mainTexID;
        private MixPanel _mixPanelRef;

        private Transform _plusTransform;
        private Renderer _plusRenderer;
        private Vector3 _plusPosition;
        private Vector3 _plusInitScale;
        /// <summary>
        /// This runs from 0 to 1 across the plus sign's removal animation.
        /// </summary>
        private float _plusRemoveT;
        
        private Transform _removeTransform;
        private Renderer _removeRenderer;
        
        private float _appearT;
        /// <summary>
        /// This can start below 0, which holds the disappear back until it climbs to 0.
        /// </summary>
        private float _disappearT;

        private Vector3 _initScale;
        private Vector3 _localPositionTarget;

        private MixSymbolState _symbolState;
        private MixSymbolDisappearMode _disappearMode;
        
        /// <summary>
        /// Set only by flask emptying. It stops KillNow and keeps the symbol forced into
        /// Disappearing.
        /// </summary>
        bool _isEmptyingFlask;
        bool _removeThisPlus;

        float _appearOffsetX;
        float _disappearOffsetX;
        

        public PooledMixSymbol(MixPanel mixPanelRef, GameObject gameObject, GameObject plusGameObject, GameObject removeGameObject)
        {
            _mixPanelRef = mixPanelRef;
            _gameObject = gameObject;
            _transform = gameObject.transform;
            _spriteRenderer = _gameObject.GetComponentInChildren<SpriteRenderer>();
            _renderer = _gameObject.GetComponentInChildren<Renderer>();
            // The symbol gets a copy of the shared material, so per-symbol changes do not reach
            // the shared asset.
            _renderer.material = new Material(_renderer.sharedMaterial); //instance mat
            _mainTexID = Shader.PropertyToID("_MainTex");
            _initScale = _transform.localScale;

            _plusTransform = plusGameObject.transform;
            _plusRenderer = plusGameObject.GetComponentInChildren<Renderer>();
            _plusInitScale = _plusTransform.localScale;
            
     
            _removeTransform = removeGameObject.transform;
            // The remove icon follows the symbol, offset 0.01 along negative forward so it sits
            // apart from it in depth.
            _removeTransform.parent = _transform;
            _removeTransform.localPosition = Vector3.zero - Vector3.forward * 0.01f;
            _removeRenderer = removeGameObject.GetComponentInChildren<Renderer>();
            
            _renderer.enabled = false;
            _plusRenderer.enabled = false;
            _removeRenderer.enabled = false;
        }

        public void SetAndAppear(LabFluidComponentType componentType, Sprite spriteSymbol)
        {
            this.componentType = componentType;
            _spriteRenderer.sprite = spriteSymbol;

            _appearT = 0;
            _disappearT = 0;
            // Scale starts at zero, and appearCurve grows it in KeepUpdating.
            _transform.localScale = Vector3.zero;
            _appearOffsetX = 0;
            _disappearOffsetX = 0;
            _symbolState = MixSymbolState.Appearing;

            _renderer.enabled = true;
            _isEmptyingFlask = false;
            _removeThisPlus = false;
            _plusRenderer.enabled = false;
            _removeRenderer.enabled = false;
            // The plus stays hidden until the panel calls ActivatePlus.
            _plusTransform.localScale = Vector3.zero;
        }

        public void ActivatePlus()
        {
            _plusRenderer.enabled = true;
            _plusRemoveT = 0;
            _removeThisPlus = false;
        }

        public void RemovePlusImmediate()
        {
            _plusRenderer.enabled = false;
            // The removal progress is marked as finished, so KeepUpdating will not animate it.
            _plusRemoveT = 1;
            _removeThisPlus = true;
        }

        public void RemovePlus()
        {
            // This only flags the plus. KeepUpdating shrinks it over disappearPlusTime while it is
            // still visible.
            _removeThisPlus =  true;
        }

        public void Disappear(float negativeDisappearTime, bool keepMix, bool isEmptyingFlask = false)
        {
            // A second call cannot restart or change the mode of a disappear already running.
            if (_symbolState == MixSymbolState.Disappearing) return;
            _disappearT = negativeDisappearTime;
            _disappearMode = keepMix ? MixSymbolDisappearMode.Keep : MixSymbolDisappearMode.Trash;
            _symbolState = MixSymbolState.Disappearing;
            _isEmptyingFlask = isEmptyingFlask;
            if (!keepMix)
            {
                _removeRenderer.enabled = true;
            }
        }

        public void KillNow()
        {
            // Flask-emptying symbols ignore this and finish their own animation.
            if(_isEmptyingFlask) return;
            _symbolState = MixSymbolState.Dead;
            _transform.localScale = Vector3.zero;
            _plusTransform.localScale = Vector3.zero;
            _renderer.enabled = false;
            _plusRenderer.enabled = false;
            _removeRenderer.enabled = false;
        }

        public void SetLocalPosition(Vector3 pos, Vector3 plusPosOffset)
        {
            _transform.localPosition = pos;
            _localPositionTarget = pos;
            if (_plusRenderer.enabled)
            {
                // The plus follows only while it is visible.
                _plusPosition = pos + plusPosOffset;
                _plusTransform.localPosition = _plusPosition;
            }
        }

        public void UpdateLocalPositionTarget(Vector3 pos, Vector3 plusPosOffset)
        {
            Vector3 offsetX = new Vector3(_appearOffsetX, 0);
            Vector3 disappearOffsetX = new Vector3(_disappearOffsetX, 0);
            // The slot position plus the appear and disappear slide offsets.
            _localPositionTarget = pos + offsetX + disappearOffsetX;
            // Each frame moves 8 × deltaTime of the remaining distance. At 60 fps that is about
            // 13%.
            _transform.localPosition = Vector3.Lerp(_transform.localPosition, _localPositionTarget,
            8 * Time.deltaTime);
            if (_plusRenderer.enabled)
            {
                // The plus moves by one eighth of the disappear slide and the opposite way by half
                // the appear slide, relative to the symbol.
                _plusPosition = _transform.localPosition + plusPosOffset + disappearOffsetX * 0.125f - offsetX * 0.5f;
                _plusTransform.localPosition = _plusPosition;
            }
        }

        public bool KeepUpdating()
        {
            bool keepUpdating = true;
            // While a flask empty is unfinished, the symbol is forced into Disappearing whatever
            // state it was in.
            if (_isEmptyingFlask && _disappearT < 1.0f)
            {
                _symbolState = MixSymbolState.Disappearing;
            }

            if (_removeThisPlus && _plusRenderer.enabled)
            {
                _plusRemoveT = Mathf.Min(_plusRemoveT + Time.deltaTime / _mixPanelRef.disappearPlusTime, 1);
                _plusTransform.localScale = _plusInitScale * _mixPanelRef.plusDisappearTrashCurve.Evaluate(_plusRemoveT);
                // Min caps progress at exactly 1, so this check finishes the removal.
                if (Mathf.Approximately(_plusRemoveT,1))
                {
                    _plusRenderer.enabled = false;
                }
            }
            

            // The appear animation runs to its end even when the symbol is already disappearing.
            if (_appearT < 1)
            {
                _appearT = Mathf.Min(_appearT + Time.deltaTime / _mixPanelRef.appearTime, 1); 
                _transform.localScale = _initScale * _mixPanelRef.appearCurve.Evaluate(_appearT);
                _appearOffsetX = _mixPanelRef.appearOffsetXCurve.Evaluate(_appearT); 

                if (_plusRenderer.enabled)
                {
                    _plusTransform.localScale = 
                        _plusInitScale * _mixPanelRef.plusAppearCurve.Evaluate(_appearT);
                }
            }
        
            switch (_symbolState)
            {
                case MixSymbolState.Appearing:
                    // Min caps _appearT at 1, so this is where the symbol settles into Idling.
                    if (Mathf.Approximately(_appearT,1))
                    {
                        _symbolState = MixSymbolState.Idling;
                    }
                    break;

                case MixSymbolState.Idling:
                    break;
                
                case MixSymbolState.Disappearing:
                    _disappearT = Mathf.Min(_disappearT + Time.deltaTime / _mixPanelRef.disappearTime, 1);
                    
                    // While the time is negative the symbol only waits, so the staggered flask
                    // starts hold here.
                    if (_disappearT >= 0)
                    {
                        // Keep slides the symbol sideways through the position target. Trash
                        // shrinks the symbol and its plus.
                        if (_disappearMode == MixSymbolDisappearMode.Keep)
                        {
                            _disappearOffsetX = _mixPanelRef.disappearCurve.Evaluate(_disappearT);
                           
                        }
                        else
                        {
                            _transform.localScale = _initScale * _mixPanelRef.disappearTrashCurve.Evaluate(_disappearT);
                            if (_plusRenderer.enabled)
                            {
                                _plusTransform.localScale = 
                                    _plusInitScale * _mixPanelRef.plusDisappearTrashCurve.Evaluate(_disappearT);
                            }
                        }
                        
                        if (Mathf.Approximately(_disappearT,1))
                        {
                            _symbolState = MixSymbolState.Dead;
                            _renderer.enabled = false;
                            _plusRenderer.enabled = false;
                        }
                    }
                    break;

                case MixSymbolState.Dead:
                    _renderer.enabled = false;
                    _plusRenderer.enabled = false;
                    // This is the only path that returns false, and it makes the panel drop the
                    // symbol.
                    keepUpdating = false;
                    break;

                default:
                    break;
            }
            return keepUpdating;
        }

        public bool IsDisappearing()
        {
            return _symbolState == MixSymbolState.Disappearing;
        }

        public bool IsDead()
        {
            return _symbolState == MixSymbolState.Dead;
        }

        public bool IsEmptiedFromFlask()
        {
            return _isEmptyingFlask;
        }
        
        private enum MixSymbolState
        {
            Appearing,
            Idling,
            Disappearing,
            Dead
        }

        private enum MixSymbolDisappearMode
        {
            Trash,
            Keep
        }

    } 
    
    /// <summary>
    /// The bulb shows lightBulbOn while an ingredient is flashing and lightBulbOff otherwise. The
    /// halo is visible only during the flash.
    /// </summary>
    public SpriteRenderer lightBulb, lightHalo;
    [Header("Light Bulb")] 
    public AnimationCurve lightHaloAlphaCurve;
    public Sprite lightBulbOn, lightBulbOff;
}
