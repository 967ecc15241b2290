/*
 * Displays one captured log message as a UI row. Setup fills the text, icon and error tint and
 * turns the stack trace into bulleted lines, and SetStackTraceText shows that trace in a shared
 * text element while making this row the one selected entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogEntry : MonoBehaviour 
{
	public Color	errorColor;

	public Image	background;
	public Image	image;
	public Text		text;

	Text	stackTraceText;

	static string bulletPrefix = '•' + " ";
	string stackTraceString;

	static public LogEntry selectedLogEntry;
	Outline selectionOutline;

	void Awake()
	{
		selectionOutline = GetComponent<Outline>();
	}

	public void Setup( string text, Sprite sprite, bool error, Text stackTraceText, string newStackTraceString )
	{
		this.text.text = text;
		image.sprite = sprite;

		if ( error )
		{
			background.color = errorColor;
		}

		this.stackTraceText = stackTraceText;

		// Trailing line breaks are trimmed first so the trace does not end in an empty bullet,
		// e.g. "a\nb\n" becomes "• a\n• b".
		newStackTraceString = newStackTraceString.TrimEnd( new char[] {'\r', '\n' } );
		stackTraceString = bulletPrefix + newStackTraceString.Replace( "\n", "\n" + bulletPrefix );
	}

	public void SetStackTraceText()
	{
		// selectedLogEntry is static, so it is shared by every row; the previous row's outline is
		// hidden before this row becomes the selection.
		if ( selectedLogEntry != null )
		{
			selectedLogEntry.Deselect();
		}
		selectedLogEntry = this;

		stackTraceText.text = stackTraceString;
		Color outlineColor = selectionOutline.effectColor;
		// Selection is shown only by outline alpha: 0.5 while selected and 0 after Deselect.
		outlineColor.a = 0.5f;
		selectionOutline.effectColor = outlineColor;
	}

	public void Deselect()
	{
		Color outlineColor = selectionOutline.effectColor;
		outlineColor.a = 0;
		selectionOutline.effectColor = outlineColor;
	}
}
