/*
 * Bends four of the big monster's tentacles by moving each one's middle joint away from its
 * starting world position along the hold points' current offset. LateSetup finds the joints by
 * name and records where each middle starts; LateTick then places each middle at that start plus a
 * displacement whose direction follows the offset and whose size is MOVE_RADIUS times
 * dampeningCurve over the offset's length.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

[Serializable]
public class KitchenBigMonsterTentacles : KitchenBigMonsterSubComponent
{
    #region animation
    [Header("Animation")]
    public AnimationCurve dampeningCurve;
    #endregion

    /// <summary>
    /// Largest displacement of a middle joint, reached when the curve returns 1.
    /// </summary>
    const float MOVE_RADIUS = 0.8f;

    private List<KitchenBigMonsterTentacle> _tenticles = new List<KitchenBigMonsterTentacle>();

    private void AddTenticle(string rootName, string middleName)
    {
        var root = monster.transform.FindMatchingRecursively(rootName, false);
        var middle = monster.transform.FindMatchingRecursively(middleName, false);

        KitchenBigMonsterTentacle bmTenticle = new KitchenBigMonsterTentacle(root, middle, this);
        _tenticles.Add(bmTenticle);
    }

    public override void LateSetup()
    {
        AddTenticle("l_armTopRoot_JNT", "l_armTopMid_JNT");
        AddTenticle("l_armLowRoot_JNT", "l_armLowMid_JNT");

        AddTenticle("r_armLowRoot_JNT", "r_armLowMid_JNT");
        AddTenticle("r_armTopRoot_JNT", "r_armTopTip_JNT");
    }

    public override void LateTick()
    {
        for (int i = 0; i < _tenticles.Count; i++)
        {
            _tenticles[i].LateTick(monster.holdPoints.CurrentOffset());
        }
    }

    public void OnDrawGizmos()
    {
        if(_tenticles != null)
        {
            for (int i = 0; i < _tenticles.Count; i++)
            {
                _tenticles[i].OnDrawGizmos();
            }
        }
    }

    public class KitchenBigMonsterTentacle
    {
        public Transform tenticleRoot;
        public Transform tenticleMiddle;
        [NonSerialized]
        public KitchenBigMonsterTentacles master;

        private Vector3 _origMiddlePos;

        public KitchenBigMonsterTentacle(Transform tenticleRoot, Transform tenticleMiddle, KitchenBigMonsterTentacles master)
        {
            this.tenticleRoot = tenticleRoot;
            this.tenticleMiddle = tenticleMiddle;
            this.master = master;
            // World position captured once at setup; later middles are placed relative to this
            // fixed point.
            _origMiddlePos = tenticleMiddle.position;
        }

        public void LateTick(Vector3 bigBlobOffset)
        {
            Vector3 dir = bigBlobOffset.normalized;
            // Offset length is divided by 3 and clamped, so an offset of 1.5 gives 0.5 and a
            // displacement of 0.8 × curve(0.5).
            float distance = Mathf.Clamp01(bigBlobOffset.magnitude / 3);

            Vector3 newPos = dir * (MOVE_RADIUS * master.dampeningCurve.Evaluate(distance));
            tenticleMiddle.position = _origMiddlePos + newPos;
        }

        public void OnDrawGizmos()
        {
        }
    }
}
