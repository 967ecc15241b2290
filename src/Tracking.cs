/*
 * Collects gameplay analytics in static state and reports it as named events with string key/value
 * pairs through Facade.TrackEvent. OnEnterRoom stamps the entry time, resets per-feature touch
 * counters for the Basement and Kitchen, and starts basement track timing. During play,
 * OnUserChangesScreens, OnBasementTrackChange and CatchTouches add up screen seconds, track
 * seconds and touch counts. OnExitRoom closes the open intervals, sends the totals and zeroes the
 * screen and track sums. Every event goes through SendEvent, which turns an alternating key, value
 * sequence into a reused dictionary, so OnEnterRoom must run before a room's touch and timing
 * calls.
 */
using UnityEngine;

using MelreDor;
using System.Collections.Generic;
using System.Linq;

public static class Tracking {
    /// <summary>
    /// Initialised when the class is first used, so a duration computed before any OnEnterRoom call
    /// is measured from that moment rather than from DateTime.MinValue.
    /// </summary>
    private static System.DateTime _roomEnterTime = System.DateTime.Now;
    private static System.DateTime _roomExitTime = System.DateTime.Now;
    /// <summary>
    /// Start of the current screen interval in the Kitchen or Laboratory; set on room entry and
    /// restarted by each OnUserChangesScreens call.
    /// </summary>
    private static System.DateTime _screenEnterTime;
    private static System.DateTime _screenChangeTime;
    /// <summary>
    /// Start of the basement track now being timed; set on Basement entry and on each switch to a
    /// different track.
    /// </summary>
    private static System.DateTime _trackStartingTime;
    private static System.DateTime _trackEndTime;

    /// <summary>
    /// Public counter reported as Monster Wakes Up on Basement exit; nothing in this class
    /// increments or resets it.
    /// </summary>
    public static int OnMonsterWakeUp = 0;
    /// <summary>
    /// Whole seconds spent on each screen, indices 0 and 1 only; reported as Screen 1 and Screen 2
    /// Duration and zeroed on Kitchen or Laboratory exit.
    /// </summary>
    private static int[] _screenTargets = new int[2];
    /// <summary>
    /// Seconds per basement track, indices 0 to 2, reported with two decimals and zeroed on
    /// Basement exit.
    /// </summary>
    private static float[] _basemenetTracks = new float[3];
    /// <summary>
    /// Index into _basemenetTracks of the track being timed; OnEnterRoom sets it to 0 for the
    /// Basement and OnBasementTrackChange replaces it with each index passed in.
    /// </summary>
    private static int _curentIndexTrackPlaying = -1;

    /// <summary>
    /// The first nine values are reported in the Basement features event and all the rest in the
    /// Kitchen features event.
    /// </summary>
    public enum FeatureTouches {
        Eyes,
        Eyebrows,
        Ears,
        Nose,
        Mouth,
        Teeth,
        Tophead,
        BrainSpeed,
        BrainSwitch,
        ToyDispenser,
        Vaccuum,
        Blower,
        BlobLeftEye,
        BlobMiddleEye,
        BlobRightEye,
        Ukelele,
        Watermelon,
        Apple,
        Banana,
        Bone,
        Carrot,
        Fishbone,
        Fork,
        Knife,
        Straw,
        Magnet,
        Cracker,
        Crown,
        Diamond,
        BlowTentacle,
        Feather,
        Sapphire,
        Moon,
        Pear,
        Shroom,
        SodaBottle,
        Star,
        SuctionTentacle
    }

    /// <summary>
    /// Touch count per feature; filled with a zero for every enum value on Basement or Kitchen
    /// entry and read by key on exit.
    /// </summary>
    private static Dictionary<FeatureTouches, int> _objectTouches = new Dictionary<FeatureTouches, int>();

	public static int CurrentScreen = 0;
	public static string UserEntersRoom = "User Enters Room";
	public static string UserExistsRoom = "User Exists Room";
	public static string UserSolvesPuzzle = "User Solves Puzzle";
	public static string UserCreatedPotionBall = "User Created Potion Ball";
	public static string UserThrowedPotionAtMonster = "User Throwed Potion At Monster";
	public static string TimeSpentInRoom = "Time Spent in Room";

    public static string BasementMusic = "Basement Music";
	public static string BasementFeatures = "Basemenet Features";
	public static string KitchenFeatures = "Kichen Features";
	public static string AchievementCompleted = "Achievement Completed";

	/// <summary>
	/// Shared buffers reused by every SendEvent call so events build no new collections; each call
	/// clears them before filling.
	/// </summary>
	private static readonly List<string> empty = new List<string>( 0 );
	private static readonly Dictionary<string, object> parameters = new Dictionary<string, object>( 10 );
	private static readonly List<string> tmpParameters = new List<string>( 10 );

	public static void SendEvent(string eventName) {
		SendEvent( eventName, empty );
	}

