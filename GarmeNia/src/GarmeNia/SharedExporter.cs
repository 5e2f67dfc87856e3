/*
 * Creates a named, pagefile-backed shared memory block and exposes setters and getters over one
 * fixed-layout struct inside it, so another process that opens the same name can read export
 * settings and report progress. The constructor maps the memory first and then zeroes the points,
 * scale, kill, complete and progress fields. Every other method dereferences the mapped pointer,
 * so none may run before that mapping exists. Kill and Reset toggle a stop flag, while GetProgress
 * only reads a value this class itself never sets above zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarmeNia
{
    public class SharedExporter
    {
        public bool active;

        public string inputName;

        public string outputName;

        private IntPtr hFileMap = IntPtr.Zero;
 
        private const int MAX_PATH = 260;

        /// <summary>
        /// Field order and types fix the byte layout of the mapping, and the mapping size is sizeof
        /// this struct, so any change here must match every other user of the named memory.
        /// </summary>
        public unsafe struct sharedexportermem
        {
            
            public fixed byte fileNameIn[MAX_PATH];
            public fixed byte fileNameOut[MAX_PATH];
            public uint is3D;
            public uint scale;
            public uint mode3d;
            public uint kill;
            public uint outWidth;
            public uint outHeight;
            public float outRate;
            public ulong inPoint;
            public ulong outPoint;
            public double d_inPoint;
            public double d_outPoint;
            public float percentComplete;
            public uint complete;
        };

        private unsafe sharedexportermem* shared;

        public unsafe void SetupSharedMem()
        {
            //initialize the file mapping.
            hFileMap = Win32.CreateFileMapping(Win32.InvalidHandleValue,
                                               IntPtr.Zero,
                                               0x04, //this is a read/write file.
                                               (uint)0,
                                               (uint)sizeof(sharedexportermem),
                                               "JalteTorSharedExporterMemory");
            if (hFileMap == IntPtr.Zero) throw (new Exception("Could not create memory-mapped file."));

            //setup the memory pointer based on the mem mapped file.
            shared = (sharedexportermem*)Win32.MapViewOfFile(hFileMap, Win32.FILE_MAP_WRITE, 0, 0, (IntPtr)0);
        }

        public unsafe SharedExporter()
        {
            SetupSharedMem();
            shared->inPoint = 0;
            shared->outPoint = 0;
            shared->scale = 0;
            shared->kill = 0;
            shared->complete = 0;
            shared->percentComplete = 0;
        }

        /// <summary>
        /// Zeroes all MAX_PATH bytes, then writes the low byte of each char, stopping after 259, so
        /// the last byte always stays a terminator; for example, a 300-char path keeps only its
        /// first 259 chars.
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

        //This is used to set whether we're dealing with 3D media.
        public unsafe void Set3D(bool is3D)
        {
            shared->is3D = is3D ? (uint)1 : (uint)0;
        }

        //This is used to switch the 3D mode.
        public unsafe void SetDisplayMode(int mode3d)
        {
            shared->mode3d = (uint)mode3d;
        }

        public unsafe float GetProgress()
        {
            return shared->percentComplete;
        }

        /// <summary>
        /// A false flag stores 0 whatever lValue is; for example, SetScale(false, 720) writes 0.
        /// </summary>
        public unsafe void SetScale(bool bScale, uint lValue)
        {
            if (bScale)
                shared->scale = lValue;
            else
                shared->scale = 0;
        }

        public unsafe void Kill()
        {
            shared->kill = 1;
        }

        /// <summary>
        /// Clears the stop flag, progress, integer points and completion, but leaves scale, the 3D
        /// settings and the double points as they were.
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
