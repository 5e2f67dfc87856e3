/*
 * Brokers change notifications between clients. Each client registers a callback under its own
 * string key in one of three tables: the active metadata list, the 3D display selection or the
 * demosaic selection. A client reporting a change triggers every other callback in that table.
 * Deriving from MarshalByRefObject lets the broker be used by reference across application-domain
 * or remoting boundaries. The static helpers build the sync file path from an HKCU override or a
 * public default, and write, read, test for and delete a file holding one Int32 port number, where
 * -1 marks a generic file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace WellaRen
{
// Callbacks the broker forwards each change to: the active metadata list, or the new selection
// index of the 3D display type or the demosaic type.
public delegate void UpdateActiveMetadataHandler(ArrayList a);
public delegate void Update3DDisplayTypeHandler(int newSelection);
public delegate void UpdateDemosaicTypeHandler(int newSelection);

public sealed class RalneRioSyncController : MarshalByRefObject {
        /// <summary>
        /// A stored integer reachable only through the two accessors; the callback tables don't use
        /// it.
        /// </summary>
        int testValue = 42;
        public int getTestValue() { return testValue; }
        public void setTestValue(int newValue) { testValue = newValue; }

        /// <summary>
        /// Each table maps a client's key to its callback for one kind of change; the three are
        /// independent, so a client registers separately in each one it needs.
        /// </summary>
        Hashtable activeMetadataUpdatersHashtable;
        Hashtable threeDDisplayTypeUpdatersHashtable;
        Hashtable demosaicTypeUpdatersHashtable;

        public RalneRioSyncController() {
            initialize();
        }

        private void initialize() {
            activeMetadataUpdatersHashtable = new Hashtable();
            threeDDisplayTypeUpdatersHashtable = new Hashtable();
            demosaicTypeUpdatersHashtable = new Hashtable();
        }

        /// <summary>
        /// The first registration wins: a key already present returns false and keeps the old
        /// callback. A null callback may be stored and is skipped at dispatch; a null key makes
        /// Hashtable throw.
        /// </summary>
        public bool setActiveMetadataUpdater(string sendingObjectKey, UpdateActiveMetadataHandler uam) {
            if (activeMetadataUpdatersHashtable.ContainsKey(sendingObjectKey)) return false;
            activeMetadataUpdatersHashtable.Add(sendingObjectKey, uam);
            return true;
        }
        /// <summary>
        /// Removing an unknown key is a no-op.
        /// </summary>
        public void clearActiveMetadataUpdater(string sendingObjectKey) {
            if (activeMetadataUpdatersHashtable.ContainsKey(sendingObjectKey))
                activeMetadataUpdatersHashtable.Remove(sendingObjectKey);
        }

        /// <summary>
        /// Calls every registered callback except the sender's own, so a change is not echoed back.
        /// Example: with A, B and C registered, activeMetadataUpdated("B", list) invokes A's and
        /// C's callbacks, in unspecified hashtable order. A callback that registers or clears
        /// during this loop modifies the table mid-enumeration, which Hashtable rejects with
        /// InvalidOperationException.
        /// </summary>
        public void activeMetadataUpdated(string sendingObjectKey, ArrayList a) {
            if (activeMetadataUpdatersHashtable == null) return;
            // call back with updated state for each other object
            foreach (DictionaryEntry entry in activeMetadataUpdatersHashtable)
                if ((string)entry.Key != sendingObjectKey && (UpdateActiveMetadataHandler)entry.Value != null)
                    ((UpdateActiveMetadataHandler)entry.Value).Invoke(a);
        }

        public bool setThreeDDisplayTypeUpdater(string sendingObjectKey, Update3DDisplayTypeHandler utddt) {
            if (threeDDisplayTypeUpdatersHashtable.ContainsKey(sendingObjectKey)) return false;
            threeDDisplayTypeUpdatersHashtable.Add(sendingObjectKey, utddt);
            return true;
        }
        public void clearThreeDDisplayTypeUpdater(string sendingObjectKey) {
            if (threeDDisplayTypeUpdatersHashtable.ContainsKey(sendingObjectKey))
                threeDDisplayTypeUpdatersHashtable.Remove(sendingObjectKey);
        }
        /// <summary>
        /// Same exclude-the-sender dispatch, passing the new selection index.
        /// </summary>
        public void threeDDisplayTypeUpdated(string sendingObjectKey, int newSelection) {
            if (threeDDisplayTypeUpdatersHashtable == null) return;
            // call back with updated state for each other object
            foreach (DictionaryEntry entry in threeDDisplayTypeUpdatersHashtable)
                if ((string)entry.Key != sendingObjectKey && (Update3DDisplayTypeHandler)entry.Value != null)
                    ((Update3DDisplayTypeHandler)entry.Value).Invoke(newSelection);
        }

        public bool setDemosaicTypeUpdater(string sendingObjectKey, UpdateDemosaicTypeHandler utddt) {
            if (demosaicTypeUpdatersHashtable.ContainsKey(sendingObjectKey)) return false;
            demosaicTypeUpdatersHashtable.Add(sendingObjectKey, utddt);
            return true;
        }
        public void clearDemosaicTypeUpdater(string sendingObjectKey) {
            if (demosaicTypeUpdatersHashtable.ContainsKey(sendingObjectKey))
                demosaicTypeUpdatersHashtable.Remove(sendingObjectKey);
        }
        /// <summary>
        /// Same dispatch again, for the demosaic selection table.
        /// </summary>
        public void demosaicTypeUpdated(string sendingObjectKey, int newSelection) {
            if (demosaicTypeUpdatersHashtable == null) return;
            // call back with updated state for each other object
            foreach (DictionaryEntry entry in demosaicTypeUpdatersHashtable)
                if ((string)entry.Key != sendingObjectKey && (UpdateDemosaicTypeHandler)entry.Value != null)
                    ((UpdateDemosaicTypeHandler)entry.Value).Invoke(newSelection);
        }

        /*
         * Static functions
         */

        public static bool writeTcpConnectionFile(int portID) {
            // writes connection file and specifies port ID
            string fn = getRalneRioSyncPath(true);
            if (fn == null) return false;

            FileStream fs = null;
            BinaryWriter bw = null;
            try {
                // OpenOrCreate does not truncate: the four bytes overwrite the start of an
                // existing file and any longer tail remains, which the reader ignores because it
                // reads only the first Int32.
                fs = new FileStream(fn, FileMode.OpenOrCreate, FileAccess.Write);
                bw = new BinaryWriter(fs);
                // BinaryWriter writes the int as four little-endian bytes.
                bw.Write(portID);
            }
            catch {
                // Any open or write failure gives false; the finally block still closes the
                // streams.
                return false;
            }
            finally {
                if (bw != null) bw.Close();
                if (fs != null) fs.Close();
            }
            return true;
        }
        public static int readTcpConnectionFile() {
            string fn = getRalneRioSyncPath(false);
            // Returns -1 when the Sync directory or file is missing, or when reading fails (e.g. a
            // file shorter than four bytes); this is the same value createGenericConnectionFile
            // stores.
            if (fn == null || !File.Exists(fn)) return -1;

            int portID = -1;
            FileStream fs = null;
            BinaryReader br = null;
            try {
                fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
                portID = br.ReadInt32();
            }
            catch {
            }
            finally {
                if (br != null) br.Close();
                if (fs != null) fs.Close();
            }
            return portID;
        }
        public static void deleteConnectionFile() {
            // Uses the non-creating lookup, so a missing Sync directory means there is nothing to
            // delete; delete errors are swallowed.
            string fn = getRalneRioSyncPath(false);
            if (fn == null) return;
            if (!File.Exists(fn)) return;
            try {
                File.Delete(fn);
            }
            catch {
            }
        }
        /// <summary>
        /// Stores -1 as the port and discards the write's success flag.
        /// </summary>
        public void createGenericConnectionFile() {
            // we write -1 for generic
            writeTcpConnectionFile(-1);
        }
        public static bool connectionFileIsPresent() {
            string fn = getRalneRioSyncPath(false);
            if (fn == null) return false;
            else return File.Exists(fn);
        }
        /// <summary>
        /// Returns null instead of throwing when the Sync directory is missing and creation isn't
        /// requested, or on any exception, such as an OverridePath value that isn't a string and
        /// fails the cast. Example: with OverridePath D:\Data the result is
        /// D:\Data\Sync\RalneRioSync.dat.
        /// </summary>
        internal static string getRalneRioSyncPath(bool createDirectoryIfNecessary) {
            // RalneRio directory in Public
            // Public:      "C:\Users\Public"
            // directory:   HKEY_CURRENT_USER\SOFTWARE\RalneRio\ColorProcessing\OverridePath
            // subdir name: Sync
            // file name:   RalneRioSync.dat

            try {
                // get base path
                RegistryKey rk = Registry.CurrentUser; // gives access to HKEY_CURRENT_USER
                // If the ColorProcessing key is missing, rk is null and the public default path
                // is used.
                rk = rk.OpenSubKey(@"SOFTWARE\RalneRio\ColorProcessing");
                // If the key exists but has no OverridePath value, GetValue's default supplies the
                // same public path.
                string path = (rk == null) ? @"C:\Users\Public\RalneRio" : (string)rk.GetValue("OverridePath", @"C:\Users\Public\RalneRio");
                if (rk != null) rk.Close();
                path += @"\Sync";
                if (!Directory.Exists(path)) {
                    if (createDirectoryIfNecessary) Directory.CreateDirectory(path);
                    else return null;
                }
                path += @"\RalneRioSync.dat";
                return path;
            }
            catch {
                return null;
            }
        }
        /// <summary>
        /// Returns a constant string; nothing is looked up.
        /// </summary>
        public static string getRalneRioSyncURI() {
            return "RalneRioSyncURI";
        }
    
}
}