	public static void SendEvent(string eventName, params string[] keysAndValues) {
		// Copies the array into the shared list so the IEnumerable overload handles both forms the
		// same way.
		tmpParameters.Clear();
		for (int i = 0; i < keysAndValues.Length; i++) {
			tmpParameters.Add( keysAndValues[ i ] );
		}
		SendEvent( eventName, tmpParameters );
	}

	/// <summary>
	/// Reads the sequence as key, value, key, value: element 0 is a key, element 1 its value,
	/// element 2 the next key. A trailing key with no value is dropped and a repeated key keeps its
	/// first value, so A,1,A,2,B gives {A:1}.
	/// </summary>
	private static void InsertPairsIntoDict(Dictionary<string, object> dict, IEnumerable<string> pairs) {
		IEnumerator<string> enumerator = pairs.GetEnumerator();
		string key = null;
		while (enumerator.MoveNext()) {
			if (key == null) {
				key = enumerator.Current;
			}
			else {
				if (!dict.ContainsKey( key )) {
					dict.Add( key, enumerator.Current );
				}
				key = null;
			}
		}
	}

	public static void SendEvent(string eventName, IEnumerable<string> keysAndValues) {
		// Cleared first so pairs from the previous event never carry into this one.
		parameters.Clear();
		InsertPairsIntoDict( parameters, keysAndValues );
		Facade.TrackEvent( eventName, parameters, false );
	}

    public static void OnEnterRoom(string levelName) {
        // Each room entry starts on screen 0.
        CurrentScreen = 0;
        _roomEnterTime = System.DateTime.Now;
        // Only these two rooms time screens, so only they open a screen interval here.
        if (levelName == "Kitchen" || levelName == "Laboratory") {
            _screenEnterTime = _roomEnterTime;
        }

        SendEvent(UserEntersRoom, new string[] { "Location Name", levelName }); 
        // Basement music timing starts with track 0 at the room entry moment.
        if (levelName == "Basement") {
            _curentIndexTrackPlaying = 0;
            _trackStartingTime = _roomEnterTime;
        }

        if (levelName == "Basement" || levelName == "Kitchen") {
            // Rebuilds the counters with a zero for every enum value; CatchTouches increments by
            // key, and incrementing a key missing from the dictionary throws KeyNotFoundException.
            var featureTouches = System.Enum.GetValues(typeof(FeatureTouches)).Cast<FeatureTouches>().ToList();
            _objectTouches.Clear();
            foreach (FeatureTouches ft in featureTouches) {
                _objectTouches.Add(ft, 0);
            }
        }
    }

