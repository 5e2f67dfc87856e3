/*
 * A bounded undo/redo history, stored as a Hashtable from UInt64 positions to states, with head
 * marking the current position. PushState stores a state one past head and drops every entry above
 * it, which discards the redo branch. It also drops entries more than maxDepth behind head.
 * RetrieveUndoState and RetrieveRedoState move head by one when an entry exists there. CanUndo and
 * CanRedo compare head with the smallest and largest stored keys. Every method except MaxDepth
 * takes undoHashTableLock.
 */
using System;
using System.Collections;

namespace VelsaDex
{
	internal class CFMediaPlayerUndo
	{
        // data
        private UInt64 head;
        private Hashtable undoHashTable = new Hashtable();
        private Object undoHashTableLock = new Object();
        private UInt32 maxDepth = 50;

        // constructors
        public CFMediaPlayerUndo() {
            maxDepth = 50;
        }

        public CFMediaPlayerUndo(UInt32 maxDepthArg) {
            maxDepth = maxDepthArg;
        }

        // mutators
        public bool PushState(CFMediaPlayerUndoState state)  
        {
            lock (undoHashTableLock)
            {
                // With states at 0, 1 and 2 (head 2), one undo sets head to 1. A push then reuses
                // position 2, replacing the old entry there, and the loop below removes any keys
                // above 2.
                if (undoHashTable.Count == 0) {
                    head = 0;
                } else {
                    head++;
                }

                if (undoHashTable.ContainsKey(head)) {
                    undoHashTable.Remove(head);
                }

                undoHashTable.Add(head, state);

                // Check for stuff to clear
                ArrayList clearKeys = new ArrayList();

                foreach (DictionaryEntry entry in undoHashTable) {
                    UInt64 key = (UInt64)entry.Key;

                    // With maxDepth 50 and head 60, keys below 10 are removed, so up to 51 entries
                    // (10 through 60) survive.
                    if (key > head || head - key > maxDepth) {
                        clearKeys.Add(key);
                    }
                }

                foreach (UInt64 clearKey in clearKeys) {
                    undoHashTable.Remove(clearKey);
                }

                clearKeys.Clear();
            }

            return true;
        }

        public CFMediaPlayerUndoState RetrieveUndoState() 
        {
            CFMediaPlayerUndoState ret = null;

            lock (undoHashTableLock)
            {
                // At position 0 there is nothing earlier. It also returns null without moving head
                // when the previous entry was trimmed or cleared.
                if (0 == head) return null;  
                
                // there's nothing to undo!!

                UInt64 myHead = head;

                myHead--;

                if (undoHashTable.ContainsKey(myHead)) {
                    ret = undoHashTable[myHead] as CFMediaPlayerUndoState;
                }

                if (ret != null) {
                    head = myHead;
                }
            }

            return ret;  // make sure there's always a ret
        }

        public CFMediaPlayerUndoState RetrieveRedoState()
        {
            CFMediaPlayerUndoState ret = null;

            lock (undoHashTableLock)
            {
                // Succeeds only if the next position still exists, which a PushState made after an
                // undo prevents by clearing keys above head.
                UInt64 myHead = head;  

                myHead++;

                if (undoHashTable.ContainsKey(myHead)) {
                    ret = undoHashTable[myHead] as CFMediaPlayerUndoState;
                }

                if (ret != null) {
                    head = myHead;
                }

            }

            return ret;
        }

        public void Clear()
        {
            lock (undoHashTableLock)
            {
                undoHashTable.Clear();
            }
        }

        /// <summary>
        /// A depth of zero is rejected with false. Raising the depth only stores the new value.
        /// Lowering it trims old entries: with head 10, keys 0 to 10 and a new depth of 3, keys 0
        /// to 6 are removed and 7 to 10 kept.
        /// </summary>
        public bool SetMaxDepth(UInt32 depth)
        {
            if (depth == 0)
            {
                return false;
            }

            lock (undoHashTableLock)
            {
                ArrayList keys = new ArrayList(undoHashTable.Keys);

                keys.Sort();

                // Clear stuff from the beginning of the list, if
                // decreasing maximum depth or fewer items to clear
                // than our history size

                for (int i = 0; depth < maxDepth && i < keys.Count; i++) {
                    if ((UInt64)keys[i] < head && head - (UInt64)keys[i] > depth) {
                        undoHashTable.Remove(keys[i]);
                    }
                }

                maxDepth = depth;
            }

            return true;
        }

        // accessors
        public UInt32 MaxDepth() {
            return maxDepth;
        }

        /// <summary>
        /// True when some stored state lies below head. Sorting the keys just finds the smallest.
        /// </summary>
        public bool CanUndo()
        {
            bool ret = false;

            lock (undoHashTableLock)
            {
                ArrayList keys = new ArrayList(undoHashTable.Keys);

                keys.Sort();

                if (keys.Count > 0 && (UInt64)keys[0] < head) {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// True when some stored state lies above head, that is, a redo branch survives.
        /// </summary>
        public bool CanRedo()
        {
            bool ret = false;

            lock (undoHashTableLock)
            {
                ArrayList keys = new ArrayList(undoHashTable.Keys);

                keys.Sort();

                if (keys.Count > 0 && (UInt64)keys[keys.Count - 1] > head) {
                    ret = true;
                }
            }

            return ret;
        }
	}
}
