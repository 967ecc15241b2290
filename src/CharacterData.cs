/*
 * Holds the player's saved progress: a transformation count, an all-achievements flag, and three
 * lists of per-achievement, per-puzzle and per-blob-type records, all serialized through
 * BinaryWriter and BinaryReader. Write emits the two scalars and then each list as a count
 * followed by its entries, and Read consumes exactly that order, so the two methods must change
 * together. Creating an instance makes it the static Instance and, in play mode only, calls
 * Achievements.InitializeAchivementsList. The lookup methods scan the lists linearly by enum
 * value.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

public class CharacterData : ISaveable {
	[HideInInspector]
	public List<AchievementData> achievementDataList = new List<AchievementData>();	
	[HideInInspector]
	public List<PuzzleData> puzzleDataList = new List<PuzzleData>();
	[HideInInspector]
	public List<BlobUsageData> blobUsageData = new List<BlobUsageData>();

	public int FrancisTransformations;
	public bool AreAllAchievementsCompleted;

	public static CharacterData Instance;

	public CharacterData() {
		Instance = this;

		if (Application.isPlaying) {
			Achievements.InitializeAchivementsList();
		}
	}

	/// <summary>
	/// Field order here must match Read exactly: an int, a bool, then three count-prefixed lists in
	/// the order achievements, puzzles, blobs.
	/// </summary>
	public void Write(BinaryWriter writer) {		
		writer.Write(FrancisTransformations);
		writer.Write(AreAllAchievementsCompleted);

		//Write achievement data
		int count = achievementDataList.Count;
		writer.Write(count);
		for(int i = 0; i < count; ++i) {
			WriteAchievementData(writer, achievementDataList[i]);
		}

		//Write puzzle data
		int countP = puzzleDataList.Count;
		writer.Write(countP);
		for (int i = 0; i < countP; ++i) {
			WritePuzzleData(writer, puzzleDataList[i]);
		}

		//Write blob data
		int countB = blobUsageData.Count;
		writer.Write(countB);
		for (int i = 0; i < countB; ++i) {
			WriteBlobUsagedata(writer, blobUsageData[i]);
		}
	}

	/// <summary>
	/// The ID is stored as a string, and Read turns it back into the enum, so renaming an enum
	/// member changes what older saves parse to.
	/// </summary>
	private void WriteAchievementData(BinaryWriter writer, AchievementData data) {
		writer.Write(data.achievementID);
		writer.Write(data.isCompleted);
		writer.Write(data.isActiveInLobby);
	}

	private void WritePuzzleData(BinaryWriter writer, PuzzleData data) {
		writer.Write(data.puzzleName);
		writer.Write(data.sequenceCompleted);
	}

	private void WriteBlobUsagedata(BinaryWriter writer, BlobUsageData data) {
		writer.Write(data.blobType);
		writer.Write(data.isEyePoked);
		writer.Write(data.isBlobSpitted);
	}

	/// <summary>
	/// The version argument is not consulted, so the layout must be exactly what Write produces.
	/// </summary>
	public void Read(BinaryReader reader, int version) {
		FrancisTransformations = reader.ReadInt32();
		AreAllAchievementsCompleted = reader.ReadBoolean();

		//Read achievement data
		achievementDataList.Clear();
		// Counts are capped to known totals; if a save holds more entries, the surplus is
		// read and discarded so every later read stays aligned.
		int achievementsTotal = reader.ReadInt32();
		// Example: if the save holds 12 achievements and the cap is 10, the first 10 are parsed
		// and the skip loop below consumes 2 entries (string, bool, bool). A count of 0 or less
		// runs neither loop.
		int achievementsCount = Mathf.Min(achievementsTotal, Achievements.TOTAL_ACHIEVEMENTS_COUNT);
		for(int i = 0; i < achievementsCount; i++) {			
			AchievementData data = ReadAchievementData(reader);

			if(data != null) {
				achievementDataList.Add(data);
			}
		}
		for (int i = achievementsCount; i < achievementsTotal; i++) {
			reader.ReadString();
			reader.ReadBoolean();
			reader.ReadBoolean();
		}

		//Read puzzle data
		puzzleDataList.Clear();
		int puzzleTotal = reader.ReadInt32();
		int puzzleCount = Mathf.Min(puzzleTotal, Achievements.TOTAL_PUZZLES_COUNT);
		for (int i = 0; i < puzzleCount; i++) {
			PuzzleData data = ReadPuzzleData(reader);

			if (data != null) {
				puzzleDataList.Add(data);
			}
		}
		// Skipped puzzle entries are a string and an int, matching WritePuzzleData.
		for (int i = puzzleCount; i < puzzleTotal; i++) {
			reader.ReadString();
			reader.ReadInt32();
		}

		//Read blob data
		blobUsageData.Clear();
		int blobTotal = reader.ReadInt32();
		int blobCount = Mathf.Min(blobTotal, Achievements.TOTAL_BLOB_TYPE_COUNT);
		for (int i = 0; i < blobCount; i++) {
			BlobUsageData data = ReadBlobUsageData(reader);

			if (data != null) {
				blobUsageData.Add(data);
			}
		}
		for (int i = blobCount; i < blobTotal; i++) {
			reader.ReadString();
			reader.ReadBoolean();
			reader.ReadBoolean();
		}
	}

	private AchievementData ReadAchievementData(BinaryReader reader) {
		AchievementData data = new AchievementData();

		data.achievementID = reader.ReadString();
		// Enum.Parse ignores case here and throws if the string names no member, which ends the
		// whole Read.
		data.achievementEnum = (Achievements.AchievementsList) Enum.Parse(typeof(Achievements.AchievementsList), data.achievementID, true);
		data.isCompleted = reader.ReadBoolean();
		data.isActiveInLobby = reader.ReadBoolean();

		return data;
	}

	private PuzzleData ReadPuzzleData(BinaryReader reader) {
		PuzzleData data = new PuzzleData() {
			puzzleName = reader.ReadString(),
			sequenceCompleted = reader.ReadInt32()
		};

		return data;
	}

	private BlobUsageData ReadBlobUsageData(BinaryReader reader) {
		BlobUsageData data = new BlobUsageData();

		data.blobType = reader.ReadString();
		// Unlike the achievement parse, this one is case-sensitive.
		data.blobTypeEnum = (Achievements.BlobType) Enum.Parse(typeof(Achievements.BlobType), data.blobType);
		data.isEyePoked = reader.ReadBoolean();
		data.isBlobSpitted = reader.ReadBoolean();

		return data;
	}

	/// <summary>
	/// Returns the first record whose enum matches, or null if none does, so callers must handle
	/// null.
	/// </summary>
	public BlobUsageData GetBlobUsageData(Achievements.BlobType blobType) {
		if(blobUsageData != null) {
			for(int i = 0; i < blobUsageData.Count; i++) {
				BlobUsageData data = blobUsageData[i];

				if(data.blobTypeEnum == blobType) {
					return data;
				}
			}
		}

		return null;
	}

	public AchievementData GetAchievementData(Achievements.AchievementsList achievement) {
		if (achievementDataList != null) {
			for (int i = 0; i < achievementDataList.Count; i++) {
				AchievementData data = achievementDataList[i];

				if (data.achievementEnum == achievement) {
					return data;
				}
			}
		}

		return null;
	}
}

public class AchievementData {
    public string achievementID;
    public Achievements.AchievementsList achievementEnum;
    public bool isCompleted;
    public bool isActiveInLobby;
}

public class PuzzleData {
	public string puzzleName;
	public int sequenceCompleted;
}

public class BlobUsageData {
	public string blobType;
	public Achievements.BlobType blobTypeEnum;
	public bool isEyePoked;
	public bool isBlobSpitted;

	/// <summary>
	/// A blob counts as done only when both flags are set.
	/// </summary>
	public bool IsBlobDone() {
		if(isEyePoked && isBlobSpitted) {
			return true;
		}

		return false;
	}
}
