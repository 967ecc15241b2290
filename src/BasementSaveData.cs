/*
 * Room save data for the basement, whose ReadRoom and WriteRoom overrides read and write nothing.
 */
using UnityEngine;

#region RoomSaveData parents

public class BasementSaveData : RoomSaveData
{
    protected override void ReadRoom(System.IO.BinaryReader reader, int version)
    {

    }

    protected override void WriteRoom(System.IO.BinaryWriter writer)
    {

    }
}
#endregion
