/*
 * A lazily created singleton that holds the four room save records and the character data, stored
 * as one binary file. The constructor builds the records, loads the file, then applies any reset
 * request stored in PlayerPrefs. Saving writes a version number, then each room record in array
 * order, then the character data. Loading reads them back in that same order, so the array order
 * defines the file layout. Any read failure wipes PlayerPrefs and the persistent data folder,
 * restores defaults and reloads the active scene.
 */
using System;
using System.IO;
using TelvelixStorage;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ApplicationDataManager
{
    private const int CURRENT_VERSION = 1;
    
    public const int MAGIC_NUMBER_TO_CLAMP_ARRAY_READING_IN_CASE_OF_DATA_CORRUPTION = 42;
    
    static ApplicationDataManager _instance;
    public static ApplicationDataManager Instance
    {
        get
        {
            // The first access constructs the manager, which loads the save file during
            // construction.
            if (_instance == null)
                _instance = new ApplicationDataManager();
            return _instance;
        }
    }


    TopFloorSaveData _topFloorSaveData;
    LabSaveData _labSaveData;
    KitchenSaveData _kitchenSaveData;
    BasementSaveData _basementSaveData;
    
    CharacterData _characterData;

    RoomSaveData[] _roomSaveDatas;

    public ApplicationDataManager()
    {
        _topFloorSaveData = new TopFloorSaveData();
        _labSaveData = new LabSaveData();
        _kitchenSaveData = new KitchenSaveData();
        _basementSaveData = new BasementSaveData();
        
        // This order fixes how records are written and read, and SetDefaults rebuilds the array in
        // the same order.
        _roomSaveDatas = new RoomSaveData[] {_topFloorSaveData, _labSaveData, _kitchenSaveData, _basementSaveData};
        _characterData = new CharacterData();
        LoadData();
        // This runs after LoadData, so a pending reset request replaces whatever was just loaded.
        CheckResetData();
    }

    void CheckResetData()
    {
        if (PlayerPrefs.GetInt("delete_mystery_progress") != 0)
        {
            ResetData();
            // The flag is cleared once the reset is done, so each request triggers only one reset.
            PlayerPrefs.SetInt("delete_mystery_progress", 0);
            
            Tracking.SendEvent("[Settings]-Reset");
        }
    }

    /// <summary>
    /// This returns the first record whose runtime type is T or derives from it, or null if none
    /// matches.
    /// </summary>
    public T GetRoomSaveData<T>() where T : RoomSaveData
    {
        for (int i = 0; i < _roomSaveDatas.Length; i++)
        {
            var roomSaveData = _roomSaveDatas[i];
            if (roomSaveData is T)
                return roomSaveData as T;
        }

        return null;
    }

    public CharacterData GetCharacterData()
    {
        return _characterData;
    }

    public void SaveData()
    {
        if (Application.isPlaying)
        {
            var filepath = FilePaths.ApplicationSaveData();
            DataManager.WriteFile(filepath, SaveAllData);
        }
    }

    void SaveAllData(BinaryWriter writer)
    {
        // The version comes first so that each Read call receives it and can interpret the layout.
        writer.Write(CURRENT_VERSION);
        
        for (int i = 0; i < _roomSaveDatas.Length; i++)
        {
            _roomSaveDatas[i].Write(writer);
        }
        _characterData.Write(writer);
    }

    void LoadData()
    {
        var filepath = FilePaths.ApplicationSaveData();
        var reader = DataManager.ReaderFromCompressedFile(filepath, false);
        // When no reader comes back, defaults are installed instead of loading.
        if (reader == null)
        { 
            SetDefaults();
            return;
        }

        LoadAllData(reader);
    }

    void LoadAllData(BinaryReader reader)
    {
        try
        {
            int version = reader.ReadInt32();
            for (int i = 0; i < _roomSaveDatas.Length; i++)
            {
                _roomSaveDatas[i].Read(reader, version);
            }
            _characterData.Read(reader, version);
        }
        catch (Exception)
        {
            // Any exception while reading, such as a truncated stream, leads to a full wipe.
            DeleteAllDataHopingToFixSaveDataCorruption();
        }
    }

    public void DeleteAllDataHopingToFixSaveDataCorruption()
    {
        string path = Application.persistentDataPath;
        
        PlayerPrefs.DeleteAll();
        // This recursively deletes the entire persistent data folder, save file included.
        Directory.Delete(path, true);
        
        SetDefaults();
        
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
    
    void SetDefaults()
    {
        // Fresh instances replace the old ones, so references previously returned by
        // GetRoomSaveData still point at the discarded records.
        _topFloorSaveData = new TopFloorSaveData(); 
        _kitchenSaveData = new KitchenSaveData();
        _basementSaveData = new BasementSaveData();
        _labSaveData = new LabSaveData();

        _roomSaveDatas = new RoomSaveData[] { 
            _topFloorSaveData,  
            _labSaveData,       
            _kitchenSaveData,   
            _basementSaveData,
        };
        
        Achievements.ResetAchievementList();
    }
    
    public void ResetData()
    {
        SetDefaults();
    }

    public void FixSave()
    {
        SetDefaults();
    }
}
