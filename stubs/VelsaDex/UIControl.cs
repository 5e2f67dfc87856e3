// Stands in for the video engine (VelsaDex CFMediaPlayer): the OpenGL storyboard control and the Win32 host
// window the editor gives the engine to draw in. Nothing is drawn. The control owns the storyboard: pasted or
// dropped clips are added to it, the selected entry can be deleted or split, and it tells the editor through
// the notifications the editor registered (playlist changed, entry extracted or released).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace VelsaDex
{
    /// <summary>A plain Win32 child window hosted in WPF; hwndPictureControl is the window the engine draws in.</summary>
    public class WindowHost : HwndHost
    {
        const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000, WS_CLIPCHILDREN = 0x02000000;
        static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
        [DllImport("user32.dll")]
        static extern bool DestroyWindow(IntPtr hwnd);
        [DllImport("user32.dll")]
        static extern IntPtr SetParent(IntPtr child, IntPtr parent);
        [DllImport("user32.dll")]
        static extern bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, bool repaint);

        readonly CFMediaPlayerProcedureDelegate refresh;
        int width, height;

        public IntPtr hwndPictureControl { get; private set; }

        /// <summary>The window exists from construction, so its handle can be given to the engine before WPF places it.</summary>
        public WindowHost(double widthArg, double heightArg, CFMediaPlayerProcedureDelegate refreshArg)
        {
            width = (int)widthArg;
            height = (int)heightArg;
            refresh = refreshArg;
            hwndPictureControl = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN, 0, 0, width, height, HWND_MESSAGE, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            SetParent(hwndPictureControl, hwndParent.Handle);
            MoveWindow(hwndPictureControl, 0, 0, width, height, true);
            return new HandleRef(this, hwndPictureControl);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
            hwndPictureControl = IntPtr.Zero;
        }

        public void SetWindowSize(int widthArg, int heightArg)
        {
            width = widthArg;
            height = heightArg;
            if (hwndPictureControl != IntPtr.Zero) MoveWindow(hwndPictureControl, 0, 0, width, height, true);
            if (refresh != null) refresh();
        }
    }

    public class CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged : IDisposable
    {
        const int NoError = 0, Failure = 1;

        CFMediaPlayerPlayListStoryboardManaged storyboard = NewStoryboard();
        int selected = -1, scrollX, scrollY, modifierKeys, monitorState;
        uint aspectNum = 16, aspectDen = 9;
        ArrayList draggedClips;

        readonly List<CFMediaPlayerProcedureDelegate> autoscrollRequests = new List<CFMediaPlayerProcedureDelegate>();
        readonly List<CFMediaPlayer_uint32_t_ProcedureDelegate> cursorRequests = new List<CFMediaPlayer_uint32_t_ProcedureDelegate>();
        readonly List<CFMediaPlayerProcedureDelegate> boundingBoxRequests = new List<CFMediaPlayerProcedureDelegate>();
        readonly List<CFMediaPlayer_voidptr_ProcedureDelegate> playListChangedRequests = new List<CFMediaPlayer_voidptr_ProcedureDelegate>();
        CFMediaPlayer_ExtractAssetEditingPlayListNotification_ProcedureDelegate extractRequest;
        CFMediaPlayerProcedureDelegate releaseRequest, metadataToDefaultRequest;

        static CFMediaPlayerPlayListStoryboardManaged NewStoryboard()
        {
            CFMediaPlayerPlayListStoryboardManaged s = new CFMediaPlayerPlayListStoryboardManaged();
            s.valid = true;
            return s;
        }

        public int InitManaged(CFMediaPlayerManagedOpenGLSuppliedWindowInitArg initArg, string resourcesDirectory) { return initArg == null ? Failure : NoError; }

        public void AddAutoscrollNotificationRequest(CFMediaPlayerProcedureDelegate request) { if (request != null) autoscrollRequests.Add(request); }
        public void AddCursorChangedNotificationRequest(CFMediaPlayer_uint32_t_ProcedureDelegate request) { if (request != null) cursorRequests.Add(request); }
        public void RemoveAllCursorChangedNotificationRequests() { cursorRequests.Clear(); }
        public void AddPlayListBoundingBoxChangedNotificationRequest(CFMediaPlayerProcedureDelegate request) { if (request != null) boundingBoxRequests.Add(request); }
        public void RemoveAllPlayListBoundingBoxChangedNotificationRequests() { boundingBoxRequests.Clear(); }
        public void AddPlayListChangedNotificationRequest(CFMediaPlayer_voidptr_ProcedureDelegate request) { if (request != null) playListChangedRequests.Add(request); }
        public void SetExtractAssetEditingPlayListNotificationRequest(CFMediaPlayer_ExtractAssetEditingPlayListNotification_ProcedureDelegate request) { extractRequest = request; }
        public void ClearExtractAssetEditingPlayListNotificationRequest() { extractRequest = null; }
        public void SetReleaseAssetEditingPlayListNotificationRequest(CFMediaPlayerProcedureDelegate request) { releaseRequest = request; }
        public void ClearReleaseAssetEditingPlayListNotificationRequest() { releaseRequest = null; }
        public void SetRalneRioMetadataToDefaultNotificationRequest(CFMediaPlayerProcedureDelegate request) { metadataToDefaultRequest = request; }

        /// <summary>The editor's storyboard becomes the one shown; a null playlist starts an empty one.</summary>
        public void SetPlayList(CFMediaPlayerPlayListStoryboardManaged playList)
        {
            SetPlayListWithoutNewEntrySelection(playList);
            if (storyboard.entries.Count > 0) Select(0);
        }

        public void SetPlayListWithoutNewEntrySelection(CFMediaPlayerPlayListStoryboardManaged playList)
        {
            storyboard = playList ?? NewStoryboard();
            selected = -1;
            foreach (CFMediaPlayerProcedureDelegate d in boundingBoxRequests.ToArray()) d();
        }

        // The editor takes the storyboard first, so the changed notification reaches what it registered;
        // an entry to select is extracted before that notification, so the editor's undo step holds it.
        unsafe void PlayListChanged(int select = -1)
        {
            void* handle = (void*)CFMediaPlayerHandles.Of(storyboard);
            foreach (CFMediaPlayer_voidptr_ProcedureDelegate d in playListChangedRequests.ToArray()) d(handle);
            if (select >= 0) Select(select);
            storyboard.Changed();
            foreach (CFMediaPlayerProcedureDelegate d in boundingBoxRequests.ToArray()) d();
        }

        unsafe void Select(int index)
        {
            if (selected >= 0 && releaseRequest != null) releaseRequest();
            selected = index >= 0 && index < storyboard.entries.Count ? index : -1;
            if (selected < 0 || extractRequest == null) return;
            CFMediaPlayerPlayListAssetEditingManaged entry = storyboard.entries[selected];
            entry.state["entryIndex"] = (uint)selected;
            extractRequest((void*)CFMediaPlayerHandles.Of(entry), entry.TypeCode);
        }

        /// <summary>The entry at the given type, track and index; track is ignored as all entries share one list.</summary>
        public int SelectEntry(int playListType, uint trackIndex, uint entryIndex, bool scrollToEntry)
        {
            if (entryIndex >= storyboard.entries.Count || storyboard.entries[(int)entryIndex].TypeCode != playListType) return Failure;
            Select((int)entryIndex);
            return NoError;
        }

        public void SelectPlayListEntryUnderPlayHead()
        {
            int index = EntryAt(storyboard.PlayHeadFrame);
            if (index >= 0 && index != selected) Select(index);
        }

        // Frame where each visual entry starts in the storyboard, with the total at the end.
        List<uint> EntryStarts()
        {
            List<uint> starts = new List<uint>();
            double frames = 0.0;
            foreach (CFMediaPlayerPlayListAssetEditingManaged e in storyboard.entries)
            {
                starts.Add((uint)Math.Round(frames));
                if (!(e is CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged) && e.FramesPerSecond > 0.0)
                    frames += e.PlayableFrames / e.FramesPerSecond * storyboard.FramesPerSecond;
            }
            starts.Add((uint)Math.Round(frames));
            return starts;
        }

        int EntryAt(uint frame)
        {
            List<uint> starts = EntryStarts();
            for (int i = 0; i < storyboard.entries.Count; i++)
                if (frame >= starts[i] && frame < starts[i + 1]) return i;
            return storyboard.entries.Count > 0 ? storyboard.entries.Count - 1 : -1;
        }

        /// <summary>Moves the play head to the next (0) or previous (1) entry boundary.</summary>
        public void MoveTo(int moveTo)
        {
            uint frame = storyboard.PlayHeadFrame;
            List<uint> starts = EntryStarts();
            uint target = moveTo == 0 ? starts[starts.Count - 1] : 0;
            foreach (uint s in starts)
            {
                if (moveTo == 0 && s > frame) { target = s; break; }
                if (moveTo != 0 && s < frame) target = s;
            }
            storyboard.SetFrameIndexPlayHeadLocation(target, true);
        }

        /// <summary>
        /// Adds the clips of a clipboard list (serialized entries) after the selection, or at the end;
        /// a selected entry marked replacement-required is replaced by them. The first added entry is selected.
        /// </summary>
        public int SetClipboardArrayList(ArrayList clipboard)
        {
            if (clipboard == null) return Failure;
            int at = selected >= 0 ? selected + 1 : storyboard.entries.Count;
            CFMediaPlayerPlayListAssetEditingManaged slot = selected >= 0 ? storyboard.entries[selected] : null;
            int added = 0;
            foreach (object item in clipboard)
            {
                CFMediaPlayerPlayListAssetEditingManaged entry = CFMediaPlayerPlayListDeserializerManaged.Create(item as ArrayList, null, null) as CFMediaPlayerPlayListAssetEditingManaged;
                if (entry == null) continue;
                entry.representsSourceBinAsset = false;
                storyboard.entries.Insert(at + added, entry);
                added++;
            }
            if (added == 0) return Failure;
            if (slot != null && slot.ReplacementRequiredSlot)
            {
                if (releaseRequest != null) releaseRequest();
                CFMediaPlayerHandles.Free(slot);
                storyboard.entries.Remove(slot);
                selected = -1;
                at--;
            }
            PlayListChanged(at);
            return NoError;
        }

        public int SetClipboardArrayList(ArrayList clipboard, float x, float y) { return SetClipboardArrayList(clipboard); }

        public int GetClipboardArrayList(ref ArrayList clipboard)
        {
            if (selected < 0) return Failure;
            CFMediaPlayerSerializationObjectManaged so = null;
            storyboard.entries[selected].Serialize(ref so);
            clipboard.Add(so.list);
            return NoError;
        }

        public void DragEntered(float x, float y, ArrayList clipboard) { draggedClips = clipboard; }
        public void DragContinued(float x, float y) { }
        public void DragExited() { draggedClips = null; }
        public void DragCompleted() { draggedClips = null; }

        /// <summary>A press picks nothing (MouseDown does no hit-testing), so it picked no deletable entries.</summary>
        public bool CurrentMouseDownSelectedDeletables() { return false; }
        public void RenderSelectedItemsAsPendingDeletion(bool pending) { }

        public void DeleteSelected()
        {
            if (selected < 0) return;
            if (releaseRequest != null) releaseRequest();
            CFMediaPlayerHandles.Free(storyboard.entries[selected]);
            storyboard.entries.RemoveAt(selected);
            selected = -1;
            PlayListChanged();
        }

        /// <summary>Splits the selected entry at the play head into two entries.</summary>
        public void SplitSelectedEntry()
        {
            if (selected < 0) return;
            List<uint> starts = EntryStarts();
            CFMediaPlayerPlayListAssetEditingManaged entry = storyboard.entries[selected];
            uint frame = storyboard.PlayHeadFrame, length = starts[selected + 1] - starts[selected];
            if (frame <= starts[selected] || frame >= starts[selected + 1] || length == 0) return;
            double split = entry.pointIn + (entry.pointOut - entry.pointIn) * (frame - starts[selected]) / length;
            if (releaseRequest != null) releaseRequest();
            CFMediaPlayerPlayListAssetEditingManaged second = CFMediaPlayerPlayListStoryboardManaged.CopyOf(entry);
            entry.pointOut = split;
            second.pointIn = split;
            storyboard.entries.Insert(selected + 1, second);
            selected = -1;
            PlayListChanged();
        }

        /// <summary>Picking a visual in the picture needs a rendered picture; nothing is hit.</summary>
        public int ClickSelectAssetEditingPlayListSourceVisual(double x, double y, int renderType) { return Failure; }

        public void GiveFirstReplacementRequiredEntryFocus()
        {
            for (int i = 0; i < storyboard.entries.Count; i++)
            {
                CFMediaPlayerPlayListAssetEditingManaged e = storyboard.entries[i];
                if (e.ReplacementRequiredSlot) { Select(i); return; }
            }
        }

        public void ScanPlayListAndUpdatePlayListPropertiesAsNeeded() { }

        public unsafe void GetPlayListFrameAspectRatio(uint* num, uint* den) { *num = aspectNum; *den = aspectDen; }
        public void GetPlayListFrameAspectRatio(out uint num, out uint den) { num = aspectNum; den = aspectDen; }
        public void SetPlayListFrameAspectRatio(uint num, uint den) { aspectNum = num; aspectDen = den; }

        public unsafe void GetScroll(int* x, int* y) { *x = scrollX; *y = scrollY; }
        public void SetScroll(int x, int y) { scrollX = x; scrollY = y; }
        /// <summary>Nothing is laid out, so the scrollable size is empty.</summary>
        public unsafe void GetFullPlayListVisualizationSizeForScroll(uint* width, uint* height) { *width = 0; *height = 0; }
        public void PlayHeadToThresholdScrollConditional(int threshold) { }
        public void ParsePlayListBoundingBox() { }

        public void SetModifierKeyFlags(int flags) { modifierKeys = flags; }
        public void SetMonitorState(int state) { monitorState = state; }
        public void MouseDown(int button, float x, float y) { }
        public void MouseMoved(float x, float y) { }
        public void MouseUp() { }

        // Nothing is drawn.
        public void Visualize() { }
        public void VisualizeSync() { }
        public void VisualizeWithBackPlateRefresh() { }
        public void RefreshBackPlate() { }

        public void Dispose()
        {
            autoscrollRequests.Clear();
            cursorRequests.Clear();
            boundingBoxRequests.Clear();
            playListChangedRequests.Clear();
            extractRequest = null;
            releaseRequest = null;
            metadataToDefaultRequest = null;
        }
    }
}
