// Stand-in for ConvertJalteTor.exe, the converter program that the editor's conversion queue starts
// (and EditTemplate, with -T, for each template clip to transcode). A converter is not rebuilt here:
// nothing is decoded or encoded, and the job's options are not applied. It opens the block that the
// editor set up (SharedConverter, or SharedTemplateConverter with -T), copies the left (or only)
// source to the output while raising the percent complete to 100, sets complete and exits 0.
// An .mp4/.mov copy starts with a top-level 'free' atom, which readers skip, holding a new clip GUID
// entry in the tagged metadata format, so the copy is a clip of its own. A still sequence (.JPG) is
// not encoded: nothing is written. A kill set by the editor stops the copy, removes the partial
// output and exits -1 without setting complete.
using System;
using System.IO;
using System.Text;
using GarmeNia;
using WellaRen;

namespace ConvertJalteTor
{
    static class Program
    {
        static unsafe int Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0] == "-T")
                {
                    SharedTemplateConverter.sharedtemplatemem* job = (SharedTemplateConverter.sharedtemplatemem*)Open(SharedTemplateConverter.MemoryName, sizeof(SharedTemplateConverter.sharedtemplatemem));
                    if (!Copy(Name(job->sourceFileName), Name(job->destFileName), null, &job->percentComplete))
                        return -1;
                    job->complete = 1;
                }
                else
                {
                    SharedConverter.sharedconvertermem* job = (SharedConverter.sharedconvertermem*)Open(SharedConverter.MemoryName, sizeof(SharedConverter.sharedconvertermem));
                    if (!Copy(Name(job->fileNameL), Name(job->fileNameOut), &job->kill, &job->percentComplete))
                        return -1;
                    job->complete = 1;
                }
                return 0;
            }
            catch (Exception)
            {
                // No block, no source or no output: the conversion could not be set up.
                return 1;
            }
        }

        // Opens the editor's block by name; the editor created it before starting this program.
        static unsafe void* Open(string name, int size)
        {
            IntPtr map = Win32.CreateFileMapping(Win32.InvalidHandleValue, IntPtr.Zero, 0x04, 0, (uint)size, name);
            return (void*)Win32.MapViewOfFile(map, Win32.FILE_MAP_WRITE, 0, 0, IntPtr.Zero);
        }

        // The editor writes each name as the low bytes of its chars, ended by a zero byte.
        static unsafe string Name(byte* bytes)
        {
            StringBuilder name = new StringBuilder();
            for (int i = 0; bytes[i] != 0; i++)
                name.Append((char)bytes[i]);
            return name.ToString();
        }

        // Copies the source to the output in 1 MB steps; false when a kill stopped it.
        static unsafe bool Copy(string source, string output, uint* kill, float* percentComplete)
        {
            if (!source.EndsWith(".JPG", StringComparison.OrdinalIgnoreCase))
            {
                string ext = Path.GetExtension(source);
                using (FileStream input = File.OpenRead(source))
                using (FileStream fs = File.Create(output))
                {
                    if (ext.Equals(".mp4", StringComparison.OrdinalIgnoreCase) || ext.Equals(".mov", StringComparison.OrdinalIgnoreCase))
                        WriteGuidAtom(fs);
                    byte[] buffer = new byte[1 << 20];
                    int n;
                    while ((kill == null || *kill == 0) && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, n);
                        *percentComplete = 100.0f * input.Position / input.Length;
                    }
                }
                if (kill != null && *kill != 0)
                {
                    File.Delete(output);
                    return false;
                }
            }
            *percentComplete = 100.0f;
            return true;
        }

        // The atom: its big-endian size and "free", then one entry (the tag "GUID", a word with the
        // type 'G' in its top byte and the size 16 below, the GUID's 16 bytes) and the zero end tag.
        static void WriteGuidAtom(Stream output)
        {
            byte[] guid = Guid.NewGuid().ToByteArray();
            int size = 8 + 8 + guid.Length + 4;
            BinaryWriter bw = new BinaryWriter(output);
            bw.Write(new byte[] { (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size });
            bw.Write(Encoding.ASCII.GetBytes("free"));
            bw.Write(MetadataTag.MAKETAG('G', 'U', 'I', 'D'));
            bw.Write((uint)(byte)MetadataType.GUID << 24 | (uint)guid.Length);
            bw.Write(guid);
            bw.Write((int)0);
            bw.Flush();
        }
    }
}
