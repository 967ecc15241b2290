/*
 * Each tick writes the object's world position into the material's _maskPosition, overriding the
 * base Setup and Tick, including its camera field-of-view blend.
 */
using UnityEngine;

public class TopFloorPrimitiveParticles : TopFloorEndOfSequenceParticles
{
  int _maskPositionID;
  public override void Setup()
  {
    _maskPositionID = Shader.PropertyToID("_maskPosition"); 

  }

  public override void Tick ()
  {

    _material.SetVector(_maskPositionID, trans.position);
   




  }


}
