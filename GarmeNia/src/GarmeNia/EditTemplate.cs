/*
 * Converts a template's .mp4 clips into sibling .avi files through an external converter process
 * and reports overall progress. EditTemplate.Activate scans the template's Media folder, deletes
 * any .avi whose frame count differs from its .mp4, queues a TranscodingItem for each clip still
 * lacking an .avi, sums their durations and starts the first one. A background thread then polls
 * the head item every 100 ms, raising UpdateLoadProgress after each poll and starting the next
 * item when one completes. Each TranscodingItem passes file names and duration to the converter
 * through a SharedTemplateConverter and reads progress back from it. Its status moves from Waiting
 * to Processing and then to Complete or Error, set by the process Exited event or by polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Media;
using System.Threading;

using Ionic.Zip;
using VelsaDex;
using Microsoft.Win32;

namespace GarmeNia
{
    /// <summary>
    /// The conversion of one source clip. Status starts as Waiting, or as Error if the clip can't
    /// be read; startTranscoding sets Processing, and process_Exited or checkTranscodingStatus sets
    /// Complete or Error.
    /// </summary>
    class TranscodingItem
    {
        private TranscodingStatus status;
        /// <summary>
        /// Together with repeatCount, this counts consecutive polls in which reported progress
        /// stayed at or above 100 and did not change.
        /// </summary>
        private double lastPercentTranscoded;
        private int repeatCount;

        private System.Diagnostics.Process transcodingProcess = null;
        private string fileName;
        /// <summary>
        /// Stays null until startTranscoding runs, so checkTranscodingStatus and process_Exited do
        /// nothing before the conversion starts.
        /// </summary>
        private SharedTemplateConverter transcoder = null;
    
        public TranscodingItem(string file)
        {
            fileName = file;
            status = TranscodingStatus.Waiting;
            // True only for an .mp4 file with a readable video track; in every other case status
            // is already Error and startTranscoding returns false.
            IsInitialized = GetClipProperties();
        }

        public bool IsInitialized { get; set; }
    
        public double PercentTranscoded { get; set; }

        public TimeSpan Duration { get; set; }

        public TranscodingStatus Status
        {
            get
            {
                return status;
            }
        }
                
        /// <summary>
        /// Reads frame count and rate/scale from the clip to compute Duration; the block is unsafe
        /// because the getters write through pointers to local variables.
        /// </summary>
        private unsafe bool GetClipProperties()
        {
             if (!Path.GetExtension(fileName).Equals(".mp4", StringComparison.OrdinalIgnoreCase))
             {
                 status = TranscodingStatus.Error;
                 return false;
             }
             using (CFMediaPlayerFileInfoManaged sourceVideoClipFile = new CFMediaPlayerFileInfoManaged())
             {
                 int retVal = sourceVideoClipFile.InitManaged(fileName);
                 if (retVal != 0)
                 {
                     status = TranscodingStatus.Error;
                    return false;
                 }
                 if (!sourceVideoClipFile.HasVideo())
                 {
                     status = TranscodingStatus.Error;
                    return false;
                 }
                 uint videoCodecType;
                 uint videoRate;
                 uint videoScale;
                 uint numberOfFrames;
                 sourceVideoClipFile.GetVideoCodecType(&videoCodecType);
                 sourceVideoClipFile.GetVideoNumberOfFrames(&numberOfFrames);
                 sourceVideoClipFile.GetVideoFrameRateAndScale(&videoRate, &videoScale);
                 // There are only certain framerates that are allowed, we need to snap to
                 // the closest one.
                 double framerate = System.Math.Round((Convert.ToDouble(videoScale) / Convert.ToDouble(videoRate)), 3);
                 // Values strictly between 59.9 and 59.99 snap to 59.94, so 59.97 becomes 59.94;
                 // all other values keep their three-decimal rounding.
                 if (framerate > 59.9 && framerate < 59.99) // Round to 59.94 actual number may vary
                     framerate = 59.94;
                 // Duration is frames divided by frame rate, so 1800 frames at 30 gives 60
                 // seconds.
                 Duration = TimeSpan.FromSeconds(Convert.ToDouble(numberOfFrames) / Convert.ToDouble(framerate));
                 return true;
             }               
        }
         
        public bool startTranscoding()
        {
            if (TranscodingStatus.Error == Status)
                return false;
            // run the transcoding as an external process:
            string sourceFileStr = fileName;
            // The output keeps the same folder and name but takes the .avi extension, so
            // Media\clip.mp4 becomes Media\clip.avi; Activate checks for exactly this path.
            string destFileStr = Path.ChangeExtension(fileName, EditTemplate.TemplateMediaExtension);

            string default_dir;
            try
            {
                // If the subkey is missing, OpenSubKey returns null and GetValue throws, which is
                // caught below; if only the value is missing, the default folder is used.
                RegistryKey InstallSpots = Registry.LocalMachine;
                InstallSpots = InstallSpots.OpenSubKey("SOFTWARE\\JalteTor\\InstallSpots");
                default_dir = InstallSpots.GetValue("JalteTorTools", "C:/Program Files/JalteTor/Tools").ToString();
                InstallSpots.Close();
            }
            catch
            {
                // Status stays Waiting here, so the monitor loop ends after one poll and the Error
                // branch clears the whole queue.
                IsInitialized = false;
                return false;
            }

            transcoder = new SharedTemplateConverter();
            string exeFileStr = default_dir + "\\ConvertJalteTor.exe";

            // Reset comes before the names and duration are set, so the process reads this clip's
            // values; the duration is in milliseconds, so 60 s becomes 60000.
            transcoder.Reset();
            transcoder.SetFileNames(sourceFileStr, destFileStr);
            transcoder.SetDuration((ulong)this.Duration.TotalMilliseconds);

            transcodingProcess = new System.Diagnostics.Process();
            transcodingProcess.StartInfo.FileName = exeFileStr;
            transcodingProcess.StartInfo.Arguments = "-T";
            transcodingProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // Exited fires only when EnableRaisingEvents is true; the handler runs on a thread
            // other than the monitor thread.
            transcodingProcess.EnableRaisingEvents = true;
            transcodingProcess.Exited += new EventHandler(this.process_Exited);
            transcodingProcess.Start();

            // Setting Processing keeps the monitor's inner loop polling this item.
            status = TranscodingStatus.Processing;
            return true;
        }

        /// <summary>
        /// Called by the monitor every 100 ms. The conversion counts as finished once progress is
        /// at least 100 and unchanged for more than 10 consecutive polls, about 1.1 s; the method
        /// then waits for the process to exit.
        /// </summary>
        public void checkTranscodingStatus()
        {
            if (TranscodingStatus.Complete == status)
                return;
            if (transcoder == null)
                return;

            PercentTranscoded = transcoder.GetProgress();
            // For example, readings of 100, 100, 100 raise repeatCount by one on each repeat,
            // while any change or a value below 100 resets it to 0.
            if (PercentTranscoded >= 100.0d && lastPercentTranscoded == PercentTranscoded)
            {
                repeatCount++;
            }
            else
            {
                repeatCount = 0;
            }
            lastPercentTranscoded = PercentTranscoded;
            if (repeatCount > 10)
            {
                try
                {
                    // If the process has already exited, the status set by process_Exited is left
                    // unchanged; otherwise WaitForExit blocks the monitor thread until the process
                    // ends.
                    if (transcodingProcess != null && !transcodingProcess.HasExited)
                    {
                        transcodingProcess.WaitForExit();
                        status = TranscodingStatus.Complete;
                    }
                }
                catch (Exception)
                {
                    status = TranscodingStatus.Error;
                }
                transcodingProcess = null;
                IsInitialized = true;
            }
        }
        
        // since we are running the transcoding library as a new process we need to wait for
        // the external process to exit before we copy the file some place and process
        // it further
        private void process_Exited(object sender, EventArgs e)
        {
            if (transcoder != null)
            {
                // The converter's own completion flag decides between Complete and Error,
                // regardless of the exit code.
                if (transcoder.IsComplete())
                {
                    status = TranscodingStatus.Complete;
                }
                else
                {
                    status = TranscodingStatus.Error;
                }
            }
        }
    }

    /// <summary>
    /// Holds a template's folder path and description dictionary, exposes description entries as
    /// properties, and drives transcoding of the template's media.
    /// </summary>
    public class EditTemplate
    {
        #region Members

        public string TemplatePath;
        public object[] Playlist;
        /// <summary>
        /// Must be assigned before any description property is read; lookup returns "" for a
        /// missing key.
        /// </summary>
        public Dictionary<string, string> TemplateDescription;

        public delegate void ProgressHandler(EditTemplate pu, EventArgs e);
        /// <summary>
        /// Raised on the monitor thread, not on the thread that called Activate.
        /// </summary>
        public event ProgressHandler UpdateLoadProgress;

        public EventArgs e;

        private Queue<TranscodingItem> transcodingQueue;

        /// <summary>
        /// Total seconds of all queued clips; together with durationOfTranscodedClips, the seconds
        /// already finished, it gives the TranscodeProgress percentage.
        /// </summary>
        private double totalDuration;
        private double durationOfTranscodedClips;

        #endregion

        #region Properties
        
        public int FileVersion { get; set; }
        
        public const string TemplateMediaExtension = ".avi";

        public TranscodingStatus TemplateTranscodingStatus { get; set; }

        public string FullPath
        {
            get
            {
                // The full path is the template file in the template folder, named after that
                // folder, for example ...\Foo\Foo.gpt.
                string fl = System.IO.Path.GetFileName(this.TemplatePath);
                return System.IO.Path.Combine(this.TemplatePath, fl + ".gpt");
            }
        }

        public string TemplateName
        {
            get
            {
                return this.lookup("TemplateName");
            }
        }

        public string EditorName
        {
            get
            {
                return this.lookup("EditorName");
            }
        }

        public string ArtistName
        {
            get
            {
                return this.lookup("ArtistName");
            }
        }

        public string SongTitle
        {
            get
            {
                return this.lookup("SongTitle");
            }
        }

        public string MusicTempo
        {
            get
            {
                return this.lookup("MusicTempo");
            }
        }

        public string Genre
        {
            get
            {
                return this.lookup("Genre");
            }
        }

        /// <summary>
        /// Missing or empty value gives 0; text that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        public int NumberOfClips
        {
            get
            {
                string nclips = this.lookup("NumberOfClips");
                if (nclips.Length > 0)
                {
                    return Convert.ToInt32(nclips);
                }
                else return 0;
            }
        }

        public string TemplateDescriptionString
        {
            get
            {
                return this.lookup("TemplateDescription");
            }
        }

        /// <summary>
        /// Parses an integer and otherwise falls back to a double, truncated, so "12.7" gives 12; a
        /// missing value gives 0.
        /// </summary>
        public int TemplateDuration
        {
            get
            {
                string dur = this.lookup("TemplateDuration");
                if (dur.Length > 0)
                {
                    int tduration = 0;
                    try
                    {
                        tduration = Convert.ToInt32(dur);
                    }
                    catch
                    {
                        tduration = (int)Convert.ToDouble(dur);
                    }
                    return tduration;
                }
                else return 0;
            }
        }

        /// <summary>
        /// Percentage equals finished seconds plus the partial seconds of processing items, divided
        /// by total seconds. Example: 100 s total, 40 s finished, 20 s clip at 50% gives (40 + 10)
        /// / 100, which is 50. Activate must have created the queue first.
        /// </summary>
        public int TranscodeProgress
        {
            get
            {
                double progress = 0.0;
                foreach (TranscodingItem t in transcodingQueue)
                {
                    if (TranscodingStatus.Processing == t.Status)
                        progress += (t.PercentTranscoded * t.Duration.TotalSeconds / 100);
                }
                return (int)(100  * (durationOfTranscodedClips + progress) / this.totalDuration);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The Templates subfolder under the current user's ApplicationData folder.
        /// </summary>
        public static string LocalTemplateLocation()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalteTor/Templates");
        }

        /// <summary>
        /// Only .gptz packages are read; any other extension returns null without opening the file.
        /// </summary>
        public static string ExtractTemplate(string templatePackagePath)
        {
            string templatePath = null;

            if (!Path.GetExtension(templatePackagePath).Equals(".gptz", StringComparison.OrdinalIgnoreCase))
                return templatePath;
            using (ZipFile zip = ZipFile.Read(templatePackagePath))
            {
                string root = LocalTemplateLocation();
                // The root gets exactly one trailing separator, so the prefix check below can't
                // match a sibling folder such as Templates2.
                string rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (ZipEntry entry in zip.Entries)
                {
                    // Entries whose resolved path falls outside the templates root are skipped and
                    // not extracted.
                    string target = Path.GetFullPath(Path.Combine(root, entry.FileName));
                    if (!target.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Existing files with the same name are overwritten without prompting.
                    entry.Extract(root, ExtractExistingFileAction.OverwriteSilently);
                    // The extracted .gpt (outside any "__MACOSX" folder) is the path returned, so
                    // the caller opens it like a template file; null if the package holds none.
                    if (templatePath == null && !entry.FileName.Contains("__MACOSX") && Path.GetExtension(target).Equals(".gpt", StringComparison.OrdinalIgnoreCase))
                        templatePath = target;
                }
            } 

            return templatePath;
        }

        /// <summary>
        /// Returns false if the Media folder can't be listed or the first queued clip failed to
        /// initialize. It returns true when nothing needs converting, with status Complete, or
        /// after the monitor thread starts.
        /// </summary>
        public bool Activate()
        {
            TemplateTranscodingStatus = TranscodingStatus.Processing;
            transcodingQueue = new Queue<TranscodingItem>();

            try
            {
                string mediaPath = Path.Combine(this.TemplatePath, "Media");
                // The extension check is case-insensitive because the name is lowercased first.
                var files = from fn in Directory.GetFiles(mediaPath, "*.*", SearchOption.TopDirectoryOnly)
                            where fn.ToLower().EndsWith(".mp4")
                            select fn;
                List<string> files2 = files.ToList();

                foreach (string f in files2)
                {
                    if (File.Exists(f) && File.Exists(Path.ChangeExtension(f, TemplateMediaExtension)))
                    {
                        // check avi to see if it corresponds to the current template source
                        CFMediaPlayerFileInfoManaged sourceVideoClipFile = new CFMediaPlayerFileInfoManaged(),
                                                     destinationVideoClipFile = new CFMediaPlayerFileInfoManaged();
                        unsafe
                        {
                            if (sourceVideoClipFile.InitManaged(f) == 0 &&
                                destinationVideoClipFile.InitManaged(Path.ChangeExtension(f, TemplateMediaExtension)) == 0)
                            {
                                uint src_frames = 0;
                                uint dst_frames = 1;
                                // if the number of video frames don't match, delete the avi file
                                // as it is most likely a bad transcode of some older template
                                if (sourceVideoClipFile.GetVideoNumberOfFrames(&src_frames) == 0 &&
                                    destinationVideoClipFile.GetVideoNumberOfFrames(&dst_frames) == 0)
                                if (src_frames != dst_frames)
                                {
                                    try
                                    {
                                        sourceVideoClipFile.Close();
                                        destinationVideoClipFile.Close();
                                        File.Delete(Path.ChangeExtension(f, TemplateMediaExtension));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            // Both files are closed after the comparison; on the delete path they
                            // were already closed before File.Delete.
                            sourceVideoClipFile.Close();
                            destinationVideoClipFile.Close();
                        }
                    }
                    // Every .mp4 without a matching .avi is queued, including one whose .avi was
                    // just deleted; the TranscodingItem constructor reads the clip at once.
                    if (!File.Exists(Path.ChangeExtension(f, TemplateMediaExtension)))
                        transcodingQueue.Enqueue(new TranscodingItem(f));
                }

            }
            catch (Exception)
            {
                return false;
            }
            if (transcodingQueue.Count < 1)
            {
                TemplateTranscodingStatus = TranscodingStatus.Complete;
                return true;
            }
            foreach (TranscodingItem t in transcodingQueue)
            {
                totalDuration += t.Duration.TotalSeconds;
            }
            TranscodingItem item = transcodingQueue.Peek();
            // Only the head item's initialization is checked here; a later item that fails to
            // start ends in the Error branch of the monitor.
            if (!item.IsInitialized)
                return false;
            item.startTranscoding();
            // create a thread to monitor the transcoding process
            Thread MonitorTranscodingProgress = new Thread(MonitorTranscoding) { Name = "Template Transcoding Monitor Thread" };
            MonitorTranscodingProgress.Start();
            return true;
        }

        /// <summary>
        /// Runs on its own thread and loops until the queue is empty, either because every item
        /// finished or because an error cleared the queue.
        /// </summary>
        private void MonitorTranscoding()
        {
            TranscodingItem item = null;
            do
            {
                item = transcodingQueue.Peek();
                do 
                {
                    Thread.Sleep(100);
                    item.checkTranscodingStatus();
                    if (UpdateLoadProgress != null)
                        UpdateLoadProgress(this, e);
                } while (TranscodingStatus.Processing == item.Status);
                
                // A finished clip adds its seconds to the progress total, leaves the queue, and
                // the next clip, if any, is started.
                if (TranscodingStatus.Complete == item.Status)
                {
                    durationOfTranscodedClips += item.Duration.TotalSeconds;
                    transcodingQueue.Dequeue();
                    if (transcodingQueue.Count > 0)
                        transcodingQueue.Peek().startTranscoding();
                }
                else
                {
                    transcodingQueue.Clear(); // just clear the queue, if this fails we cannot use the template
                    TemplateTranscodingStatus = TranscodingStatus.Error;
                    if (UpdateLoadProgress != null)
                        UpdateLoadProgress(this, e);
                }
            } while (transcodingQueue.Count > 0);
            // After the loop, item is the last clip handled; the template becomes Complete only if
            // that clip completed, because the error path has already set Error.
            if (TranscodingStatus.Complete == item.Status)
            {
                TemplateTranscodingStatus = TranscodingStatus.Complete;
                if (UpdateLoadProgress != null)
                    UpdateLoadProgress(this, e);
            }
        }


        #endregion
        #region private methods

        /// <summary>
        /// Returns "" when the key is absent, so the description properties get an empty string
        /// instead of an exception.
        /// </summary>
        private string lookup(string key)
        {   
            if (TemplateDescription.ContainsKey(key))
                return TemplateDescription[key];
            else return "";
        }

        #endregion
    }
}
