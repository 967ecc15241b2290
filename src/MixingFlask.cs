/*
 * Plays the mixing flask's tap and wobble sounds, pitched by how full the flask is. Ending a drag
 * plays the tap sound for a tap or an empty flask and the wobble sound otherwise. Collisions play
 * the tap sound at a volume set by impact speed.
 */
using UnityEngine;

public class MixingFlask : MasterBehaviour, IDraggable
{
    [Header("Sound")]
    public AnimationCurve toneCurveToFillAmmount;
    public AnimationCurve velocityToSound;
    
    private Flask _flask;

    public float wobbleMinThreshold = 0.005f;
    public float wobbleMaxThreshold = 0.1f;
    public override void Setup()
    {
        base.Setup();
        _flask = GetComponent<Flask>();
    }

    #region IDraggable
    void IDraggable.OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
    {
    }

    void IDraggable.OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
    {
    }

    void IDraggable.OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
    {
        // this is for getting tapped
        if (objectDragger.IsTapped() || Mathf.Approximately(_flask.GetNormalizedLiquidLevel(), 0.0f))
        {
            var tappedEffect = AudioHub.lab.mixFlaskTapped;
            float pitch = CalculatePitch();
            AudioManager.PlayEffect(tappedEffect, pitch: pitch);
        }
        else
        {
            var wobblingEffect = AudioHub.lab.mixFlaskWobbelingeffect;
            float pitch = CalculatePitch();
            AudioManager.PlayEffect(wobblingEffect, pitch: pitch);
        }
    }
    #endregion

    public void OnCollisionEnter(Collision collision)
    {
        // Impact speed maps through velocityToSound and scales the tap sound's own volume.
        var volume = velocityToSound.Evaluate(collision.relativeVelocity.magnitude) * AudioHub.lab.mixFlaskTapped.GetVolume();
        
        var tappedEffect = AudioHub.lab.mixFlaskTapped;
        AudioManager.PlayEffect( tappedEffect, volume: volume, pitch: CalculatePitch());
    }

    private float CalculatePitch()
    {
        // Fill level 0..1 maps through toneCurveToFillAmmount and scales the tap sound's base
        // pitch; the wobble sound uses this same pitch.
        return toneCurveToFillAmmount.Evaluate(_flask.GetNormalizedLiquidLevel()) * AudioHub.lab.mixFlaskTapped.GetPitch();
    }
}
