/*
 * Keeps a list of direction keys placed at times along a spline and blends between them.
 * RefreshFromSpline passes the spline to every key's Update, while the insert, add, get and set
 * members edit single entries. The four indexed setters log and return when the index is out of
 * range. GetInterpolatedDirectionVector finds the keys on either side of a time and lerps their
 * directions, wrapping past the end when the spline loops.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplineExtensionDirectionVector : SplineExtension
{
    /// <summary>
    /// Starts with two forward-facing keys at times 0 and 1, so interpolation has both ends covered
    /// before any key is added.
    /// </summary>
    public List<DirectionVector> directionVectors = new List<DirectionVector>() { new DirectionVector(0f, Vector3.forward), new DirectionVector(1f, Vector3.forward) };

    public SplineExtensionDirectionVector() { }

    public override void RefreshFromSpline()
    {
        base.RefreshFromSpline();
        if (spline != null && directionVectors != null && directionVectors.Count > 0)
        {
            for (int i = 0; i < directionVectors.Count; i++)
            {
                directionVectors[i].Update(spline);
            }
        }
    }
    public int DirectionVectorsCount
    {
        get
        {
            if (directionVectors == null)
                return 0;
            return directionVectors.Count;
        }
    }

    public void InsertDirectionVector(int index, DirectionVector dirVector)
    {
        if (directionVectors == null)
            directionVectors = new List<DirectionVector>();
        // An index past the end appends and a negative index inserts at the front; for example,
        // with 2 keys an index of 5 becomes 2.
        index = Mathf.Clamp(index, 0, directionVectors.Count);
        directionVectors.Insert(index, dirVector);
    }

    public void AddDirectionVector(float time, Vector3 direction)
    {
        if (directionVectors == null)
            directionVectors = new List<DirectionVector>();
        directionVectors.Add(new DirectionVector(time, direction));
    }

    public DirectionVector GetDirectionVector(int index)
    {
        if (directionVectors == null || index < 0 || index > directionVectors.Count - 1)
            return null;
        return directionVectors[index];
    }
    public List<DirectionVector> GetDirectionVectors()
    {
        return directionVectors;
    }



    public void SetDirectionVector(int index, float time, Vector3 direction)
    {
        if (directionVectors == null || index < 0 || index > directionVectors.Count - 1)
        {
            Debug.Log("No direction vectors could be set within the index: " + index + ".");
            return;
        }
        directionVectors[index].time = time;
        switch (directionVectors[index].directionMode)
        {
            case DirectionMode.Predefined:
            case DirectionMode.Transform:
                // For computed modes, the given direction is stored as its difference from
                // cachedDirection, so the user's adjustment is kept relative to the computed
                // value.
                directionVectors[index].directionOffset = direction - directionVectors[index].cachedDirection;
                break;
        }
        directionVectors[index].direction = direction;
    }

    public void SetDirectionTransform(int index, float time, Transform transform)
    {
        if (directionVectors == null || index < 0 || index > directionVectors.Count - 1)
        {
            Debug.Log("No direction transform could be set within the index: " + index + ".");
            return;
        }
        directionVectors[index].time = time;
        directionVectors[index].lookAtTransform = transform;
        // Update runs straight away so the key reflects the new transform without waiting for
        // RefreshFromSpline.
        directionVectors[index].Update(spline);
    }
    public void SetPredefinedDirectionMode(int index, float time, PredefinedDirectionModes predefinedDirectionMode)
    {
        if (directionVectors == null || index < 0 || index > directionVectors.Count - 1)
        {
            Debug.Log("No predefined direction mode could be set within the index: " + index + ".");
            return;
        }
        directionVectors[index].time = time;
        directionVectors[index].predefinedDirectionMode = predefinedDirectionMode;
        // The offset is cleared so an adjustment made under the old mode does not carry over to
        // the new one.
        directionVectors[index].directionOffset = Vector3.zero;
        directionVectors[index].Update(spline);
    }
    public void SetDirectionMode(int index, float time, DirectionMode directionMode)
    {
        if (directionVectors == null || index < 0 || index > directionVectors.Count - 1)
        {
            Debug.Log("No direction mode could be set within the index: " + index + ".");
            return;
        }
        directionVectors[index].directionMode = directionMode;
        // Unlike the other setters, this neither changes the time nor calls Update, so the key's
        // direction stays as it was until the next refresh.
        directionVectors[index].directionOffset = Vector3.zero;
    }

    public void RemoveDirectionVector(int index)
    {
        if (directionVectors == null || directionVectors.Count == 0)
            return;
        directionVectors.RemoveAt(index);
    }

    public Vector3 GetInterpolatedDirectionVector(float t)
    {
        int prevIndex = 0;
        int nextIndex = 0;

        // These act as sentinels: if one is unchanged after the scan, no key lies on that side of
        // t.
        float prevTime = -42;
        float nextTime = 42;

        int smallestTimeIndex = 0;
        int largestTimeIndex = 0;

        float latestTime = -42;
        float earliestTime = 42;

        for (int i = 0; i < directionVectors.Count; i++)
        {
            float time = directionVectors[i].time;
            // next ends as the key with the smallest time above t, and prev as the key with the
            // largest time at or below t.
            if (time > t && time < nextTime)
            {
                nextTime = time;
                nextIndex = i;
            }
            else if (time <= t && time > prevTime)
            {
                prevTime = time;
                prevIndex = i;
            }
            // Because the comparisons use <= and >=, ties go to the later index in the list.
            if (time <= earliestTime)
            {
                earliestTime = time;
                smallestTimeIndex = i;
            }
            if (time >= latestTime)
            {
                latestTime = time;
                largestTimeIndex = i;
            }
        }
        bool reverseLerp = false;
        // No key after t: a looping spline wraps to the earliest key, and an open one holds at the
        // latest.
        if (Mathf.Approximately(nextTime, 42))
        {
            if (spline.Loop)
            {
                nextIndex = smallestTimeIndex;
                reverseLerp = true;
            }
            else
                nextIndex = largestTimeIndex;

        }
        // No key at or before t: a looping spline wraps back to the latest key, and an open one
        // holds at the earliest.
        if (Mathf.Approximately(prevTime, -42))
        {
            if (spline.Loop)
            {
                prevIndex = largestTimeIndex;
                reverseLerp = true;
            }
            else
                prevIndex = smallestTimeIndex;

        }

        DirectionVector prevDir = directionVectors[prevIndex];
        DirectionVector nextDir = directionVectors[nextIndex];
        float lerpValue;

        if (reverseLerp)
        {
            // The gap spans the wrap. With prev at 0.8 and next at 0.2 the distance is 0.4, so t =
            // 0.9 gives 0.1 / 0.4 = 0.25, and t = 0.1 gives (0.2 + 0.1) / 0.4 = 0.75.
            float distance = Mathf.Abs(1f - prevDir.time) + nextDir.time;
            float transitionalTime;
            if (prevDir.time > t)
                transitionalTime = Mathf.Abs(1f - prevDir.time) + t;
            else
                transitionalTime = t - prevDir.time;
            lerpValue = transitionalTime / distance;
        }
        else
        {
            lerpValue = (t - prevDir.time) / (nextDir.time - prevDir.time);
        }

        // Equal times occur when both indices point at the same key, as past the last key of an
        // open spline, so the key's direction is returned directly instead of dividing by zero.
        if (Mathf.Approximately(prevDir.time, nextDir.time))
            return prevDir.direction;
        else
            return Vector3.Lerp(prevDir.direction, nextDir.direction, lerpValue);
    }


}
