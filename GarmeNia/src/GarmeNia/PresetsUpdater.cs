/*
 * Renders preset thumbnails on one background thread. Callers queue preset paths with AddPreset or
 * AddPresets and set VideoFilePath, FrameIndex and, if wanted, localMetadata. They then call
 * UpdatePresets or UpdatePresetsFromLocalMetadata to signal the worker. The worker dequeues the
 * requests under locker, builds a MetadataPresetItem for each and queues it in results, then
 * raises ThumbnailsReady unless the pass was stopped. Consumers drain results with GetItem. The
 * worker reads the path, frame index and metadata only when it runs, so set them before
 * signalling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using VelsaDex;

namespace GarmeNia
{
    public class PresetsUpdater
    {
        public event ThumbnailsHandler ThumbnailsReady;
        /// <summary>
        /// Passed as-is as the event arguments of ThumbnailsReady, and null unless a caller assigns
        /// it.
        /// </summary>
        public EventArgs e; 
        public ClipMetadata localMetadata { get; set; }
        
        private string videoFilePath;
        private string selectedPresetName;
        private uint frameIndex;
        private Queue<string> requests;
        private Queue<MetadataPresetItem> results;
        private ManualResetEvent presetsUpdateRequested;
        private Thread presetsUpdateThread;
        private bool busy, stop, useLocalMetadata;
        private object locker;

        public PresetsUpdater()
        {
            frameIndex = 0;
            requests = new Queue<string>();
            results = new Queue<MetadataPresetItem>();
            presetsUpdateRequested = new ManualResetEvent(false);
            busy = false;
            stop = false;
            useLocalMetadata = false;
            localMetadata = null;
            locker = new Object();
            // The thread starts in the constructor and loops for the object's lifetime. Marking it
            // as background keeps it from holding the process open on exit.
            presetsUpdateThread = new Thread(presetsUpdateThreadProc);
            presetsUpdateThread.Name = "Presets Update Thread";
            presetsUpdateThread.IsBackground = true;
            presetsUpdateThread.Start();
        }

        public string VideoFilePath
        {
            get
            {
                return videoFilePath;
            }
            set
            {
                videoFilePath = value;
            }
        }

        public uint FrameIndex
        {
            get
            {
                return frameIndex;
            }
            set
            {
                frameIndex = value;
            }
        }

        public string SelectedPresetName
        {
            get
            {
                return selectedPresetName;
            }
            set
            {
                selectedPresetName = value;
            }
        }

        public uint Items
        {
            get
            {
                // Reads the count without taking locker, so the value is a snapshot that may
                // already differ when used.
                return (uint)results.Count;
            }
        }

        /// <summary>
        /// Returns the oldest finished item through item, or false with item untouched when none is
        /// ready. The worker holds locker for a whole pass, so this call waits until that pass
        /// ends.
        /// </summary>
        public bool GetItem(ref MetadataPresetItem item)
        {
            lock (locker)
            {
                if (results.Count < 1)
                {
                    return false;
                }
                else
                {
                    item = results.Dequeue();
                    return true;
                }
            }
        }

        public void AddPreset(String s)
        {
            // Enqueues under the lock, like AddPresets, so it waits while the worker is dequeuing.
            lock (locker)
            {
                requests.Enqueue(s);
            }
        }

        public void AddPresets(String[] presets)
        {
            // Setting stop before taking the lock lets a running pass break at its next request
            // and release locker. The interrupted pass then skips the ThumbnailsReady event. The
            // new list is not processed until UpdatePresets or UpdatePresetsFromLocalMetadata
            // signals again.
            stop = true;

            lock (locker)
            {
                requests.Clear();

                foreach (String s in presets) { requests.Enqueue(s); }

                results.Clear();
            }
        }

        public void UpdatePresets()
        {
            useLocalMetadata = false;
            // A plain update also discards any metadata set earlier, so a later local update needs
            // localMetadata assigned again.
            localMetadata = null;
            presetsUpdateRequested.Set();
        }

        public void UpdatePresetsFromLocalMetadata()
        {
            // Uses whatever localMetadata holds when the worker runs, so assign it before this
            // call.
            useLocalMetadata = true;
            presetsUpdateRequested.Set();
        }

        private void presetsUpdateThreadProc()
        {
            while (true)
            {
                // Waiting and then resetting folds several Set calls made while idle into one
                // pass. A Set made during a pass triggers one more pass afterwards.
                presetsUpdateRequested.WaitOne();
                presetsUpdateRequested.Reset();

                lock (locker)
                {
                    // Clears a stop left over from an earlier AddPresets so that this new pass is
                    // not cancelled at once.
                    stop = false;

                    while (requests.Count > 0)
                    {
                        if (stop)
                        {
                            break;
                        }
                        else
                        {
                            String s = requests.Dequeue();

                            MetadataPresetItem item = new MetadataPresetItem(s);

                            // When the preset gives no name, the file name is used without folder
                            // or extension. For example, a request "presets/Warm.xml" is named
                            // "Warm".
                            if (item.presetName == null) { item.presetName = Path.GetFileNameWithoutExtension(s); }
                            
                            if (useLocalMetadata)
                            {
                                if (localMetadata != null)
                                {
                                    item.SetVideoFile(videoFilePath, frameIndex, localMetadata);
                                }
                                else
                                {
                                    // With local mode requested but no metadata set, the item is
                                    // still rendered the plain way rather than dropped.
                                    Console.WriteLine("Error: no local metadata");
                                    item.SetVideoFile(videoFilePath, frameIndex);
                                }
                            }
                            else
                            {
                                item.SetVideoFile(videoFilePath, frameIndex);
                            }
                           
                            results.Enqueue(item);

                        }
                    }
                }

                // Fires even when no requests were queued. The handler runs on this worker thread,
                // so UI code must marshal to its own thread.
                if (stop == false)
                {
                    if (ThumbnailsReady != null)
                    {
                        ThumbnailsReady(this, e);
                    }
                }
            }
        }

        public delegate void ThumbnailsHandler(PresetsUpdater pu, EventArgs e);
        
    }
}
