using System.IO;

/// <summary>
/// A block of the save file. Read gets the file's version and must consume exactly what Write
/// wrote.
/// </summary>
public interface ISaveable
{
	void Write(BinaryWriter writer);
	void Read(BinaryReader reader, int version);
}
