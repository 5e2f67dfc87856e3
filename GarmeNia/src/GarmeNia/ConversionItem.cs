/*
 * Models one queued video conversion job for a WPF list: the input file or left/right pair, the
 * output path, in and out points, per-job Settings, and the job's status and progress. Every
 * constructor sets the file names and trim points and then calls InitProps. InitProps either
 * copies size, rate, duration and thumbnail from a source ImportItem or probes the file through
 * UpdateThumbnail. Setters raise PropertyChanged for their own name and for each derived display
 * property, such as timecodes, status text and the Can* flags, so bound views refresh. WriteToXml
 * saves the job as a plist-style dict whose key names match the fields the SerialConversionItem
 * constructor reads back.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using System.Xml;
using System.Windows.Media;
using VelsaDex;

namespace GarmeNia
{
	public class ConversionItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string _errorMsg = "";
        /// <summary>
        /// Setting this raises only statusTooltipString, the bound property derived from it; no
        /// notification is raised for errorMsg itself.
        /// </summary>
        public string errorMsg { get { return _errorMsg; } set { _errorMsg = value; OnPropertyChanged("statusTooltipString"); } }

        /// <summary>
        /// The progress element is Visible only while the job is Processing. Using Hidden rather
        /// than Collapsed keeps its layout space reserved.
        /// </summary>
        public Visibility progressVisibility
        {
            get
            {
                if (status != MuxStatus.Processing)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

		/// <summary>
		/// WriteToXml stores these members' integer values (Waiting 0 through Error 4), and the
		/// SerialConversionItem constructor casts them back. Reordering the members therefore
		/// changes the meaning of saved jobs.
		/// </summary>
		public enum MuxStatus
		{
			Waiting,
			Processing,
			Complete,
			Canceled,
			Error,
		};
		
		private MuxStatus _status;
		public ImportItem sourceItem;

		public string _fileNameL = "";
		/// <summary>
		/// Starts as an empty string rather than null because the fileNameL setter runs
		/// UpdateThumbnail, which reads fileNameR, before any constructor has assigned it.
		/// </summary>
		public string _fileNameR = "";
		public string _fileNameOut = "";

        /// <summary>
        /// Every property derived from status is re-announced here. A new status-dependent property
        /// needs its own OnPropertyChanged call added to this list.
        /// </summary>
        public MuxStatus status { get { return _status; } set 
		{
			_status = value;
			OnPropertyChanged("status");
			OnPropertyChanged("statusString");
            OnPropertyChanged("progressVisibility");
            OnPropertyChanged("CanReset");
            OnPropertyChanged("CanRestart");
            OnPropertyChanged("CanStart");
            OnPropertyChanged("CanRemove");
            OnPropertyChanged("CanModify");
        }}
        public string statusString
        {
            get 
            {
                switch (status)
                {
                    case MuxStatus.Waiting:
                        return "WAITING";
                    case MuxStatus.Processing:
                        return "PROCESSING";
                    case MuxStatus.Complete:
                        return "COMPLETE";
                    case MuxStatus.Canceled:
                        return "CANCELED";
                    case MuxStatus.Error:
                        return "ERROR";
                    default:
                        // This branch is reached only when an integer cast into MuxStatus matches
                        // no member, such as a status value restored from a saved file.
                        return "Unknown";
                }
            }
        }

        public string statusTooltipString
        {
            get 
            {
                if (errorMsg != "")
                {
                    return errorMsg;
                }
                else
                {
                    // Returns null rather than empty text, so a bound tooltip has no content when
                    // there is no error.
                    return null;
                }
                
            }
        }

        /// <summary>
        /// UpdateThumbnail reads fileNameR for metadata, so a probe triggered here before fileNameR
        /// is set works on the old or empty right name. The constructors call InitProps afterwards
        /// to probe again.
        /// </summary>
        public string fileNameL{ get { return _fileNameL; }  set
        { 
			_fileNameL = value;
			UpdateThumbnail();
            OnPropertyChanged("fileNameL");
            OnPropertyChanged("inputNames");
            OnPropertyChanged("clipName");
        }}

        /// <summary>
        /// Unlike fileNameL, this setter does not refresh the thumbnail or clipName.
        /// </summary>
        public string fileNameR{ get { return _fileNameR; }  set
        { 
			_fileNameR = value;
            OnPropertyChanged("fileNameR");
            OnPropertyChanged("inputNames");
        }}

        /// <summary>
        /// Shows both names only for a two-file stereo pair. A single file carrying two video
        /// streams also counts as 3D, but it is listed under its one name.
        /// </summary>
        public string inputNames { get { if ((is3D) && (videoChannels != 2)) {return "Left: "+fileNameL+"\nRight: "+fileNameR;} else {return fileNameL;} } }

        public string fileNameOut { get { return _fileNameOut; } 
                set 
                    { 
                        _fileNameOut = value; 
                        OnPropertyChanged("fileNameOut"); 
                        OnPropertyChanged("flieNameOutShort");
                        OnPropertyChanged("CanReveal");
                    } 
        }
        /// <summary>
        /// The name is kept as spelled because the fileNameOut setter raises change notifications
        /// under this same spelling.
        /// </summary>
        public string flieNameOutShort { get { return Path.GetFileName(fileNameOut); } }

        /// <summary>
        /// This default holds until a probe or a source item supplies the real rate.
        /// UpdateThumbnail also forces still-image sequences to this value.
        /// </summary>
        public double _videoFrameRate = 29.97;

        public int videoWidth { get; set; }
        public int videoHeight { get; set; }
        public uint videoChannels { get; set; }

        public double videoFrameRate
        {
            get
            {
                return _videoFrameRate;
            }
            set
            {
                _videoFrameRate = value;
                OnPropertyChanged("videoFrameRate");
                OnPropertyChanged("inPointTimecode");
                OnPropertyChanged("outPointTimecode");
                OnPropertyChanged("durationString");
            }
        }
        
        public ulong videoTimecode {get; set;}
        public ulong videoTimecodeBase { get; set; }
        public bool progressive { get; set; }
        
		public TimeSpan videoDuration {get; set;}

		public TimeSpan _inPoint;
        public TimeSpan inPoint { get { return _inPoint; } set { _inPoint = value; UpdateThumbnail(); OnPropertyChanged("inPoint"); OnPropertyChanged("inPointTimecode"); OnPropertyChanged("durationString"); } }
		public TimeSpan _outPoint;
        public TimeSpan outPoint { get { return _outPoint; } set { _outPoint = value; OnPropertyChanged("outPoint"); OnPropertyChanged("outPointTimecode"); OnPropertyChanged("durationString"); } }
		public ulong _framesSinceMidnight;
        /// <summary>
        /// inPoint and outPoint do not change here. They are announced again so views refresh them
        /// together with the timecodes, which depend on this offset.
        /// </summary>
        public ulong framesSinceMidnight { get { return _framesSinceMidnight; } set { _framesSinceMidnight = value; OnPropertyChanged("inPoint"); OnPropertyChanged("inPointTimecode"); OnPropertyChanged("outPoint"); OnPropertyChanged("outPointTimecode"); OnPropertyChanged("durationString"); } }
		public string inPointTimecode { get { return Utils.GetTimecodeFromMilliseconds(inPoint.TotalMilliseconds, videoFrameRate, framesSinceMidnight); } }
		public string outPointTimecode { get { return Utils.GetTimecodeFromMilliseconds(outPoint.TotalMilliseconds, videoFrameRate, framesSinceMidnight); } }
		public ulong lastPosition {get; set;}
		/// <summary>
		/// Passes zero as the midnight offset, so the result is an elapsed length rather than a
		/// time of day. For example, an in point of 10 s and an out point of 25 s hand a 15-second
		/// span to the formatter.
		/// </summary>
		public string durationString { get { return (Utils.GetTimecodeFromMilliseconds((outPoint - inPoint).TotalMilliseconds, videoFrameRate, 0)); } }
		
		public double _percentComplete;
		public double percentComplete { get { return _percentComplete; } set { _percentComplete = value; OnPropertyChanged("percentComplete"); OnPropertyChanged("progressString"); } }
		/// <summary>
		/// The cast truncates toward zero, so 99.9 shows as "99%" until percentComplete reaches
		/// 100.
		/// </summary>
		public string progressString { get { return ((int)_percentComplete).ToString() + "%"; } }

        /// <summary>
        /// Any format other than F_AVI, including F_MOV, yields ".mov".
        /// </summary>
        public string fileExtension { get { if (mySettings.format == FileFormat.F_AVI) { return ".avi"; } 
                                            else { return ".mov"; } } }
        public string clipName { get { return Path.GetFileName(fileNameL); } }

        public System.Windows.Controls.Image videoThumbnail;
        public bool alreadyAdded;
        public ImageSource thumbnailImage { get { return videoThumbnail.Source; } }
        /// <summary>
        /// Writes straight into mySettings and announces rotationAngle, which is derived from the
        /// same flag: 180 when flipped, 0 otherwise.
        /// </summary>
        public bool flipped { get { return mySettings.bFlipImage; } set { mySettings.bFlipImage = value; OnPropertyChanged("rotationAngle"); } }
        public double rotationAngle { get { if (mySettings.bFlipImage) { return 180; } else { return 0; } } }
        public string stereoStatus { get { if (is3D) {return "3D";} else {return "2D";} } }

        public float[] videoColorMatrix = new float[12];
        public float[] videoWhiteBalance = new float[4];
        public System.Windows.Media.Brush backgroundBrush { get; set; }
        public System.Windows.Media.Brush fontColorBrush { get; set; }
        public System.Windows.Media.Brush mainFontColorBrush { get; set; }
        public System.Windows.Media.Brush secondaryFontColorBrush { get; set; }

        public bool isJalteTor { get; set; }
        /// <summary>
        /// True when the two input files differ or when one file's probe found two video streams.
        /// One file with one stream is 2D.
        /// </summary>
        public bool is3D { get { return ((fileNameL != fileNameR) || (videoChannels == 2)); } }
        /// <summary>
        /// 4:3 frames get the wider left margin, for example 1440x1080 because 1440*3 == 1080*4.
        /// These frames also get the narrower 96-pixel thumbnail.
        /// </summary>
        public Thickness thumbnailMargin { get { if ((videoHeight*4) == (videoWidth*3)) return new Thickness(24,8,0,12); else return new Thickness(8,8,0,12); } }

        /// <summary>
        /// This is a per-job copy. UpdateSettings and the SerialConversionItem constructor copy
        /// values into it field by field rather than replacing the object.
        /// </summary>
        public Settings mySettings = new Settings();

        //Button text color and selection bools for columns view
        public bool CanReset { get { return ((status != MuxStatus.Processing) && (status != MuxStatus.Waiting)); } }
        /// <summary>
        /// Both CanReset and CanRestart are true only for Complete, Canceled and Error, meaning the
        /// job is neither queued nor running.
        /// </summary>
        public bool CanRestart{ get { return ((status != MuxStatus.Processing) && (status != MuxStatus.Waiting)); } }
        public bool CanStart { get { return (status == MuxStatus.Waiting); } }
        public bool CanRemove { get { return (status != MuxStatus.Processing); } }
        public bool CanModify { get { return (status != MuxStatus.Processing); } }
        /// <summary>
        /// Checks the disk on every read, and it is re-announced only when fileNameOut is set.
        /// </summary>
        public bool CanReveal { get { return (System.IO.File.Exists(fileNameOut)); } }


        /// <summary>
        /// Builds one line per setting, and the last line has no trailing newline. The source rate
        /// uses the format "00.00fps", so 29.97 shows as "29.97fps" and 5 as "05.00fps".
        /// </summary>
        public string conversionDetailsString { get 
        {  
           string outputString = "";
           if (mySettings.bScale) { outputString = outputString + "Frame size: Scale to " + mySettings.newDimensionsString + "\n"; }
           else {outputString = outputString + "Frame size: Maintain Source ("+videoWidth+"x"+videoHeight+")\n";}
           if (mySettings.bOverrideRate) {outputString = outputString + "Frame rate: Change to " + mySettings.newRate + "fps\n";}
           else {outputString= outputString + "Frame rate: Maintain Source (" + videoFrameRate.ToString("00.00fps") + ")\n";}
           if (mySettings.bLeftEyeAudio) {outputString = outputString + "Audio source: Left Eye\n";}
           else {outputString = outputString + "Audio source: Right Eye\n";}
           if (mySettings.bFlipImage) { outputString = outputString + "Image flipped: Yes"; }
           else {outputString = outputString + "Image flipped: No";}
            return outputString;
            
        } 
        }

        /// <summary>
        /// In the trim-point constructors, InitProps runs after inPoint is set, so a nonzero in
        /// point makes it probe the file for a thumbnail at that frame instead of copying the
        /// source item's. lastPosition is computed only after InitProps because it needs the probed
        /// videoFrameRate.
        /// </summary>
        public ConversionItem(ImportItem source, string _fnameOut, TimeSpan _in, TimeSpan _out, ulong _framesSinceMidnight)
        {
            sourceItem = source;
            fileNameL = sourceItem.fileNameL;
            fileNameR = sourceItem.fileNameR;
            fileNameOut = _fnameOut;
            inPoint = _in;
            outPoint = _out;
            framesSinceMidnight = _framesSinceMidnight;
            InitProps();
            lastPosition = (ulong)Utils.MillisecondsToFrames(_in.TotalMilliseconds, videoFrameRate);
            status = MuxStatus.Waiting;
            percentComplete = 0;
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }
        public ConversionItem(string _fnameL, string _fnameR, string _fnameOut, TimeSpan _in, TimeSpan _out, ulong _framesSinceMidnight)
        {
            fileNameL = _fnameL;
            fileNameR = _fnameR;
            fileNameOut = _fnameOut;
            inPoint = _in;
            outPoint = _out;
            framesSinceMidnight = _framesSinceMidnight;
            InitProps();
            lastPosition = (ulong)Utils.MillisecondsToFrames(_in.TotalMilliseconds, videoFrameRate);
            status = MuxStatus.Waiting;
            percentComplete = 0;
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }
        /// <summary>
        /// The single input is stored as both the left and right name, so is3D here depends only on
        /// the stream count.
        /// </summary>
        public ConversionItem(string _fnameIn, string _fnameOut, TimeSpan _in, TimeSpan _out, ulong _framesSinceMidnight)
        {
            fileNameL = _fnameIn;
            fileNameR = _fnameIn;
            fileNameOut = _fnameOut;
            inPoint = _in;
            outPoint = _out;
            framesSinceMidnight = _framesSinceMidnight;
            InitProps();
            lastPosition = (ulong)Utils.MillisecondsToFrames(_in.TotalMilliseconds, videoFrameRate);
            status = MuxStatus.Waiting;
            percentComplete = 0;
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        /// <summary>
        /// In the whole-clip constructors, outPoint is set after InitProps because videoDuration is
        /// known only once the source item or the probe has supplied it.
        /// </summary>
        public ConversionItem(ImportItem source, string _fnameOut)
        {
            sourceItem = source;
            fileNameL = sourceItem.fileNameL;
            fileNameR = sourceItem.fileNameR;
            fileNameOut = _fnameOut;
            inPoint = new TimeSpan(0);
            InitProps();
            outPoint = videoDuration;
            status = MuxStatus.Waiting;
            percentComplete = 0;
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        public ConversionItem(string _fname, string _fnameOut)
        {
            fileNameL = _fname;
            fileNameR = _fname;
            fileNameOut = _fnameOut;
            inPoint = new TimeSpan(0);
            InitProps();
            outPoint = videoDuration;
            status = MuxStatus.Waiting;
            percentComplete = 0;
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        public ConversionItem(string _fnameL, string _fnameR, string _fnameOut)
        {
            fileNameL = _fnameL;
            fileNameR = _fnameR;
            fileNameOut = _fnameOut;
            inPoint = new TimeSpan(0);
            InitProps();
            outPoint = videoDuration;
            status = MuxStatus.Waiting;
            percentComplete = 0;
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        public ConversionItem(SerialConversionItem item)
        {
            // A one-entry Path array means a single-file job, so the right name repeats the left.
            fileNameL = item.source.Path[0];
            if (item.source.Path.Length > 1) { fileNameR = item.source.Path[1]; }
            else {fileNameR = fileNameL;}
            fileNameOut = item.destinationpath;
            SetSource(new ImportItem(item.source));

            // Frame numbers are converted back using the source file's frame rate, which is the
            // rate WriteToXml writes them at.
            inPoint = TimeSpan.FromMilliseconds(Utils.FramesToMilliseconds(item.inframe,item.source.framerate));
            outPoint = TimeSpan.FromMilliseconds(Utils.FramesToMilliseconds(item.outframe, item.source.framerate));

            
            lastPosition = item.lastposition;
            InitProps();

            status = (MuxStatus)item.status;
            // A job saved while Processing is restored as Waiting, because nothing is converting
            // it after reload.
            if (status == MuxStatus.Processing) { status = MuxStatus.Waiting; }
            percentComplete = 0;

            //Copy over settings
            mySettings.quality = item.quality;
            mySettings.bFlipImage=item.flipped;
            mySettings.bLeftEyeAudio=item.lefteyeaudio;
            // The override and scale flags are not stored, so they are inferred: a target rate or
            // size that differs from the source's means it was changed.
            mySettings.bOverrideRate=(item.source.framerate != item.framerate);
            mySettings.newRate=(float)item.framerate;
            mySettings.bScale = ((item.source.width != item.width) || item.source.height != item.height);
            mySettings.newHeight=item.height;
            mySettings.newWidth=item.width;
            // Overwriting is always turned on for restored jobs.
            mySettings.bOverwriteExisting=true;
            mySettings.format=(FileFormat)item.format;  //.MOV=1, .AVI=0
            mySettings.bProgressive = item.progressive;
            mySettings.bDeinterlace = item.deinterlace;
            mySettings.bRemovePulldown = item.removePulldown;
            mySettings.bVideoToTimelapse = item.videoToTimelapse;
            mySettings.dropFrames = item.dropFrames;
            mySettings.bFrameBlend = item.blendFrames;
            mySettings.bDeflicker = item.deflicker;
            mySettings.bAutoDevelop = item.autodevelop;
            mySettings.lensCorrectMode = item.lensCorrectMode;
            mySettings.lensCorrectFOV = item.lensCorrectFOV;
            mySettings.bBlackLevel = item.bBlackLevel;
            mySettings.bDenoiseLevel = item.bDenoiseLevel;
            mySettings.bCrop = item.bCrop;
            mySettings.blackLevel = item.blackLevel;
            mySettings.denoiseLevel = item.denoiseLevel;
            mySettings.encodingCurve = item.encodingCurve;
            mySettings.decodingCurve = item.decodingCurve;
            mySettings.x = item.x;
            mySettings.y = item.y;
            mySettings.w = item.w;
            mySettings.h = item.h;

            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        public void SetSource(ImportItem source)
        {
            sourceItem = source;
        }

        public void UpdateSettings(Settings newSet)
        {
            mySettings.quality=newSet.quality;
            mySettings.bLeftEyeAudio=newSet.bLeftEyeAudio;
            mySettings.bOverrideRate=newSet.bOverrideRate;
            mySettings.bScale = newSet.bScale;
            mySettings.newRate=newSet.newRate;
            mySettings.newScaleIndex = newSet.newScaleIndex;
            mySettings.newWidth=newSet.newWidth;
            mySettings.newHeight=newSet.newHeight;
            mySettings.newHeight=newSet.newHeight;
            mySettings.bFlipImage=newSet.bFlipImage;
            mySettings.bMaintainPitch = newSet.bMaintainPitch;
            mySettings.rateIndex=newSet.rateIndex;
            mySettings.format=newSet.format;

            // Only ".avi" and ".mov" names, compared case-insensitively, are renamed to match the
            // new format, and any other extension is left unchanged. For example, "clip.AVI" with
            // F_MOV becomes "clip.mov". Assigning through the fileNameOut setter re-announces the
            // output name and CanReveal.
            String currentfileExtension = Path.GetExtension(fileNameOut);
            if (currentfileExtension.Equals(".avi", StringComparison.OrdinalIgnoreCase))
            {
                if (mySettings.format == FileFormat.F_MOV)
                {
                    fileNameOut = Path.ChangeExtension(fileNameOut, ".mov"); 
                }
            }
            else if (currentfileExtension.Equals(".mov", StringComparison.OrdinalIgnoreCase))
            {
                if (mySettings.format == FileFormat.F_AVI)
                {
                    fileNameOut = Path.ChangeExtension(fileNameOut, ".avi"); 
                }
            }

            mySettings.newDimensionsString=newSet.newDimensionsString;
            mySettings.bRememberSettings=newSet.bRememberSettings;
            mySettings.bOverwriteExisting=newSet.bOverwriteExisting;
            mySettings.bProgressive = newSet.bProgressive;
            mySettings.bDeinterlace = newSet.bDeinterlace;
            mySettings.bRemovePulldown = newSet.bRemovePulldown;
            mySettings.bVideoToTimelapse = newSet.bVideoToTimelapse;
            mySettings.dropFrames = newSet.dropFrames;
            mySettings.bFrameBlend = newSet.bFrameBlend;
            mySettings.bDeflicker = newSet.bDeflicker;
            mySettings.bAutoDevelop = newSet.bAutoDevelop;
            mySettings.lensCorrectMode = newSet.lensCorrectMode;
            mySettings.lensCorrectFOV = newSet.lensCorrectFOV;
            mySettings.bBlackLevel = newSet.bBlackLevel;
            mySettings.bDenoiseLevel = newSet.bDenoiseLevel;
            mySettings.bCrop = newSet.bCrop;
            mySettings.blackLevel = newSet.blackLevel;
            mySettings.denoiseLevel = newSet.denoiseLevel;
            mySettings.encodingCurve = newSet.encodingCurve;
            mySettings.decodingCurve = newSet.decodingCurve;
            mySettings.x = newSet.x;
            mySettings.y = newSet.y;
            mySettings.w = newSet.w;
            mySettings.h = newSet.h;
        }

        // Gets the video properties from the source item, or from the file along with a thumbnail
		private bool InitProps()
		{
			// Copying is used only at a zero in point, since the source item's thumbnail shows the
			// clip's start. Any other in point, or a missing source thumbnail, falls through to a
			// fresh probe. Both paths return true.
			if(sourceItem!=null && sourceItem.videoThumbnail!=null)
            {
                if(inPoint.Equals(TimeSpan.Zero))
                {
                    // A separate Image control is created, and only its Source is shared with the
                    // source item.
                    videoThumbnail = new System.Windows.Controls.Image();
                    videoThumbnail.Source = sourceItem.videoThumbnail.Source;
                    videoWidth = sourceItem.videoWidth;
                    videoHeight = sourceItem.videoHeight;
                    videoFrameRate = sourceItem.videoFrameRate;
                    videoChannels = sourceItem.videoChannels;
                    videoDuration = sourceItem.videoDuration;
                    return true;
                }
			}
            UpdateThumbnail();
			return true;
		}

		public void WriteToXml(XmlWriter xWriter)
		{
			// A null writer produces no output. Any exception while writing is caught and
			// discarded, so the writer may hold a partly written dict with open elements.
			if(xWriter==null)
				return;
			try
			{
                xWriter.WriteStartElement("dict");
				xWriter.WriteElementString("key","conversionsettings");
				 xWriter.WriteStartElement("dict");
					xWriter.WriteElementString("key","com.ralnerio.stereomatchflags"); 
					 xWriter.WriteElementString("integer", XmlConvert.ToString(0));
				 xWriter.WriteEndElement();
				 xWriter.WriteElementString("key","destinationpath");
				 xWriter.WriteElementString("string",fileNameOut);
				
				 xWriter.WriteElementString("key","flipped");
                 // The boolean becomes the element name itself, giving an empty true or false
                 // element as plist booleans are written.
                 xWriter.WriteElementString(XmlConvert.ToString(mySettings.bFlipImage), null);

                 xWriter.WriteElementString("key", "framerate");
                 // The top-level framerate, height and width are the output targets from
                 // mySettings. The same keys inside the source dict below hold the probed input
                 // values.
                 xWriter.WriteElementString("real", XmlConvert.ToString(mySettings.newRate));
				
				 xWriter.WriteElementString("key","height");
                 xWriter.WriteElementString("integer", XmlConvert.ToString(mySettings.newHeight));

				 xWriter.WriteElementString("key","width");
                 xWriter.WriteElementString("integer", XmlConvert.ToString(mySettings.newWidth));
				
                 //inframe
				 xWriter.WriteElementString("key","inframe");
                 // Trim points are saved as frame numbers at the source rate, not as times.
                 xWriter.WriteElementString("integer", XmlConvert.ToString(Utils.MillisecondsToFrames(inPoint.TotalMilliseconds, videoFrameRate)));
				
                 //outframe
				 xWriter.WriteElementString("key","outframe");
                 xWriter.WriteElementString("integer", XmlConvert.ToString(Utils.MillisecondsToFrames(outPoint.TotalMilliseconds, videoFrameRate)));

				 //source
				 xWriter.WriteElementString("key","source");
				  xWriter.WriteStartElement("dict");   
					xWriter.WriteElementString("key","Path");
					 xWriter.WriteStartElement("array");
                        xWriter.WriteElementString("string", fileNameL);
                        // A second path is written only for 3D. When 3D comes from a single
                        // two-stream file, fileNameR equals fileNameL, so the same path appears
                        // twice.
                        if (is3D) { xWriter.WriteElementString("string", fileNameR); }
					 xWriter.WriteEndElement();

					 xWriter.WriteElementString("key","cliptype");
					 // cliptype, the source's flipped flag, sourcetype and zoomtofit are written
					 // as fixed values whatever the job.
					 xWriter.WriteElementString("integer","1"); //cliptype
					
					 xWriter.WriteElementString("key","flipped");
					 xWriter.WriteElementString("false",null);
					
					 xWriter.WriteElementString("key","framerate");
                     xWriter.WriteElementString("real", XmlConvert.ToString(videoFrameRate));
					
					 xWriter.WriteElementString("key","height");
                     xWriter.WriteElementString("integer", XmlConvert.ToString(videoHeight));
					
					 xWriter.WriteElementString("key","width");
                     xWriter.WriteElementString("integer", XmlConvert.ToString(videoWidth));					
					
					 xWriter.WriteElementString("key","sourcetype"); 
					 xWriter.WriteElementString("integer","0"); //sourcetype

				  xWriter.WriteEndElement();//source key dict
				
				 xWriter.WriteElementString("key","status");
                 // The status is stored as the enum's integer value, which is why MuxStatus member
                 // order matters.
                 xWriter.WriteElementString("integer", XmlConvert.ToString((int)this.status));
				
				 xWriter.WriteElementString("key","zoomtofit");
                 xWriter.WriteElementString("integer", XmlConvert.ToString(0));

				xWriter.WriteEndElement();//conversionsettings key dict
                
				}catch
				{}
		
		}
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// The check is needed because the event has no handlers until a view subscribes.
			if(PropertyChanged!=null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		// If the user changes the filename or the IN point, the thumbnail should be updated to reflect this.
        unsafe private void UpdateThumbnail()
		{
            String dirname, fn, stub;
            // Image sequences and raw stills are recognised by fileNameR's extension; everything
            // else goes through the native media probe.
            if(fileNameR.EndsWith(".JPG", StringComparison.OrdinalIgnoreCase))
            {
                dirname = Path.GetDirectoryName(fileNameR);
                if(!Directory.Exists(dirname))
                    return;
                fn = Path.GetFileNameWithoutExtension(fileNameR);
                // Names shorter than four characters use the whole name.
                stub = fn.Substring(0, Math.Min(4, fn.Length));
                // Files sharing the name's first four characters are treated as one sequence, for
                // example "IMG_0001.JPG" gives the pattern "IMG_*.JPG".
                fn = stub + "*.JPG";
                String[] filenames = System.IO.Directory.GetFiles(dirname, fn);
                int numfiles = filenames.Length;
                videoFrameRate = 29.97; //Still sequences are treated as 29.97p.
                // Each file counts as one frame, so 300 files give 300 / 29.97, about 10.01
                // seconds.
                videoDuration = TimeSpan.FromSeconds(numfiles / videoFrameRate);
                uint frameNumber = 0;
                frameNumber = (uint)Utils.MillisecondsToFrames(inPoint.TotalMilliseconds, videoFrameRate);
                string tmpname = "";
                try
                {
                    // An in point past the last file gives an out-of-range index, which falls back
                    // to the first file.
                    tmpname = filenames[frameNumber];
                }
                catch
                {
                    tmpname = filenames[0];
                }
                System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(tmpname));
                videoThumbnail = new System.Windows.Controls.Image();
                videoThumbnail.Source = bitmap;
                videoWidth = bitmap.PixelWidth;
                videoHeight = bitmap.PixelHeight;
                bitmap.DecodePixelHeight = 96;
            }
            else if(fileNameR.EndsWith("ORF", StringComparison.OrdinalIgnoreCase) || fileNameR.EndsWith("RW2", StringComparison.OrdinalIgnoreCase) ||
                   fileNameR.EndsWith("CR2", StringComparison.OrdinalIgnoreCase) || fileNameR.EndsWith("NRW", StringComparison.OrdinalIgnoreCase) ||
                   fileNameR.EndsWith("SRW", StringComparison.OrdinalIgnoreCase) || fileNameR.EndsWith("PEF", StringComparison.OrdinalIgnoreCase) ||
                   fileNameR.EndsWith("NEF", StringComparison.OrdinalIgnoreCase) || fileNameR.EndsWith("ARW", StringComparison.OrdinalIgnoreCase) ||
                   fileNameR.EndsWith("DNG", StringComparison.OrdinalIgnoreCase) || fileNameR.EndsWith("ARI", StringComparison.OrdinalIgnoreCase) ||
                   fileNameR.EndsWith("RAW", StringComparison.OrdinalIgnoreCase))
            {
                // Raw stills are not decoded here. A bundled raw icon is shown and the frame size
                // is set to 1920x1080.
                System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri("UIIcons/raw.png", UriKind.Relative));
                videoThumbnail = new System.Windows.Controls.Image();
                videoThumbnail.Source = bitmap;
                videoWidth = 1920;
                videoHeight = 1080;
            }
			else
			{  
                //use mediaplayer to fill out ConversionItem
                videoThumbnail = new System.Windows.Controls.Image();
                int retVal;
                CFMediaPlayerFileInfoManaged mediainfo = new CFMediaPlayerFileInfoManaged();	//C++/CLI object from natively compiled DLL
                try {
                // A nonzero result ends the method early. The finally block still disposes the
                // probe, but no thumbnail is fetched and no change notification is raised.
                retVal = mediainfo.InitManaged(fileNameR);
				if (retVal != 0)
					return;
                
                UInt32 codectype;
                if (mediainfo.HasVideo() == true)
                {
                    uint w;
                    uint h;
                    uint videoRate;
                    uint videoScale;
                    uint frameCount;
                    uint numVideoStreams;
                    // These native getters write through pointers to the stack locals, which is
                    // why the method is marked unsafe.
                    mediainfo.GetVideoCodecType(&codectype);
                    mediainfo.GetVideoFrameDimensions  (&w, &h);
                    mediainfo.GetVideoFrameRateAndScale(&videoRate, &videoScale);
                    mediainfo.GetVideoNumberOfFrames   (&frameCount);
                    mediainfo.GetVideoNumberOfStreams  (&numVideoStreams);
                    this.progressive = mediainfo.IsProgressive();
                    videoWidth = (int)w;
                    videoHeight = (int)h;
                    // The frame rate is the scale (units per second) over the rate (units per
                    // frame), rounded to three places, e.g. 30000 and 1001 give 29.97.
                    videoFrameRate = Math.Round(Convert.ToDouble(videoScale)/Convert.ToDouble(videoRate),3);
					// Any rounded rate strictly between 59.9 and 59.99 is reported as exactly
					// 59.94.
					if ((videoFrameRate >  59.9) &&	(videoFrameRate <  59.99)) {videoFrameRate = 59.94;}
                    // When this count equals 2, a single file counts as 3D.
                    videoChannels = numVideoStreams;

                    // For example, 1800 frames at 29.97 give about 60.06 seconds.
                    videoDuration = TimeSpan.FromSeconds(Convert.ToDouble(frameCount)/Convert.ToDouble(videoFrameRate));
                }
                }
                finally
                {
                	if (mediainfo != null) ((System.IDisposable)mediainfo).Dispose();
                }
				// Get video thumbnail
				videoThumbnail = new System.Windows.Controls.Image();
				try
				{

					// The thumbnail is taken at the in point's frame and read from fileNameL,
					// while the metadata above came from fileNameR.
					uint frame = (uint)Utils.MillisecondsToFrames(inPoint.TotalMilliseconds, videoFrameRate);
					// 128x72 is a 16:9 box.
					uint thumbWidth = 128;
					uint thumbHeight = 72;
                    // The width differs for 4:3 sources, e.g. 640x480 because 640*3 == 4*480.
                    if ((videoWidth*3) == (4*videoHeight))
                    {
                        thumbWidth = 96;
                    }
					videoThumbnail.Source = Utils.Get8BitBGRAThumbnail(fileNameL, frame, thumbWidth, thumbHeight);
				}
				catch (Exception)
				{
					// Any failure while extracting the frame shows the packaged "thumbnail
					// unavailable" image.
					videoThumbnail.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("UIIcons/thumbnailunavailable.png", UriKind.Relative));
				}
			}

			// update anyway
			OnPropertyChanged("videoThumbnail");
			OnPropertyChanged("thumbnailImage");
		}
	}
}