    public static void OnExitRoom(string levelName) {
        _roomExitTime = System.DateTime.Now;
        // Room time in whole seconds, e.g. 65.4 s since entry gives 65.
        int secondsFromRoomEnter = Mathf.RoundToInt((float)(_roomExitTime - _roomEnterTime).TotalSeconds);

        if (levelName == "Kitchen" || levelName == "Laboratory") {
            // Credits the time since the last screen change to the screen still showing, so the
            // final screen's interval is counted before the totals are sent.
            OnUserChangesScreens(CurrentScreen);  
            SendEvent(UserExistsRoom, new string[] { "Location Name", levelName, "Duration", secondsFromRoomEnter.ToString(), "Screen 1 Duration", _screenTargets[0].ToString(), "Screen 2 Duration", _screenTargets[1].ToString() });
            // Zeroed after sending so the next visit starts from nothing.
            for (int i = 0; i < _screenTargets.Length; i++) {
                _screenTargets[i] = 0;
            }
        } else {
            SendEvent(UserExistsRoom, new string[] { "Location Name", levelName, "Duration", secondsFromRoomEnter.ToString() });
        }

        if (levelName == "Basement") {

            // Index -1 closes the playing track's interval without starting another, so the last
            // track's time is counted before sending.
            OnBasementTrackChange(-1);
            // Track seconds are formatted to two decimals, e.g. 12.5 becomes 12.50.
            SendEvent(BasementMusic, new string[] { "Location Name", levelName, 
                "Track 1 Duration", _basemenetTracks[0].ToString("0.00"), "Track 2 Duration", _basemenetTracks[1].ToString("0.00"), "Track 3 Duration", _basemenetTracks[2].ToString("0.00") });
            for (int i = 0; i < _basemenetTracks.Length; i++) {
                _basemenetTracks[i] = 0;
            }
            // Counts are read by key, so this relies on the entries OnEnterRoom created on
            // Basement entry.
            SendEvent(BasementFeatures, new string[] { "Location Name", levelName, "Monster Wakes Up", OnMonsterWakeUp.ToString(),
                "Eyes", _objectTouches[FeatureTouches.Eyes].ToString(), "Eyebrows", _objectTouches[FeatureTouches.Eyebrows].ToString(), "Ears", _objectTouches[FeatureTouches.Ears].ToString()
                , "Nose", _objectTouches[FeatureTouches.Nose].ToString(), "Mouth", _objectTouches[FeatureTouches.Mouth].ToString(), "Teeth", _objectTouches[FeatureTouches.Teeth].ToString() 
                , "Tophead", _objectTouches[FeatureTouches.Tophead].ToString(), "Brain Music Speed", _objectTouches[FeatureTouches.BrainSpeed].ToString(), "Brain Switch", _objectTouches[FeatureTouches.BrainSwitch].ToString() });
        }
        if (levelName == "Kitchen") {
            SendEvent(KitchenFeatures, new string[] { "Location Name", levelName,
                "Toy Dispenser", _objectTouches[FeatureTouches.ToyDispenser].ToString(), "Vacuum", _objectTouches[FeatureTouches.Vaccuum].ToString(), "Blower", _objectTouches[FeatureTouches.Blower].ToString()
                , "Blob Left Eye", _objectTouches[FeatureTouches.BlobLeftEye].ToString(), "Blob Middle Eye", _objectTouches[FeatureTouches.BlobMiddleEye].ToString(), "Blob Right Eye", _objectTouches[FeatureTouches.BlobRightEye].ToString()
                , "Ukelele", _objectTouches[FeatureTouches.Ukelele].ToString(), "Watermelon", _objectTouches[FeatureTouches.Watermelon].ToString(), "Apple", _objectTouches[FeatureTouches.Apple].ToString()
                , "Banana", _objectTouches[FeatureTouches.Banana].ToString(), "Bone", _objectTouches[FeatureTouches.Bone].ToString(), "Carrot", _objectTouches[FeatureTouches.Carrot].ToString()
                , "Fishbone", _objectTouches[FeatureTouches.Fishbone].ToString(), "Fork", _objectTouches[FeatureTouches.Fork].ToString(), "Knife", _objectTouches[FeatureTouches.Knife].ToString()
                , "Straw", _objectTouches[FeatureTouches.Straw].ToString(), "Magnet", _objectTouches[FeatureTouches.Magnet].ToString(), "Cracker", _objectTouches[FeatureTouches.Cracker].ToString()
                , "Crown", _objectTouches[FeatureTouches.Crown].ToString(), "Diamond", _objectTouches[FeatureTouches.Diamond].ToString(), "Blow Tentacle", _objectTouches[FeatureTouches.BlowTentacle].ToString()
                , "Feather", _objectTouches[FeatureTouches.Feather].ToString(), "Sapphire", _objectTouches[FeatureTouches.Sapphire].ToString(), "Moon", _objectTouches[FeatureTouches.Moon].ToString()
                , "Pear", _objectTouches[FeatureTouches.Pear].ToString(), "Shroom", _objectTouches[FeatureTouches.Shroom].ToString(), "Soda Bottle", _objectTouches[FeatureTouches.SodaBottle].ToString()
                , "Star", _objectTouches[FeatureTouches.Star].ToString(), "Suction Tentacle", _objectTouches[FeatureTouches.SuctionTentacle].ToString()});
        }
    }

    public static void OnUserChangesScreens(int screenID) {
        _screenChangeTime = System.DateTime.Now;
        // Rounds elapsed seconds, e.g. 7.6 s becomes 8, and adds them to the index passed in,
        // which must be 0 or 1; the interval then restarts at the current time.
        int secondsFromEnterScreen = Mathf.RoundToInt((float)(_screenChangeTime - _screenEnterTime).TotalSeconds);
        _screenTargets[screenID] += secondsFromEnterScreen;
        _screenEnterTime = System.DateTime.Now;
    }

    /// <summary>
    /// Credits the playing track's seconds: -1 closes its interval and leaves no track current; a
    /// different index closes it and starts the new track now; the same index adds 0 and keeps
    /// timing. E.g. track 0 began 12.5 s ago and index 1 arrives: _basemenetTracks[0] gains 12.5
    /// and track 1 becomes current.
    /// </summary>
    public static void OnBasementTrackChange(int index) {
        float trackTime = 0;
        if (index == -1) {
            _trackEndTime = System.DateTime.Now;
            trackTime = (float)(_trackEndTime - _trackStartingTime).TotalSeconds;
        } else if (index != _curentIndexTrackPlaying) {
            _trackEndTime = System.DateTime.Now;
            trackTime = (float)(_trackEndTime - _trackStartingTime).TotalSeconds;
            _trackStartingTime = System.DateTime.Now;
        }

        // Uses the track that was playing, before the new index replaces it.
        _basemenetTracks[_curentIndexTrackPlaying] += trackTime;
        _curentIndexTrackPlaying = index;
    }

    /// <summary>
    /// Counts one touch; the feature's key must exist, which OnEnterRoom ensures for the Basement
    /// and Kitchen.
    /// </summary>
    public static void CatchTouches (FeatureTouches ft) {
        _objectTouches[ft]++;
    }

  
}
