/*
 * Keeps achievement and puzzle progress in the per-character lists held by CharacterData.Instance.
 * InitializeAchivementsList must run first, because SetAchievementCompleted does nothing until it
 * has. Puzzle and blob checks feed SetAchievementCompleted. That method marks an entry, sends a
 * tracking event and sets the all-completed flag once every entry is done. Scene objects read the
 * saved state back through SetAchievementObjectStatus.
 */
using System;
using System.Linq;
using UnityEngine;

public static class Achievements
{
    /// <summary>
    /// Static initializers run in textual order, so these counts must stay above PuzzlesCompleted,
    /// which is sized from TOTAL_PUZZLES_COUNT. The first two counts are one less than their enum's
    /// value count. TOTAL_ACHIEVEMENTS_COUNT counts every AchievementsList value.
    /// </summary>
    public static int TOTAL_PUZZLES_COUNT = Enum.GetValues(typeof(TopFloorMagicObject.TopFloorMagicObjectType)).Length - 1;
    public static int TOTAL_BLOB_TYPE_COUNT = Enum.GetValues(typeof(NodeShapeEnum)).Length - 1;
    public static int TOTAL_ACHIEVEMENTS_COUNT = Enum.GetValues(typeof(AchievementsList)).Length;

    /// <summary>
    /// New entries store each member's name as their achievementID, and that ID is sent with the
    /// tracking event. Renaming a member therefore changes the string written for entries created
    /// afterwards.
    /// </summary>
    public enum AchievementsList
    {
        puzzleCube,
        puzzleTea,
        puzzleFruit,
        francisTiny,
        potionFive,
        francisTwenty,
        eyballSound,
        trackSwitch,
        ghostRainbow,
        blobMania,
        toySpitt,
        burpIo
    }

    public enum BlobType
    {
        L,
        M,
        R
    }

    /// <summary>
    /// Session cache of puzzle results. Index 0 is cube, 1 is fruit and 2 is tea.
    /// CheckPuzzleCompletion refreshes it from saved data at the end of each call.
    /// </summary>
    public static bool[] PuzzlesCompleted = new bool[TOTAL_PUZZLES_COUNT];

    /// <summary>
    /// Guards SetAchievementCompleted so that it has no effect until the list has been built.
    /// </summary>
    private static bool _isInitialized = false;

    #region Public

    public static void InitializeAchivementsList()
    {
        var achievementsTypes = Enum.GetValues(typeof (AchievementsList)) as AchievementsList[];
        var achievementsList = CharacterData.Instance.achievementDataList;
        // Entries are only added when the stored count differs from the enum; only entries
        // missing from the stored list are added.
        if (achievementsList.Count() != achievementsTypes.Length)
        {
            for (int i = 0; i < achievementsTypes.Length; i++)
            {
                var achievementEnum = achievementsTypes[i];
                // Only enum members with no stored entry are appended, so a partly filled saved
                // list gains the missing members without duplicating any.
                if (CharacterData.Instance.GetAchievementData(achievementEnum) != null)
                {
                    continue;
                }
                achievementsList.Add(new AchievementData()
                {
                    achievementID = achievementEnum.ToString(),
                    achievementEnum = achievementEnum,
                    isCompleted = false,
                    isActiveInLobby = false
                });
            }
        }
        // Set whether or not the list needed new entries.
        _isInitialized = true;
    }

