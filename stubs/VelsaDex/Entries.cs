// Stands in for the video engine (VelsaDex CFMediaPlayer): playlist entries, string attributes, importer user data,
// serialization, the deserializer and clipboard representations. Entries check their media with the file-info probe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace VelsaDex
{
    public class CFMediaPlayerPlayListEntryManaged : IDisposable
    {
        internal string fileName;
        internal bool valid, hasVideo, hasAudio;
        internal uint width, height, rate, scale, frames, streams, parX = 1, parY = 1;
        internal double audioSeconds;

        internal unsafe void Probe(string file)
        {
            fileName = file;
            using (CFMediaPlayerFileInfoManaged info = new CFMediaPlayerFileInfoManaged())
            {
                if (info.InitManaged(file) != 0) { valid = false; return; }
                hasVideo = info.HasVideo();
                hasAudio = info.HasAudio();
                audioSeconds = info.audioSeconds;
                uint w, h, r, s, f, n, px, py;
                if (hasVideo)
                {
                    info.GetVideoFrameDimensions(&w, &h); info.GetVideoFrameRateAndScale(&r, &s);
                    info.GetVideoNumberOfFrames(&f); info.GetVideoNumberOfStreams(&n); info.GetVideoPixelAspectRatio(&px, &py);
                    width = w; height = h; rate = r; scale = s; frames = f; streams = n; parX = px; parY = py;
                }
                valid = true;
            }
        }

        public bool IsValid() { return valid; }
        public void Dispose() { }
    }

    public class CFMediaPlayerPlayListEntryVisualVideoManaged : CFMediaPlayerPlayListEntryManaged
    {
        public void InitManaged(string file) { Probe(file); valid = valid && hasVideo; }
    }

    public class CFMediaPlayerPlayListEntryAudibleAudioManaged : CFMediaPlayerPlayListEntryManaged
    {
        public void InitManaged(string file, int streamIndex) { Probe(file); valid = valid && hasAudio; }
    }

    public class CFMediaPlayerPlayListEntryVisualTitleManaged : CFMediaPlayerPlayListEntryManaged
    {
        internal string title;
        internal CFMediaPlayerStringAttributeManaged attribute;

        public void InitManaged(string titleString, CFMediaPlayerStringAttributeManaged stringAttribute)
        {
            title = titleString;
            attribute = stringAttribute == null ? null : stringAttribute.Clone();
            valid = titleString != null && stringAttribute != null;
        }
    }

    /// <summary>Font and colours of a title string.</summary>
    public class CFMediaPlayerStringAttributeManaged
    {
        string fontPath = "";
        float[] inner = { 1f, 1f, 1f, 1f }, outline = { 1f, 1f, 1f, 1f };
        float pixelHeight, pixelWidthOutline, baselineOffset, kerning;

        public void InitManaged(string fontPathArg, float innerR, float innerG, float innerB, float innerA, float pixelHeightArg,
            float outlineR, float outlineG, float outlineB, float outlineA, float pixelWidthOutlineArg)
        {
            fontPath = fontPathArg ?? "";
            inner = new float[] { innerR, innerG, innerB, innerA };
            pixelHeight = pixelHeightArg;
            outline = new float[] { outlineR, outlineG, outlineB, outlineA };
            pixelWidthOutline = pixelWidthOutlineArg;
        }

        /// <summary>The family and face names the font file gives, or its file name when it cannot be read.</summary>
        public void GetFontName(ref string fontName)
        {
            try
            {
                System.Windows.Media.GlyphTypeface font = new System.Windows.Media.GlyphTypeface(new Uri(fontPath, UriKind.Absolute));
                fontName = System.Linq.Enumerable.First(font.FamilyNames.Values) + " " + System.Linq.Enumerable.First(font.FaceNames.Values);
            }
            catch (Exception)
            {
                fontName = System.IO.Path.GetFileNameWithoutExtension(fontPath);
            }
        }

        public unsafe void GetInnerColor(float* r, float* g, float* b, float* a) { *r = inner[0]; *g = inner[1]; *b = inner[2]; *a = inner[3]; }
        public void GetInnerColor(out float r, out float g, out float b, out float a) { r = inner[0]; g = inner[1]; b = inner[2]; a = inner[3]; }
        public unsafe void GetOutlineColor(float* r, float* g, float* b, float* a) { *r = outline[0]; *g = outline[1]; *b = outline[2]; *a = outline[3]; }
        public void GetOutlineColor(out float r, out float g, out float b, out float a) { r = outline[0]; g = outline[1]; b = outline[2]; a = outline[3]; }
        public void GetPixelHeight(out float height) { height = pixelHeight; }
        public void GetPixelWidthOutline(out float width) { width = pixelWidthOutline; }
        public void GetBaselineOffset(out float offset) { offset = baselineOffset; }
        public void SetBaselineOffset(float offset) { baselineOffset = offset; }
        public void GetKerning(out float kern) { kern = kerning; }
        public void SetKerning(float kern) { kerning = kern; }

        internal CFMediaPlayerStringAttributeManaged Clone()
        {
            CFMediaPlayerStringAttributeManaged c = (CFMediaPlayerStringAttributeManaged)MemberwiseClone();
            c.inner = (float[])inner.Clone();
            c.outline = (float[])outline.Clone();
            return c;
        }

        internal Hashtable Save()
        {
            Hashtable h = new Hashtable();
            h["fontPath"] = fontPath; h["inner"] = inner; h["outline"] = outline; h["pixelHeight"] = pixelHeight;
            h["pixelWidthOutline"] = pixelWidthOutline; h["baselineOffset"] = baselineOffset; h["kerning"] = kerning;
            return h;
        }

        /// <summary>A font that is not where it was is looked up through the editor's font query.</summary>
        internal static CFMediaPlayerStringAttributeManaged Restore(Hashtable h, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            CFMediaPlayerStringAttributeManaged a = new CFMediaPlayerStringAttributeManaged();
            if (h == null) return a;
            a.fontPath = (string)h["fontPath"]; a.inner = (float[])h["inner"]; a.outline = (float[])h["outline"];
            a.pixelHeight = (float)h["pixelHeight"]; a.pixelWidthOutline = (float)h["pixelWidthOutline"];
            a.baselineOffset = (float)h["baselineOffset"]; a.kerning = (float)h["kerning"];
            if (fontPropertiesQuery != null && !System.IO.File.Exists(a.fontPath))
            {
                string newPath = a.fontPath, newToken = "";
                fontPropertiesQuery(a.fontPath, "", ref newPath, ref newToken);
                if (!string.IsNullOrEmpty(newPath)) a.fontPath = newPath;
            }
            return a;
        }
    }

    /// <summary>Metadata bytes the importer attaches to a clip.</summary>
    public class CFMediaPlayerImporterUserDataManaged
    {
        internal byte[] data = new byte[0];

        public unsafe void InitManagedToRalneRioActiveMetadata(byte* metadata, ulong length)
        {
            data = new byte[length];
            if (length > 0) Marshal.Copy((IntPtr)metadata, data, 0, (int)length);
        }

        public byte[] Data() { return (byte[])data.Clone(); }
    }

    /// <summary>
    /// A serialized playlist: the playlist's class name followed by its kept state as nested lists of plain
    /// values, which come through the editor's JSON and BinaryFormatter round trips; an empty storyboard is an empty list.
    /// </summary>
    public class CFMediaPlayerSerializationObjectManaged
    {
        internal ArrayList list;

        public int InitManaged(ArrayList arrayList)
        {
            if (arrayList == null || (arrayList.Count > 0 && (arrayList.Count < 2 || !(arrayList[0] is string) || !(arrayList[1] is ArrayList)))) return 1;
            list = arrayList;
            return 0;
        }

        public int GetArrayList(ref ArrayList arrayList)
        {
            if (list == null) return 1;
            arrayList = list;
            return 0;
        }

        public Type GetSerializedType() { return list == null || list.Count == 0 ? null : typeof(CFMediaPlayerPlayListManaged).Assembly.GetType((string)list[0]); }

        /// <summary>
        /// A kept value in plain form: a string or null as it is, anything else a list of its type name
        /// followed by its value, its items (arrays; lists, whose items are already plain) or its keys and values.
        /// </summary>
        internal static object Plain(object value)
        {
            if (value == null || value is string) return value;
            ArrayList plain = new ArrayList { value.GetType().FullName };
            if (value is Hashtable) foreach (DictionaryEntry e in (Hashtable)value) { plain.Add(Plain(e.Key)); plain.Add(Plain(e.Value)); }
            else if (value is ICollection) plain.AddRange((ICollection)value);
            else plain.Add(value);
            return plain;
        }

        internal static object FromPlain(object plain)
        {
            ArrayList items = plain as ArrayList;
            if (items == null) return plain;
            Type type = Type.GetType((string)items[0], true);
            if (type == typeof(ArrayList)) return items.GetRange(1, items.Count - 1);
            if (type == typeof(Hashtable))
            {
                Hashtable h = new Hashtable();
                for (int i = 1; i + 1 < items.Count; i += 2) h[FromPlain(items[i])] = FromPlain(items[i + 1]);
                return h;
            }
            if (!type.IsArray) return Convert.ChangeType(items[1], type, CultureInfo.InvariantCulture);
            Array a = Array.CreateInstance(type.GetElementType(), items.Count - 1);
            for (int i = 1; i < items.Count; i++) a.SetValue(Convert.ChangeType(items[i], type.GetElementType(), CultureInfo.InvariantCulture), i - 1);
            return a;
        }
    }

    public class CFMediaPlayerPlayListDeserializerManaged
    {
        public object DeserializePlayList(CFMediaPlayerSerializationObjectManaged serializationObject,
            CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            return serializationObject == null ? null : Create(serializationObject.list, fileNameQuery, fontPropertiesQuery);
        }

        internal static CFMediaPlayerPlayListManaged Create(ArrayList list,
            CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQuery, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQuery)
        {
            if (list == null || list.Count < 2) return null;
            Type type = typeof(CFMediaPlayerPlayListManaged).Assembly.GetType(list[0] as string ?? "");
            if (type == null || !typeof(CFMediaPlayerPlayListManaged).IsAssignableFrom(type)) return null;
            CFMediaPlayerPlayListManaged playList = (CFMediaPlayerPlayListManaged)Activator.CreateInstance(type);
            try
            {
                playList.RestoreState((Hashtable)CFMediaPlayerSerializationObjectManaged.FromPlain(list[1]), fileNameQuery, fontPropertiesQuery);
            }
            catch (Exception)
            {
                return null;
            }
            playList.ClearPropertiesHaveChanged();
            return playList;
        }
    }

    /// <summary>One storyboard entry as it travels on the clipboard.</summary>
    public class CFMediaPlayerClipboardRepresentationPlayListEntryManaged
    {
        internal CFMediaPlayerPlayListAssetEditingManaged entry;

        /// <summary>An empty representation serializes to a list that deserializes to no entry.</summary>
        public int Serialize(ref CFMediaPlayerSerializationObjectManaged serializationObject)
        {
            if (entry != null) return entry.Serialize(ref serializationObject);
            if (serializationObject == null) serializationObject = new CFMediaPlayerSerializationObjectManaged();
            return serializationObject.InitManaged(new ArrayList());
        }
    }

    /// <summary>Addresses the engine hands to the editor for its objects (entries, storyboards).</summary>
    internal static class CFMediaPlayerHandles
    {
        static readonly Dictionary<object, GCHandle> handles = new Dictionary<object, GCHandle>();

        internal static IntPtr Of(object o)
        {
            lock (handles)
            {
                GCHandle h;
                if (!handles.TryGetValue(o, out h)) { h = GCHandle.Alloc(o); handles[o] = h; }
                return GCHandle.ToIntPtr(h);
            }
        }

        internal static object Get(IntPtr address)
        {
            if (address == IntPtr.Zero) return null;
            lock (handles)
            {
                foreach (GCHandle h in handles.Values)
                    if (GCHandle.ToIntPtr(h) == address) return h.Target;
            }
            return null;
        }

        internal static void Free(object o)
        {
            lock (handles)
            {
                GCHandle h;
                if (handles.TryGetValue(o, out h)) { h.Free(); handles.Remove(o); }
            }
        }
    }

    /// <summary>
    /// The editor calls a few getters both with ref and with out arguments; C# cannot overload on that
    /// alone, so the second form is given here.
    /// </summary>
    public static class CFMediaPlayerPlayListManagedCallForms
    {
        public static void GetOrigin(this CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged title, ref double x, ref double y)
        {
            title.GetOrigin(out x, out y);
        }

        public static int GetRampedSpeedNodeCount(this CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged video, out uint count)
        {
            count = 0;
            return (int)video.GetRampedSpeedNodeCount(ref count);
        }

        public static int GetSpeedAtCurrentPlayheadLocationUnequivocal(this CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged video, out double speed)
        {
            speed = 0.0;
            return (int)video.GetSpeedAtCurrentPlayheadLocationUnequivocal(ref speed);
        }
    }
}
