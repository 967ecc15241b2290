/*
 * Picks where the lab monster looks each frame, taking the first match in a fixed priority. First
 * comes the container being filled once the liquid tube has mixed, then the suction tube while it
 * sucks, then the flask after the mix was emptied or an item was added, and last a balloon or
 * object the player drags. Setup caches laboratory parts and subscribes ItemAdded to the main
 * flask's mix. Tick lowers three timers toward zero and then calls CheckLookAtLocation, so flags
 * set by ItemAdded and LookAtSuctionTube take effect once their timers run out.
 */
using UnityEngine;

[System.Serializable]
public class LabMonsterLookAt : MonsterLookAt
{
	private Laboratory _laboratory;
	private TouchController _touchController;
	private TouchControllerShootableLiquid _touchControllerBalloons;
	private LiquidTubeConnector _liquidTube;
	private SuctionTube _suctionTube;
	private LabMonster _labMonster;
	
	[Header("Delays")]
	[Range(0f, 1f)]
	public float mixDeleteLookUpTime = 0.5f;
	[Range(0f, 1f)]
	public float mixDeleteLookAtGlassTime = 5f;
	[Range(0f, 1f)]
	public float beforeItemAddedToMixTime = 0.5f;
	[Range(0f, 5f)]
	public float itemAddedToMixLookTime = 5f;
	
	/// <summary>
	/// _emptiedMix is raised while the suction tube is watched and cleared when the flask glance
	/// fires; _itemAdded is cleared by any branch of CheckLookAtLocation that takes the gaze.
	/// </summary>
	private bool _emptiedMix = false;
	private bool _itemAdded = false;
	private float _delay = 0f;
	private float _itemAddedDelay = 0f;
	private float _beforeItemAddedToMixDelay = 0f;
	
	/// <summary>
	/// The flask is looked at half a unit below its pivot, the suction tube two units above its
	/// pivot.
	/// </summary>
	private readonly Vector3 FLASK_OFFSET = Vector3.down * 0.5f;
	private readonly Vector3 SUCTIONTUBE_OFFSET = Vector3.up * 2f;
	private const float BALOON_OFFSET_PART = 0.5f;

	//--------------------------------------------------------------------------

    // lifecycle ---------------------------------------------------------------

	public override void Setup() {
		base.Setup();
		_laboratory = RootBehaviour<Game>.Instance.laboratoryRoom;
		_touchController = _laboratory.touchController;
		_touchControllerBalloons = _laboratory.touchControllerBalloons;
		_liquidTube = _laboratory.liquidTube;
		_suctionTube = _laboratory.suctionTube;
		_labMonster = _laboratory.labMonster;
		_laboratory.mainFlask.labMix.labMixItemAdded += ItemAdded;
	}

    public override void Tick() {
		base.Tick();
		_delay = Mathf.Max(_delay - Time.deltaTime, 0f);
		_itemAddedDelay = Mathf.Max(_itemAddedDelay - Time.deltaTime, 0f);
		_beforeItemAddedToMixDelay = Mathf.Max(_beforeItemAddedToMixDelay - Time.deltaTime, 0f);
		CheckLookAtLocation();
    }
	
	public override void Unsetup() {
		if (_laboratory != null) {
			_laboratory.mainFlask.labMix.labMixItemAdded -= ItemAdded;
		}
	}

    // update helpers ----------------------------------------------------------

	private void ItemAdded(LabFluidComponentType componentType) {        
		// Only the first item of a burst starts the pre-glance wait, so rapid adds do not keep
		// postponing the glance; later items only extend the look time.
		if (!_itemAdded) {
            _beforeItemAddedToMixDelay = beforeItemAddedToMixTime;
		}
        _itemAdded = true;
        _itemAddedDelay = itemAddedToMixLookTime;
		_labMonster.monsterAnimator.DoTableReaction(0.5f);
	}
	
	private void CheckLookAtLocation() {
		if (_liquidTube.HasMixed()) {
			LookAtFillingBalloon();
            _itemAdded = false;
		} else if(_suctionTube.IsSucking()) {
            LookAtSuctionTube();
            _itemAdded = false;
		} else if (_emptiedMix && _delay <= 0){
			LookAtFlask(mixDeleteLookAtGlassTime);
            _emptiedMix = false;
        } else if (_itemAdded && _beforeItemAddedToMixDelay <= 0){
            _itemAddedDelay = itemAddedToMixLookTime;
            _itemAdded = false;
            LookAtFlask(itemAddedToMixLookTime);
		} else if (_itemAddedDelay <= 0) {
			if(_touchControllerBalloons.PlayerIsDraggingBalloon()) {
                LookAtDragedBalloon();
			} else if(_touchController.IsPlayerDraggingObject()) {
                LookAtObjectDragging();
			}
		}
	}

    // lookat helpers ----------------------------------------------------------
	
	private void LookAtSuctionTube() {
		Transform pivot = _suctionTube.suctionPivot;
		if (pivot != null) {
			LookAtTransform(pivot, SUCTIONTUBE_OFFSET, 1f);
            // Sucking restarts this delay every frame, so the emptied-mix glance at the flask
            // comes mixDeleteLookUpTime after sucking stops.
            _emptiedMix = true;
            _delay = mixDeleteLookUpTime;
		}
	}
	
	private void LookAtFlask(float lookAtTime) {
		Transform pivot = _laboratory.mainFlask.transform;
		if (pivot != null) {
			LookAtTransform(pivot, FLASK_OFFSET, lookAtTime);
		}
	}
	
	private void LookAtObjectDragging() {
		var draggedObject = _touchController.GetMostRecentObjectDragger();
		if (draggedObject != null) {
            Transform t = draggedObject.GetDragableTransform();
			if (t != null) {
                LookAtTransform(t, 1f, true);
            }
		}
	}
	
	private void LookAtDragedBalloon() {
    	Vector3 balloonPos = _touchControllerBalloons.GetMostRecentDraggedBalloonPosition();
		Vector3 vectorFromHeadToBalloon = monster.transform.position - balloonPos;
    	float distance = vectorFromHeadToBalloon.magnitude;
		// Example: a balloon 4 units from the monster gives a point 2 units from the balloon,
		// against the monster's forward direction.
		Vector3 targetPos = balloonPos - monster.transform.forward * (distance * BALOON_OFFSET_PART);

		LookAtPosition(targetPos, 0.1f);
	}
	
	private void LookAtFillingBalloon() {
    	LiquidContainer currentContrainerToFill = _liquidTube.GetCurrentContrainerToFill();
		if (currentContrainerToFill != null) {
            LookAtTransform(currentContrainerToFill.gameObject.transform, 2f);
		}
	}
}