    /// <summary>
    /// Returns early if the entry is already completed, so the tracking event fires once per
    /// achievement. A missing entry is ignored.
    /// </summary>
    public static void SetAchievementCompleted(AchievementsList achievement)
    {
        if (_isInitialized)
        {
            if (IsAchievementCompleted(achievement))
            {
                return;
            }

            var elem = CharacterData.Instance.GetAchievementData(achievement);
            if (elem != null)
            {
                elem.isCompleted = true;
                Tracking.SendEvent(Tracking.AchievementCompleted, new string[] { "Achievement", elem.achievementID });
            }
            else
            {
                return;
            }

            // The all-completed flag is only ever set to true here and is never cleared. The full
            // scan runs only while the flag is still false.
            var completed = CharacterData.Instance.AreAllAchievementsCompleted;
            if (!completed)
            {
                completed = IsAllCompleted();
                if (completed)
                {
                    CharacterData.Instance.AreAllAchievementsCompleted = completed;
                }
            }
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Returns false when the entry does not exist as well as when it is not completed.
    /// </summary>
    public static bool IsAchievementCompleted(AchievementsList element)
    {
        var elem = CharacterData.Instance.GetAchievementData(element);
        if (elem != null)
        {
            if (elem.isCompleted)
            {
                return true;
            }

        }

        return false;
    }

    public static bool IsAchievementActive(AchievementsList achiv)
    {
        var elem = CharacterData.Instance.GetAchievementData(achiv);
        if (elem != null)
        {
            if (elem.isActiveInLobby)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The call counts only when sequence equals the length required for that object: 5 for Cube, 6
    /// for FruitPot, 5 for TeaMachine. For example, TeaMachine with sequence 5 completes puzzleTea,
    /// while FruitPot with 5 does nothing. Calling with no arguments means Cube with sequence 5.
    /// </summary>
    public static void CheckPuzzleCompletion(TopFloorMagicObject.TopFloorMagicObjectType magicObject =
TopFloorMagicObject.TopFloorMagicObjectType.Cube, int sequence = 5)
    {

        // Once all cached flags are true, the method returns without evaluating anything.
        bool allPuzzleCompleted = true;

        for (int i = 0; i < PuzzlesCompleted.Length; i++)
        {
            if (PuzzlesCompleted[i] == false)
            {
                allPuzzleCompleted = false;
                break;
            }
        }

        if (allPuzzleCompleted == true)
        {
            return;
        }

        int cubeSequence = 5;
        int fruitSequence = 5;
        int teaSequence = 6;


        switch (magicObject)
        {
            case TopFloorMagicObject.TopFloorMagicObjectType.Cube:
            {
                if (sequence == cubeSequence && !PuzzlesCompleted[0])
                {
                    SetAchievementCompleted(AchievementsList.puzzleCube);
                }
                break;
            }
            case TopFloorMagicObject.TopFloorMagicObjectType.FruitPot:
            {
                if (sequence == teaSequence && !PuzzlesCompleted[1])
                {
                    SetAchievementCompleted(AchievementsList.puzzleFruit);
                }
                break;
            }
            case TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine:
            {
                if (sequence == fruitSequence && !PuzzlesCompleted[2])
                {
                    SetAchievementCompleted(AchievementsList.puzzleTea);
                }
                break;
            }
        }
        
        // Flags are re-read from the saved entries after the switch. At the start of a session
        // they are all false, so the switch runs once even for puzzles already saved as complete.
        // SetAchievementCompleted then returns early.
        PuzzlesCompleted[0] = IsAchievementCompleted(AchievementsList.puzzleCube);
        PuzzlesCompleted[1] = IsAchievementCompleted(AchievementsList.puzzleFruit);
        PuzzlesCompleted[2] = IsAchievementCompleted(AchievementsList.puzzleTea);
    }

  /// <summary>
  /// Records, per blob type, whether an eye was poked and whether a blob was spat. Flags only move
  /// from false to true. Once blobMania is completed, nothing is recorded any more.
  /// </summary>
  public static void CheckBlobUsage(BlobType blobType, bool eyePoked = false, bool blobSpitted = false)
  {
    if (IsAchievementCompleted(AchievementsList.blobMania) == false)
    {
      var blobDataList = CharacterData.Instance.blobUsageData;
      var blobData = CharacterData.Instance.GetBlobUsageData(blobType);

      // A blob type seen for the first time gets a fresh entry appended to the saved list.
      if (blobData == null)
      {
        blobData = new BlobUsageData()
        {
          blobType = blobType.ToString(),
          blobTypeEnum = blobType,
          isEyePoked = false,
          isBlobSpitted = false
        };

        blobDataList.Add(blobData);
      }

      if (blobData.isEyePoked == false && eyePoked)
      {
        blobData.isEyePoked = true;
      }

      if (blobData.isBlobSpitted == false && blobSpitted)
      {
        blobData.isBlobSpitted = true;
      }

      int ASSUMED_LENGTH = 3;
      // The achievement needs exactly three stored entries, all reporting IsBlobDone in list
      // order. The loop stops at the first entry that is not done, and completion fires only on
      // reaching index 2. For example, if L and M are done but R is not, the loop breaks at i = 2
      // and nothing is set.
      if (blobDataList.Count == 3)
      {
        for (int i = 0; i < blobDataList.Count; i++)
        {
          var data = blobDataList[i];
          if (data.IsBlobDone())
          {
            if (i == ASSUMED_LENGTH - 1)
            {
              Achievements.SetAchievementCompleted(AchievementsList.blobMania);
            }
          }
          else
          {
            break;
          }
        }
      }
    }
  }

    public static void ResetAchievementList()
    {
        // All list members are checked properly in method
        CharacterData.Instance.achievementDataList.Clear();
        // Rebuilding after the clear re-adds every member as not completed and inactive.
        // AreAllAchievementsCompleted and PuzzlesCompleted keep their values.
        InitializeAchivementsList();
    }

    /// <summary>
    /// An empty list returns true.
    /// </summary>
    public static bool IsAllCompleted()
    {
        var list = CharacterData.Instance.achievementDataList;
        for (int i = 0; i < list.Count; i++)
        {
            if (!list[i].isCompleted)
            {
                return false;
            }
        }

        return true;
    }

    #endregion


    /// <summary>
    /// Both arrays must be non-null because their Length is read. The collider is optional. A
    /// completed achievement also marks its entry as active in the lobby. The incomplete branch
    /// leaves that flag as it is.
    /// </summary>
    public static void SetAchievementObjectStatus(AchievementsList achievement, Transform[] onAchievementEnabledObjects, Transform[] onAchievementDisabledObjects, Collider interactionCollider = null )
    {
        bool isCompleted = IsAchievementCompleted( achievement );
        
        if( isCompleted )
        {
            SetAchievLobbyStatus( achievement, true );

            for( int i = 0; i < onAchievementEnabledObjects.Length; i++ )
            {
                var t = onAchievementEnabledObjects[ i ];
                t.gameObject.SetActive( true );
            }
            
            for( int i = 0; i < onAchievementDisabledObjects.Length; i++ )
            {
                var t = onAchievementDisabledObjects[ i ];
                t.gameObject.SetActive( false );
            }

            if( interactionCollider != null )
            {
                interactionCollider.enabled = true;
            }
        }
        else 
        {
            for( int i = 0; i < onAchievementEnabledObjects.Length; i++ )
            {
                var t = onAchievementEnabledObjects[ i ];
                t.gameObject.SetActive( false );
            }
            
            for( int i = 0; i < onAchievementDisabledObjects.Length; i++ )
            {
                var t = onAchievementDisabledObjects[ i ];
                t.gameObject.SetActive( true );
            }
            
            if( interactionCollider != null )
            {
                interactionCollider.enabled = false;
            }
        }
    }


    /// <summary>
    /// Silently does nothing when no entry exists for the achievement.
    /// </summary>
    public static void SetAchievLobbyStatus(AchievementsList achiv, bool status)
    {
        var achievData = CharacterData.Instance.GetAchievementData(achiv);
        if (achievData != null)
        {
            achievData.isActiveInLobby = status;
        }
        else
        {
            return;
        }
    }
}
