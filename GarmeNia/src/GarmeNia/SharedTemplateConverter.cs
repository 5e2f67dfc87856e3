using System;

namespace GarmeNia
{
    /// <summary>
    /// Wraps the named memory block that ConvertJalteTor.exe opens when started with -T, to
    /// transcode one clip of a template. Values pass between the two processes only through the
    /// fields of sharedtemplatemem.
    /// </summary>
    public class SharedTemplateConverter
    {
        public const string MemoryName = "JalteTorSharedTemplateConverterMemory";

        private IntPtr hFileMap = IntPtr.Zero;

        private const int MAX_PATH = 260;

        /// <summary>
        /// Field order and sizes set the byte layout that both sides see. Reordering, adding or
        /// resizing a field shifts every later offset.
        /// </summary>
        public unsafe struct sharedtemplatemem
        {
            public fixed byte sourceFileName[MAX_PATH];
            public fixed byte destFileName[MAX_PATH];
            public ulong duration;
            public float percentComplete;
            public uint complete;
        };

        private unsafe sharedtemplatemem* shared;

        private unsafe void SetupSharedMem()
        {
            //initialize the file mapping.
            hFileMap = Win32.CreateFileMapping(Win32.InvalidHandleValue,
                                               IntPtr.Zero,
                                               0x04, //this is a read/write file.
                                               (uint)0,
                                               (uint)sizeof(sharedtemplatemem),
                                               MemoryName);
            // A zero handle means CreateFileMapping failed. If a mapping with this name already
            // exists, the call opens it instead of creating a new one.
            if (hFileMap == IntPtr.Zero) throw (new Exception("Could not create memory-mapped file."));

            //setup the memory pointer based on the mem mapped file.
            shared = (sharedtemplatemem*)Win32.MapViewOfFile(hFileMap, Win32.FILE_MAP_WRITE, 0, 0, (IntPtr)0);
        }

        public unsafe SharedTemplateConverter()
        {
            SetupSharedMem();
            // An existing mapping keeps the values of the previous clip, so the progress fields
            // are cleared before any use.
            shared->complete = 0;
            shared->percentComplete = 0;
        }

        /// <summary>
        /// Zeroes all MAX_PATH bytes, then copies at most 259 chars, so the last byte is always
        /// zero. Each char keeps only its low byte.
        /// </summary>
        private unsafe void CopyStringToByteArray(string nameString, byte* byteArray)
        {
            for (int i = 0; i < MAX_PATH; i++)
            {
                byteArray[i] = (byte)0;
            }
            int pos = 0;
            char[] nameChars = nameString.ToCharArray();
            foreach (char c in nameChars)
            {
                if (pos >= MAX_PATH - 1) break;
                byteArray[pos] = (byte)c;
                pos++;
            }
        }

        public unsafe void SetFileNames(string sourceFileName, string destFileName)
        {
            CopyStringToByteArray(sourceFileName, shared->sourceFileName);
            CopyStringToByteArray(destFileName, shared->destFileName);
        }

        public unsafe void SetDuration(UInt64 milliseconds)
        {
            shared->duration = milliseconds;
        }

        /// <summary>
        /// The converter process writes this value; here it is read with no locking.
        /// </summary>
        public unsafe float GetProgress()
        {
            return shared->percentComplete;
        }

        /// <summary>
        /// The converter sets the complete flag once the clip is written.
        /// </summary>
        public unsafe bool IsComplete()
        {
            return shared->complete != 0;
        }

        public unsafe void Reset()
        {
            shared->percentComplete = 0.0f;
            shared->complete = 0;
        }
    }
}
