/*
 * Turns the camera's local rotation toward a world point requested through LookAt. When released,
 * it eases the rotation back to the rotation captured in Start. Update blends between the two each
 * frame at rate Time.deltaTime × 10.
 */
using UnityEngine;


public class CharacterCamera : MonoBehaviour
{
  public Camera cam;
  
  Transform _trans;
  
  bool _isRotatingCamera;
  bool _hasLockedView;
  Vector3 _lookAtTarget;

  /// <summary>
  /// Captured in Start, so LookAt before Start would blend toward an identity rotation.
  /// </summary>
  Quaternion _originalLocalRotation;



  void Start ()
  {
    _trans = cam.transform;
    
    _originalLocalRotation = _trans.localRotation;
  }
  
  
  // Update is called once per frame
  void Update ()
  {
    if (_isRotatingCamera == true)
    {
      Quaternion targetLocalRot = _originalLocalRotation;

      if (_hasLockedView == true)
      {
        Vector3 dir = _lookAtTarget - _trans.position;
        
        Quaternion targetGlobalRot = Quaternion.LookRotation(dir, Vector3.up);
        Quaternion playerRot = transform.rotation;
        
        // Converts the world look rotation into the parent's local space so it can be compared
        // with the stored local rotation.
        targetLocalRot = Quaternion.Inverse(playerRot) * targetGlobalRot;

        // The blend factor is 1 − (distance − 2) / 5, and Slerp clamps it. At distance 2 or less
        // the camera aims fully at the target, at 7 or more it keeps its original rotation, and at
        // 4.5 it sits halfway.
        float distance = Vector3Extensions.XZDistance(dir);
        
        // slerp to original when close
        targetLocalRot = Quaternion.Slerp(_originalLocalRotation, targetLocalRot, 1f - ((distance - 2f) / 5f));
      }
      
      Quaternion newLocalRotation = Quaternion.Slerp(_trans.localRotation, targetLocalRot, Time.deltaTime * 10f);
      
      _trans.localRotation = newLocalRotation;
      
      if (_hasLockedView == false)
      {
        // Once released, rotation continues until it is within 0.1 degrees of the original. While
        // locked it never stops.
        _isRotatingCamera = Quaternion.Angle(newLocalRotation, targetLocalRot) > 0.1f;
      }
    }
  }

  
  public void LookAt (Vector3 position)
  {
    _isRotatingCamera = true;
    _lookAtTarget = position;

    _hasLockedView = true;
  }


  public void StopLookAt ()
  {
    _hasLockedView = false;
  }
}
