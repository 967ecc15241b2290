/*
 * Records which top floor magic objects are finished. WriteRoom stores a count followed by type
 * and flag pairs. ReadRoom matches each stored type back to its entry through GetInfo.
 */
using UnityEngine;
using System;
using System.IO;

public class TopFloorSaveData : RoomSaveData {

	public class MagicObjectInfo {
		public TopFloorMagicObject.TopFloorMagicObjectType magicObjectType;
		public bool isFinished;
	}

	public MagicObjectInfo[] magicObjects;

	/// <summary>
	/// One entry per enum value except None, all unfinished; the length of the enum minus one
	/// assumes None appears exactly once.
	/// </summary>
	public TopFloorSaveData() {
		Array magicObjectTypes = Enum.GetValues( typeof( TopFloorMagicObject.TopFloorMagicObjectType ) ) as TopFloorMagicObject.TopFloorMagicObjectType[];
		magicObjects = new MagicObjectInfo[magicObjectTypes.Length - 1];
		int count = 0;
		for ( int i = 0; i < magicObjectTypes.Length; ++i ) {
			TopFloorMagicObject.TopFloorMagicObjectType type = ( TopFloorMagicObject.TopFloorMagicObjectType )magicObjectTypes.GetValue( i );

			if ( type == TopFloorMagicObject.TopFloorMagicObjectType.None )
				continue;

			magicObjects[count] = new MagicObjectInfo();
			magicObjects[count].magicObjectType = type;
			magicObjects[count].isFinished = false;

			++count;
		}
	}

	protected override void ReadRoom( BinaryReader reader, int version ) {
		// The count is capped at Achievements.TOTAL_PUZZLES_COUNT. Each pair is read in full even
		// when its type has no entry, which keeps the stream position in step.
		int count = Mathf.Min( reader.ReadInt32(), Achievements.TOTAL_PUZZLES_COUNT );

		for ( int i = 0; i < count; ++i ) {
			MagicObjectInfo magicObject = GetInfo( ( TopFloorMagicObject.TopFloorMagicObjectType )reader.ReadInt32() );
			bool isFinished = reader.ReadBoolean();

			// Types with no entry, such as None, are skipped and leave the defaults unchanged.
			if ( magicObject != null ) {
				magicObject.isFinished = isFinished;
			}
		}
	}

	protected override void WriteRoom( BinaryWriter writer ) {
		writer.Write( magicObjects.Length );

		for ( int i = 0; i < magicObjects.Length; ++i ) {
			MagicObjectInfo magicObject = magicObjects[i];

			writer.Write( ( int )magicObject.magicObjectType );
			writer.Write( magicObject.isFinished );
		}
	}

	private MagicObjectInfo GetInfo( TopFloorMagicObject.TopFloorMagicObjectType magicObjectType ) {

		// Linear search that returns the first entry of that type, or null.
		for ( int i = 0; i < magicObjects.Length; ++i ) {
			MagicObjectInfo magicObject = magicObjects[i];

			if ( magicObject.magicObjectType == magicObjectType ) {
				return magicObject;
			}
		}

		return null;
	}
}
