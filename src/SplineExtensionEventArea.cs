/*
 * Fires UnityEvents as each listed agent enters, stays in or leaves the spline area defined by the
 * base class, passing this GameObject and the agent's 0–1 progress.
 */
using UnityEngine;

public class SplineExtensionEventArea : SplineExtensionTriggerArea
{
    public Transform[] eventTriggerAgents;
    public SplineExtensionEventAreaEvent onEnter;
    public SplineExtensionEventAreaEvent onUpdate;
    public SplineExtensionEventAreaEvent onExit;

    /// <summary>
    /// Each agent's inside state from the previous check; the array is sized once in Start, so
    /// eventTriggerAgents must keep that length.
    /// </summary>
    bool[] _isInArea;

    public void Start()
    {
        _isInArea = new bool[eventTriggerAgents.Length];

        // Every flag starts false, so agents already inside at Start get onEnter.
        UpdatePositions(true);
    }

    public void Update()
    {
        UpdatePositions();
    }

    void UpdatePositions(bool init = false)
    {
        for (int i = 0; i < eventTriggerAgents.Length; i++)
        {
            Vector3 position = eventTriggerAgents[i].position;
            
            bool prevInArea = _isInArea[i];
            bool currInArea = IsWithinArea(position);

            if (!prevInArea && currInArea)
                onEnter.Invoke(gameObject, Evaluate(position));
            else if (prevInArea && currInArea)
                onUpdate.Invoke(gameObject, Evaluate(position));
            else if (!init && prevInArea && !currInArea)
                onExit.Invoke(gameObject, Evaluate(position));
            
            _isInArea[i] = currInArea;
        }
    }
}
