/*
 * On Awake, deactivates its GameObject when the assigned DeviceLockFilter does not pass.
 */
using UnityEngine;

public class DeviceLock : MonoBehaviour
{
    public DeviceLockFilter LockFilter;

    void Awake()
    {
        if (!LockFilter.Passed)
            gameObject.SetActive(false);
    }
}
