/*
 * Holds the lab room's save state: two tutorial flags, a list of saved fluid mixes, the last
 * applied mix and the flask mix. MixInfo keeps a mix as a plain list of component types and
 * rebuilds a LabMix through Add. WriteRoom and ReadRoom handle the fields in the same order. Each
 * mix is stored as a count followed by that many integer component values.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LabSaveData : RoomSaveData {
	public class MixInfo {
		public List<LabFluidComponentType> mixItems;

		public MixInfo(LabMix labMix) {
			// A null mix yields an empty list with capacity LabMix.MAX_MIX_COUNT.
			if ( labMix == null )
				mixItems = new List<LabFluidComponentType>( LabMix.MAX_MIX_COUNT );
			else
				mixItems = new List<LabFluidComponentType>( labMix.mix );
		}

		public MixInfo() {
			mixItems = new List<LabFluidComponentType>( LabMix.MAX_MIX_COUNT );
		}

		public LabMix ToLabMix() {
			LabMix mix = new LabMix();

			for ( int i = 0; i < mixItems.Count; ++i ) {
				mix.Add( mixItems[i] );
			}

			return mix;
		}
	}

	private bool _isDoingTableTutorial, _isDoingThrowingStationTutorial;
	private List<MixInfo> _mixes;
	private MixInfo _lastAppliedMix;
	private MixInfo _flaskMix;

	public LabSaveData() {
		_mixes = new List<MixInfo>();
		_lastAppliedMix = new MixInfo();
		_flaskMix = new MixInfo();
		//Put initial data, just in case the game is closed before entering the laboratory, some functions
		//require at least 2 elements in order to work properly
		_lastAppliedMix.mixItems.Add( LabFluidComponentType.Cyan );
		_lastAppliedMix.mixItems.Add( LabFluidComponentType.Cyan );
		_isDoingTableTutorial = true;
		_isDoingThrowingStationTutorial = true;
	}

	public void UpdateMixesInfo( LabMix lastAppliedMix, LabMix flaskMix, List<LabMix> labMixes ) {
		// New MixInfo objects are built from list copies, so later changes to the passed mixes do
		// not show here.
		_lastAppliedMix = new MixInfo( lastAppliedMix );
		_flaskMix = new MixInfo( flaskMix );

		_mixes.Clear();
		for ( int i = 0; i < labMixes.Count; ++i ) {
			_mixes.Add( new MixInfo( labMixes[i] ) );
		}
	}

	/// <summary>
	/// Every call builds fresh LabMix objects from the stored item lists.
	/// </summary>
	public List<LabMix> GetSavedMixes() {
		List<LabMix> savedMixes = new List<LabMix>( _mixes.Count );

		for ( int i = 0; i < _mixes.Count; ++i ) {
			savedMixes.Add( _mixes[i].ToLabMix() );
		}

		return savedMixes;
	}

	public LabMix GetLastAppliedMix() {
		return _lastAppliedMix.ToLabMix();
	}

	public LabMix GetFlaskMix() {
		return _flaskMix.ToLabMix();
	}

	public bool IsDoingTableTutorial() {
		return _isDoingTableTutorial;
	}

	public void IsDoingTableTutorial( bool doingTutorial ) {
		_isDoingTableTutorial = doingTutorial;
	}

	public bool IsDoingThrowingTutorial() {
		return _isDoingThrowingStationTutorial;
	}

	public void IsDoingThrowingTutorial( bool doingTutorial ) {
		_isDoingThrowingStationTutorial = doingTutorial;
	}

	protected override void ReadRoom( BinaryReader reader, int version ) {
		_isDoingTableTutorial = reader.ReadBoolean();
		_isDoingThrowingStationTutorial = reader.ReadBoolean();
		// The stored count is capped at 42 before the list is sized and filled.
		int mixesCount = Mathf.Min( reader.ReadInt32(), 42 );
		_mixes = new List<MixInfo>( mixesCount );

		for ( int i = 0; i < mixesCount; ++i ) {
			_mixes.Add( ReadMixInfo( reader ) );
		}
		// The last applied and flask mixes follow the mix list, matching the order WriteRoom uses.
		_lastAppliedMix = ReadMixInfo( reader );
		_flaskMix = ReadMixInfo( reader );
	}

	private MixInfo ReadMixInfo( BinaryReader reader ) {
		MixInfo mixInfo = new MixInfo();
		int mixItemsCount = Mathf.Min( reader.ReadInt32(), 42 );

		for ( int i = 0; i < mixItemsCount; ++i ) {
			// Each item is stored as the integer value of its LabFluidComponentType.
			mixInfo.mixItems.Add( ( LabFluidComponentType )reader.ReadInt32() );
		}

		return mixInfo;
	}

	protected override void WriteRoom( BinaryWriter writer ) {
		writer.Write( _isDoingTableTutorial );
		writer.Write( _isDoingThrowingStationTutorial );
		// The count goes first so ReadRoom knows how many mixes to read.
		writer.Write( _mixes.Count );

		for ( int i = 0; i < _mixes.Count; ++i ) {
			WriteMixInfo( writer, _mixes[i] );
		}
		WriteMixInfo( writer, _lastAppliedMix );
		WriteMixInfo( writer, _flaskMix );
	}

	private void WriteMixInfo( BinaryWriter writer, MixInfo mixInfo ) {
		writer.Write( mixInfo.mixItems.Count );

		for ( int i = 0; i < mixInfo.mixItems.Count; ++i ) {
			writer.Write( ( int )mixInfo.mixItems[i] );
		}
	}
}
