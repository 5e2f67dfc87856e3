/*
 * Holds the entries for the undo history: an arbitrary state object paired with an optional
 * identifier. The second class is one kind of identifier, naming a playlist type with a track
 * index and an entry index. Every setter only assigns and returns true.
 */
using System;
using VelsaDex;

namespace VelsaDex
{
	internal class CFMediaPlayerUndoState
	{
		// data
		private object state;
		private object stateIdentifier;	// optional, allows states to be grouped

		// constructors
		public CFMediaPlayerUndoState(object stateArg, object stateIdentifierArg) {
			state = stateArg;
			stateIdentifier = stateIdentifierArg;
		}

		// mutators
		public bool SetState(object stateArg) {
			state = stateArg;
			return true;
		}

		// accessors
		public object State() {
			return state;
		}

		// mutators
		public bool SetStateIdentifier(object stateIdentifierArg) {
			stateIdentifier = stateIdentifierArg;
			return true;
		}

		// accessors
		public object StateIdentifier() {
			return stateIdentifier;
		}
	}
	
	/// <summary>
	/// Does not override Equals, so two identifiers holding the same three values compare equal
	/// only when they are the same instance.
	/// </summary>
	internal class CFMediaPlayerUndoStatePlayListStateIdentifier
	{
		// data
		PlayListType	playListType;
		UInt32			trackIndex;
		UInt32			entryIndex;

		// constructors
		public CFMediaPlayerUndoStatePlayListStateIdentifier(PlayListType playListTypeArg, UInt32 trackIndexArg, 
			UInt32 entryIndexArg)
		{
			playListType = playListTypeArg;
			trackIndex = trackIndexArg;
			entryIndex = entryIndexArg;
		}

		// mutators
		public bool SetPlayListType(PlayListType playListTypeArg)
		{
			playListType = playListTypeArg;
			return true;
		}
		
		// accessors
		public PlayListType PlayListType()
		{
			return playListType;
		}
		
		// mutators
		public bool SetTrackIndex(UInt32 trackIndexArg)
		{
			trackIndex = trackIndexArg;
			return true;
		}
		
		// accessors
		public UInt32 TrackIndex()
		{
			return trackIndex;
		}
		
		// mutators
		public bool SetEntryIndex(UInt32 entryIndexArg)
		{
			entryIndex = entryIndexArg;
			return true;
		}
		
		// accessors
		public UInt32 EntryIndex()
		{
			return entryIndex;
		}
	}
}
