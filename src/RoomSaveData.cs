/*
 * Serializes a room as its integer id followed by subclass data. Read consumes them in that same
 * order.
 */
using System.IO;

public abstract class RoomSaveData : ISaveable {
	protected int id;

	protected abstract void WriteRoom( BinaryWriter writer );

	protected abstract void ReadRoom( BinaryReader reader, int version );

	public void Write( BinaryWriter writer ) {
		writer.Write( id );
		WriteRoom( writer );
	}

	public void Read( BinaryReader reader, int version ) {
		id = reader.ReadInt32();
		ReadRoom( reader, version );
	}
}
