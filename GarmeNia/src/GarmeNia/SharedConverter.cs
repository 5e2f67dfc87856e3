using System;

namespace GarmeNia
{
    /// <summary>
    /// Wraps the named memory block that the converter process ConvertJalteTor.exe reads and
    /// writes. The conversion queue sets the job here and then starts the converter, which opens
    /// the block by its name; values pass between the two processes only through the fields of
    /// sharedconvertermem.
    /// </summary>
    public class SharedConverter
    {
        public bool active;

        public const string MemoryName = "JalteTorSharedConverterMemory";

        private IntPtr hFileMap = IntPtr.Zero;

        private const int MAX_PATH = 260;

        /// <summary>
        /// Field order and sizes set the byte layout that both sides see. Reordering, adding or
        /// resizing a field shifts every later offset.
        /// </summary>
        public unsafe struct sharedconvertermem
        {
            public fixed byte fileNameL[MAX_PATH];
            public fixed byte fileNameR[MAX_PATH];
            public fixed byte fileNameOut[MAX_PATH];
            public uint quality;
            public ulong inPoint;
            public ulong outPoint;
            public double d_inPoint;
            public double d_outPoint;
            public uint trimEnd;
            public uint scale;
            public uint width;
            public uint height;
            public uint newWidth;
            public uint newHeight;
            public uint progressive;
            public uint deinterlace;
            public uint removePulldown;
            public uint videoToTimelapse;
            public int dropFrames;
            public uint frameBlend;
            public uint deflicker;
            public uint autoDevelop;
            public int lensCorrectMode;
            public int lensCorrectFOV;
            public uint overrideRate;
            public float newRate;
            public uint maintainPitch;
            public double sourceRate;
            public uint leftEyeAudio;
            public uint rightEyeAudio;
            public uint flipHorizontal;
            public uint flipVertical;
            public uint kill;
            public float percentComplete;
            public uint complete;
        };

        private unsafe sharedconvertermem* shared;

        private unsafe void SetupSharedMem()
        {
            //initialize the file mapping.
            hFileMap = Win32.CreateFileMapping(Win32.InvalidHandleValue,
                                               IntPtr.Zero,
                                               0x04, //this is a read/write file.
                                               (uint)0,
                                               (uint)sizeof(sharedconvertermem),
                                               MemoryName);
            // A zero handle means CreateFileMapping failed. If a mapping with this name already
            // exists, the call opens it instead of creating a new one.
            if (hFileMap == IntPtr.Zero) throw (new Exception("Could not create memory-mapped file."));

            //setup the memory pointer based on the mem mapped file.
            shared = (sharedconvertermem*)Win32.MapViewOfFile(hFileMap, Win32.FILE_MAP_WRITE, 0, 0, (IntPtr)0);
        }

        public unsafe SharedConverter()
        {
            SetupSharedMem();
            // An existing mapping keeps whatever values it already holds, so the progress and
            // control fields are cleared before any use.
            shared->inPoint = 0;
            shared->outPoint = 0;
            shared->scale = 0;
            shared->kill = 0;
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

        public unsafe void SetFileNames(string fileNameL, string fileNameR, string fileNameOut)
        {
            CopyStringToByteArray(fileNameL, shared->fileNameL);
            CopyStringToByteArray(fileNameR, shared->fileNameR);
            CopyStringToByteArray(fileNameOut, shared->fileNameOut);
        }

        public unsafe void SetQuality(uint quality)
        {
            shared->quality = quality;
        }

        public unsafe void SetInOutPoints(UInt64 _inPoint, UInt64 _outPoint)
        {
            shared->inPoint = _inPoint;
            shared->outPoint = _outPoint;
        }

        public unsafe void SetInOutPoints(double _in, double _out)
        {
            shared->d_inPoint = _in;
            shared->d_outPoint = _out;
        }

        public unsafe void SetTrimEnd(bool trimEnd)
        {
            shared->trimEnd = trimEnd ? (uint)1 : (uint)0;
        }

        public unsafe void SetScale(bool bScale, uint width, uint height, uint newWidth, uint newHeight)
        {
            shared->scale = bScale ? (uint)1 : (uint)0;
            shared->width = width;
            shared->height = height;
            shared->newWidth = newWidth;
            shared->newHeight = newHeight;
        }

        public unsafe void SetFieldOptions(bool progressive, bool deinterlace, bool removePulldown)
        {
            shared->progressive = progressive ? (uint)1 : (uint)0;
            shared->deinterlace = deinterlace ? (uint)1 : (uint)0;
            shared->removePulldown = removePulldown ? (uint)1 : (uint)0;
        }

        public unsafe void SetVideoTimelapse(bool videoToTimelapse, int dropFrames, bool frameBlend)
        {
            shared->videoToTimelapse = videoToTimelapse ? (uint)1 : (uint)0;
            shared->dropFrames = dropFrames;
            shared->frameBlend = frameBlend ? (uint)1 : (uint)0;
        }

        public unsafe void SetDeflicker(bool deflicker)
        {
            shared->deflicker = deflicker ? (uint)1 : (uint)0;
        }

        public unsafe void SetAutoDevelop(bool autoDevelop)
        {
            shared->autoDevelop = autoDevelop ? (uint)1 : (uint)0;
        }

        public unsafe void SetLensCorrectMode(int mode)
        {
            shared->lensCorrectMode = mode;
        }

        public unsafe void SetLensCorrectFOV(int fov)
        {
            shared->lensCorrectFOV = fov;
        }

        public unsafe void SetRate(bool overrideRate, float newRate, bool maintainPitch, double sourceRate)
        {
            shared->overrideRate = overrideRate ? (uint)1 : (uint)0;
            shared->newRate = newRate;
            shared->maintainPitch = maintainPitch ? (uint)1 : (uint)0;
            shared->sourceRate = sourceRate;
        }

        public unsafe void SetAudio(bool leftEyeAudio, bool rightEyeAudio)
        {
            shared->leftEyeAudio = leftEyeAudio ? (uint)1 : (uint)0;
            shared->rightEyeAudio = rightEyeAudio ? (uint)1 : (uint)0;
        }

        public unsafe void SetRotate(bool flipHorizontal, bool flipVertical)
        {
            shared->flipHorizontal = flipHorizontal ? (uint)1 : (uint)0;
            shared->flipVertical = flipVertical ? (uint)1 : (uint)0;
        }

        /// <summary>
        /// The converter process writes this value; here it is read with no locking.
        /// </summary>
        public unsafe float GetProgress()
        {
            return shared->percentComplete;
        }

        /// <summary>
        /// The converter sets the complete flag once the output is written; a killed job never
        /// sets it.
        /// </summary>
        public unsafe bool IsComplete()
        {
            return shared->complete != 0;
        }

        public unsafe void Kill()
        {
            shared->kill = 1;
        }

        /// <summary>
        /// Clears only the kill flag, the progress and the integer in and out points; the other
        /// settings are written again for every job.
        /// </summary>
        public unsafe void Reset()
        {
            shared->kill = 0;
            shared->percentComplete = 0.0f;
            shared->inPoint = 0;
            shared->outPoint = 0;
            shared->complete = 0;
        }
    }
}
