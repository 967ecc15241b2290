using UnityEngine;
using System;

public class Game : RootBehaviour<Game>
{
	/// <summary>
	/// The current room
	/// </summary>
	public Room currentRoom;
	/// <summary>
	/// The aspect manager.
	/// </summary>
	public AspectManager aspectManager;
	/// <summary>
	/// The camera which renders 2D objects (playfield)
	/// </summary>
	public Camera mainCamera;
	/// <summary>
	/// The camera which renders Scene GUI.
	/// </summary>
	public Camera guiCamera;
	/// <summary>
	/// The main character.
	/// </summary>
	public Character character;
	/// <summary>
	/// The scene GUI.
	/// </summary>
	public SceneGUI sceneGui;
	/// <summary>
	/// The music player.
	/// </summary>
	public MusicPlayer musicPlayerPrefab;

	/// <summary>
	/// The title scene.
	/// </summary>
	[NonSerialized]
	public TitleScene title;
	/// <summary>
	/// The lobby.
	/// </summary>
	[NonSerialized]
	public Lobby lobby;
	/// <summary>
	/// The laboratory room.
	/// </summary>
	[NonSerialized]
	public Laboratory laboratoryRoom;
	/// <summary>
	/// The laboratory corridor.
	/// </summary>
	[NonSerialized]
	public LaboratoryCorridor laboratoryCorridor;
	/// <summary>
	/// The kitchen room.
	/// </summary>
	[NonSerialized]
	public Kitchen kitchenRoom;
	/// <summary>
	/// The kitchen corridor.
	/// </summary>
	[NonSerialized]
	public KitchenCorridor kitchenCorridor;
	/// <summary>
	/// The top floor room.
	/// </summary>
	[NonSerialized]
	public TopFloor topFloor;
	/// <summary>
	/// The top floor corridor.
	/// </summary>
	[NonSerialized]
	public TopFloorCorridor topFloorCorridor;
	/// <summary>
	/// The basement room.
	/// </summary>
	[NonSerialized]
	public Basement basement;
	/// <summary>
	/// The elevator room.
	/// </summary>
	[NonSerialized]
	public BasementElevator basementElevator;

	/// <summary>
	/// The application data manager.
	/// </summary>
	[NonSerialized]
	public ApplicationDataManager applicationDataManager;
	
	private float _lastSaveTime;
	private const float AUTOMATIC_SAVE_INTERVAL = 120.0f;
	
	public void Awake()
	{
		base.Awake();

		if(Application.isPlaying)
		{
			applicationDataManager = ApplicationDataManager.Instance;
		}
		
		SetCurrentRoom(currentRoom);
		
		SceneAudioHub.SetAudioHub();
		
		// A music player is created only when no instance exists yet.
		if(Application.isPlaying && SingleBehaviour<MusicPlayer>.Instance == null && musicPlayerPrefab != null)
		{
			Instantiate(musicPlayerPrefab);
		}
	}

	public override void Setup()
	{
		Input.gyro.enabled = false;
		Instantiate(Resources.Load("MysteryLockFilterManager"));
		AudioHub.SetRefs();
		
		if(mainCamera != null)
		{
			// A zero mask means this camera sends mouse events to no layer.
			mainCamera.eventMask = 0;
		}
		
		if(guiCamera != null)
		{
			guiCamera.eventMask = 0;
		}
		
		if(sceneGui != null && sceneGui.guiCamera != null)
		{
			sceneGui.guiCamera.eventMask = 0;
		}
	}

	public override void Tick()
	{
		// _lastSaveTime starts at 0 and every SaveData call resets it, so a save on pause also
		// postpones the next automatic one; a save at 130 s means the next automatic save after
		// 250 s.
		if(Time.time - _lastSaveTime > AUTOMATIC_SAVE_INTERVAL)
		{
			SaveData();
		}
	}

	public void SetCurrentRoom(Room room)
	{
		currentRoom = room;

		// Each cast gives null unless the room is of that type, so at most one typed field is set
		// and switching rooms clears the rest; a null room clears them all.
		title = room as TitleScene;
		lobby = room as Lobby;
		laboratoryRoom = room as Laboratory;
		laboratoryCorridor = room as LaboratoryCorridor;
		kitchenRoom = room as Kitchen;
		kitchenCorridor = room as KitchenCorridor;
		topFloor = room as TopFloor;
		topFloorCorridor = room as TopFloorCorridor;
		basement = room as Basement;
		basementElevator = room as BasementElevator;
	}
	
	/// <summary>
	/// Is music enabled?
	/// </summary>
	public static bool IsMusicEnabled()
	{
		// A missing key counts as enabled; only a stored 0 disables music.
		return PlayerPrefs.GetInt("music_enabled", 1) != 0;
	}
	
	private void OnApplicationQuit()
	{
		SaveData();
	}

	public void SaveData()
	{
		// Outside play mode nothing is saved and the timer is kept, since applicationDataManager
		// is only assigned while playing.
		if(Application.isPlaying)
		{
			_lastSaveTime = Time.time;
			applicationDataManager.SaveData();
		}
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause) {
			SaveData();
		}
	}
}
