using UnityEngine;

[CreateAssetMenu]
public class InstrumentNoteSequence : ScriptableObject
{
	public SAEffect[] noteSequences;
	public NoteSequenceBehaviour noteSequenceBehaviour;

	private int _currentNote;
	private bool _pingPongBack;

	/// <summary>
	/// Plays the current note and then advances the index.
	/// </summary>
	public void Play()
	{
		var sequence = noteSequences[_currentNote];

		AudioManager.PlayEffect(sequence);

		switch(noteSequenceBehaviour)
		{
		case NoteSequenceBehaviour.Linear:
			// Linear wraps to the first note after the last.
			_currentNote = (_currentNote + 1) % noteSequences.Length;
			break;
		case NoteSequenceBehaviour.PingPong:
			// PingPong turns at both ends without playing an end twice; with a single note it
			// stays on that note.
			if(!_pingPongBack)
			{
				_currentNote = Mathf.Min(_currentNote + 1, noteSequences.Length - 1);
				if(_currentNote == noteSequences.Length - 1)
				{
					_pingPongBack = true;
				}
			}
			else
			{
				_currentNote = Mathf.Max(_currentNote - 1, 0);
				if(_currentNote == 0)
				{
					_pingPongBack = false;
				}
			}
			break;
		}
	}
}
