/*
 * Picks where an object appears in each laboratory room. GetAppearLocation takes the first room
 * entry whose location matches and asks that entry for one of its AppearLocation records. It
 * returns null when no room matches. Each record pairs a transform with a reference part, scale,
 * selection weight, animation curves and a movement axis. OnDrawGizmos draws every record's
 * movement axis for inspection.
 */
using UnityEngine;

public class AppearLocations : MasterBehaviour
{
    [System.Serializable]
    public class RoomAppearLocations
    {
        public LaboratoryLocation location;
        public AppearLocation[] appearLocations;

        /// <summary>
        /// When the filter is requested, the first location without the exclusion flag is returned
        /// outright, with no randomness. If every location has the flag, selection falls through to
        /// the weighted pick over all of them.
        /// </summary>
        public AppearLocation GetLocation(bool onlyNonMixpanelCoveringLocations = false)
        {
            if (onlyNonMixpanelCoveringLocations)
            {
                for (int i = 0; i < appearLocations.Length; i++)
                {
                    if (!appearLocations[i].doNotSelectIfMonsterCoversMixpanel)
                    {
                        return appearLocations[i];
                    }
                }
            }
            
            float totalProb = 0;

            for (int i = 0; i < appearLocations.Length; i++)
            {
                totalProb += appearLocations[i].appearProbability;
            }

            // Weighted pick: each weight is subtracted until the remainder goes negative. With
            // weights 1 and 3 the total is 4, and a roll of 2.5 leaves 1.5 after the first and
            // -1.5 after the second, so the second is chosen.
            float rnd = UnityEngine.Random.Range(0, totalProb);

            for (int i = 0; i < appearLocations.Length; i++)
            {
                rnd -= appearLocations[i].appearProbability;

                if (rnd < 0)
                {
                    return appearLocations[i];
                }
            }

            // Reached when the roll equals the total exactly or all weights are zero, since the
            // remainder then never drops below zero; a uniform pick is used instead.
            return appearLocations[UnityEngine.Random.Range(0, appearLocations.Length)];
        }
    }

    public enum AppearLocationEnum
    {
        None,
        Throwing,
        Middle,
        Table
    }

    [System.Serializable]
    public class AppearLocation
    {
        [Header("Refs")] public Transform transform;
        [Header("Config")] public MonsterPartEnum referencePart;
        public AppearLocationEnum appearLocation;
        public Vector3 scale = new Vector3(1, 1, 1);
        public float appearProbability = 1;
        public bool doNotSelectIfMonsterCoversMixpanel;
        [Header("Animations")] public AnimationCurve appearCurve;
        public AnimationCurve disappearCurve;
        public Vector3 movementAxis;
        /// <summary>
        /// Excluded from serialization, so it is not saved with the object's data.
        /// </summary>
        [System.NonSerialized]
        public Vector3 computedPosition;
    }

    [Header("Refs")]
    public RoomAppearLocations[] appearLocations;

    public override void Init()
    {
    }
    
    public AppearLocation GetAppearLocation(LaboratoryLocation location, bool onlyNonMixpanelCoveringLocations = false)
    {
        for (int i = 0; i < appearLocations.Length; i++)
        {
            if (appearLocations[i].location == location)
            {
                return appearLocations[i].GetLocation(onlyNonMixpanelCoveringLocations);
            }
        }

        return null;
    }

    private void OnDrawGizmos()
    {
        for (int i = 0; i < appearLocations.Length; i++)
        {
            RoomAppearLocations roomLocations = appearLocations[i];
            
            for (int j = 0; j < roomLocations.appearLocations.Length; j++)
            {
                AppearLocation location = roomLocations.appearLocations[j];
                Vector3 pos = location.transform.position;
                Vector3 movPos = pos + location.movementAxis;
                Debug.DrawLine(pos, movPos);
                Debug.DrawRay(pos, Vector3.up);
                Debug.DrawRay(movPos, Vector3.up);
            }
        }
    }
}
