/*
 * Marks an ArrayList subclass as serializable without adding members, giving the list a distinct
 * type.
 */
using System;

namespace VelsaDex
{
	[Serializable]
	class CFMediaPlayerClipboardArrayList : System.Collections.ArrayList
	{
		public CFMediaPlayerClipboardArrayList()
		{
		}
	}
}
