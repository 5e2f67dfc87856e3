// Stands in for the video engine (VelsaDex CFMediaPlayer): the storyboard and asset-editing playlists.
// Nothing is rendered. A playlist keeps what is set on it (frame size, rate, in and out points, play head,
// durations, titles, speeds, gains) and gives it back; play-head callbacks are called when the play head moves.
// Rate is the frame duration and scale the time units per second, so 1001 and 30000 give 29.97 fps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace VelsaDex
{
    public class CFMediaPlayerPlayListManaged : IDisposable
    {
        protected const int NoError = (int)CFMediaPlayerPlayListManagedErrorCode.NoError;
        protected const int Failure = (int)CFMediaPlayerPlayListManagedErrorCode.Failure;

        // Everything a playlist keeps; it is also what serialization writes.
        internal Hashtable state = new Hashtable();
        internal uint frameWidth = 1920, frameHeight = 1080, playRate = 1001, playScale = 30000, audioRate = 48000, videoStreams = 1, sourceFrames;
        internal double pixelAspectRatio = 1.0, pointIn = 0.0, pointOut = 1.0, head = 0.0;
        internal bool valid, changed, templateLocked;
        internal int templateRestriction;

        // A wrapper of another playlist (a storyboard made from the control's handle) keeps its play head,
        // changed flag and notifications there, as the engine's wrappers share one native playlist.
        internal CFMediaPlayerPlayListManaged live;
        internal double playHead { get { return (live ?? this).head; } set { (live ?? this).head = value; } }
        internal bool propertiesHaveChanged { get { return (live ?? this).changed; } set { (live ?? this).changed = value; } }

        internal List<CFMediaPlayer_uint32_t_ProcedureDelegate> frameIndexPlayHeadRequests = new List<CFMediaPlayer_uint32_t_ProcedureDelegate>();
        internal List<CFMediaPlayer_double_ProcedureDelegate> normalizedPlayHeadRequests = new List<CFMediaPlayer_double_ProcedureDelegate>();
        internal List<CFMediaPlayer_uint32_t_ProcedureDelegate> playHeadStateRequests = new List<CFMediaPlayer_uint32_t_ProcedureDelegate>();
        internal List<CFMediaPlayerProcedureDelegate> propertiesChangedRequests = new List<CFMediaPlayerProcedureDelegate>();

        internal virtual int TypeCode { get { return 0; } }

        /// <summary>The engine's type code (see CFMediaPlayerPlayListPrimitiveTypeDefinitions), not the CLR type.</summary>
        public new int GetType() { return TypeCode; }

        internal double FramesPerSecond { get { return playRate == 0 ? 0.0 : (double)playScale / playRate; } }

        /// <summary>Frames between the in and out points.</summary>
        internal virtual uint PlayableFrames
        {
            get { return (uint)Math.Max(0.0, Math.Round((pointOut - pointIn) * sourceFrames)); }
        }

        internal virtual void CopyFrom(CFMediaPlayerPlayListManaged other)
        {
            frameWidth = other.frameWidth; frameHeight = other.frameHeight; playRate = other.playRate; playScale = other.playScale;
            audioRate = other.audioRate; videoStreams = other.videoStreams; sourceFrames = other.sourceFrames;
            pixelAspectRatio = other.pixelAspectRatio; pointIn = other.pointIn; pointOut = other.pointOut; playHead = other.playHead;
            valid = other.valid; templateLocked = other.templateLocked; templateRestriction = other.templateRestriction;
            state = (Hashtable)other.state.Clone();
        }

        internal virtual Hashtable SaveState()
        {
            Hashtable h = (Hashtable)state.Clone();
            h["frameWidth"] = frameWidth; h["frameHeight"] = frameHeight; h["playRate"] = playRate; h["playScale"] = playScale;
            h["audioRate"] = audioRate; h["videoStreams"] = videoStreams; h["sourceFrames"] = sourceFrames; h["pixelAspectRatio"] = pixelAspectRatio;
            h["pointIn"] = pointIn; h["pointOut"] = pointOut; h["playHead"] = playHead; h["valid"] = valid;
            h["templateLocked"] = templateLocked; h["templateRestriction"] = templateRestriction;
            return h;
        }

        internal virtual void RestoreState(Hashtable h, CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            state = (Hashtable)h.Clone();
            frameWidth = (uint)h["frameWidth"]; frameHeight = (uint)h["frameHeight"]; playRate = (uint)h["playRate"]; playScale = (uint)h["playScale"];
            audioRate = (uint)h["audioRate"]; videoStreams = (uint)h["videoStreams"]; sourceFrames = (uint)h["sourceFrames"]; pixelAspectRatio = (double)h["pixelAspectRatio"];
            pointIn = (double)h["pointIn"]; pointOut = (double)h["pointOut"]; playHead = (double)h["playHead"]; valid = (bool)h["valid"];
            templateLocked = (bool)h["templateLocked"]; templateRestriction = (int)h["templateRestriction"];
        }

        internal string StateString(string key) { return state[key] as string; }
        internal double StateDouble(string key, double otherwise) { return state[key] is double ? (double)state[key] : otherwise; }
        internal virtual void Changed() { propertiesHaveChanged = true; foreach (CFMediaPlayerProcedureDelegate d in propertiesChangedRequests.ToArray()) d(); }

        public bool IsValid() { return valid; }

        public unsafe int GetFrameDimensions(uint* width, uint* height) { *width = frameWidth; *height = frameHeight; return NoError; }
        public int GetFrameDimensions(out uint width, out uint height) { width = frameWidth; height = frameHeight; return NoError; }
        public unsafe int GetPixelAspectRatio(double* ratio) { *ratio = pixelAspectRatio; return NoError; }
        public int GetPixelAspectRatio(out double ratio) { ratio = pixelAspectRatio; return NoError; }
        public unsafe int GetPlayRateAndScale(uint* rate, uint* scale) { *rate = playRate; *scale = playScale; return NoError; }
        public int GetPlayRateAndScale(out uint rate, out uint scale) { rate = playRate; scale = playScale; return NoError; }
        public unsafe int GetTotalNumPlayableFrames(uint* frames) { *frames = PlayableFrames; return NoError; }
        public int GetTotalNumPlayableFrames(out uint frames) { frames = PlayableFrames; return NoError; }
        public unsafe int GetNumberOfVideoStreams(uint* streams) { *streams = VideoStreams; return NoError; }
        public int GetNumberOfVideoStreams(out uint streams) { streams = VideoStreams; return NoError; }
        internal virtual uint VideoStreams { get { return videoStreams; } }
        public unsafe int GetNumberOfEntriesInPlayListTrackAudible(int track, uint* count) { *count = AudibleEntries(track); return NoError; }
        public int GetNumberOfEntriesInPlayListTrackAudible(int track, out uint count) { count = AudibleEntries(track); return NoError; }
        internal virtual uint AudibleEntries(int track) { return 0; }

        public unsafe int GetNormalizedPointIn(double* location) { *location = pointIn; return NoError; }
        public unsafe int GetNormalizedPointOut(double* location) { *location = pointOut; return NoError; }
        public int SetNormalizedPointIn(double location) { pointIn = Clamp(location); if (pointOut < pointIn) pointOut = pointIn; Changed(); return NoError; }
        public int SetNormalizedPointOut(double location) { pointOut = Clamp(location); if (pointIn > pointOut) pointIn = pointOut; Changed(); return NoError; }
        public int GetFrameIndexPointIn(out uint frame) { frame = SourceFrame(pointIn); return NoError; }
        public int GetFrameIndexPointOut(out uint frame) { frame = SourceFrame(pointOut); return NoError; }

        public unsafe int GetNormalizedPlayHeadLocation(double* location) { *location = playHead; return NoError; }
        public int GetNormalizedPlayHeadLocation(out double location) { location = playHead; return NoError; }
        public int SetNormalizedPlayHeadLocation(double location) { return SetNormalizedPlayHeadLocation(location, true); }
        public int SetNormalizedPlayHeadLocation(double location, bool notify)
        {
            playHead = Clamp(location);
            if (notify) CallPlayHeadLocationCallbacks();
            return NoError;
        }
        public unsafe int GetFrameIndexPlayHeadLocation(uint* frame) { *frame = PlayHeadFrame; return NoError; }
        public int GetFrameIndexPlayHeadLocation(out uint frame) { frame = PlayHeadFrame; return NoError; }
        public int SetFrameIndexPlayHeadLocation(uint frame) { return SetFrameIndexPlayHeadLocation(frame, true); }
        public int SetFrameIndexPlayHeadLocation(uint frame, bool notify)
        {
            uint frames = PlayableFrames;
            return SetNormalizedPlayHeadLocation(frames > 1 ? (double)Math.Min(frame, frames - 1) / (frames - 1) : 0.0, notify);
        }

        internal uint PlayHeadFrame { get { uint frames = PlayableFrames; return frames > 1 ? (uint)Math.Round(playHead * (frames - 1)) : 0; } }
        internal uint SourceFrame(double location) { return sourceFrames > 0 ? (uint)Math.Round(location * (sourceFrames - 1)) : 0; }
        internal static double Clamp(double v) { return v < 0.0 ? 0.0 : (v > 1.0 ? 1.0 : v); }

        internal void CallPlayHeadLocationCallbacks()
        {
            uint frame = PlayHeadFrame;
            foreach (CFMediaPlayer_uint32_t_ProcedureDelegate d in frameIndexPlayHeadRequests.ToArray()) d(frame);
            foreach (CFMediaPlayer_double_ProcedureDelegate d in normalizedPlayHeadRequests.ToArray()) d(playHead);
        }

        internal void CallPlayHeadStateCallbacks(uint playing)
        {
            foreach (CFMediaPlayer_uint32_t_ProcedureDelegate d in playHeadStateRequests.ToArray()) d(playing);
        }

        public void AddFrameIndexPlayHeadLocationNotificationRequest(CFMediaPlayer_uint32_t_ProcedureDelegate request) { if (request != null && !frameIndexPlayHeadRequests.Contains(request)) frameIndexPlayHeadRequests.Add(request); }
        public void AddNormalizedPlayHeadLocationNotificationRequest(CFMediaPlayer_double_ProcedureDelegate request) { if (request != null) normalizedPlayHeadRequests.Add(request); }
        public void RemoveNormalizedPlayHeadLocationNotificationRequest(CFMediaPlayer_double_ProcedureDelegate request) { normalizedPlayHeadRequests.Remove(request); }
        public void AddPlayHeadStateChangeNotificationRequest(CFMediaPlayer_uint32_t_ProcedureDelegate request) { if (request != null) playHeadStateRequests.Add(request); }
        public void RemovePlayHeadStateChangeNotificationRequest(CFMediaPlayer_uint32_t_ProcedureDelegate request) { playHeadStateRequests.Remove(request); }
        public void AddPlayListPropertiesChangedNotificationRequest(CFMediaPlayerProcedureDelegate request) { if (request != null && !propertiesChangedRequests.Contains(request)) propertiesChangedRequests.Add(request); }

        public bool PropertiesHaveChanged() { return propertiesHaveChanged; }
        public void ClearPropertiesHaveChanged() { propertiesHaveChanged = false; }

        /// <summary>Optical flow is a renderer decision; with no renderer nothing suggests it.</summary>
        public bool PlayListVisualContentsSuggestOpticalFlowProcessing() { return false; }

        public bool AllRequirementsSatisfiedForExportability() { return ReplacementRequired() == 0; }
        public unsafe int GetNumberOfEntriesMarkedAsReplacementRequired(uint* count) { *count = ReplacementRequired(); return NoError; }
        internal virtual uint ReplacementRequired() { return 0; }

        /// <summary>Keeps the frame size and tells the largest rate the playlist plays.</summary>
        public int SuggestOptimalPlayListProperties(uint width, uint height, out uint suggestedWidth, out uint suggestedHeight, out uint suggestedPixelAspectNum,
            out uint suggestedPixelAspectDen, out uint suggestedExtra, out double suggestedMaxFrameRate, out bool suggestedInterlaced)
        {
            suggestedWidth = width; suggestedHeight = height;
            suggestedPixelAspectNum = 1; suggestedPixelAspectDen = 1;
            suggestedExtra = 0;
            suggestedMaxFrameRate = FramesPerSecond;
            suggestedInterlaced = false;
            return NoError;
        }

        public int Serialize(ref CFMediaPlayerSerializationObjectManaged serializationObject)
        {
            ArrayList list = new ArrayList();
            if (!(this is CFMediaPlayerPlayListStoryboardManaged && ((CFMediaPlayerPlayListStoryboardManaged)this).IsEmpty()))
            {
                list.Add(((object)this).GetType().FullName);
                list.Add(CFMediaPlayerSerializationObjectManaged.Plain(SaveState()));
            }
            if (serializationObject == null)
                serializationObject = new CFMediaPlayerSerializationObjectManaged();
            return serializationObject.InitManaged(list);
        }

        /// <summary>
        /// Formats a frame count as HH:MM:SS:FF timecode (format 2), as HH:MM:SS.hh time in hundredths (format 1,
        /// the form of the editor's "00:00:00.00") or else as a number of frames.
        /// </summary>
        internal string FormatFrames(int format, double frames)
        {
            long f = (long)Math.Round(frames);
            if (format == 1 && FramesPerSecond > 0.0)
            {
                long hundredths = (long)Math.Round(f * 100 / FramesPerSecond);
                return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:00}", hundredths / 360000, hundredths / 6000 % 60, hundredths / 100 % 60, hundredths % 100);
            }
            if (format != (int)CBTimePointFormat.EG_TIME_POINT_FORMAT_TIMECODE || FramesPerSecond <= 0.0)
                return f.ToString(CultureInfo.InvariantCulture);
            int fps = (int)Math.Round(FramesPerSecond);
            long seconds = f / fps;
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}:{3:00}", seconds / 3600, seconds / 60 % 60, seconds % 60, f % fps);
        }

        public virtual void Dispose()
        {
            frameIndexPlayHeadRequests.Clear();
            normalizedPlayHeadRequests.Clear();
            playHeadStateRequests.Clear();
            propertiesChangedRequests.Clear();
        }
    }

    /// <summary>Base of the playlists that edit one storyboard entry or one source-bin asset.</summary>
    public class CFMediaPlayerPlayListAssetEditingManaged : CFMediaPlayerPlayListManaged
    {
        internal bool representsSourceBinAsset, ignoresSpeedRamp;
        // A template's slot that must be replaced: locked, with a restriction other than None (0) or ReplacementOptional (1).
        internal bool ReplacementRequiredSlot { get { return templateLocked && templateRestriction != 0 && templateRestriction != 1 && !representsSourceBinAsset; } }
        internal CFMediaPlayerPlayListAssetEditingManaged extractedFrom;
        internal CFMediaPlayerPlayListStoryboardManaged extractedFromStoryboard;

        /// <summary>An extracted playlist's edits go into its entry at once and mark its storyboard changed.</summary>
        internal override void Changed()
        {
            base.Changed();
            if (extractedFrom == null) return;
            extractedFrom.CopyFrom(this);
            extractedFromStoryboard.Changed();
        }

        public bool IsEditingEntryExtractedFromTemplateLockedPlayList() { return templateLocked; }
        public bool RepresentsSourceBinAsset() { return representsSourceBinAsset; }
        public bool IsReceptiveToPropertyEditing() { return valid; }
        public unsafe void GetTemplateRestriction(int* restriction) { *restriction = templateRestriction; }
        public bool TemplateEntryOptionalReplaceIgnoresSpeedRampConditional() { return templateLocked && ignoresSpeedRamp; }
        public void SetTemplateEntryOptionalReplaceIgnoresSpeedRamp(bool ignores) { ignoresSpeedRamp = ignores; Changed(); }

        public void GetSelectionIdentifiers(out int playListType, out uint trackIndex, out uint entryIndex, bool primary)
        {
            playListType = TypeCode;
            trackIndex = state["trackIndex"] is uint ? (uint)state["trackIndex"] : 0;
            entryIndex = state["entryIndex"] is uint ? (uint)state["entryIndex"] : 0;
        }

        /// <summary>Moves the in and out points together by delta, keeping them inside the source.</summary>
        public int TransposeNormalizedTerminalPoints(double delta)
        {
            double d = Math.Max(-pointIn, Math.Min(1.0 - pointOut, delta));
            pointIn += d; pointOut += d;
            Changed();
            return NoError;
        }

        public int TransposeTemplateLockedNormalizedTerminalPoints(double delta) { return TransposeNormalizedTerminalPoints(delta); }

        public unsafe int GetExtentOfNormedSourceCoverageOfLiveArea(double* lowerBound, double* upperBound) { *lowerBound = pointIn; *upperBound = pointOut; return NoError; }

        public int GetClipboardRepresentation(ref CFMediaPlayerClipboardRepresentationPlayListEntryManaged representation)
        {
            if (representation == null)
                representation = new CFMediaPlayerClipboardRepresentationPlayListEntryManaged();
            representation.entry = this;
            return valid ? NoError : Failure;
        }

        public int GetClipboardRepresentation(CFMediaPlayerImporterUserDataManaged userData, bool includeAudio, ref CFMediaPlayerClipboardRepresentationPlayListEntryManaged representation)
        {
            if (userData != null)
                state["importerUserData"] = userData.Data();
            return GetClipboardRepresentation(ref representation);
        }

        public void GetPointIn(int format, ref string pointInString) { pointInString = FormatFrames(format, pointIn * sourceFrames); }
        public void GetPointOut(int format, ref string pointOutString) { pointOutString = FormatFrames(format, pointOut * sourceFrames); }
        public void GetNumPlayablePlayListFrames(int format, ref string framesString) { framesString = FormatFrames(format, PlayableFrames); }
        public void SetPointInToCurrentPlayHeadLocation() { SetNormalizedPointIn(pointIn + playHead * (pointOut - pointIn)); }
        public void SetPointOutToCurrentPlayHeadLocation() { SetNormalizedPointOut(pointIn + playHead * (pointOut - pointIn)); }

        internal void InitFromEntry(CFMediaPlayerPlayListEntryManaged entry)
        {
            valid = entry != null && entry.IsValid();
            representsSourceBinAsset = true;
            if (entry == null) return;
            state["fileName"] = entry.fileName;
            if (entry.hasVideo)
            {
                frameWidth = entry.width; frameHeight = entry.height;
                if (entry.rate != 0 && entry.scale != 0) { playRate = entry.rate; playScale = entry.scale; }
                sourceFrames = entry.frames; videoStreams = entry.streams;
                pixelAspectRatio = entry.parY != 0 ? (double)entry.parX / entry.parY : 1.0;
            }
        }

        internal override void RestoreState(Hashtable h, CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            base.RestoreState(h, fileNameQuery, fontPropertiesQuery);
            string fileName = StateString("fileName");
            // A media file that has moved is relinked through the editor's query, as the engine does.
            if (!string.IsNullOrEmpty(fileName) && !System.IO.File.Exists(fileName) && fileNameQuery != null)
            {
                string newFileName = fileName;
                fileNameQuery(fileName, ref newFileName);
                if (!string.IsNullOrEmpty(newFileName))
                    state["fileName"] = newFileName;
            }
            representsSourceBinAsset = h["representsSourceBinAsset"] is bool && (bool)h["representsSourceBinAsset"];
        }

        internal override Hashtable SaveState()
        {
            Hashtable h = base.SaveState();
            h["representsSourceBinAsset"] = representsSourceBinAsset;
            return h;
        }

        internal override void CopyFrom(CFMediaPlayerPlayListManaged other)
        {
            base.CopyFrom(other);
            CFMediaPlayerPlayListAssetEditingManaged a = other as CFMediaPlayerPlayListAssetEditingManaged;
            if (a != null) { representsSourceBinAsset = a.representsSourceBinAsset; ignoresSpeedRamp = a.ignoresSpeedRamp; }
        }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardManaged : CFMediaPlayerPlayListAssetEditingManaged { }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualManaged : CFMediaPlayerPlayListAssetEditingStoryboardManaged { }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualManaged { }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged
    {
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive; } }

        // Speed keyframes: normalized play-head location to speed.
        SortedList<double, double> speedKeyframes = new SortedList<double, double>();

        double Speed { get { return StateDouble("speed", 1.0); } set { state["speed"] = value; Changed(); } }

        public void InitManagedWithSourceBinAsset(CFMediaPlayerPlayListEntryVisualVideoManaged visualEntry, CFMediaPlayerPlayListEntryAudibleAudioManaged audibleEntry)
        {
            InitFromEntry(visualEntry);
            state["hasAudio"] = audibleEntry != null && audibleEntry.IsValid();
        }

        public void GetFileName(ref string fileName) { fileName = StateString("fileName"); }
        public void GetImporterUserData(ref CFMediaPlayerImporterUserDataManaged userData)
        {
            if (userData == null) userData = new CFMediaPlayerImporterUserDataManaged();
            userData.data = state["importerUserData"] as byte[] ?? new byte[0];
        }
        public void SetImporterUserData(CFMediaPlayerImporterUserDataManaged userData) { state["importerUserData"] = userData == null ? null : userData.Data(); Changed(); }

        public unsafe void GetPlayRate(double* fps) { *fps = FramesPerSecond * Speed; }

        public unsafe int GetSpeed(double* speed) { *speed = Speed; return NoError; }
        public LUI_RESULT_TYPE GetSpeed(ref double speed) { speed = Speed; return LUI_RESULT_TYPE.LUI_RESULT_TYPE_OK; }
        public void SetSpeed(double speed) { Speed = speed; }
        public unsafe int GetSpeedMultiplier(double* multiplier) { *multiplier = StateDouble("speedMultiplier", 1.0); return NoError; }
        public int GetSpeedMultiplier(out double multiplier) { multiplier = StateDouble("speedMultiplier", 1.0); return NoError; }
        public void SetSpeedMultiplier(double multiplier) { state["speedMultiplier"] = multiplier; Changed(); }

        double SpeedAtPlayHead { get { double s; return speedKeyframes.TryGetValue(playHead, out s) ? s : Speed; } }
        public unsafe int GetSpeedAtCurrentPlayheadLocationUnequivocal(double* speed) { *speed = SpeedAtPlayHead; return NoError; }
        public LUI_RESULT_TYPE GetSpeedAtCurrentPlayheadLocationUnequivocal(ref double speed) { speed = SpeedAtPlayHead; return LUI_RESULT_TYPE.LUI_RESULT_TYPE_OK; }
        public bool CurrentPlayheadLocationIsSpeedKeyframeUnequivocal() { return speedKeyframes.ContainsKey(playHead); }
        public void SetSpeedKeyframeAtCurrentPlayheadLocationUnequivocal(double speed) { speedKeyframes[playHead] = speed; Changed(); }
        public void RemoveSpeedKeyframeAtCurrentPlayheadLocationUnequivocal() { speedKeyframes.Remove(playHead); Changed(); }
        public void ResetRampedSpeedToDefault() { speedKeyframes.Clear(); Changed(); }
        public bool RampedSpeedIsTrivial() { return speedKeyframes.Count == 0; }
        public unsafe int GetRampedSpeedNodeCount(uint* count) { *count = (uint)speedKeyframes.Count; return NoError; }
        public LUI_RESULT_TYPE GetRampedSpeedNodeCount(ref uint count) { count = (uint)speedKeyframes.Count; return LUI_RESULT_TYPE.LUI_RESULT_TYPE_OK; }

        /// <summary>The next keyframe after (direction above 0) or before the play head; the play head itself when there is none.</summary>
        public int GetNormalizedPlaybackLocationOfNextSpeedKeyframeUnequivocal(int direction, out double location)
        {
            location = playHead;
            foreach (double key in speedKeyframes.Keys)
            {
                if (direction > 0 && key > playHead) { location = key; break; }
                if (direction <= 0 && key < playHead) location = key;
            }
            return NoError;
        }

        public unsafe int GetPlaybackBeginsInForwardDirection(bool* forward) { *forward = PlaysForward; return NoError; }
        public int GetPlaybackBeginsInForwardDirection(out bool forward) { forward = PlaysForward; return NoError; }
        public void SetPlaybackBeginsInForwardDirection(bool forward) { state["forward"] = forward; Changed(); }
        bool PlaysForward { get { return !(state["forward"] is bool) || (bool)state["forward"]; } }

        public void EngageKronos(bool engage) { state["kronos"] = engage; Changed(); }
        public bool KronosIsEngaged() { return state["kronos"] is bool && (bool)state["kronos"]; }

        public void GetNormalizedMasterGain(ref double gain) { gain = StateDouble("gain", 1.0); }
        public void SetNormalizedMasterGain(double gain) { state["gain"] = gain; Changed(); }
        public void GetGainFadeDuration(ref double fadeIn, ref double fadeOut) { fadeIn = StateDouble("gainFadeIn", 0.0); fadeOut = StateDouble("gainFadeOut", 0.0); }
        public void SetGainFadeDuration(double fadeIn, double fadeOut) { state["gainFadeIn"] = fadeIn; state["gainFadeOut"] = fadeOut; Changed(); }
        public void GetOpacityFadeDuration(ref double fadeIn, ref double fadeOut) { fadeIn = StateDouble("opacityFadeIn", 0.0); fadeOut = StateDouble("opacityFadeOut", 0.0); }
        public void SetOpacityFadeDuration(double fadeIn, double fadeOut) { state["opacityFadeIn"] = fadeIn; state["opacityFadeOut"] = fadeOut; Changed(); }

        // Playback covers the in-to-out range of the source linearly.
        public unsafe void MapPlaybackLocationToSourceLocation(double playback, double* source) { *source = pointIn + playback * (pointOut - pointIn); }
        public void MapPlaybackLocationToSourceLocation(double playback, out double source) { source = pointIn + playback * (pointOut - pointIn); }
        public unsafe void MapSourceLocationToNormalizedPlaybackLocation(double source, double* playback) { *playback = ToPlayback(source); }
        public void MapSourceLocationToNormalizedPlaybackLocation(double source, out double playback) { playback = ToPlayback(source); }
        public unsafe void MapPlaybackFrameIndexToSourceFrameIndex(uint playbackFrame, uint* sourceFrame) { *sourceFrame = SourceFrame(pointIn) + playbackFrame; }
        public unsafe void MapSourceFrameIndexToNormalizedPlaybackLocation(uint sourceFrame, double* playback) { *playback = ToPlayback(sourceFrames > 1 ? (double)sourceFrame / (sourceFrames - 1) : 0.0); }
        double ToPlayback(double source) { return pointOut > pointIn ? Clamp((source - pointIn) / (pointOut - pointIn)) : 0.0; }

        internal override Hashtable SaveState()
        {
            Hashtable h = base.SaveState();
            h["speedKeyframes"] = new Hashtable(speedKeyframes);
            return h;
        }

        internal override void RestoreState(Hashtable h, CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            base.RestoreState(h, fileNameQuery, fontPropertiesQuery);
            speedKeyframes.Clear();
            Hashtable k = h["speedKeyframes"] as Hashtable;
            if (k != null) foreach (DictionaryEntry e in k) speedKeyframes[(double)e.Key] = (double)e.Value;
        }

        internal override void CopyFrom(CFMediaPlayerPlayListManaged other)
        {
            base.CopyFrom(other);
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged v = other as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
            if (v != null) speedKeyframes = new SortedList<double, double>(v.speedKeyframes);
        }
    }

    /// <summary>Sources whose length is a duration the user sets rather than a file's length.</summary>
    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualManaged
    {
        internal const double MaximumDurationSeconds = 600.0;

        public CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged()
        {
            valid = true;
            SetDurationSecondsQuietly(5.0);
        }

        internal double DurationSeconds { get { return StateDouble("durationSeconds", 5.0); } }
        internal void SetDurationSecondsQuietly(double seconds)
        {
            state["durationSeconds"] = Math.Max(0.0, Math.Min(MaximumDurationSeconds, seconds));
            sourceFrames = (uint)Math.Round(DurationSeconds * FramesPerSecond);
        }

        public unsafe int GetDurationSeconds(double* seconds) { *seconds = DurationSeconds; return NoError; }
        public int SetDurationSeconds(double seconds) { SetDurationSecondsQuietly(seconds); Changed(); return NoError; }
        public unsafe int GetMaximumDurationSeconds(double* seconds) { *seconds = MaximumDurationSeconds; return NoError; }
        public void GetDuration(int format, ref string durationString) { durationString = FormatFrames(format, sourceFrames); }
        public void SetDurationToCurrentPlayHeadLocation() { SetDurationSeconds(DurationSeconds * playHead); }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged
    {
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthSolidColorPrimitive; } }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged
    {
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive; } }

        internal CFMediaPlayerStringAttributeManaged stringAttribute = new CFMediaPlayerStringAttributeManaged();

        public void InitManagedWithSourceBinAsset(CFMediaPlayerPlayListEntryVisualTitleManaged titleEntry, uint width, uint height)
        {
            InitFromEntry(titleEntry);
            frameWidth = width; frameHeight = height;
            if (titleEntry != null)
            {
                state["title"] = titleEntry.title;
                if (titleEntry.attribute != null) stringAttribute = titleEntry.attribute.Clone();
            }
        }

        public void GetTitleString(ref string title) { title = StateString("title") ?? ""; }
        public void SetTitleString(string title) { state["title"] = title; Changed(); }
        public void GetStringAttribute(ref CFMediaPlayerStringAttributeManaged attribute) { attribute = stringAttribute.Clone(); }
        public void SetStringAttribute(CFMediaPlayerStringAttributeManaged attribute) { if (attribute != null) stringAttribute = attribute.Clone(); Changed(); }

        public void GetOrigin(out double x, out double y) { x = StateDouble("originX", 0.0); y = StateDouble("originY", 0.0); }
        public void SetOrigin(double x, double y) { state["originX"] = x; state["originY"] = y; Changed(); }
        public void GetOpacity(out double opacity) { opacity = StateDouble("opacity", 1.0); }
        public void SetOpacity(double opacity) { state["opacity"] = opacity; Changed(); }
        public void GetOpacityFadeDuration(out double fadeIn, out double fadeOut) { fadeIn = StateDouble("opacityFadeIn", 0.0); fadeOut = StateDouble("opacityFadeOut", 0.0); }
        public void SetOpacityFadeDuration(double fadeIn, double fadeOut) { state["opacityFadeIn"] = fadeIn; state["opacityFadeOut"] = fadeOut; Changed(); }
        public void GetParallax(out double parallax) { parallax = StateDouble("parallax", 0.0); }
        public void SetParallax(double parallax) { state["parallax"] = parallax; Changed(); }

        public void SetBackgroundColor(double r, double g, double b, double a) { state["background"] = new double[] { r, g, b, a }; Changed(); }
        public void GetExplicitColorBackplateColor(out double r, out double g, out double b, out double a)
        {
            double[] c = state["backplate"] as double[] ?? new double[] { 0.0, 0.0, 0.0, 1.0 };
            r = c[0]; g = c[1]; b = c[2]; a = c[3];
        }
        public void SetExplicitColorBackplateColor(double r, double g, double b, double a) { state["backplate"] = new double[] { r, g, b, a }; Changed(); }
        public bool RenderExplicitColorBackplateEnabled() { return state["backplateEnabled"] is bool && (bool)state["backplateEnabled"]; }
        public void RenderExplicitColorBackplate(bool enable) { state["backplateEnabled"] = enable; Changed(); }

        /// <summary>Nothing is rendered, so the image is left without pixels.</summary>
        public void GetThumbnail(uint width, uint height, uint formatId, uint flags, CFMediaPlayerImageManaged image) { }

        internal override Hashtable SaveState()
        {
            Hashtable h = base.SaveState();
            h["stringAttribute"] = stringAttribute.Save();
            return h;
        }

        internal override void RestoreState(Hashtable h, CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            base.RestoreState(h, fileNameQuery, fontPropertiesQuery);
            stringAttribute = CFMediaPlayerStringAttributeManaged.Restore(h["stringAttribute"] as Hashtable, fontPropertiesQuery);
        }

        internal override void CopyFrom(CFMediaPlayerPlayListManaged other)
        {
            base.CopyFrom(other);
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged t = other as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
            if (t != null) stringAttribute = t.stringAttribute.Clone();
        }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged
    {
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive; } }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged : CFMediaPlayerPlayListAssetEditingStoryboardManaged { }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged
    {
        public void GetNormalizedMasterGain(ref double gain) { gain = StateDouble("gain", 1.0); }
        public void SetNormalizedMasterGain(double gain) { state["gain"] = gain; Changed(); }
        public void GetFadeDuration(ref double fadeIn, ref double fadeOut) { fadeIn = StateDouble("fadeIn", 0.0); fadeOut = StateDouble("fadeOut", 0.0); }
        public void SetFadeDuration(double fadeIn, double fadeOut) { state["fadeIn"] = fadeIn; state["fadeOut"] = fadeOut; Changed(); }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged
    {
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceAudibleFixedLengthProperAudioPrimitive; } }

        public void InitManagedWithSourceBinAsset(CFMediaPlayerPlayListEntryAudibleAudioManaged audibleEntry, uint width, uint height, uint rate, uint scale)
        {
            InitFromEntry(audibleEntry);
            frameWidth = width; frameHeight = height; playRate = rate; playScale = scale;
            if (audibleEntry != null && audibleEntry.hasVideo && audibleEntry.rate != 0)
                sourceFrames = (uint)Math.Round((double)audibleEntry.frames * audibleEntry.rate / audibleEntry.scale * FramesPerSecond);
            else if (audibleEntry != null && !audibleEntry.hasVideo)
                sourceFrames = (uint)Math.Round(audibleEntry.audioSeconds * FramesPerSecond);
        }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleSilenceManaged : CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged
    {
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceAudibleVariableLengthSilencePrimitive; } }
    }

    public class CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged : CFMediaPlayerPlayListAssetEditingStoryboardManaged
    {
        internal const double MaximumDurationSeconds = 10.0;
        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive; } }

        public CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged()
        {
            valid = true;
            SetDuration(1.0);
            propertiesHaveChanged = false;
        }

        double Duration { get { return StateDouble("durationSeconds", 1.0); } }
        public unsafe int GetDuration(double* seconds) { *seconds = Duration; return NoError; }
        public int SetDuration(double seconds)
        {
            state["durationSeconds"] = Math.Max(0.0, Math.Min(MaximumDurationSeconds, seconds));
            sourceFrames = (uint)Math.Round(Duration * FramesPerSecond);
            Changed();
            return NoError;
        }
        public unsafe int GetMaximumDuration(double* seconds) { *seconds = MaximumDurationSeconds; return NoError; }
        public void GetDuration(int format, ref string durationString) { durationString = FormatFrames(format, sourceFrames); }
        public void SetDurationToCurrentPlayHeadLocation() { SetDuration(Duration * playHead); }
    }

    /// <summary>The storyboard: an ordered list of entries, each an asset-editing playlist.</summary>
    public class CFMediaPlayerPlayListStoryboardManaged : CFMediaPlayerPlayListManaged
    {
        internal List<CFMediaPlayerPlayListAssetEditingManaged> entries = new List<CFMediaPlayerPlayListAssetEditingManaged>();

        internal override int TypeCode { get { return CFMediaPlayerPlayListPrimitiveTypeDefinitions.Storyboard; } }

        internal override uint PlayableFrames
        {
            get
            {
                double frames = 0.0;
                foreach (CFMediaPlayerPlayListAssetEditingManaged e in entries)
                    if (!(e is CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged) && e.FramesPerSecond > 0.0)
                        frames += e.PlayableFrames / e.FramesPerSecond * FramesPerSecond;
                return (uint)Math.Round(frames);
            }
        }

        /// <summary>The most video streams of any video entry (2 once a 3D clip is on the storyboard), 1 with none.</summary>
        internal override uint VideoStreams
        {
            get
            {
                uint n = 1;
                foreach (CFMediaPlayerPlayListAssetEditingManaged e in entries)
                    if (e is CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged) n = Math.Max(n, e.videoStreams);
                return n;
            }
        }

        internal override uint AudibleEntries(int track)
        {
            uint n = 0;
            foreach (CFMediaPlayerPlayListAssetEditingManaged e in entries)
                if (e is CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleManaged) n++;
            return track == 0 ? n : 0;
        }

        internal override uint ReplacementRequired()
        {
            uint n = 0;
            foreach (CFMediaPlayerPlayListAssetEditingManaged e in entries)
                if (e.ReplacementRequiredSlot) n++;
            return n;
        }

        public unsafe int GetNumberOfEntriesInPlayListTrackVisual(int track, uint* count) { *count = VisualEntries(track); return NoError; }
        public int GetNumberOfEntriesInPlayListTrackVisual(int track, out uint count) { count = VisualEntries(track); return NoError; }
        uint VisualEntries(int track) { return track == 0 ? (uint)entries.Count - AudibleEntries(0) : 0; }

        public bool IsEmpty() { return entries.Count == 0; }
        public bool IsTemplateLocked() { return templateLocked; }
        public bool IsPureTemplate(bool ignoreOptional) { return templateLocked && ReplacementRequired() == entries.Count && entries.Count > 0; }

        void Init(uint width, uint height, uint rate, uint scale, uint audioSampleRate)
        {
            frameWidth = width; frameHeight = height; playRate = rate; playScale = scale; audioRate = audioSampleRate;
            pointIn = 0.0; pointOut = 1.0; playHead = 0.0;
            valid = width > 0 && height > 0 && rate > 0 && scale > 0;
        }

        /// <summary>A storyboard holding one copy of the asset being edited, at the given size and rate.</summary>
        public int InitManaged(CFMediaPlayerPlayListAssetEditingManaged assetEditing, uint width, uint height, uint rate, uint scale, uint audioSampleRate, double pixelAspect)
        {
            if (assetEditing == null || !assetEditing.IsValid()) return Failure;
            entries.Clear();
            entries.Add(CopyOf(assetEditing));
            Init(width, height, rate, scale, audioSampleRate);
            pixelAspectRatio = pixelAspect;
            return valid ? NoError : Failure;
        }

        public int InitManaged(CFMediaPlayerPlayListStoryboardManaged storyboard, uint width, uint height, uint rate, uint scale, uint audioSampleRate, double pixelAspect)
        {
            if (storyboard == null || !storyboard.IsValid()) return Failure;
            InitManaged(storyboard);
            Init(width, height, rate, scale, audioSampleRate);
            pixelAspectRatio = pixelAspect;
            return valid ? NoError : Failure;
        }

        /// <summary>A copy of another storyboard.</summary>
        public int InitManaged(CFMediaPlayerPlayListStoryboardManaged storyboard)
        {
            if (storyboard == null) return Failure;
            CopyFrom(storyboard);
            return NoError;
        }

        /// <summary>The storyboard the playlist UI control handed out through its changed notification.</summary>
        public unsafe int InitManaged(void* storyboardHandle)
        {
            CFMediaPlayerPlayListStoryboardManaged storyboard = CFMediaPlayerHandles.Get((IntPtr)storyboardHandle) as CFMediaPlayerPlayListStoryboardManaged;
            if (storyboard == null) return Failure;
            CopyFrom(storyboard);
            // The handle names the control's own storyboard, so this playlist shares its entries, as
            // the engine's wrappers share one native playlist; extracted entries then come from both.
            entries = storyboard.entries;
            live = storyboard.live ?? storyboard;
            frameIndexPlayHeadRequests = storyboard.frameIndexPlayHeadRequests; normalizedPlayHeadRequests = storyboard.normalizedPlayHeadRequests;
            playHeadStateRequests = storyboard.playHeadStateRequests; propertiesChangedRequests = storyboard.propertiesChangedRequests;
            return NoError;
        }

        internal override void CopyFrom(CFMediaPlayerPlayListManaged other)
        {
            base.CopyFrom(other);
            entries.Clear();
            CFMediaPlayerPlayListStoryboardManaged s = other as CFMediaPlayerPlayListStoryboardManaged;
            if (s != null) foreach (CFMediaPlayerPlayListAssetEditingManaged e in s.entries) entries.Add(CopyOf(e));
        }

        internal static CFMediaPlayerPlayListAssetEditingManaged CopyOf(CFMediaPlayerPlayListAssetEditingManaged e)
        {
            CFMediaPlayerPlayListAssetEditingManaged c = (CFMediaPlayerPlayListAssetEditingManaged)Activator.CreateInstance(((object)e).GetType());
            c.CopyFrom(e);
            return c;
        }

        /// <summary>Loads the entry at the address into the editing playlist; its edits go into the entry until ReleaseAssetEditingPlayList.</summary>
        public int ExtractAssetEditingPlayList(IntPtr primaryEntryAddress, int playListType, CFMediaPlayerPlayListAssetEditingStoryboardManaged assetEditing)
        {
            CFMediaPlayerPlayListAssetEditingManaged entry = CFMediaPlayerHandles.Get(primaryEntryAddress) as CFMediaPlayerPlayListAssetEditingManaged;
            if (assetEditing == null || entry == null || !entries.Contains(entry) || entry.TypeCode != playListType || ((object)entry).GetType() != ((object)assetEditing).GetType())
                return Failure;
            assetEditing.CopyFrom(entry);
            assetEditing.extractedFrom = entry;
            assetEditing.extractedFromStoryboard = this;
            return NoError;
        }

        public void ReleaseAssetEditingPlayList(CFMediaPlayerPlayListAssetEditingStoryboardManaged assetEditing)
        {
            if (assetEditing == null || assetEditing.extractedFrom == null) return;
            if (entries.Contains(assetEditing.extractedFrom))
                assetEditing.extractedFrom.CopyFrom(assetEditing);
            assetEditing.extractedFrom = null;
        }

        internal override Hashtable SaveState()
        {
            Hashtable h = base.SaveState();
            ArrayList list = new ArrayList();
            foreach (CFMediaPlayerPlayListAssetEditingManaged e in entries)
            {
                CFMediaPlayerSerializationObjectManaged so = null;
                e.Serialize(ref so);
                list.Add(so.list);
            }
            h["entries"] = list;
            return h;
        }

        internal override void RestoreState(Hashtable h, CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            base.RestoreState(h, fileNameQuery, fontPropertiesQuery);
            entries.Clear();
            ArrayList list = h["entries"] as ArrayList;
            if (list != null)
                foreach (ArrayList e in list)
                {
                    CFMediaPlayerPlayListAssetEditingManaged entry = CFMediaPlayerPlayListDeserializerManaged.Create(e, fileNameQuery, fontPropertiesQuery) as CFMediaPlayerPlayListAssetEditingManaged;
                    if (entry != null) entries.Add(entry);
                }
            state.Remove("entries");
        }
    }
}
