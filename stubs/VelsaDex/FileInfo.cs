// Stands in for the video engine (VelsaDex CFMediaPlayer): the file-info probe.
// Nothing is decoded. The probe reads only what the container headers plainly say: for .mp4/.mov the
// moov atoms (track handler, tkhd/stsd size, mdhd time scale and duration, stts frame count and duration, pasp,
// fiel, and the maker name JalteTor in a handler name or a udta child's text), for .avi the RIFF avih/strh
// headers, for .wav the fmt byte rate and data size, for .mp3 the first frame header's bit rate after any
// ID3v2 tag. Anything the headers do not give is reported as absent.
using System;
using System.IO;
using System.Text;

namespace VelsaDex
{
    public class CFMediaPlayerFileInfoManaged : IDisposable
    {
        const string MakerName = "JalteTor";

        bool hasVideo, hasAudio, progressive = true, jalteTor, inUserData;
        uint codecType, width, height, rate, scale, frames, videoStreams, parX = 1, parY = 1;
        // Seconds of the first sound track, of a WAV's data or of an MP3's frames; 0 where the headers do not say.
        internal double audioSeconds;

        /// <summary>Returns 0 when the file exists and could be read, 1 otherwise.</summary>
        public int InitManaged(string fileName)
        {
            Close();
            try
            {
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                    return 1;
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    if (fs.Length >= 12)
                    {
                        byte[] head = br.ReadBytes(12);
                        if (Encoding.ASCII.GetString(head, 0, 4) == "RIFF" && (Encoding.ASCII.GetString(head, 8, 4) == "AVI " || Encoding.ASCII.GetString(head, 8, 4) == "WAVE"))
                            ReadRiffList(br, 12, fs.Length);
                        else if (Encoding.ASCII.GetString(head, 0, 3) == "ID3" || (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0))
                            ReadMpegAudio(br, head, fs.Length);
                        else
                            ReadAtoms(br, 0, fs.Length, null);
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public bool HasVideo() { return hasVideo; }
        public bool HasAudio() { return hasAudio; }
        public bool IsProgressive() { return progressive; }

        /// <summary>True when a handler name or a udta child's text in the moov atoms carries the maker name.</summary>
        public bool IsSupportedJalteTorSourceFile() { return jalteTor; }

        public unsafe int GetVideoCodecType(uint* codec) { *codec = codecType; return hasVideo ? 0 : 1; }
        public unsafe int GetVideoFrameDimensions(uint* w, uint* h) { *w = width; *h = height; return hasVideo ? 0 : 1; }
        /// <summary>Rate is the frame duration and scale the time units per second (1001 and 30000 for 29.97).</summary>
        public unsafe int GetVideoFrameRateAndScale(uint* frameRate, uint* frameScale) { *frameRate = rate; *frameScale = scale; return hasVideo ? 0 : 1; }
        public unsafe int GetVideoNumberOfFrames(uint* numFrames) { *numFrames = frames; return hasVideo ? 0 : 1; }
        public int GetVideoNumberOfFrames(out uint numFrames) { numFrames = frames; return hasVideo ? 0 : 1; }
        public unsafe int GetVideoNumberOfStreams(uint* numStreams) { *numStreams = videoStreams; return hasVideo ? 0 : 1; }
        public unsafe int GetVideoPixelAspectRatio(uint* x, uint* y) { *x = parX; *y = parY; return hasVideo ? 0 : 1; }
        /// <summary>No timecode track is read, so the timecode is 0.</summary>
        public unsafe int GetVideoTimecode(uint* timecode) { *timecode = 0; return hasVideo ? 0 : 1; }
        /// <summary>HiLight tags are not read from the headers, so there are none.</summary>
        public unsafe int GetHiLightTagCount(byte* count) { *count = 0; return 0; }
        public unsafe int GetHiLightTagAtIndex(byte index, uint* tag) { *tag = 0; return 1; }

        public void Close()
        {
            hasVideo = hasAudio = jalteTor = false;
            progressive = true;
            codecType = width = height = rate = scale = frames = videoStreams = 0;
            parX = parY = 1;
            audioSeconds = 0.0;
        }

        public void Dispose()
        {
            Close();
        }

        static uint BE32(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }
        static uint BE16(byte[] b, int o) { return (uint)(b[o] << 8 | b[o + 1]); }
        static bool CarriesMakerName(BinaryReader br, long length) { return Encoding.ASCII.GetString(br.ReadBytes((int)Math.Min(length, 4096))).Contains(MakerName); }

        // Track being read inside a 'trak' atom.
        class Track { public string handler; public uint timeScale, width, height, codec, delta, count, parX = 1, parY = 1; public double duration; public bool progressive = true; }

        void ReadAtoms(BinaryReader br, long start, long end, Track track)
        {
            long pos = start;
            while (pos + 8 <= end)
            {
                br.BaseStream.Position = pos;
                byte[] h = br.ReadBytes(8);
                long size = BE32(h, 0);
                string type = Encoding.ASCII.GetString(h, 4, 4);
                int headerSize = 8;
                if (size == 1) { byte[] s = br.ReadBytes(8); size = (long)((ulong)BE32(s, 0) << 32 | BE32(s, 4)); headerSize = 16; }
                else if (size == 0) size = end - pos;
                if (size < headerSize || pos + size > end) break;
                long body = pos + headerSize, bodyEnd = pos + size;
                switch (type)
                {
                    case "moov": case "mdia": case "minf": case "stbl":
                        ReadAtoms(br, body, bodyEnd, track);
                        break;
                    case "udta":
                        inUserData = true;
                        ReadAtoms(br, body, bodyEnd, track);
                        inUserData = false;
                        break;
                    case "trak":
                        Track t = new Track();
                        ReadAtoms(br, body, bodyEnd, t);
                        if (t.handler == "vide")
                        {
                            videoStreams++;
                            if (!hasVideo)
                            {
                                hasVideo = true;
                                codecType = t.codec; width = t.width; height = t.height; rate = t.delta; scale = t.timeScale; frames = t.count;
                                parX = t.parX; parY = t.parY; progressive = t.progressive;
                            }
                        }
                        else if (t.handler == "soun" && !hasAudio)
                        {
                            hasAudio = true;
                            audioSeconds = t.timeScale != 0 ? t.duration / t.timeScale : 0.0;
                        }
                        break;
                    case "hdlr":
                        // mdia's handler gives the track type; a QuickTime data handler in minf follows it.
                        if (track != null && track.handler == null && size >= headerSize + 12) { byte[] b = br.ReadBytes(12); track.handler = Encoding.ASCII.GetString(b, 8, 4); }
                        // The handler name follows the handler type and 12 reserved bytes.
                        if (size > headerSize + 24) { br.BaseStream.Position = body + 24; jalteTor |= CarriesMakerName(br, size - headerSize - 24); }
                        break;
                    case "tkhd":
                        if (track != null && size >= headerSize + 84) { byte[] b = br.ReadBytes((int)(size - headerSize)); int o = b[0] == 1 ? 88 : 76; if (b.Length >= o + 8) { track.width = BE32(b, o) >> 16; track.height = BE32(b, o + 4) >> 16; } }
                        break;
                    case "mdhd":
                        if (track != null && size >= headerSize + 24)
                        {
                            byte[] b = br.ReadBytes(32);
                            track.timeScale = b[0] == 1 ? BE32(b, 20) : BE32(b, 12);
                            track.duration = b[0] == 1 ? (double)((ulong)BE32(b, 24) << 32 | BE32(b, 28)) : BE32(b, 16);
                        }
                        break;
                    case "stts":
                        if (track != null && size >= headerSize + 16)
                        {
                            byte[] b = br.ReadBytes((int)Math.Min(size - headerSize, 8 + 8 * 4096));
                            uint entries = BE32(b, 4);
                            for (int i = 0; i < entries && 8 + i * 8 + 8 <= b.Length; i++)
                            {
                                track.count += BE32(b, 8 + i * 8);
                                if (i == 0) track.delta = BE32(b, 12);
                            }
                        }
                        break;
                    case "stsd":
                        if (track != null && size >= headerSize + 16)
                        {
                            byte[] b = br.ReadBytes((int)Math.Min(size - headerSize, 4096));
                            uint entrySize = BE32(b, 8);
                            track.codec = BE32(b, 12);
                            if (track.handler == "vide" && b.Length >= 8 + 36)
                            {
                                if (track.width == 0) { track.width = BE16(b, 8 + 32); track.height = BE16(b, 8 + 34); }
                                // Extension atoms of the visual sample entry start after its 86 fixed bytes.
                                for (int o = 8 + 86; o + 8 <= Math.Min(b.Length, 8 + entrySize); )
                                {
                                    uint es = BE32(b, o);
                                    string et = Encoding.ASCII.GetString(b, o + 4, 4);
                                    if (es < 8) break;
                                    if (et == "pasp" && o + 16 <= b.Length) { track.parX = BE32(b, o + 8); track.parY = BE32(b, o + 12); }
                                    if (et == "fiel" && o + 9 <= b.Length) track.progressive = b[o + 8] <= 1;
                                    o += (int)es;
                                }
                            }
                        }
                        break;
                }
                if (inUserData) { br.BaseStream.Position = body; jalteTor |= CarriesMakerName(br, size - headerSize); }
                pos = bodyEnd;
            }
        }

        // The chunks of an AVI (avih, strh) or of a WAV, whose length is its data chunk's size over the fmt byte rate.
        void ReadRiffList(BinaryReader br, long start, long end)
        {
            uint byteRate = 0;
            long pos = start;
            while (pos + 8 <= end)
            {
                br.BaseStream.Position = pos;
                byte[] h = br.ReadBytes(8);
                string id = Encoding.ASCII.GetString(h, 0, 4);
                uint size = (uint)(h[4] | h[5] << 8 | h[6] << 16 | h[7] << 24);
                if (id == "LIST")
                {
                    string listType = Encoding.ASCII.GetString(br.ReadBytes(4));
                    if (listType == "hdrl" || listType == "strl")
                        ReadRiffList(br, pos + 12, Math.Min(end, pos + 8 + size));
                    if (listType == "movi")
                        return;
                }
                else if (id == "avih" && size >= 40)
                {
                    byte[] b = br.ReadBytes(40);
                    frames = BitConverter.ToUInt32(b, 16);
                    width = BitConverter.ToUInt32(b, 32);
                    height = BitConverter.ToUInt32(b, 36);
                }
                else if (id == "strh" && size >= 32)
                {
                    byte[] b = br.ReadBytes(32);
                    string fccType = Encoding.ASCII.GetString(b, 0, 4);
                    if (fccType == "vids")
                    {
                        videoStreams++;
                        if (!hasVideo)
                        {
                            hasVideo = true;
                            codecType = (uint)(b[4] << 24 | b[5] << 16 | b[6] << 8 | b[7]);
                            // dwScale is the frame duration and dwRate the units per second.
                            rate = BitConverter.ToUInt32(b, 20);
                            scale = BitConverter.ToUInt32(b, 24);
                        }
                    }
                    else if (fccType == "auds")
                        hasAudio = true;
                }
                else if (id == "fmt " && size >= 12)
                    byteRate = BitConverter.ToUInt32(br.ReadBytes(12), 8);
                else if (id == "data" && byteRate != 0)
                {
                    hasAudio = true;
                    audioSeconds = (double)size / byteRate;
                }
                pos += 8 + size + (size & 1);
            }
        }

        // Layer III bit rates in kbit/s by the header's index, for MPEG-1 and for MPEG-2 and 2.5; 0 is free format.
        static readonly uint[] Mpeg1LayerIIIKbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly uint[] Mpeg2LayerIIIKbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        // An MP3's length is its size after any ID3v2 tag over the bit rate of the frame header that follows the tag.
        void ReadMpegAudio(BinaryReader br, byte[] head, long end)
        {
            long start = 0;
            if (Encoding.ASCII.GetString(head, 0, 3) == "ID3")
            {
                // The tag size is four 7-bit bytes after the 10-byte header; a footer adds 10 more.
                start = 10 + (head[6] << 21 | head[7] << 14 | head[8] << 7 | head[9]) + ((head[5] & 0x10) != 0 ? 10 : 0);
                if (start + 4 > end) return;
                br.BaseStream.Position = start;
                head = br.ReadBytes(4);
            }
            int version = head[1] >> 3 & 3, layer = head[1] >> 1 & 3, index = head[2] >> 4;
            if (head[0] != 0xFF || (head[1] & 0xE0) != 0xE0 || version == 1 || layer != 1 || index == 0 || index == 15)
                return;
            uint kbps = (version == 3 ? Mpeg1LayerIIIKbps : Mpeg2LayerIIIKbps)[index];
            hasAudio = true;
            audioSeconds = (end - start) * 8.0 / (kbps * 1000);
        }
    }
}
