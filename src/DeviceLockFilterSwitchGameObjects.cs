/*
 * On Awake, picks the first entry whose device filter passes. It activates that entry's
 * GameObject, gives it the base transform's name, empties the base's name and deactivates the
 * base. Every other entry is deactivated. If no filter passes, the base stays active and all
 * entries are turned off.
 */
using System;
using UnityEngine;

public class DeviceLockFilterSwitchGameObjects : MonoBehaviour
{
    [Serializable]
    public class DeviceLockFilterInfo
    {
        public Transform transform;
        public DeviceLockFilter deviceLockFilter;
    }

    public Transform baseTransform;

    public DeviceLockFilterInfo[] lockFilters;

    public void Awake()
    {
        bool activatedAlreadyFlag = false;
        for (var i = 0; i < lockFilters.Length; i++)
        {
            var filter = lockFilters[i];
            // The flag is checked first, so once an entry has been chosen, later entries' filters
            // are not evaluated.
            if (activatedAlreadyFlag == false && filter.deviceLockFilter.Passed) {
                activatedAlreadyFlag = true;

                filter.transform.name = baseTransform.name;
                baseTransform.name = string.Empty;

                baseTransform.gameObject.SetActive(false);
                filter.transform.gameObject.SetActive(true);
            }
            else {
                filter.transform.gameObject.SetActive(false);
            }
        }
    }
}
