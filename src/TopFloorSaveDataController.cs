/// <summary>
/// Reads and sets the finished flag of magic objects in the top-floor save data, which is fetched
/// from the application data manager on first use and then cached. GetObjectInfo scans the saved
/// array for the first entry of the requested type and returns null if none matches.
/// </summary>
public class TopFloorSaveDataController : MasterBehaviour
{
    private TopFloorSaveData _saveData{
        get{
            if (__saveData == null)
            {
                __saveData = RootBehaviour<Game>.Instance.applicationDataManager.GetRoomSaveData<TopFloorSaveData>();
            }
            return __saveData;
        }
    }

    private TopFloorSaveData __saveData;

    public void SetObjectCompleted( TopFloorMagicObject.TopFloorMagicObjectType objectType )
    {
        TopFloorSaveData.MagicObjectInfo info = GetObjectInfo( objectType );
        // Because GetObjectInfo can return null, MagicObjectInfo is a reference type, so this
        // changes the entry held in the cached save data.
        info.isFinished = true;
    }

    public bool IsObjectCompleted ( TopFloorMagicObject.TopFloorMagicObjectType objectType )
    {
        TopFloorSaveData.MagicObjectInfo info = GetObjectInfo ( objectType );
        
        return info.isFinished;
    }

    private TopFloorSaveData.MagicObjectInfo GetObjectInfo( TopFloorMagicObject.TopFloorMagicObjectType objectType )
    {
        for (int i = 0; i < _saveData.magicObjects.Length; i++)
        {
            TopFloorSaveData.MagicObjectInfo item = _saveData.magicObjects[i];
            if ( item.magicObjectType == objectType )
            {
                return item;
            }
        }
        return null;
    }

}
