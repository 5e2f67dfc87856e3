/*
 * Runs one media export from this window. A PrepareToExport overload builds a native exporter, an
 * encoder writer (H.264 MP4, CFHD intermediate AVI or MOV, or a GIF writer wrapped in a .NET stub)
 * and a storyboard playlist. It chains each setup call on a zero status code and disposes the
 * exporter and writer if any step fails. Window_Loaded then starts the export, so a Prepare call
 * must come before the window loads. The exporter's progress callback stores the fraction and
 * wakes a background thread that updates the bar and percent text on the dispatcher. The finished
 * callback may write a side-car file and launch a companion program, then closes the window from
 * another thread; closing cancels and releases the native objects and stops the progress thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading;
using VelsaDex;
using System.Diagnostics;
using System.IO;

namespace GarmeNia
{
    public partial class MediaPlayerExportWindow : Window
    {
        #region unmanaged function import

        /// <summary>
        /// Opens a registry key below a predefined root; the opened handle comes back through
        /// phkResult as an Int32, which is the type RegQueryValueEx below takes. LaunchGDA is the
        /// only caller shown.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 RegOpenKeyEx(UIntPtr hKey, String lpSubKey, UInt32 ulOptions,
            Int32 samDesired, out Int32 phkResult);

        /// <summary>
        /// LaunchGDA calls this twice: first with a zero pData to learn the value's size in bytes
        /// through uiData, then with a buffer of that size to receive the data.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 RegQueryValueEx(Int32 hKey, String sValueName, Int32 Reserved, ref UInt32 uiType,
            IntPtr pData, ref UInt32 uiData);

        #endregion

        /// <summary>
        /// Created by each Prepare overload, started in Window_Loaded, cancelled by the Cancel
        /// button, and disposed either on a failed prepare or in Window_Closing.
        /// </summary>
        private CFMediaPlayerExporterManaged exporter;
        /// <summary>
        /// Filled by the H.264 and CFHD overloads. The GIF overloads fill the stub field below
        /// instead, and Window_Loaded and CancelExportButton_Click accept either one being set.
        /// </summary>
        private CFMediaPlayerExporterEncoderFileWriterManaged exporterEncoderFileWriter;
        /// <summary>
        /// Wraps a managed GIF writer object so the exporter can feed frames to .NET code; set only
        /// by the GIF overloads.
        /// </summary>
        private CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged exporterEncoderFileWriterDotNetStub;
        /// <summary>
        /// Kept in fields after being handed to the exporter, so the delegate objects stay
        /// referenced for as long as the window does.
        /// </summary>
        private CFMediaPlayer_double_ProcedureDelegate progressBarUpdateDelegate;
        private CFMediaPlayer_uint32_t_ProcedureDelegate exportTerminatedDelegate;
        /// <summary>
        /// Either a new storyboard built from the caller's source, or, in the storyboard overloads
        /// when no parameters are given, the caller's own playlist object. ExportTerminated sets it
        /// back to null.
        /// </summary>
        private CFMediaPlayerPlayListStoryboardManaged exportPlayList;

        /// <summary>
        /// Runs ProgressBarUpdateThreadProc from construction until Window_Closing clears the
        /// running flag and signals the event.
        /// </summary>
        private Thread progressBarUpdateThread;
        private Boolean progressBarUpdateThreadRunning;
        /// <summary>
        /// Auto-reset, so each Set wakes the waiting thread once; several progress reports between
        /// wakes collapse into a single update that reads the latest value.
        /// </summary>
        private AutoResetEvent progressBarUpdateThreadAutoResetEvent;
        /// <summary>
        /// Written by the exporter's progress callback and read by the progress thread after each
        /// signal.
        /// </summary>
        private Double progress;

        private Thread terminateExportSessionThread;
        private Int32 exportStartUpError;

        /// <summary>
        /// Stamped after Export starts in Window_Loaded; on success ExportTerminated stamps
        /// exportEnd and logs the difference.
        /// </summary>
        private DateTime exportStart;
        private DateTime exportEnd;

        /// <summary>
        /// Set only when every prepare step returns zero; on success ExportTerminated checks that
        /// this file exists before writing the side-car file.
        /// </summary>
        private String currentExportPath = String.Empty;
        /// <summary>
        /// Reset to false by every Prepare overload and set to true by the Cancel button.
        /// </summary>
        private bool cancelled = false;

        /// <summary>
        /// Directory for side-car files; an empty string when it could not be created, which makes
        /// ExportTerminated skip the side-car step.
        /// </summary>
        private string sideCarDirectoryPath;

        public bool Cancelled
        {
            set { cancelled = value; }
            get { return cancelled; }
        }
        public string CurrentExportPath
        {
            set { currentExportPath = value; }
            get { return currentExportPath; }
        }

        public string SideCarDirectoryPath
        {
            set { sideCarDirectoryPath = value; }
            get { return sideCarDirectoryPath; }
        }

        #region Constructors
        public MediaPlayerExportWindow()
        {
            this.InitializeComponent();

            // The exports folder sits under the data root path that Utils returns.
            SideCarDirectoryPath = System.IO.Path.Combine(Utils.GetJalteTorDataRootPath(), @"JalteTor\Exports");
            // If creation throws, the path becomes an empty string; Directory.Exists("") is false,
            // so the check below logs the message.
            try
            {
                if (!Directory.Exists(SideCarDirectoryPath))
                {
                    Directory.CreateDirectory(SideCarDirectoryPath);
                }
            }
            catch (Exception) {
                SideCarDirectoryPath = "";
            }

            if (!Directory.Exists(SideCarDirectoryPath))
            {
                Console.WriteLine("Unable to locate side car file directory.");
            }
            // Starts unsignaled so the progress thread blocks until the first progress report or
            // until closing.
            progressBarUpdateThreadAutoResetEvent = new AutoResetEvent(false);

            // The flag must be true before Start, or the thread's loop would exit at once.
            progressBarUpdateThreadRunning = true;
            // The thread is started here, whether or not an export is ever prepared, so
            // Window_Closing is what ends it.
            progressBarUpdateThread = new Thread(new ThreadStart(ProgressBarUpdateThreadProc));
            progressBarUpdateThread.SetApartmentState(System.Threading.ApartmentState.STA);
            progressBarUpdateThread.Start();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Win32 window-style index and the system-menu style bit used by Window_Loaded.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x00080000;
        
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("User32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Clears the system-menu bit in the window style, removing the title-bar close button
            // and system menu, so a running export is stopped through the Cancel button.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            // No prepared session, meaning a Prepare overload failed or was never called, so there
            // is nothing to run and the window closes.
            if (exporter == null || (exporterEncoderFileWriter == null && exporterEncoderFileWriterDotNetStub == null))
            {
                Close();
                return;
            }
            int render_res = 0;

            // Forces a managed collection just before the export starts.
            GC.Collect();
            // Export returns a status code. CouldNotBeginExport only shows a message and keeps the
            // objects; any other nonzero code cancels, disposes the exporter and the H.264/CFHD
            // writer, and closes.
            render_res = exporter.Export();
            if (render_res == (int)CFMediaPlayerExporterManaged.CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_CouldNotBeginExport)
            {
                MessageBox.Show("Export could not start. If using Intel Integrated Graphics, please ensure your drivers are up-to-date.");
            }
            else if (render_res != 0)
            {
                exporter.CancelExport();
                exporter.Dispose();
                exporter = null;
                if (exporterEncoderFileWriter != null)
                {
                    exporterEncoderFileWriter.Dispose();
                    exporterEncoderFileWriter = null;
                }
                Close();
            }
           
            // Two calls of 1024*1024*1024 = 1,073,741,824 bytes each tell the collector about 2
            // GiB of unmanaged memory. ExportTerminated removes the same two amounts, so the adds
            // and removes must stay paired.
            GC.AddMemoryPressure(1024L*1024L*1024L);
            GC.AddMemoryPressure(1024L*1024L*1024L);
            exportStart = DateTime.Now;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (exporter != null)
            {
                // Cancels, then detaches the writer and playlist, so the exporter no longer refers
                // to them when it is disposed; the writer is disposed after it.
                exporter.CancelExport();
                exporter.SetEncoderFileWriter(null);
                exporter.SetPlayList(null);
                exporter.Dispose();
                exporter = null;
            }

            if (exporterEncoderFileWriter != null)
            {
                exporterEncoderFileWriter.Dispose();
                exporterEncoderFileWriter = null;
            }

            // Clearing the flag and then signalling wakes the thread from WaitOne; it sees the
            // flag is false and returns. The thread is not joined, and the field is just dropped.
            if (progressBarUpdateThread != null)
            {
                this.progressBarUpdateThreadRunning = false;
                this.progressBarUpdateThreadAutoResetEvent.Set();
                this.progressBarUpdateThread = null;
            }
        }
        #endregion

        #region Public Export Utility Function
        /// <summary>
        /// Prepares an H.264/AAC MP4 export from an asset-editing source and returns 0 on success
        /// or the first nonzero code in the chain. The order is: build the storyboard, set up the
        /// writer (codec, file name, render requirements, resolution), set up the exporter, attach
        /// the writer and playlist, then register the progress and finished callbacks.
        /// </summary>
        public unsafe int PrepareToExportH264(CFMediaPlayerPlayListAssetEditingManaged playListAssetEditing, String pathname, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderType, ExportParameters ep)
        {
            Cancelled = false;
            int render_res = 0;
            UInt32 height = 0;
            ExportingFileNameTextBlock.Text = "Exporting " + System.IO.Path.GetFileName(pathname);
            // The optical-flow notice and its learn-more link are shown only when optical flow is
            // enabled; the same flag later selects bilinear rendering.
            OpticalFlowTextBlock.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            OpticalFlowTextBlockLearnMore.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;

            exporter = new CFMediaPlayerExporterManaged();
            exporterEncoderFileWriter = new CFMediaPlayerExporterEncoderFileWriterManaged();

            if (exporter != null && exporterEncoderFileWriter != null)
            {
                if (ep != null)
                {
                 	exportPlayList = new CFMediaPlayerPlayListStoryboardManaged();
                    // The storyboard is rendered at the requested width, height, frame rate/scale
                    // and audio rate; the last argument is fixed at 1.0.
                    render_res = exportPlayList.InitManaged(playListAssetEditing, ep.videoWidth, ep.videoHeight, ep.videoRate, ep.videoScale, ep.audioRate, 1.0);
                    height = ep.videoHeight;
                }
                else
                {
                    // Starting values are kept for any dimension or rate the source queries leave
                    // unchanged; the source's values are read through pointers, which is why this
                    // method is unsafe.
                    UInt32 scale = 30000, playRate = 1001, width = 1920, height2 = 1080;
                    playListAssetEditing.GetFrameDimensions(&width, &height2);
                    playListAssetEditing.GetPlayRateAndScale(&playRate, &scale);
                    height = height2;
                    render_res = exportPlayList.InitManaged(playListAssetEditing, width, height, playRate, scale, 48000, 1.0);
                }

				if (render_res == 0)
				{
					// AVC High 4.1 video with AAC audio. The video bitrate is multiplied by 1000,
					// so for example 8000 becomes 8,000,000. The GOP length comes from the
					// parameters and the audio bitrate is fixed at 192000.
					render_res = exporterEncoderFileWriter.InitManagedToH264MP4((int)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterVideoCodecManaged.kCFMediaPlayerExporterVideoCodec_h264_AVCHigh41, (int)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterAudioCodecManaged.kCFMediaPlayerExporterAudioCodec_mpeg4_AAC, ep.videoBitrate * 1000, ep.gopLength, 192000);
				}
                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.SetFileName(pathname);
                }
                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.SetRenderRequirements((int)renderType);
                }
                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.SetResolution((int)renderRes);
                }
                if (render_res == 0)
                {
                    // Optical flow selects bilinear render quality; otherwise nearest is used.
                    RenderQuality quality = ep.enableOpticalFlow ? RenderQuality.Bilinear : RenderQuality.Nearest;
                    render_res = exporter.InitManaged((int)quality);
                }
                if (render_res == 0)
                {
                    render_res = exporter.SetEncoderFileWriter(exporterEncoderFileWriter);
                }
                if (render_res == 0)
                {
                    render_res = exporter.SetPlayList(exportPlayList);
                }
                if (render_res == 0)
                {
                    // Progress values reach UpdateProgressBarDuringExport, which only stores them
                    // and signals the progress thread.
                    progressBarUpdateDelegate = new CFMediaPlayer_double_ProcedureDelegate(UpdateProgressBarDuringExport);
                    exporter.AddNormalizedExportProgressNotificationRequest(progressBarUpdateDelegate);
                }
                if (render_res == 0)
                {
                    // The finished code reaches ExportTerminated. CurrentExportPath is recorded
                    // only here, at the end of a fully successful chain.
                    exportTerminatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(ExportTerminated);
                    exporter.AddExportFinishedNotificationRequest(exportTerminatedDelegate);
                    CurrentExportPath = pathname;
                }
            }

            // On any failure the exporter and writer are disposed and nulled, so Window_Loaded
            // will close the window without exporting; exportPlayList stays assigned.
            if (render_res != 0)
            {
                if (exporter != null)
                {
                    exporter.Dispose();
                    exporter = null;
                }
                if (exporterEncoderFileWriter != null)
                {
                    exporterEncoderFileWriter.Dispose();
                    exporterEncoderFileWriter = null;
                }
            }
            return render_res;
        }
        /// <summary>
        /// Same H.264 setup as the asset-editing overload, but the source is already a storyboard
        /// playlist.
        /// </summary>
        public int PrepareToExportH264(CFMediaPlayerPlayListStoryboardManaged playList, String pathname, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderType, ExportParameters ep)
        {
            Cancelled = false;
            int render_res = 0;
            UInt32 height = 0;
            ExportingFileNameTextBlock.Text = "Exporting " + System.IO.Path.GetFileName(pathname);
            OpticalFlowTextBlock.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            OpticalFlowTextBlockLearnMore.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            exporter = new CFMediaPlayerExporterManaged();
            exporterEncoderFileWriter = new CFMediaPlayerExporterEncoderFileWriterManaged();

            if (exporter != null && exporterEncoderFileWriter != null)
            {
                if (ep != null)
                {
                    exportPlayList = new CFMediaPlayerPlayListStoryboardManaged();
                    render_res = exportPlayList.InitManaged(playList, ep.videoWidth, ep.videoHeight, ep.videoRate, ep.videoScale, ep.audioRate, 1.0);
                    height = ep.videoHeight;
                }
                else
                {
                    // Without parameters the caller's playlist is used directly rather than a new
                    // storyboard built from it, so the exporter works on the caller's object.
                    exportPlayList = playList;
                }

                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.InitManagedToH264MP4((int)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterVideoCodecManaged.kCFMediaPlayerExporterVideoCodec_h264_AVCHigh41, (int)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterAudioCodecManaged.kCFMediaPlayerExporterAudioCodec_mpeg4_AAC, ep.videoBitrate * 1000, ep.gopLength, 192000);
                }

                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.SetFileName(pathname);
                }
                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.SetRenderRequirements((int)renderType);
                }
                if (render_res == 0)
                {
                    render_res = exporterEncoderFileWriter.SetResolution((int)renderRes);
                }
                if (render_res == 0)
                {
                    RenderQuality quality = ep.enableOpticalFlow ? RenderQuality.Bilinear : RenderQuality.Nearest;
                    render_res = exporter.InitManaged((int)quality);
                }
                if (render_res == 0)
                {
                    render_res = exporter.SetEncoderFileWriter(exporterEncoderFileWriter);
                }
                if (render_res == 0)
                {
                    render_res = exporter.SetPlayList(exportPlayList);
                }
                if (render_res == 0)
                {
                    progressBarUpdateDelegate = new CFMediaPlayer_double_ProcedureDelegate(UpdateProgressBarDuringExport);
                    exporter.AddNormalizedExportProgressNotificationRequest(progressBarUpdateDelegate);
                }
                if (render_res == 0)
                {
                    exportTerminatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(ExportTerminated);
                    exporter.AddExportFinishedNotificationRequest(exportTerminatedDelegate);
                    CurrentExportPath = pathname;
                }
            }

            if (render_res != 0)
            {
                if (exporter != null)
                {
                    exporter.Dispose();
                    exporter = null;
                }
                if (exporterEncoderFileWriter != null)
                {
                    exporterEncoderFileWriter.Dispose();
                    exporterEncoderFileWriter = null;
                }
            }
            return render_res;
        }

        /// <summary>
        /// Prepares a CFHD intermediate export from an asset-editing source. The container comes
        /// from the file extension, and the writer is set up before the storyboard is built, which
        /// is the reverse of the H.264 overloads. It returns 0 or the first nonzero code.
        /// </summary>
        public unsafe int PrepareToExportRalneRioIntermediate(CFMediaPlayerPlayListAssetEditingManaged playListAssetEditing, String pathname, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderType, ExportParameters ep)
        {
            Cancelled = false;
            int render_res = 0;
            ExportingFileNameTextBlock.Text = "Exporting " + System.IO.Path.GetFileName(pathname);
            OpticalFlowTextBlock.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            OpticalFlowTextBlockLearnMore.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            exporter = new CFMediaPlayerExporterManaged();
            exporterEncoderFileWriter = new CFMediaPlayerExporterEncoderFileWriterManaged();

            if (exporter != null && exporterEncoderFileWriter != null)
            {
                // The extension is matched exactly and case-sensitively: ".avi" and ".mov" select
                // a container, while anything else, including ".AVI" or no extension, sets code 1
                // and skips the rest.
                switch (System.IO.Path.GetExtension(pathname))
                {
                    case ".avi":
                        // The quality setting is the parameters' videoQuality cast to int; the
                        // remaining numeric arguments are fixed.
                        render_res = exporterEncoderFileWriter.InitManagedToCFHDIntermediateAVI((Int32)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterVideoCodecManaged.kCFMediaPlayerExporterVideoCodec_CFHD, 0, 0, (int)ep.videoQuality, 16, 2, 1, 1);
                        break;
                    case ".mov":
                        render_res = exporterEncoderFileWriter.InitManagedToCFHDIntermediateMOV((Int32)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterVideoCodecManaged.kCFMediaPlayerExporterVideoCodec_CFHD, 0, 0, (int)ep.videoQuality, 16, 2, 1, 1);
                        break;
                    default:
                        render_res = 1;
                        break;
                }

                if (render_res == 0)
                {
                    if (ep != null)
                    {
                        exportPlayList = new CFMediaPlayerPlayListStoryboardManaged();
                        render_res = exportPlayList.InitManaged(playListAssetEditing, ep.videoWidth, ep.videoHeight, ep.videoRate, ep.videoScale, ep.audioRate, 1.0);
                    }
                    else
                    {
                        // Starting values are used for anything the source queries leave
                        // unchanged; the audio rate is fixed at 48000.
                        UInt32 scale = 30000, playRate = 1001, width = 1920, height = 1080;
                        playListAssetEditing.GetFrameDimensions(&width, &height);
                        playListAssetEditing.GetPlayRateAndScale(&playRate, &scale);

                        render_res = exportPlayList.InitManaged(playListAssetEditing, width, height, playRate, scale, 48000, 1.0);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporterEncoderFileWriter.SetFileName(pathname);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporterEncoderFileWriter.SetRenderRequirements((int)renderType);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporterEncoderFileWriter.SetResolution((int)renderRes);
                    }
                    if (render_res == 0)
                    {
                        RenderQuality quality = ep.enableOpticalFlow ? RenderQuality.Bilinear : RenderQuality.Nearest;
                        render_res = exporter.InitManaged((int)quality);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporter.SetEncoderFileWriter(exporterEncoderFileWriter);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporter.SetPlayList(exportPlayList);
                    }
                    if (render_res == 0)
                    {
                        progressBarUpdateDelegate = new CFMediaPlayer_double_ProcedureDelegate(UpdateProgressBarDuringExport);
                        exporter.AddNormalizedExportProgressNotificationRequest(progressBarUpdateDelegate);
                    }
                    if (render_res == 0)
                    {
                        exportTerminatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(ExportTerminated);
                        exporter.AddExportFinishedNotificationRequest(exportTerminatedDelegate);
                        CurrentExportPath = pathname;
                    }
                }
            }

            if (render_res != 0)
            {
                if (exporter != null)
                {
                    exporter.Dispose();
                    exporter = null;
                }
                if (exporterEncoderFileWriter != null)
                {
                    exporterEncoderFileWriter.Dispose();
                    exporterEncoderFileWriter = null;
                }
            }
            return render_res;
        }

        /// <summary>
        /// CFHD intermediate export from an existing storyboard playlist; it follows the
        /// asset-editing overload step by step.
        /// </summary>
        public int PrepareToExportRalneRioIntermediate(CFMediaPlayerPlayListStoryboardManaged playList, String pathname, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderType, ExportParameters ep)
        {
            Cancelled = false;
            int render_res = 0;
            ExportingFileNameTextBlock.Text = "Exporting " + System.IO.Path.GetFileName(pathname);
            OpticalFlowTextBlock.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            OpticalFlowTextBlockLearnMore.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            exporter = new CFMediaPlayerExporterManaged();
            exporterEncoderFileWriter = new CFMediaPlayerExporterEncoderFileWriterManaged();

            if (exporter != null && exporterEncoderFileWriter != null)
            {
                switch (System.IO.Path.GetExtension(pathname))
                {
                    case ".avi":
                        render_res = exporterEncoderFileWriter.InitManagedToCFHDIntermediateAVI((Int32)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterVideoCodecManaged.kCFMediaPlayerExporterVideoCodec_CFHD, 0, 0, (int)ep.videoQuality, 16, 2, 1, 1);
                        break;
                    case ".mov":
                        render_res = exporterEncoderFileWriter.InitManagedToCFHDIntermediateMOV((Int32)CFMediaPlayerExporterEncoderFileWriterManaged.CFMediaPlayerExporterVideoCodecManaged.kCFMediaPlayerExporterVideoCodec_CFHD, 0, 0, (int)ep.videoQuality, 16, 2, 1, 1);
                        break;
                    default:
                        render_res = 1;
                        break;
                }

                if (render_res == 0)
                {
                    if (ep != null)
                    {
                        exportPlayList = new CFMediaPlayerPlayListStoryboardManaged();
                        render_res = exportPlayList.InitManaged(playList, ep.videoWidth, ep.videoHeight, ep.videoRate, ep.videoScale, ep.audioRate, 1.0);
                    }
                    else
                    {
                        // Without parameters the caller's playlist itself is handed to the
                        // exporter.
                        exportPlayList = playList;
                    }
                    if (render_res == 0)
                    {
                        render_res = exporterEncoderFileWriter.SetFileName(pathname);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporterEncoderFileWriter.SetRenderRequirements((int)renderType);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporterEncoderFileWriter.SetResolution((int)renderRes);
                    }
                    if (render_res == 0)
                    {
                        RenderQuality quality = ep.enableOpticalFlow ? RenderQuality.Bilinear : RenderQuality.Nearest;
                        render_res = exporter.InitManaged((int)quality);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporter.SetEncoderFileWriter(exporterEncoderFileWriter);
                    }
                    if (render_res == 0)
                    {
                        render_res = exporter.SetPlayList(exportPlayList);
                    }
                    if (render_res == 0)
                    {
                        progressBarUpdateDelegate = new CFMediaPlayer_double_ProcedureDelegate(UpdateProgressBarDuringExport);
                        exporter.AddNormalizedExportProgressNotificationRequest(progressBarUpdateDelegate);
                    }
                    if (render_res == 0)
                    {
                        exportTerminatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(ExportTerminated);
                        exporter.AddExportFinishedNotificationRequest(exportTerminatedDelegate);
                        CurrentExportPath = pathname;
                    }
                }
            }

            if (render_res != 0)
            {
                if (exporter != null)
                {
                    exporter.Dispose();
                    exporter = null;
                }
                if (exporterEncoderFileWriter != null)
                {
                    exporterEncoderFileWriter.Dispose();
                    exporterEncoderFileWriter = null;
                }
            }
            return render_res;
        }

        /// <summary>
        /// Prepares an animated GIF export from an asset-editing source. A managed GIF writer is
        /// wrapped in the .NET stub writer, and the per-frame delay comes from the storyboard's
        /// frame rate. Unlike the other overloads, this one leaves the file-name text and the
        /// optical-flow notice as they are.
        /// </summary>
        public unsafe int PrepareToExportGIF(CFMediaPlayerPlayListAssetEditingManaged playListAssetEditing, String pathname, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderType, ExportParameters ep)
        {
            Cancelled = false;
            int render_res = 0;

            exporter = new CFMediaPlayerExporterManaged();
            exporterEncoderFileWriterDotNetStub = new CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged();

             if (exporter != null && exporterEncoderFileWriterDotNetStub != null)
             {
                 // The stub is set up before the GIF object is attached to it with SetStubObject.
                 exporterEncoderFileWriterDotNetStub.InitManaged();

                 exportPlayList = new CFMediaPlayerPlayListStoryboardManaged();
                 render_res = exportPlayList.InitManaged(playListAssetEditing, ep.videoWidth, ep.videoHeight, ep.videoRate, ep.videoScale, ep.audioRate, 1.0);

                 if (render_res == 0)
                 {
                    UInt32 playRate2, scale2;
                    // The rate and scale are read back from the built storyboard, so the delay
                    // reflects the rate it was actually given.
                    exportPlayList.GetPlayRateAndScale(&playRate2, &scale2);

                    CFMediaPlayerExporterEncoderFileWriterGIF exporterGif = new CFMediaPlayerExporterEncoderFileWriterGIF();
                    if (exporterGif == null)
                    {
                        render_res = 1;
                    }
                    else
                    {
                        // GIF doesn't care about GOP since it's a full frame type
                        exporterGif.FileName = pathname;
                        // The delay is playRate/scale seconds in milliseconds, truncated. For
                        // example, playRate 1001 and scale 30000 give 0.033366 s, and 33.366 ms
                        // truncates to 33.
                        exporterGif.DelayMilliseconds = (int)(((double)playRate2 / (double)scale2) * 1000.0);
                        exporterGif.Loop = ep.loopGIF;

                        // The GIF object becomes the stub's target; the stub then gets the same
                        // file name and settings the other writers get.
                        render_res = exporterEncoderFileWriterDotNetStub.SetStubObject(exporterGif);
                        if (render_res == 0)
                        {
                            render_res = exporterEncoderFileWriterDotNetStub.SetFileName(pathname);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporterEncoderFileWriterDotNetStub.SetRenderRequirements((int)renderType);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporterEncoderFileWriterDotNetStub.SetResolution((int)renderRes);
                        }
                        if (render_res == 0)
                        {
                            // The exporter is set up without a render-quality argument, unlike the
                            // H.264 and CFHD paths.
                            render_res = exporter.InitManaged();
                        }
                        if (render_res == 0)
                        {
                            // The stub is attached through its own setter;
                            // exporterEncoderFileWriter stays null for GIF exports.
                            render_res = exporter.SetEncoderFileWriterDotNetStub(exporterEncoderFileWriterDotNetStub);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporter.SetPlayList(exportPlayList);
                        }
                        if (render_res == 0)
                        {
                            progressBarUpdateDelegate = new CFMediaPlayer_double_ProcedureDelegate(UpdateProgressBarDuringExport);
                            exporter.AddNormalizedExportProgressNotificationRequest(progressBarUpdateDelegate);
                        }
                        if (render_res == 0)
                        {
                            exportTerminatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(ExportTerminated);
                            exporter.AddExportFinishedNotificationRequest(exportTerminatedDelegate);
                            CurrentExportPath = pathname;
                        }
                    }
                }
            }
            if (render_res != 0)
            {
                if (exporter != null)
                {
                    exporter.Dispose();
                    exporter = null;
                }
                if (exporterEncoderFileWriterDotNetStub != null)
                {
                    exporterEncoderFileWriterDotNetStub.Dispose();
                    exporterEncoderFileWriterDotNetStub = null;
                }
            }
            return render_res;
        }

        /// <summary>
        /// GIF export from a storyboard playlist. Unlike the other storyboard overloads, it always
        /// builds a new storyboard from the caller's playlist, since the parameters' size and rates
        /// are always applied.
        /// </summary>
        public unsafe int PrepareToExportGIF(CFMediaPlayerPlayListStoryboardManaged playList, String pathname, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderType, ExportParameters ep)
        {
            Cancelled = false;
            int render_res = 0;
            ExportingFileNameTextBlock.Text = "Exporting " + System.IO.Path.GetFileName(pathname);
            OpticalFlowTextBlock.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            OpticalFlowTextBlockLearnMore.Visibility = ep.enableOpticalFlow ? Visibility.Visible : Visibility.Collapsed;
            exporter = new CFMediaPlayerExporterManaged();
            exporterEncoderFileWriterDotNetStub = new CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged();

            if (exporter != null && exporterEncoderFileWriterDotNetStub != null)
            {
                exporterEncoderFileWriterDotNetStub.InitManaged();

                exportPlayList = new CFMediaPlayerPlayListStoryboardManaged();
                render_res = exportPlayList.InitManaged(playList, ep.videoWidth, ep.videoHeight, ep.videoRate, ep.videoScale, ep.audioRate, 1.0);

                if (render_res == 0)
                {
                    UInt32 playRate2, scale2;
                    exportPlayList.GetPlayRateAndScale(&playRate2, &scale2);

                    CFMediaPlayerExporterEncoderFileWriterGIF exporterGif = new CFMediaPlayerExporterEncoderFileWriterGIF();
                    if (exporterGif == null)
                    {
                        render_res = 1;
                    }
                    else
                    {
                        // GIF doesn't care about GOP since it's a full frame type
                        exporterGif.FileName = pathname;
                        exporterGif.DelayMilliseconds = (int)(((double)playRate2 / (double)scale2) * 1000.0);
                        exporterGif.Loop = ep.loopGIF;

                        render_res = exporterEncoderFileWriterDotNetStub.SetStubObject(exporterGif);
                        if (render_res == 0)
                        {
                            render_res = exporterEncoderFileWriterDotNetStub.SetFileName(pathname);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporterEncoderFileWriterDotNetStub.SetRenderRequirements((int)renderType);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporterEncoderFileWriterDotNetStub.SetResolution((int)renderRes);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporter.InitManaged();
                        }
                        if (render_res == 0)
                        {
                            render_res = exporter.SetEncoderFileWriterDotNetStub(exporterEncoderFileWriterDotNetStub);
                        }
                        if (render_res == 0)
                        {
                            render_res = exporter.SetPlayList(exportPlayList);
                        }
                        if (render_res == 0)
                        {
                            progressBarUpdateDelegate = new CFMediaPlayer_double_ProcedureDelegate(UpdateProgressBarDuringExport);
                            exporter.AddNormalizedExportProgressNotificationRequest(progressBarUpdateDelegate);
                        }
                        if (render_res == 0)
                        {
                            exportTerminatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(ExportTerminated);
                            exporter.AddExportFinishedNotificationRequest(exportTerminatedDelegate);
                            CurrentExportPath = pathname;
                        }
                    }
                }
            }

            if (render_res != 0)
            {
                if (exporter != null)
                {
                    exporter.Dispose();
                    exporter = null;
                }
                if (exporterEncoderFileWriterDotNetStub != null)
                {
                    exporterEncoderFileWriterDotNetStub.Dispose();
                    exporterEncoderFileWriterDotNetStub = null;
                }
            }
            return render_res;
        }
        /// <summary>
        /// Shows only the file-name part of the given path, as the Prepare overloads do.
        /// </summary>
        public void SetExportingFileName(string filename)
        {
            ExportingFileNameTextBlock.Text = "Exporting " + System.IO.Path.GetFileName(filename);
        }
        #endregion

        #region Callback Functions

        /// <summary>
        /// Starts a process whose file name is the help page address.
        /// </summary>
        void OpticalFlowTextBlockLearnMore_MouseDown(object sender, EventArgs e)
        {
            Process opticalFlowHelp = new Process();
            opticalFlowHelp.StartInfo.FileName = "http://support.vendor.example/articles/what-is-studio-flux-and-how-does-it-work?from=studio25";
            opticalFlowHelp.Start();
        }

        /// <summary>
        /// Sets the flag even when no session exists. The window is not closed here;
        /// ExportTerminated closes it for any finished code, including Cancelled.
        /// </summary>
        private void CancelExportButton_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;

            // CancelExport is requested only when an exporter and one kind of writer are present.
            if (exporter == null || (exporterEncoderFileWriter == null && exporterEncoderFileWriterDotNetStub == null))
                return;
            
            exporter.CancelExport();
        }

        /// <summary>
        /// Called by the exporter with a normalized fraction, for example 0.457, which the progress
        /// thread shows as bar value 0.457 and text "45%". The value is stored before the signal so
        /// the woken thread reads the new value.
        /// </summary>
        public void UpdateProgressBarDuringExport(double p)
        {
            this.progress = p;

            if (progressBarUpdateThreadAutoResetEvent != null)
            {
                this.progressBarUpdateThreadAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Handles the exporter's finished code. Success logs the duration and records a side-car
        /// file, CouldNotBeginExport and other errors show a message, and Cancelled does nothing
        /// extra. Every code then removes the memory pressure and closes the window.
        /// </summary>
        public void ExportTerminated(UInt32 code)
        {
            switch (code)
            {
                case (uint)CFMediaPlayerExporterManaged.CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_Success:
                    exportEnd = DateTime.Now;
                    TimeSpan exportDuration = exportEnd - exportStart;
                    Console.WriteLine("**************** Export Duration: " + exportDuration.ToString() + " *******************");

                    try{
                        // A side-car file is written only if the exported file exists and the
                        // side-car directory is usable.
                        if (System.IO.File.Exists(CurrentExportPath))
                        {
                            if (Directory.Exists(SideCarDirectoryPath))
                            {
                                // Each side-car file gets a new GUID name, so exports never
                                // overwrite one another's records. The file holds one line: the
                                // exported path.
                                Guid guid = Guid.NewGuid();
                                string sideCarFilename = guid.ToString() + ".gdascfile";
                                FileStream sideCarFile = System.IO.File.Create(System.IO.Path.Combine(SideCarDirectoryPath, sideCarFilename));
                                StreamWriter sideCarFileStream = new StreamWriter(sideCarFile);

                                sideCarFileStream.WriteLine(CurrentExportPath);
                                sideCarFileStream.Close();

                                // LaunchGDA runs inside the try, so a registry or process-start
                                // exception is caught and logged along with file errors.
                                LaunchGDA();
                            }
                        }
                        else
                        {
                            Console.WriteLine("Export succeeded but exported file path is invalid.");
                        }
                    }
                    catch(Exception) {
                        Console.WriteLine("Unable to write side car file.");
                    }

                    break;
                case (uint)CFMediaPlayerExporterManaged.CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_CouldNotBeginExport:
                    MessageBox.Show("Export could not start. If using Intel Integrated Graphics, please ensure your drivers are up-to-date.");
                    break;
                case (uint)CFMediaPlayerExporterManaged.CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_Cancelled:
                    break;
                default:
                    // The message box is raised on the window's dispatcher thread, and Invoke
                    // waits for it to be dismissed.
                    if (this.Dispatcher.CheckAccess())
                    {
                        MessageBox.Show(this, "An error occurred during export - code:" + code.ToString(), "Export Error", MessageBoxButton.OK);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => {
                                MessageBox.Show(this, "An error occurred during export - code:" + code.ToString(), "Export Error", MessageBoxButton.OK);
                        }));
                    }
                    break;
            }

            // Removes the 2 GiB added in Window_Loaded.
            GC.RemoveMemoryPressure(1024L * 1024L * 1024L);
            GC.RemoveMemoryPressure(1024L * 1024L * 1024L);

            // Close runs on a new thread that marshals it to the dispatcher, so Window_Closing,
            // which disposes the exporter, does not run inside the exporter's own callback. This
            // method returns without waiting for that.
            terminateExportSessionThread = new Thread(new ThreadStart(TerminateExportSessionThreadProc));
            terminateExportSessionThread.SetApartmentState(System.Threading.ApartmentState.STA);
            terminateExportSessionThread.Start();
            exportPlayList = null;
        }

        /// <summary>
        /// On this new thread CheckAccess is false, so Close is invoked on the window's dispatcher
        /// and the thread waits for it.
        /// </summary>
        private void TerminateExportSessionThreadProc()
        {
            if (this.Dispatcher.CheckAccess())
            {
                Close();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    Close();
                }));
            }
        }

        /// <summary>
        /// Loops once per signal: it waits, exits if closing cleared the flag, then copies the
        /// newest progress into the bar and the percent text.
        /// </summary>
        private void ProgressBarUpdateThreadProc()
        {
       
            while (progressBarUpdateThreadRunning == true)
            {
                this.progressBarUpdateThreadAutoResetEvent.WaitOne();

                // The flag is checked again after waking, because Window_Closing also signals the
                // event to end the thread.
                if (!this.progressBarUpdateThreadRunning)
                {
                    return;
                }

                // The value is copied once so the bar and the text show the same number even if
                // the callback writes a newer one meanwhile.
                double p = this.progress;

                // This thread is not the dispatcher thread, so the update is marshalled with
                // Invoke, which waits until the UI applies it.
                if (PercentCompleteBar.Dispatcher.CheckAccess())
                {
                    PercentCompleteBar.Value = p;
                }
                else
                {
                    PercentCompleteBar.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        PercentCompleteBar.Value = p;
                    }));
                }

                if (PercentCompleteText.Dispatcher.CheckAccess())
                {
                    // The percentage is truncated, not rounded: 0.999 shows as "99%".
                    PercentCompleteText.Text = ((int)(p * 100.0)).ToString() + "%";
                }
                else
                {
                    PercentCompleteText.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        PercentCompleteText.Text = ((int)(p * 100.0)).ToString() + "%";
                    }));
                }
            }
        }
        #endregion
    
        /// <summary>
        /// Reads an install directory from a string value under a HKEY_LOCAL_MACHINE key, using the
        /// 64-bit registry view, and starts a fixed executable in it. It returns silently if the
        /// key or value cannot be read.
        /// </summary>
        private void LaunchGDA()
        {
            UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
            Int32 returnValue = 0;
            UInt32 hresult = RegOpenKeyEx(HKEY_LOCAL_MACHINE,
                @"SOFTWARE\JalteTor\InstallSpots", 0, ((0x0001 /* KEY_QUERY_VALUE */) | (0x0100 /* KEY_WOW64_64KEY */)), out returnValue);

            if (hresult != 0)
                return;

            UInt32 lpType = 0;
            UInt32 lpcbData = 0;
            IntPtr buffer = IntPtr.Zero;

            // With a zero buffer this call only fills lpcbData with the value's size in bytes,
            // which sizes the allocation below.
            Int32 answer = RegQueryValueEx(returnValue, "JalteTorDesktopApp", 0, ref lpType, buffer, ref lpcbData);
            if (answer != 0)
                return;

            buffer = Marshal.AllocHGlobal((Int32)lpcbData);
            answer = RegQueryValueEx(returnValue, "JalteTorDesktopApp", 0, ref lpType, buffer, ref lpcbData);

            if (answer != 0)
                return;

            // The data is read as a UTF-16 string up to its terminator.
            string str = Marshal.PtrToStringUni(buffer);
            ProcessStartInfo start = new ProcessStartInfo();
            // The executable name is appended directly, so the stored directory must end with a
            // path separator. For example, a value ending in "\Apps\" yields that folder plus the
            // executable name.
            start.WorkingDirectory = str;
            start.FileName = str + "Quik.exe";
            
            Process.Start(start);

            // The unmanaged buffer is freed only after the process has been started.
            Marshal.FreeHGlobal(buffer);
        }
            
        /// <summary>
        /// Lets the user move the window by pressing the left mouse button anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }
    }
}
