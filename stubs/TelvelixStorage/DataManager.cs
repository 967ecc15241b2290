// Stand-in for the storage library (TelvelixStorage.DataManager): LZ4-compressed binary files, through NuGet's K4os.Compression.LZ4.
using System;
using System.IO;
using K4os.Compression.LZ4;

namespace TelvelixStorage
{
	public static class DataManager
	{
		public static void WriteFile(string filepath, Action<BinaryWriter> write)
		{
			var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream))
			{
				write(writer);
				writer.Flush();
				var folder = Path.GetDirectoryName(filepath);
				if (!string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
				}
				File.WriteAllBytes(filepath, LZ4Pickler.Pickle(stream.ToArray()));
			}
		}

		// Null when there is no file, or one that can't be decompressed (unless throwIfMissing); else a reader over the decompressed bytes.
		public static BinaryReader ReaderFromCompressedFile(string filepath, bool throwIfMissing)
		{
			if (!File.Exists(filepath))
			{
				if (throwIfMissing)
				{
					throw new FileNotFoundException("No save file", filepath);
				}
				return null;
			}
			try
			{
				return new BinaryReader(new MemoryStream(LZ4Pickler.Unpickle(File.ReadAllBytes(filepath))));
			}
			catch (Exception) when (!throwIfMissing)
			{
				return null;
			}
		}
	}
}
