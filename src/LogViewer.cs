/*
 * Collects log messages from any thread through Application.logMessageReceivedThreaded into three
 * parallel lists, and on the main thread turns each message not yet shown into a LogEntry row
 * under Content. After adding the newest row of a frame it selects that row, scrolls to it, and
 * opens the panel if that frame's rows included anything other than a plain log or a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LogViewer : MonoBehaviour 
{
	public GameObject canvas;
	
	public RectTransform Content;

	public Sprite Log;
	public Sprite Warning;
	public Sprite Error;

	public GameObject LogEntryPrefab;
	public Text StackTraceText;

	public Toggle toggleOpen;
	public GameObject contentGroup;

	[System.NonSerialized]
	static public bool isEnabled = false;
	ContentSizeFitter sizeFitter;
	
	private List<string> logList = new List<string>();
	private List<string> stackList = new List<string>();
	private List<LogType> typeList = new List<LogType>();

	private static readonly object _lockObject = new object();

	void Awake()
	{
		sizeFitter = Content.GetComponent<ContentSizeFitter>();
	}
	
	/// <summary>
	/// Number of rows created so far, which is also the index of the next message to show, so each
	/// Update only builds rows for messages appended since the last one.
	/// </summary>
	int entries = 0;
	
	void Update () 
	{
		bool foundErrors = false;

		while ( entries < logList.Count )
		{
			GameObject newLogEntryGameObject = Instantiate( LogEntryPrefab );
			LogEntry logEntry = newLogEntryGameObject.GetComponent<LogEntry>();

			bool error = false;
			Sprite sprite = null;
			if ( typeList[ entries ] == LogType.Log )
			{
				sprite = Log;
			}
			else if ( typeList[ entries ] == LogType.Warning )
			{
				sprite = Warning;
			}
			else
			{
				// Every type other than Log and Warning, such as Error, Assert or Exception, gets
				// the error icon and tint.
				sprite = Error;
				error = true;
				foundErrors = true;
			}
			
			logEntry.Setup( logList[ entries ], sprite, error, StackTraceText, stackList[ entries ] );
			newLogEntryGameObject.transform.SetParent( Content, false );
			entries++;


			// This is the last one we've added.
			if ( entries == logList.Count )
			{
				logEntry.SetStackTraceText();

				// The layout is forced to size now so that sizeDelta.y already includes the new
				// rows when the scroll position is set.
				sizeFitter.SetLayoutVertical();
				Content.anchoredPosition = new Vector2( Content.anchoredPosition.x, Content.sizeDelta.y + 100 );

				if ( foundErrors )
				{
					toggleOpen.isOn = true;
					contentGroup.SetActive(true);
				}
			}
		}

		// The static flag mirrors whether the panel is open, refreshed every frame.
		isEnabled = contentGroup.activeSelf;
	}

	void OnEnable () 
	{
		Application.logMessageReceivedThreaded += HandleLog;
	}

	void OnDisable () 
	{
		Application.logMessageReceivedThreaded -= HandleLog;
	}

	void HandleLog(string logString, string stackTrace, LogType type)
	{
		// The three lists must grow together so that one index refers to the same message, trace
		// and type.
		lock( _lockObject )
		{
			logList.Add( logString );
			stackList.Add( stackTrace );
			typeList.Add( type );
		}
	}
}
