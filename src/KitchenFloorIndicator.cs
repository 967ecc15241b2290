/*
 * Shows which camera floor is active by swapping materials on one button per child of this object,
 * and bobs the main camera while it travels between floors. Setup clones both materials and builds
 * the buttons. Tick compares the controller's current and target camera IDs, using the current ID
 * directly as a child index.
 */
using UnityEngine;

public class KitchenFloorIndicator : MasterBehaviour
{
    public CameraTargetController targetController;
    public Camera mainCamera;
    public Material selectedFloorMaterial;
    public Material unselectedFloorMaterial;
// Animation
    public AnimationCurve upAndDownCurve;


    private FloorButton[] _buttons;
    private Vector3 _originalCameraPosition;
    private float _cameraShakeOffset;

    private class FloorButton
    {
        public Renderer renderer;
    
        public FloorButton( Transform transform )
        {
            this.renderer = transform.GetComponentInChildren<Renderer>();
        }
    }

    
    public override void Setup()
    {
        // Copies are made so that assigning them affects only this indicator's buttons and leaves
        // the original assets untouched.
        this.selectedFloorMaterial = new Material(this.selectedFloorMaterial);
        this.unselectedFloorMaterial = new Material(this.unselectedFloorMaterial);
        this._buttons = new FloorButton[this.trans.childCount];
        for (int i = 0; i < this._buttons.Length; i++)
        {
            this._buttons[i] = new FloorButton(trans.GetChild(i));
            this._buttons[i].renderer.material = this.unselectedFloorMaterial;
        }
        this._originalCameraPosition = this.mainCamera.transform.localPosition;
        
    }

    public override void Tick()
    {
        if ( this.targetController.enabled == false || !this.targetController.gameObject.activeSelf )
        {
            return; 
        }
        int currentCameraId = this.targetController.GetCameraCurrentID();
        int targetCameraId = this.targetController.GetCameraTargetID();
        if ( currentCameraId != targetCameraId )
        {
            // While a move is pending, the offset is sampled from the curve at absolute game time.
            // Once the camera arrives, the offset eases toward zero at 10 times deltaTime per
            // frame.
            this._cameraShakeOffset = this.upAndDownCurve.Evaluate(Time.time);
        }
        else
        {
            this._cameraShakeOffset = Mathf.Lerp(this._cameraShakeOffset, 0, Time.deltaTime * 10);
        }
        
        Vector3 cameraPosition = this._originalCameraPosition;
        cameraPosition.y += this._cameraShakeOffset;
        this.mainCamera.transform.localPosition = cameraPosition;
        for (int i = 0; i < this._buttons.Length; i++)
        {
            // Only the button at the current ID is lit. While a move is pending it blinks, showing
            // unselected for the first 0.1 seconds of each 0.2-second period and selected for the
            // second.
            this._buttons[i].renderer.material = ( i == currentCameraId ? ( ( targetCameraId != currentCameraId ) ?  Time.time % 0.2f < 0.1f ? this.unselectedFloorMaterial : this.selectedFloorMaterial : this.selectedFloorMaterial ) : this.unselectedFloorMaterial);
        }
    }
}
