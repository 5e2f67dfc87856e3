/*
 * Static helpers the rest of the program calls directly: shell and registry folder lookups,
 * conversions between milliseconds, frame counts, 100-nanosecond reference time and hh:mm:ss:ff
 * strings, output-size estimates and free-space checks for conversion jobs, thumbnail and JPEG
 * helpers, zip extraction, JSON array unpacking, logarithmic audio slider mapping, and WMI machine
 * queries. The class holds no state, only constants. Many methods swallow exceptions and return a
 * fallback such as an empty string, zero or false, so callers must test for those values instead
 * of catching. The disk checks chain together: WillItFit and WillTheyFit take estimates from
 * GetEstimatedOutputSizeInBytes, which multiplies a frame count by the per-frame table in
 * GetEstimatedCFHDOutputSizeInBytes. PlayListSerializationBinder limits binary deserialization of
 * playlists to lists, strings and primitive types.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.IO;
using System.Runtime.Remoting.Activation;
using System.Collections.Generic;
using System.Net;
using Ionic.Zip;
using System.Collections;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Management;
using System.Drawing;

namespace GarmeNia
{
    // Helper routines
    internal class Utils
    {
        private const int CSIDL_MYVIDEO = 0x000e;	// "My Videos" folder

        /// <summary>
        /// The numeric values are the IDs that InternalProductIDToWebProductID returns; they differ
        /// from the internal IDs it receives.
        /// </summary>
        public enum JalteTorProductWeb
        {
            None = 0,
            WiFiBacPac = 1,
            WiFiRemote = 2,
            HDHERO2 = 3,
            HDHERO = 4,
            HDHERO960 = 5
        }

        private const int CSIDL_FLAG_CREATE = 0x8000;	// (force folder creation)

        /// <summary>
        /// The caller must pass a StringBuilder with room for 260 characters, the path buffer size
        /// this API writes into.
        /// </summary>
        [DllImport("shell32.dll")]
        private extern static int SHGetFolderPath(IntPtr hwndOwner, 
            int nFolder, 
            IntPtr hToken, 
            uint dwFlags, 
            [Out] StringBuilder pszPath);

        /// <summary>
        /// On success the shell allocates the returned string with the COM task allocator, so the
        /// caller must release it with Marshal.FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll")]
        private extern static int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid FolderId, UInt32 dwFlags, IntPtr hToken, out IntPtr pszPath);

        /// <summary>
        /// The create flag is ORed into the folder ID, so the shell creates the folder if it is
        /// missing. A negative HRESULT or any exception gives an empty string rather than a partial
        /// path.
        /// </summary>
        public static string GetVideosFolder()
        {
            StringBuilder path = new StringBuilder(260);
            try
            {
                int result = SHGetFolderPath(IntPtr.Zero, CSIDL_MYVIDEO | CSIDL_FLAG_CREATE, IntPtr.Zero, 0, path);

                if (result < 0)
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                return "";
            }
            return path.ToString();
        }

        public static string GetRalneRioDataRootPath()
        {
            // Ralnerio data root and file directory
            Guid cfguid = new Guid("DFDF76A2-C82A-4D63-906A-5644AC457385");
            string s = "";

            OperatingSystem OS = System.Environment.OSVersion;

            Version winver = new Version(OS.Version.Major, OS.Version.Minor);
            // Version major below 6 takes the registry branch; later versions ask the shell for
            // the known folder identified by cfguid.
            if (winver.Major < 6 /*VISTA*/)
            {
                try
                {
                    // Note: Try to get the x86 Program Files CommonFilesDir
                    RegistryKey x64view_HKLM = Microsoft.Win32.Registry.LocalMachine;
                    x64view_HKLM =
                        x64view_HKLM.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion");
                    // "NONE" is a sentinel default, so a missing x86 value falls through to the
                    // plain CommonFilesDir value, and then to a hard-coded path. If OpenSubKey
                    // returns null, the catch below supplies the same hard-coded path.
                    s = x64view_HKLM.GetValue("CommonFilesDir (x86)", "NONE").ToString();
                    if (s.Equals("NONE"))
                    {
                        s = x64view_HKLM.GetValue("CommonFilesDir", "C:\\Program Files\\Common Files").ToString();
                    }
                    x64view_HKLM.Close();
                }
                catch (Exception e)
                {
                    s = "C:\\Program Files\\Common Files";
                }
            }
            else
            {
                try
                {

                    IntPtr pszPath = IntPtr.Zero;

                    // A negative HRESULT returns "" at once. If an exception is thrown, s keeps
                    // its initial empty value.
                    int result = SHGetKnownFolderPath(cfguid, 0, IntPtr.Zero, out pszPath);
                    if (result < 0)
                    {
                        return "";
                    }
                    // convert to string
                    s = Marshal.PtrToStringUni(pszPath);

                    // Frees the shell-allocated buffer only after PtrToStringUni has copied it
                    // into a managed string.
                    Marshal.FreeCoTaskMem(pszPath);
                }
                catch (Exception e)
                {

                }
            }
            return s;
        }

        /// <summary>
        /// Same known-folder lookup as the newer-Windows branch above, with no older-version
        /// fallback: every failure gives an empty string.
        /// </summary>
        public static string GetJalteTorDataRootPath()
        {
            Guid cfguid = new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091");
            string s = "";

            try
            {
                IntPtr pszPath = IntPtr.Zero;

                int result = SHGetKnownFolderPath(cfguid, 0, IntPtr.Zero, out pszPath);
                if (result < 0)
                {
                    return "";
                }
                // convert to string
                s = Marshal.PtrToStringUni(pszPath);

                Marshal.FreeCoTaskMem(pszPath);
            }
            catch (Exception e)
            {

            }
            return s;
        }

        /// <summary>
        /// Adds framesSinceMidnight to the frame count of milliseconds, then splits the total into
        /// hh:mm:ss:ff using the rate rounded to whole frames. Example: 1500 ms at 29.97 with an
        /// offset of 0 gives calcTime 44.955, totalFrames 45, scaledrate 30, frames 15 and seconds
        /// 1, so the result is "00:00:01:15".
        /// </summary>
        public static string GetTimecodeFromMilliseconds(double milliseconds, double rate, ulong framesSinceMidnight)
        {
            string timecodeString = "00:00:00.00";
            // A rate of 0 returns the default string. A rate below 0.5 still rounds scaledrate to
            // 0, and the modulo below then throws; the catch returns the default.
            if (rate == 0)
                return timecodeString;
            try
            {
                int hours, minutes, seconds, frames, totalFrames, scaledrate;
                double calcTime = (milliseconds * rate) / 1000;
                // The frame count is rounded to nearest by adding 0.5 before the int cast.
                totalFrames = (int) framesSinceMidnight + (int)(calcTime + 0.5);
                scaledrate = (int)(rate + 0.5);

                frames = totalFrames % scaledrate;
                totalFrames /= scaledrate;

                seconds = totalFrames % 60;
                totalFrames /= 60;
                minutes = totalFrames % 60;
                totalFrames /= 60;
                hours = totalFrames;
                
                timecodeString = hours < 10 ? "0" + hours.ToString() : hours.ToString();	// hours
                timecodeString += ":" + (minutes < 10 ? "0" + minutes.ToString() : minutes.ToString());	// minutes
                timecodeString += ":" + (seconds < 10 ? "0" + seconds.ToString() : seconds.ToString());	// seconds
                timecodeString += ":" + (frames < 10 ? "0" + frames.ToString() : frames.ToString());	// frames
            }
            catch (Exception e)
            {
            }
            return timecodeString;
        }

        /// <summary>
        /// Example: 95 frames at 30 gives seconds 3 and frames 95 % 30 = 5, so the result is
        /// "00:00:03:05". With a fractional rate the double modulo is truncated, so 95 % 29.97 =
        /// 5.09 becomes 5.
        /// </summary>
        public static string GetTimecodeFromFrames(long totalframes, double rate)
        {
            string timecodeString = "00:00:00:00";
            if (totalframes == 0 || rate == 0)
                return timecodeString;
            try
            {
                long seconds = (long)(Convert.ToDouble(totalframes) / rate);
                long frames = (long)(totalframes % rate);
                // TimeSpan only creates custom strings for high order time element as a single digit.
                timecodeString = TimeSpan.FromSeconds(seconds).ToString().Substring(0, 8) +
                    ":" + frames.ToString("00");
            }
            catch (Exception e)
            {
            }
            return timecodeString;
        }

        /// <summary>
        /// reftime is in 100-nanosecond units (1E7 per second). Example: 35,000,000 at rate 30
        /// gives frames 105, remainder 105 % 30 = 15, and a TimeSpan of 3500 ms whose first eight
        /// characters are "00:00:03", so the result is "00:00:03:15".
        /// </summary>
        public static string GetTimecodeFromReferenceTime(long reftime, double rate)
        {
            string timecodeString = "00:00:00:00";
            if (reftime == 0 || rate == 0)
                return timecodeString;
            try
            {
                // create a TimeSpan that has the right hh:mm:ss and then just add the frame number to it.
                double frames = (reftime * rate) / 1E7;

                double remainder = (double)(frames % rate);
                // reftime / 10000 is integer division, so the milliseconds are truncated.
                // Substring(0, 8) keeps only hh:mm:ss and drops TimeSpan's fractional part.
                timecodeString = TimeSpan.FromMilliseconds(reftime / 10000).ToString().Substring(0, 8) +
                    ":" + Math.Round(remainder, 0, MidpointRounding.ToEven).ToString("00");
            }
            catch (Exception e)
            {
            }
            return timecodeString;
        }

        /// <summary>
        /// f is weighted as hundredths of a second (rate * f / 100), not as a frame number.
        /// Example: 0:01:02 with f 50 at rate 30 gives 15 + 60 + 1800 = 1875 frames, truncated by
        /// the cast.
        /// </summary>
        public static long GetFramesFromTimecode(int h, int m, int s, int f, double rate)
        {
            return (long)(rate * f / 100 + rate * s + (rate * 60) * m + rate * 3600 * h);
        }

        public static long MillisecondsToFrames(double milliseconds, double rate)
        {
            // Convert.ToInt64 rounds to nearest, with halves going to even, so 1000 ms at 29.97
            // gives 29.97, which becomes 30.
            return Convert.ToInt64((milliseconds * rate) / 1000);
        }

        public static long MillisecondsToReferenceTime(double milliseconds)
        {
            // One millisecond is 10,000 reference-time units of 100 ns each.
            return Convert.ToInt64(milliseconds * 10000);
        }
        public static long ReferenceTimeToFrames(long reftime, double rate)
        {
            // 1E7 units make one second, so 10,000,000 at rate 30 gives 30 frames.
            return Convert.ToInt64(((Convert.ToDouble(reftime) * rate) / 1E7));
        }

        public static long FramesToMilliseconds(double frames, double rate)
        {
            // The guard avoids dividing by a zero rate. Example: 45 frames at 30 gives 1500 ms.
            if (rate == 0 || frames == 0)
                return 0;
            return Convert.ToInt64((frames / rate) * 1000);
        }
        public static long FramesToReferenceTime(double frames, double rate)
        {
            // Only the rate is guarded; zero frames already gives 0. Example: 30 frames at 30
            // gives 10,000,000.
            if (rate == 0)
                return 0;
            return Convert.ToInt64((frames * 1E7) / rate);
        }
        //
        // Given a source width and height, calculate the width to fit in the output height
        public static uint GetScaledWidthFromScaleHeight(uint srcW, uint srcH, uint dstH, bool force16x9)
        {
            // A zero source dimension returns 0 before the aspect tests, which divide by srcH in
            // the fallback branch.
            if (srcH == 0 || srcW == 0)
                return 0;

            uint w = 1920;
            // The aspect ratio is tested by cross-multiplication to stay in integers. 848x480 is
            // not exactly 16:9 (7632 vs 7680), so it is listed explicitly; force16x9 overrides the
            // test.
            if (srcW * 9 == srcH * 16 || (srcW == 848 && srcH == 480) || force16x9)
            {
                switch(dstH)
                {
                    case 1440:
                        w = 2560;
                        break;
                    case 1080:
                        w = 1920;
                        break;
                    case 960:
                        w = 1712;
                        break;
                    case 720:
                        w = 1280;
                        break;
                    case 576:
                        w = 1024;
                        break;
                    case 480:
                        w = 848;
                        break;
                    default:
                        // uint arithmetic truncates at each step: dstH 400 gives 6400 / 9 = 711,
                        // then 711 / 16 = 44, then 44 * 16 = 704, the nearest multiple of 16 at or
                        // below.
                        w = dstH * 16 / 9 / 16 * 16;  // float to int conversion will round down so ad - that's why we divide then multiply by 16
                        break;
                }
            }
            else if (srcW * 3 == srcH * 4)
            {
                switch (dstH)
                {
                    case 1440:
                        w = 1920;
                        break;
                    case 1080:
                        w = 1440;
                        break;
                    case 960:
                        w = 1280;
                        break;
                    case 720:
                        w = 960;
                        break;
                    case 576:
                        w = 768;
                        break;
                    case 480:
                        w = 640;
                        break;
                    default:
                        // Heights not in the 4:3 table fall back to the same 16:9 formula as the
                        // branch above.
                        w = dstH * 16 / 9 / 16 * 16;  // float to int conversion will round down so ad - that's why we divide then multiply by 16
                        break;
                }
            }
            else
            {
                // Keeps the source aspect ratio and rounds down to a multiple of 16. Example:
                // 2704x1520 to height 1080 gives 2,920,320 / 1520 = 1921, then 120 * 16 = 1920.
                w = dstH * srcW / srcH / 16 * 16;

                if (dstH == 1440 && w == 2720) // Weird artifact observed with 16k recordings
                    w = 2704;
            }				

            return w;
        }
        public static BitmapSource Get8BitBGRAThumbnail(string fileName, uint frameIndex, uint requestedWidth, uint requestedHeight)
        {
            return VelsaDex.CFMediaPlayerThumbnailUtilities.Get8BitBGRAThumbnail(fileName, frameIndex, requestedWidth, requestedHeight);
        }
        /// <summary>
        /// Pins the metadata array so the native importer can read it through a raw pointer. The
        /// handle is freed only after the thumbnail call, so the buffer cannot move while native
        /// code uses it. This overload always requests a 240x135 thumbnail.
        /// </summary>
        public static BitmapSource Get8BitBGRAThumbnail(string fileName, uint frameIndex, uint requestedWidth, uint requestedHeight, ref byte[] metadata)
        {
            BitmapSource src = null;
            VelsaDex.CFMediaPlayerImporterUserDataManaged cfdata = new VelsaDex.CFMediaPlayerImporterUserDataManaged();
            GCHandle handle = GCHandle.Alloc(metadata, GCHandleType.Pinned);
            unsafe
            {
                IntPtr pointer = handle.AddrOfPinnedObject();
                cfdata.InitManagedToRalneRioActiveMetadata((byte*)pointer.ToPointer(), (ulong)metadata.Length);                
            }
            src = VelsaDex.CFMediaPlayerThumbnailUtilities.Get8BitBGRAThumbnail(fileName, frameIndex, 240, 135, ref cfdata);
            handle.Free();
            return src;
        }
        /// <summary>
        /// Scans the installed image decoders for one whose FormatID equals the format's GUID, and
        /// returns null when none matches.
        /// </summary>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {

            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        /// <summary>
        /// Example: 3725 seconds gives hours 1, minutes 62 % 60 = 2 and seconds 5, so the result is
        /// "01:02:05". Each field is zero-padded to two digits.
        /// </summary>
        private string SecondsToString(long secs)
        {
            long seconds, minutes, hours;
            string secString;

            // w:xx:xx
            seconds = secs % 60;
            minutes = secs / 60;
            hours = minutes / 60;
            minutes %= 60;
            secString = "";
            if (hours < 10)
            {
                secString += "0";
            }
            secString += hours.ToString();
            secString += ":";

            // x:ww:xx
            if (minutes < 10)
            {
                secString += "0";
            }
            secString += minutes.ToString();
            secString += ":";

            // x:xx:ww
            if (seconds < 10)
            {
                secString += "0";
            }
            secString += seconds.ToString();

            return secString;
        }

        /// <summary>
        /// Turns the fourth colon of hh:mm:ss:ff into a dot so that TimeSpan.TryParse reads the
        /// last field as a fraction of a second. Example: in "00:00:05:00" and out "00:00:10:50"
        /// give "00:00:05.5000000". A string that fails to parse counts as zero. Null input throws
        /// on Length.
        /// </summary>
        public static string GetDurationStringFromInOutStrings(string inText, string outText)
        {
            string s = outText;
            if (inText.Length > 8 && inText[8] == ':')
                inText = inText.Substring(0, 8) + '.' + inText.Substring(9);

            if (outText.Length > 8 && outText[8] == ':')
                outText = outText.Substring(0, 8) + '.' + outText.Substring(9);

            TimeSpan timeSpanIn, timeSpanOut;
            TimeSpan.TryParse(inText, out timeSpanIn);
            TimeSpan.TryParse(outText, out timeSpanOut);

            s = (timeSpanOut - timeSpanIn).ToString();
            return s;
        }

        /// <summary>
        /// The last field is hundredths of a second (Milliseconds / 10), and days are dropped
        /// because Hours only ranges from 0 to 23.
        /// </summary>
        public static string GetFormattedTimeCodeFromTimeSpan(TimeSpan span)
        {
            return span.Hours.ToString("00")
                + " : " + span.Minutes.ToString("00")
                + " : " + span.Seconds.ToString("00")
                + " : " + (span.Milliseconds / 10).ToString("00");
        }

        public static string GetFormattedTimeCodeFromTimeSpanAndRemainderFrames(TimeSpan span, uint frames)
        {
            return span.Hours.ToString("00")
                + " : " + span.Minutes.ToString("00")
                + " : " + span.Seconds.ToString("00")
                + " : " + frames.ToString("00");
        }

        /// <summary>
        /// image.Source must be a BitmapSource. FileMode.Create overwrites an existing file.
        /// </summary>
        public static void SaveImageToJpeg(System.Windows.Controls.Image image, string filename)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image.Source as System.Windows.Media.Imaging.BitmapSource));
            FileStream fs = new FileStream(filename, FileMode.Create);
            encoder.Save(fs);
            fs.Close();
        }

        /// <summary>
        /// Parses a hex string into bytes; GetBytesToString does the reverse, so the two round-trip
        /// through SoapHexBinary.
        /// </summary>
        public static byte[] GetStringToBytes(string value)
        {
            System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary shb = System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary.Parse(value);
            return shb.Value;
        }

        public static string GetBytesToString(byte[] value)
        {
            System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary shb = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(value);
            return shb.ToString();
        }

        /// <summary>
        /// Scans the subkey names with a case-sensitive string.Equals, so a name differing only in
        /// case is not found.
        /// </summary>
        public static bool SubKeyExists(RegistryKey key, string subkey)
        {
            foreach (string name in key.GetSubKeyNames())
                if (name.Equals(subkey))
                    return true;
            return false;
        }

        /// <summary>
        /// Maps internal IDs 3, 4, 2 and 1 to web IDs 1, 2, 3 and 4. Every other input, including
        /// values that would match HDHERO960, gives None (0).
        /// </summary>
        public static int InternalProductIDToWebProductID(int i)
        {
            switch(i)
            {
                case 3:
                    return (int)JalteTorProductWeb.WiFiBacPac;
                case 4:
                    return (int)JalteTorProductWeb.WiFiRemote;
                case 2:
                    return (int)JalteTorProductWeb.HDHERO2;
                case 1:
                    return (int)JalteTorProductWeb.HDHERO;
            }
            return (int)JalteTorProductWeb.None;
        }

        /// <summary>
        /// A missing registry key makes OpenSubKey return null. The resulting exception is
        /// swallowed, so the built-in default URL is returned.
        /// </summary>
        public static string GetRegistrationURL()
        {
            string url = "http://vendor.example/";
            try
            {
                RegistryKey key = Registry.CurrentUser;
                key = key.OpenSubKey(MainWindow.REG_STUDIO_PATH);
                url = (string)key.GetValue("RegistrationURL", url);
            }
            catch(Exception e)
            {
            }
            return url;
        }

        /// <summary>
        /// Checks every entry before extracting any of them, so a single bad entry throws and
        /// nothing is written.
        /// </summary>
        public static void ExtractZip(string zipFile, string directory)
        {
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                // A trailing separator stops a sibling such as C:\outside from passing a prefix
                // test against C:\out.
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
                string separator = Path.DirectorySeparatorChar.ToString();
                if (!baseDir.EndsWith(separator))
                {
                    baseDir += separator;
                }
                foreach (ZipEntry entry in zip)
                {
                    // Leading slashes are trimmed so that Path.Combine does not treat the entry as
                    // rooted. GetFullPath resolves "..", so an entry of "../x.txt" under C:\out\
                    // becomes C:\x.txt and fails the check below.
                    string target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName.TrimStart('/', '\\')));
                    // The separator is appended to target so that an entry resolving to the base
                    // folder itself still matches baseDir.
                    if (!(target + separator).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Zip entry resolves outside the extraction folder: " + entry.FileName);
                    }
                }
                zip.ExtractAll(directory);
            }
        }


        /// <summary>
        /// Sends a HEAD request so no body is downloaded. Only status 200 counts; error statuses
        /// throw WebException, and those and any other failure give false.
        /// </summary>
        public static bool RemoteFileExists(string url)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                return (response.StatusCode == HttpStatusCode.OK);
            }
            catch
            {
                return false;
            }
        }

        //
        // Recurse down JSONObject
        //
        public static ArrayList DeserializeJArrayToArrayList(System.Object[] sourceArray)
        {
            ArrayList returnArray = new ArrayList();

            foreach (System.Object item in sourceArray)
            {
                if (item is JArray)
                {
                    returnArray.Add(Utils.DeserializeJArrayToObjectArray((JArray)item));
                }
                else
                {
                    returnArray.Add(item);
                }
            }
            return returnArray;
        }
        public static ArrayList DeserializeJArrayToObjectArray(JArray sourceArray)
        {
            // Round-trips the array through JSON text so that Json.NET rebuilds it as an ArrayList
            // of plain values. Nested arrays come back as JArray and are unpacked by the recursive
            // call below.
            ArrayList objArray = JsonConvert.DeserializeObject<ArrayList>(JsonConvert.SerializeObject(sourceArray));
            ArrayList returnArray = new ArrayList();

            foreach (object item in objArray)
            {
                if (item is JArray)
                {
                    returnArray.Add(Utils.DeserializeJArrayToObjectArray((JArray)item));
                }
                else
                {
                    returnArray.Add(item);
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Tests current itself before walking up, so a start node of type T is returned as is. The
        /// result is null once GetParent reaches the root.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                    return (T)current;

                current = VisualTreeHelper.GetParent(current);
            } while (current != null);
            return null;
        }
        /// <summary>
        /// Zeroes 260 bytes first, so a string shorter than 260 is left zero-terminated. The buffer
        /// must hold at least 260 bytes and at least as many bytes as the string has characters.
        /// Each char is cast to its low byte, so characters above 0xFF lose their high bits.
        /// </summary>
        public unsafe static void CopyStringToByteArray(string nameString, byte* byteArray)
        {
            uint clipNameSize = 260;
            for (int i = 0; i < clipNameSize; i++)
            {
                byteArray[i] = 0;
            }

            int k = 0; ;
            char[] charArray = nameString.ToCharArray();
            foreach (Char c in charArray)
            {
                byteArray[k] = (byte)c;
                k++;
            }
        }

#region Audio related functions
        /*
        * Convert log slider value to percentage
        */
        public static int LogSliderValueToPercentage(double logValue)
        {
            int percentage = 100;//Default to normal
            try
            {
                // Slider values in [1, 1.05) snap to 100 percent to give a detent around normal.
                // Elsewhere the result is round(10^v * 10) - 10, so v 0 gives 0 and v 2 gives 990.
                if (logValue >= 1 && logValue < 1.05)
                {
                    percentage = 100;
                }
                else
                    percentage = (int)(Math.Pow(10, logValue) * 10 + 0.5) - 10;
            }
            catch (Exception e)
            {
            }
            return percentage;
        }

        /*
        * Convert percentage to log slider value [0,inf]
        */
        public static double LogSliderPercentageToValue(int inpercent)
        {
            if (inpercent < 0)
            {
                return Math.Abs(inpercent / 100);
            }

            try
            {
                double value = Math.Log10((inpercent + 9.999) / 10);
                // Results below 0.0001, and an input of 0, are forced to exactly 0 so the slider
                // rests at its end.
                if (value < 0.0001 || inpercent == 0)
                    value = 0;
                if (value != Double.NaN)
                    return Math.Abs(value);
                else
                    return Math.Abs(inpercent / 100);
            }
            catch (Exception e)
            {
                return Math.Abs(inpercent / 100);
            }
        }

        /// <summary>
        /// The same curve as LogSliderValueToPercentage, unrounded and divided by 100. Example: v 2
        /// gives (1000 + 0.5 - 10) / 100 = 9.905, v 0 gives 0.005, and the band [1, 1.05) gives 1.
        /// </summary>
        public static double LogSliderValueToMultiplier(double logValue)
        {
            double percent = 100;//Default to normal
            try
            {
                if (logValue >= 1 && logValue < 1.05)
                {
                    percent = 100;
                }
                else
                    percent = Math.Pow(10, logValue) * 10 + 0.5 - 10;
            }
            catch (Exception e)
            {
            }
            return percent/100;
        }

        /// <summary>
        /// Inverse of LogSliderValueToMultiplier: log10((m * 100 + 10) / 10). Example: m 1 gives
        /// log10(11) = 1.041, which snaps to 1 inside the band; m 0 gives 0; m 9.9 gives 2.
        /// Negative input returns its absolute value.
        /// </summary>
        public static double LogSliderMultiplierToValue(double multiplier)
        {
            if (multiplier < 0)
            {
                return Math.Abs(multiplier);
            }

            double value = 1;
            try
            {
                value = Math.Log10((double)(multiplier * 100 + 10) / 10);
                if (value >= 1 && value < 1.05)
                    value = 1;
            }
            catch (Exception e)
            {
            }
            if (value == Double.NaN)
                return Math.Abs(multiplier);
            else
                return Math.Abs(value);
        }

        /// <summary>
        /// Standard amplitude conversion, 10^(dB / 20). Example: 0 dB gives 1 and -6 dB gives about
        /// 0.501.
        /// </summary>
        public static double DBtoGain(double dB)
        {
            double gain = 1;
            try
            {
                gain = Math.Pow(10, dB / 20);
            }
            catch(Exception e)
            {
            }
            return gain;
        }

        /// <summary>
        /// Math.Log10 does not throw here: a gain of 0 gives negative infinity and a negative gain
        /// gives NaN.
        /// </summary>
        public static double GaintoDB(double gain)
        {
            double db = 0;
            try
            {
                db = 20 * Math.Log10(gain);
            }
            catch (Exception e)
            {
            }
            return db;
        }
#endregion Audio related functions

        /// <summary>
        /// Searches depth first, checking a folder's files before its subfolders, and returns the
        /// first match. A name matches with or without its extension, ignoring case. Returns null
        /// when nothing matches. Access errors from Directory are not caught and reach the caller.
        /// </summary>
        public static String FindFileNameInDirectory(string dirName, string fileName)
        {
            string foundFileName = null;

            // search for file
            foreach (String fn in Directory.GetFiles(dirName))
            {
                if (Path.GetFileNameWithoutExtension(fn).Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
                    Path.GetFileName(fn).Equals(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return fn;
                }
            }

            foreach (string dirn in Directory.GetDirectories(dirName))
            {
                foundFileName = FindFileNameInDirectory(dirn, fileName);
                if (foundFileName != null)
                    return foundFileName;
            }

            return foundFileName;
        }

        //
        // Determine whether sufficient space is available to complete the conversion.
        //
        public static bool WillItFit(ConversionItem ci)
        {
            ulong estimatedSize = Utils.GetEstimatedOutputSizeInBytes(ci);
            return WillItFit(ci.fileNameOut, estimatedSize, 1024);
        }

        /// <summary>
        /// Sums the estimates per drive root so that several jobs writing to one drive are checked
        /// against that drive's free space together. An item whose estimate throws adds nothing.
        /// </summary>
        public static bool WillTheyFit(ConversionItem[] items)
        {
            Dictionary<string, long> destinations = new Dictionary<string, long>();
            foreach (ConversionItem item in items)
            {
                string path = Path.GetPathRoot(item.fileNameOut);
                if (!destinations.ContainsKey(path))
                {
                    destinations.Add(path, 0);
                }
                try
                {
                    destinations[path] += (long)Utils.GetEstimatedOutputSizeInBytes(item);
                }
                catch (Exception e)
                {

                }
            }

            try
            {
                foreach (String path in destinations.Keys)
                {
                    DriveInfo outInfo = new DriveInfo(path);
                    if (!outInfo.IsReady)
                    {
                        return false;
                    }
                    // A total equal to the free space passes here, while WillItFit requires
                    // strictly less.
                    if (outInfo.AvailableFreeSpace < destinations[path])
                    {
                        return false;
                    }
                }
            }
            catch(Exception e)
            {
                return false;
            }
            return true;
        }

        // Get size of CF encode in band (no reservation if lossless (for now)).
        // Conservative estimate (we see in the range of 1-5% less than this estimate)
        public static ulong GetEstimatedOutputSizeInBytes(ConversionItem ci)
        {
            ulong inPoint = (uint)((ci.outPoint.TotalSeconds - ci.inPoint.TotalSeconds) * ci.videoFrameRate);
            // The scaled height from the settings is used when scaling is on; otherwise the source
            // height.
            ulong outputHeight = (ulong)(ci.mySettings.bScale ? (long)ci.mySettings.newHeight : (long)ci.videoHeight);
            int quality = (int)ci.mySettings.quality;
            ulong size = GetEstimatedCFHDOutputSizeInBytes(outputHeight, inPoint, quality);
            
            if (ci.is3D)
            {
                size *= 2;
            }

            return size;
        }

        /// <summary>
        /// Looks up bytes per frame by quality (0 to 5) and output height, then multiplies by the
        /// frame count. The height bounds are strict, so 1080 falls in the over-720 bucket and 576
        /// in the SD bucket. A quality outside 0 to 5 leaves frameSize at 0, so the estimate is 0.
        /// </summary>
        public static ulong GetEstimatedCFHDOutputSizeInBytes(ulong outputHeight, ulong totalFrames, int quality)
        {
            ulong frameSize = 0;
            switch (quality)
            {
                case 0:
                case 1:
                    if (outputHeight > 1600)
                        frameSize = 1400000;
                    else if (outputHeight > 1440)
                        frameSize = 720000; // 3D
                    else if (outputHeight > 1080)
                        frameSize = 483390;
                    else if (outputHeight > 960)
                        frameSize = 362633;
                    else if (outputHeight > 720)
                        frameSize = 214893;
                    else if (outputHeight > 576)
                        frameSize = 161170;
                    else
                        frameSize = 60000; //SD
                    break;
                case 2:
                    if (outputHeight > 1600)
                        frameSize = 1660000;
                    else if (outputHeight > 1440)
                        frameSize = 830000; // 3D
                    else if (outputHeight > 1080)
                        frameSize = 557842;
                    else if (outputHeight > 960)
                        frameSize = 419430;
                    else if (outputHeight > 720)
                        frameSize = 251658;
                    else if (outputHeight > 576)
                        frameSize = 186413;
                    else
                        frameSize = 80000;//SD
                    break;
                case 3:
                    if (outputHeight > 1600)
                        frameSize = 2040000;
                    else if (outputHeight > 1440)
                        frameSize = 1020000; // 3D
                    else if (outputHeight > 1080)
                        frameSize = 687166;
                    else if (outputHeight > 960)
                        frameSize = 516666;
                    else if (outputHeight > 720)
                        frameSize = 310000;
                    else if (outputHeight > 576)
                        frameSize = 229627;
                    else
                        frameSize = 100000;//SD
                    break;
                case 4:
                    if (outputHeight > 1600)
                        frameSize = 2600000;
                    else if (outputHeight > 1440)
                        frameSize = 1300000; // 3D
                    else if (outputHeight > 1080)
                        frameSize = 877440;
                    else if (outputHeight > 960)
                        frameSize = 659729;
                    else if (outputHeight > 720)
                        frameSize = 395837;
                    else if (outputHeight > 576)
                        frameSize = 293213;
                    else
                        frameSize = 120000;//SD
                    break;
                case 5:
                    if (outputHeight > 1600)
                        frameSize = 4000000;
                    else if (outputHeight > 1440)
                        frameSize = 2000000; // 3D
                    else if (outputHeight > 1080)
                        frameSize = 1450531;
                    else if (outputHeight > 960)
                        frameSize = 1087898;
                    else if (outputHeight > 720)
                        frameSize = 652739;
                    else if (outputHeight > 576)
                        frameSize = 483505;
                    else
                        frameSize = 160000;//SD
                    break;
                default:
                    break;
            }
            return frameSize * totalFrames;
        }

        public static bool WillItFit(string destinationFile, ulong estimatedSize)
        {
            return WillItFit(destinationFile, estimatedSize, 0);
        }

        /// <summary>
        /// A path with no root, such as a relative one, makes DriveInfo throw, and the catch
        /// returns false. The estimate plus cushion must be strictly less than the available space.
        /// </summary>
        public static bool WillItFit(string destinationFile, ulong estimatedSize, ulong cushion)
        {
            try
            {
                string path = Path.GetPathRoot(destinationFile);
                DriveInfo outInfo = new DriveInfo(path);
                if (!outInfo.IsReady)
                {
                    return false;
                }
                long available = outInfo.AvailableFreeSpace;
                if (outInfo.DriveFormat.Equals("FAT32", StringComparison.OrdinalIgnoreCase))
                { // FAT32 cannot exceed 4G
                    // Available space on FAT32 is capped at 4294967295 bytes.
                    available = Math.Min(outInfo.AvailableFreeSpace, 4294967295L);
                }
                if ((estimatedSize + cushion) >= (ulong) available)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Falls back to the fixed text "windows" if reading the OS version throws.
        /// </summary>
        public static string GetOSVersion()
        {
            try
            {
               return Environment.OSVersion.ToString();
            }
            catch (Exception ex)
            {
                return "windows";
            }
        }

        /// <summary>
        /// Queries WMI for Win32_ComputerSystem and uses the first instance's Manufacturer,
        /// trimmed. Returns an empty string when there is no instance or no value, and the fixed
        /// text "manufacturer" on any exception.
        /// </summary>
        public static string GetComputerManufacturer()
        {
            try
            {
                string query = "SELECT Manufacturer From Win32_ComputerSystem";

                ManagementObjectCollection queryCollection = null;
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    queryCollection = searcher.Get();
                }

                if (queryCollection.Count < 1)
                {
                    return string.Empty;
                }

                ManagementObject[] queryCollectionArray = new ManagementObject[queryCollection.Count];
                queryCollection.CopyTo(queryCollectionArray, 0);

                queryCollection.Dispose();


                ManagementObject manObject = queryCollectionArray[0];
                PropertyDataCollection properties = manObject.Properties;

                if (properties["Manufacturer"] == null)
                {
                    return string.Empty;
                }
                if (properties["Manufacturer"].Value == null)
                {
                    return string.Empty;
                }
                return properties["Manufacturer"].Value.ToString().Trim();
            }
            catch (Exception e)
            {
                return "manufacturer";
            }
        }

        /// <summary>
        /// Same WMI pattern as GetComputerManufacturer, reading Model instead. Falls back to the
        /// fixed text "model" on any exception.
        /// </summary>
        public static string GetComputerModel()
        {
            try
            {
                string query = "SELECT Model From Win32_ComputerSystem";

                ManagementObjectCollection queryCollection = null;
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    queryCollection = searcher.Get();
                }

                if (queryCollection.Count < 1)
                {
                    return string.Empty;
                }

                ManagementObject[] queryCollectionArray = new ManagementObject[queryCollection.Count];
                queryCollection.CopyTo(queryCollectionArray, 0);

                queryCollection.Dispose();


                ManagementObject manObject = queryCollectionArray[0];
                PropertyDataCollection properties = manObject.Properties;

                if (properties["Model"] == null)
                {
                    return string.Empty;
                }
                if (properties["Model"].Value == null)
                {
                    return string.Empty;
                }
                return properties["Model"].Value.ToString().Trim();
            }
            catch (Exception e)
            {
                return "model";
            }
        }


    }

    /// <summary>
    /// Lets the binary formatter build only what a stored playlist is made of: lists, strings and
    /// primitive values, as its JSON form gives them. Any other type fails the load.
    /// </summary>
    internal class PlayListSerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// assemblyName is ignored: typeName is looked up only in the assembly that defines
        /// ArrayList, and an unknown name comes back as null and is rejected. The thrown
        /// SerializationException aborts the whole deserialization.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = typeof(ArrayList).Assembly.GetType(typeName);
            if (type == typeof(ArrayList) || type == typeof(string) || (type != null && type.IsPrimitive))
            {
                return type;
            }
            throw new System.Runtime.Serialization.SerializationException("Not a playlist type: " + typeName);
        }
    }
}
