/*
 * Reacts to a touch with a monster animation, a tree branch animation and a sound, then queues a
 * climb and an idle after a random pause, with touches ignored until the climb is done. Tick also
 * fades the look-at weight, lowering it while the reaction plays and raising it from one second
 * before touches are accepted again.
 */
using UnityEngine;

public class TreeMonsterAnimation : SimpleAnimationInteractible
{
    [Header("Monster Animations")]
    public AnimationClip animOnTouch;
    public AnimationClip animClimb;
    public AnimationClip animIdle;

    [Header("Tree Animations")]
    public AnimationClip treeAnimOnTouch;
    public Transform treeBranchMixTransform;
    public int treeAnimOnTouchLayer;

    public Animation treeAnimation;

    [Header("Audio")]
    public SAEffect _soundEffect;

    private TreeMonster _treeMonsterRef;
    private MonsterLookAt _lookAtRef;

    private float _waitForNextAnimation;
    private float _timeToTouchAgain;
    private float _lookAtT;

    public float crossFadeTime = 0.1f;

    public override void Setup()
    {
        base.Setup();
        _treeMonsterRef = GetComponent<TreeMonster>();
        _lookAtRef = _treeMonsterRef.monsterLookAt;

        // The tree touch clip gets its own layer and is limited to the branch transform's
        // hierarchy, so it plays over the tree's other animation.
        treeAnimation[treeAnimOnTouch.name].layer = treeAnimOnTouchLayer;
        treeAnimation[treeAnimOnTouch.name].AddMixingTransform(treeBranchMixTransform);
    }

    public override void Tick()
    {
        base.Tick();

        if (_waitForNextAnimation > 0f)
        {
            _waitForNextAnimation -= Time.deltaTime;

            // The climb and idle are queued once, when the countdown first drops below zero;
            // resetting to 0 stops the branch from repeating.
            if (_waitForNextAnimation < 0f)
            {
                animationRef.PlayQueued(animClimb.name);
                animationRef.PlayQueued(animIdle.name);
                _waitForNextAnimation = 0f;
            }
        }

        // The weight changes 3 per second, so a full fade takes about a third of a second.
        // Example: touch at time 10 with a 2 s touch clip, a random pause of 3 and a 1.5 s climb
        // gives _timeToTouchAgain 16.5; the weight starts rising at 15.5.
        if (Time.time > (_timeToTouchAgain - 1f))
        {
            if (_lookAtT < 1f)
            {
                _lookAtRef.SetLookAtWeight(_lookAtT);
                _lookAtT += Time.deltaTime * 3f;

                if (_lookAtT > 1f)
                {
                    _lookAtT = 1f;
                }
            }
        }
        else
        {
            if (_lookAtT > 0f)
            {
                _lookAtRef.SetLookAtWeight(_lookAtT);
                _lookAtT -= Time.deltaTime * 3f;

                if (_lookAtT < 0f)
                {
                    _lookAtT = 0f;
                }
            }
        }
    }

    public override void OnTouchStart(STTouch touch)
    {
        base.OnTouchStart(touch);

        // Touches during the cooldown are ignored.
        if (Time.time > _timeToTouchAgain)
        {
            animationRef.CrossFade(animOnTouch.name, crossFadeTime);
            treeAnimation.Play(treeAnimOnTouch.name);

            AudioManager.PlayEffect(_soundEffect, touch);
            _waitForNextAnimation = animOnTouch.length + Random.Range(1f, 4f);
            _timeToTouchAgain = Time.time + _waitForNextAnimation + animClimb.length;
        }
    }
}
