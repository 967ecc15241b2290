/*
 * Turns touches on jungle flowers into a note sound and particles, and hands a touch off to
 * character movement once it drifts away from where it started. A new press is tested against
 * every flower; on a hit it is marked used and kept in a list. Each later callback checks the
 * listed touches: a hold that has moved too far is passed to the character and dropped, and a
 * release is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class JungleFlowerManager : MasterBehaviour
{
    public SAEffect[] soundEffectsOnTouch;
    public ParticleSystem particlesOnTouch;
    public ParticleSystem pollenOnTouch;
    public OpenCloseInteractible window;

    public JungleFlower[] jungleFlowers;

    public int transposeNote;

    /// <summary>
    /// Cached in Setup and written on each touch to push the pollen sideways.
    /// </summary>
    private ParticleSystem.ForceOverLifetimeModule _psForceOverLifetimeMod;

    private List<STTouch> _activeTouches = new List<STTouch>();

    public override void Init()
    {
        base.Init();
    }

    public override void Setup()
    {
        // Registered with high corridor-object priority so flower presses can be claimed before
        // other handlers see them.
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_OBJECT_HIGHPRIO);
        _psForceOverLifetimeMod = pollenOnTouch.forceOverLifetime;
    }

    void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];

            if (!touch.Used && touch.State == STTouchState.Press)
            {
                JungleFlowerTouchIndex jungleFlowerTouchIndex = GetJungleFlowerFromTouch(touch);

                if (jungleFlowerTouchIndex != null)
                {
                    _activeTouches.Add(touch);
                    // Marking the touch used keeps other handlers from acting on this press.
                    touch.Used = true;
                    OnTouchStart(touch, jungleFlowerTouchIndex);
                }
            }
        }

        for (int i = 0; i < _activeTouches.Count; i++)
        {
            STTouch touch = _activeTouches[i];
            bool remove = false;

            if (touch.State == STTouchState.Hold)
            {
                bool shouldHit = OnTouchUpdate(touch);

                if (!shouldHit)
                {
                    remove = true;
                }
            }
            else if (touch.State == STTouchState.Release)
            {
                OnTouchEnd(touch);
                remove = true;
            }

            if (remove)
            {
                // Stepping i back keeps the loop from skipping the entry that shifts into this
                // slot.
                _activeTouches.RemoveAt(i);
                i--;
            }
        }
    }

    void OnTouchStart(STTouch touch, JungleFlowerTouchIndex jungleFlowerTouchIndex)
    {
        // A fully open window (amount 1) gives a force of -2.5 on x; a closed one gives 0.
        _psForceOverLifetimeMod.x = -window.GetOpenAmount() * 2.5f;
        int touchIndex = jungleFlowerTouchIndex.touchIndex;
        Collider col = jungleFlowerTouchIndex.jungleFlower.colliders[touchIndex];

        // The touched collider is read as a SphereCollider so its local center can be turned into
        // the world point where the particles play.
        SphereCollider sphereCollider = col as SphereCollider;
        Vector3 worldPosition = jungleFlowerTouchIndex.jungleFlower.transform.TransformPoint(sphereCollider.center);
        particlesOnTouch.transform.position = worldPosition;

        particlesOnTouch.Play();
        // The transposition shifts which effect plays, e.g. note index 4 with transposeNote 2
        // plays soundEffectsOnTouch[6].
        int noteIndex = jungleFlowerTouchIndex.noteIndex + transposeNote;
        SAEffect effect = soundEffectsOnTouch[noteIndex];

        AudioManager.PlayEffect(effect, touch);
    }

    private bool OnTouchUpdate(STTouch touch)
    {
        // Positions are divided by screen width and height separately, so on a 1920x1080 screen a
        // purely horizontal move of 100 px is about 0.052 and exceeds the 0.05 limit.
        Vector2 normalizedView = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
        Vector2 normalizedViewStart = new Vector2(touch.StartPosition.x / Screen.width, touch.StartPosition.y / Screen.height);

        if (Vector2.Distance(normalizedView, normalizedViewStart) > 0.05f)
        {
            // Past the limit the gesture becomes character movement, and false tells the caller to
            // stop tracking the touch.
            RootBehaviour<Game>.Instance.character.movement.StartTouchFromElsewhere(touch);
            return false;
        }

        return true;
    }

    private void OnTouchEnd(STTouch touch)
    {

    }

    JungleFlowerTouchIndex GetJungleFlowerFromTouch(STTouch touch)
    {
        for (int i = 0; i < jungleFlowers.Length; i++)
        {
            JungleFlowerTouchIndex flowerTouchIndex = jungleFlowers[i].GetColliderIndexOnTouch(touch);

            if (flowerTouchIndex != null)
            {
                return flowerTouchIndex;
            }
        }

        return null;
    }
}
