/*
 * Describes one imported clip: either a folder of JPG stills treated as a frame sequence, or an
 * mp4/mov video, optionally paired with a second file so the two form a left/right 3D clip. The
 * path-taking constructors set the file names and call InitProps. InitProps picks the type from
 * the right-hand file's extension, reads metadata through the JPEG parser or the native file-info
 * object, builds the icon and thumbnail, and reports success through isValid. Most other members
 * are read-only values derived from that state for WPF binding, and SerialImportItem flattens an
 * item for saving and restoring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using JPEGEXIFUtilities;
using VelsaDex;
using ManagedPreviewPlayer;


namespace GarmeNia
{
    public class ImportItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Every path handed to a constructor, in the order given; the two-path constructor adds
        /// both even when they are equal, giving two entries.
        /// </summary>
        public List<String> files = new List<String>();

        /// <summary>
        /// Set by InitProps from the right-hand file's extension; the accessors below use it to
        /// decide whether to index into the frame arrays or return the single file name.
        /// </summary>
        public ImportItemType type { get; set; }

        /// <summary>
        /// Left-eye path; for a 2D item it holds the same string as fileNameR, and is3D tells the
        /// two cases apart with a case-sensitive inequality.
        /// </summary>
        public String fileNameL { get; set; }

        /// <summary>
        /// Right-eye path, the one InitProps inspects to choose the type; for a JPG sequence it is
        /// replaced by the first file the folder search returns.
        /// </summary>
        public String fileNameR { get; set; }

        /// <summary>
        /// Right is listed before left, on two lines, for a 3D item; a 2D item shows only the left
        /// name, which matches the right one.
        /// </summary>
        public String inputNames
        {
            get
            {
                if (is3D)
                    return "Right: " + fileNameR + "\nLeft: " + fileNameL;
                else
                    return fileNameL;
            }
        }

        /// <summary>
        /// Filled only by the JPG branch of InitProps and left null for video, so the frame
        /// accessors read it only when type marks the item as a sequence.
        /// </summary>
        public String[] filesInSequenceL { get; set; }

        public String[] filesInSequenceR { get; set; }

        /// <summary>
        /// For anything but an ImageSequence, the single file name serves as both first and last
        /// frame; the sequence case indexes the array directly, so it relies on InitProps having
        /// filled it.
        /// </summary>
        public String firstFrameInSequenceL
        {
            get
            {
                if (this.type != ImportItemType.ImageSequence)
                {
                    return fileNameL;
                }
                else
                {
                    return filesInSequenceL[0];
                }
            }
        }

        public String firstFrameInSequenceR
        {
            get
            {
                if (this.type != ImportItemType.ImageSequence)
                {
                    return fileNameR;
                }
                else
                {
                    return filesInSequenceR[0];
                }
            }
        }

        public String lastFrameInSequenceL
        {
            get
            {
                if (this.type != ImportItemType.ImageSequence)
                {
                    return fileNameL;
                }
                else
                {
                    return filesInSequenceL[filesInSequenceL.Length - 1];
                }
            }
        }

        public String lastFrameInSequenceR
        {
            get
            {
                if (this.type != ImportItemType.ImageSequence)
                {
                    return fileNameR;
                }
                else
                {
                    return filesInSequenceR[filesInSequenceR.Length - 1];
                }
            }
        }
        


        /// <summary>
        /// Same pattern as the accessors above but keyed on RAWSequence, so for an ImageSequence
        /// item these return the plain file names rather than array entries.
        /// </summary>
        public string firstFrameInSequenceRawL
        {
            get
            {
                if (this.type != ImportItemType.RAWSequence)
                {
                    return fileNameL;
                }
                else
                {
                    return filesInSequenceL[0];
                }
            }
        }

        public string firstFrameInSequenceRawR
        {
            get
            {
                if (this.type != ImportItemType.RAWSequence)
                {
                    return fileNameR;
                }
                else
                {
                    return filesInSequenceR[0];
                }
            }
        }

        public string lastFrameInSequenceRawL
        {
            get
            {
                if (this.type != ImportItemType.RAWSequence)
                {
                    return fileNameL;
                }
                else
                {
                    return filesInSequenceL[filesInSequenceL.Length - 1];
                }
            }
        }

        public string lastFrameInSequenceRawR
        {
            get
            {
                if (this.type != ImportItemType.RAWSequence)
                {
                    return fileNameR;
                }
                else
                {
                    return filesInSequenceR[filesInSequenceR.Length - 1];
                }
            }
        }

        public Boolean hasAudio { get; set; }

        public Boolean isRAW { get; set; }

        public Image icon { get; set; }

        /// <summary>
        /// Reads through icon, so it needs InitProps to have created the icon first.
        /// </summary>
        public ImageSource iconSource { get { return this.icon.Source; } }

        /// <summary>
        /// Raw codec identifier reported by the native file-info object. IsAVCHDSource and
        /// IsMPEG2Source compare it as a whole value, while the extension-based check further down
        /// tests individual bits.
        /// </summary>
        private UInt32 codecType { get; set; }

        public Int32 videoWidth { get; set; }

        public Int32 videoHeight { get; set; }

        /// <summary>
        /// For a JPG sequence this is the number of matching files; for a video it is the count the
        /// file-info object reports; a restored item takes it from the saved filesize field.
        /// </summary>
        public UInt64 videoFrames { get; set; }

        public double videoFrameRate { get; set; }

        public UInt64 videoTimecode { get; set; }

        public UInt64 videoTimecodeBase { get; set; }

        /// <summary>
        /// Pixel aspect ratio parts, left at 0 for JPG sequences; equal parts make thumbnailStretch
        /// choose Uniform.
        /// </summary>
        public UInt32 videoPAR_x { get; set; }

        public UInt32 videoPAR_y { get; set; }

        public float[] videoColorMatrix = new float[12];

        public float[] videoWhiteBalance = new float[4];

        public Boolean bFlip;

        public UInt32 videoChannels { get; set; }

        public Boolean progressive { get; set; }

        /// <summary>
        /// Formats videoFrames at videoFrameRate as a timecode; the unsigned frame count is cast to
        /// long for the call.
        /// </summary>
        public String durationString { get { return Utils.GetTimecodeFromFrames((long)videoFrames, videoFrameRate); } }

        public TimeSpan videoDuration { get; set; }

        /// <summary>
        /// Set by the JPEG parser or the native file-info object, or restored from a saved item;
        /// canLink, canSplit, pair3Dvisible and ManualImportVisibility all depend on it.
        /// </summary>
        public Boolean bIsJalteTor;

        public String dimensionsString { get { return this.videoWidth.ToString() + " x " + this.videoHeight.ToString(); } }

        /// <summary>
        /// Only the default case shows a rate. Stills show their duration in seconds, and sequences
        /// show their frame count, e.g. 1 gives "1 frame" and 240 gives "240 frames".
        /// </summary>
        public String frameRateString
        {
            get
            {
                switch (type)
                {
                    case ImportItemType.StillImage:
                        return this.videoDuration.TotalSeconds.ToString() + " seconds";
                    case ImportItemType.ImageSequence:
                        return this.videoFrames.ToString() + ((this.videoFrames > 1) ? " frames" : " frame");
                    case ImportItemType.RAWSequence:
                        return this.videoFrames.ToString() + ((this.videoFrames > 1) ? " frames" : " frame");
                    default:
                        return this.videoFrameRate.ToString() + " fps";
                }
            }
        }

        /// <summary>
        /// Filled from the video's tag table in InitProps; it starts empty and stays empty for JPG
        /// sequences, so the tooltip and icon visibility see a count of zero.
        /// </summary>
        public List<UInt32> hilightTags = new List<UInt32>();

        public String highlightTagsToolTipString
        {
            get
            {
                // The null test matters only if a caller replaces the list, since the field
                // initializer gives each instance an empty one.
                if (this.hilightTags == null || this.hilightTags.Count == 0)
                {
                    return "No HiLights";
                }
                else if (this.hilightTags.Count == 1)
                {
                    return "1 HiLight";
                }
                else
                {
                    return this.hilightTags.Count + " HiLights";
                }
            }
        }

        public String clipNameR { get { return Path.GetFileName(fileNameR); } }

        public String clipNameL { get { return Path.GetFileName(fileNameL); } }

        public Image videoThumbnail;

        public System.Windows.Media.ImageSource thumbnailImage { get { return videoThumbnail.Source; } }

        /// <summary>
        /// When pixels are wider than tall (PAR x greater than y), the thumbnail is stretched to
        /// fill its box; otherwise Uniform keeps the image's proportions.
        /// </summary>
        public System.Windows.Media.Stretch thumbnailStretch
        {
            get
            {
                if (videoPAR_x>videoPAR_y)
                    return System.Windows.Media.Stretch.Fill;
                else
                    return System.Windows.Media.Stretch.Uniform;
            }
        }
        

        public MediaElement videoSource { get; set; }
        
        /// <summary>
        /// Reads through videoSource, which no constructor sets, so a caller must assign one before
        /// binding to this.
        /// </summary>
        public Uri videoSourceUri { get { return this.videoSource.Source; } }

        public String stereoStatus { get { return is3D ? "3D" : "2D"; } }

        public UInt64 inPoint { get; set; }

        public UInt64 outPoint { get; set; }

        /// <summary>
        /// Copied unchanged from the native timecode value for videos and restored from saved
        /// items; JPG sequences leave it at 0.
        /// </summary>
        public UInt64 framesSinceMidnight { get; set; }

        public UInt64 lastPosition { get; set; }

        /// <summary>
        /// Result of InitProps. The restoring constructor writes saved metadata over several fields
        /// after InitProps runs, so those fields hold the saved values whatever InitProps returned.
        /// </summary>
        public Boolean isValid;

        /// <summary>
        /// Only a 2D item of this source kind can be paired, and only a 3D one can be split.
        /// </summary>
        public Boolean canLink { get { return (!is3D && IsJalteTorSource()); } }
        public Boolean canSplit { get { return (is3D && IsJalteTorSource()); } }

        public System.Windows.Media.Brush backgroundBrush { get; set; }

        public System.Windows.Media.Brush mainFontColorBrush { get; set; }

        public System.Windows.Media.Brush secondaryFontColorBrush { get; set; }

        public Visibility ManualImportVisibility
        {
            get
            {
                if (bIsJalteTor)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A 4:3 frame with square pixels gets a left inset of 24, which is 16 more than the usual
        /// 8: half the 32-pixel gap between the 128 and 96 thumbnail widths InitProps uses. Every
        /// other shape gets 8. Examples: 1920x1080 satisfies 1080*16 == 1920*9, giving 8; 640x480
        /// at PAR 1:1 satisfies 480*4 == 640*3, giving 24.
        /// </summary>
        public Thickness thumbnailMargin
        {
            get
            {
                //first check for 16:9
                if (videoHeight * 16 == videoWidth * 9)
                {
                    return (new Thickness(8, 8, 0, 12));
                }
                if (videoHeight * 4 == videoWidth * 3)
                {
                    if (videoPAR_x == videoPAR_y)
                    {
                        return (new Thickness(24, 8, 0, 12));
                    }
                    else
                    {
                        return (new Thickness(8, 8, 0, 12));
                    }
                }
                return (new Thickness(8, 8, 0, 12));
            }
        }

        /// <summary>
        /// Leaves the file names unset and skips InitProps, so only the brushes and positions are
        /// initialized.
        /// </summary>
        public ImportItem()
        {
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
            this.lastPosition = 0;
            this.inPoint = 0;
        }

        /// <summary>
        /// Two-path constructor for a left/right pair; is3D sees a pair only when the two strings
        /// differ.
        /// </summary>
        public ImportItem(String _fnameL, String _fnameR)
        {
            fileNameL = _fnameL;
            fileNameR = _fnameR;
            files.Add(_fnameL);
            files.Add(_fnameR);
            this.lastPosition = 0;
            this.inPoint = 0;
            isValid = InitProps();
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        /// <summary>
        /// Single-path constructor: both sides get the same name, which is how is3D recognizes a 2D
        /// item.
        /// </summary>
        public ImportItem(String _fname)
        {
            fileNameL = _fname;
            fileNameR = _fname;
            files.Add(_fname);
            this.lastPosition = 0;
            this.inPoint = 0;
            isValid = InitProps();
            backgroundBrush = null;
            mainFontColorBrush = UIBrushes.ActiveText;
            secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        /// <summary>
        /// Restores a saved item: one path means 2D, two mean left then right. InitProps runs
        /// first, rescanning files and rebuilding icon and thumbnail. The saved frame count, rate,
        /// size, source flag, flip and edit points then replace what it found, and duration is
        /// recomputed from frames and rate. A null argument returns at once, leaving every field at
        /// its default, brushes included.
        /// </summary>
        public ImportItem(SerialImportItem item)
        {
            if (item == null)
                return;

            if (item.Path.Length > 1)
            {
                fileNameL = item.Path[0];
                fileNameR = item.Path[1];
                files.Add(fileNameL);
                files.Add(fileNameR);    
            }
            else
            {
                fileNameL = fileNameR = item.Path[0];
                files.Add(fileNameL);
            }
            this.isValid = InitProps();
            this.videoFrames = item.filesize;
            this.videoFrameRate = item.framerate;
            this.videoDuration = TimeSpan.FromMilliseconds(Utils.FramesToMilliseconds(this.videoFrames, this.videoFrameRate));
            this.videoWidth = item.width;
            this.videoHeight = item.height;
            this.bIsJalteTor = item.goprosource;
            this.inPoint = item.inpoint;
            this.outPoint = item.outpoint;
            this.framesSinceMidnight = item.framessincemidnight;
            this.lastPosition = item.lastposition;
            this.bFlip = item.flipped;
            this.backgroundBrush = null;
            this.mainFontColorBrush = UIBrushes.ActiveText;
            this.secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        public Boolean IsJalteTorSource()
        {
            return this.bIsJalteTor;
        }

        /// <summary>
        /// Exact match against one fixed codec value, so a value carrying any extra bits does not
        /// count.
        /// </summary>
        public Boolean IsAVCHDSource()
        {
            if (this.codecType == 1635148593u)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Either of two fixed codec values makes this true.
        /// </summary>
        public Boolean IsMPEG2Source()
        {
            if (this.codecType == 2019833190u)
                return true;
            if (this.codecType == 1836070006u)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Treats codecType as a set of subtype bits and decides by the right-hand file's
        /// extension. For .mts/.m2ts, the H264 bit is required. For .mxf, the MPEG2 bit is
        /// accepted, or the H264 bit without the 0x1 bit; anything else is rejected. Example:
        /// 0x00020000 in an .mxf gives true, 0x00020001 gives false. Other extensions, .mp4 and
        /// .mov included, give false.
        /// </summary>
        public Boolean IsSupportedByMainConcept()
        {
            UInt32 codecSubtypeMask_MPEG2 = 0x00010000;
            UInt32 codecSubtypeMask_H264 = 0x00020000;
            UInt32 codecSubtypeMask_AVCI = 0x00200000;
            UInt32 codecSubtypeMask_Meadowlark = 0x00000001;

            if (System.IO.Path.GetExtension(fileNameR).Equals(".mts", StringComparison.OrdinalIgnoreCase) ||
                System.IO.Path.GetExtension(fileNameR).Equals(".m2ts", StringComparison.OrdinalIgnoreCase))
            {
                if ((codecType & codecSubtypeMask_H264) != 0L)
                {
                    return true;
                }
                return false;
            }

            if (System.IO.Path.GetExtension(fileNameR).Equals(".mxf", StringComparison.OrdinalIgnoreCase))
            {
                if ((codecType & codecSubtypeMask_MPEG2) != 0L)
                {
                    return true;
                }
                if ((codecType & codecSubtypeMask_H264) != 0L)
                {
                    if ((codecType & codecSubtypeMask_Meadowlark) != 0L)
                    {
                        return false;
                    }
                    return true;
                }
                if ((codecType & codecSubtypeMask_AVCI) != 0L)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// For a video, only the exact codec match in IsAVCHDSource counts; InitProps calls this
        /// after reading metadata and rejects the file when it returns false.
        /// </summary>
        public Boolean IsSupportedSource()
        {
            return (type == ImportItemType.ImageSequence ||
                type == ImportItemType.RAWSequence ||
                type == ImportItemType.StillImage ||
                IsAVCHDSource());
        }

        /// <summary>
        /// Classifies the item by the right-hand path's extension and fills its metadata. Returns
        /// false when the name is not .JPG, .mp4 or .mov, when probing or file scanning fails, or
        /// when a video's codec is not supported. For sequences it reassigns both file names, and
        /// it reads is3D, so both names must be set before it runs.
        /// </summary>
        unsafe Boolean InitProps()
        {
            if (fileNameR.EndsWith(".JPG", StringComparison.OrdinalIgnoreCase))
            {
                type = ImportItemType.ImageSequence;
                FileInfo f = new FileInfo(fileNameR);
                // The parser runs before the try below, so an exception it throws reaches the
                // caller instead of turning into a false return.
                JPEGEXIFParser p = new JPEGEXIFParser(f);
                this.bIsJalteTor = p.IsJalteTor();

                this.progressive = true;
                this.isRAW = false;
                this.icon = new Image();
                try
                {
                    /// the sequence is made of all JPG files in the folder
                    /// that share the first four characters of the file name
                    String directory = Path.GetDirectoryName(fileNameR);
                    // Names shorter than four characters use the whole name. Files are matched by
                    // their first four characters, so unrelated JPGs that share that prefix join the
                    // sequence.
                    String stub = Path.GetFileNameWithoutExtension(fileNameR);
                    // Directory.GetFiles gives no ordering guarantee, so frame order, and which
                    // file becomes element 0, follow what the file system returns.
                    this.filesInSequenceR = Directory.GetFiles(directory, stub.Substring(0, Math.Min(4, stub.Length)) + "*.JPG");
                    this.videoFrames = (UInt64)this.filesInSequenceR.Length;
                    // Sequences use a fixed 29.97 fps; e.g. 300 files give a duration of 300 /
                    // 29.97, about 10.01 seconds.
                    this.videoFrameRate = 29.97;
                    this.videoDuration = TimeSpan.FromSeconds((double)videoFrames / videoFrameRate);
                    // outPoint is stored as the millisecond value from Utils.FramesToMilliseconds,
                    // while inPoint stays 0.
                    this.outPoint = (UInt64)Utils.FramesToMilliseconds(videoFrames, this.videoFrameRate);
                }
                catch
                {
                    return false;
                }
                // The right name becomes the first file found, so later code and saved data refer
                // to the start of the sequence rather than the file originally chosen.
                this.fileNameR = this.filesInSequenceR[0];
                // More than one frame gets the timelapse icon; a single frame gets the photo icon.
                BitmapImage bi = this.videoFrames > 1 ?
                    new BitmapImage(new Uri(@"/UIIcons/timelapseICON.png", UriKind.Relative)) :
                    new BitmapImage(new Uri(@"/UIIcons/photoICON.png", UriKind.Relative));
                icon.Source = bi;
                try
                {
                    // For a pair, the left folder is scanned the same way. If it holds fewer
                    // frames, the count, duration and outPoint shrink to match, e.g. 120 right and
                    // 118 left files give 118 frames.
                    if (this.is3D)
                    {
                        String directory = Path.GetDirectoryName(fileNameL);
                        String stub = Path.GetFileNameWithoutExtension(fileNameL);
                        this.filesInSequenceL = Directory.GetFiles(directory, stub.Substring(0, Math.Min(4, stub.Length)) + "*.JPG");
                        this.fileNameL = this.filesInSequenceL[0];
                        if (this.filesInSequenceL.Length < this.filesInSequenceR.Length)
                        {
                            this.videoFrames = (UInt64)this.filesInSequenceL.Length;
                            this.videoDuration = TimeSpan.FromSeconds((double)videoFrames / videoFrameRate);
                            this.outPoint = (UInt64)Utils.FramesToMilliseconds(videoFrames, this.videoFrameRate);
                        }
                    }
                    else
                    {
                        // For a 2D item both sides share one array instance, so the left accessors
                        // return the same frames as the right.
                        this.fileNameL = this.fileNameR;
                        this.filesInSequenceL = this.filesInSequenceR;
                    }
                    /// Get a small thumbnail
                    int index = this.filesInSequenceR.Length > 1 ? 1 : 0; ///always show second frame if available
                    // Width and height come from this decoded image, so they describe the second
                    // frame whenever there is one.
                    BitmapImage thumbImage = new BitmapImage(new Uri(this.filesInSequenceR[index]));
                    videoThumbnail = new Image();
                    videoThumbnail.Source = thumbImage;


                    videoWidth = thumbImage.PixelWidth;
                    videoHeight = thumbImage.PixelHeight;
                }
                catch
                {
                    return false;
                }
                return true;
            }
            if (System.IO.Path.GetExtension(fileNameR).Equals(".mp4", StringComparison.OrdinalIgnoreCase) ||
                System.IO.Path.GetExtension(fileNameR).Equals(".mov", StringComparison.OrdinalIgnoreCase))
            {
                type = ImportItemType.Video;
                icon = new Image();
                BitmapImage bi = new BitmapImage(new Uri(@"UIIcons/videoICON.png", UriKind.Relative));
                icon.Source = bi;

                // The using block disposes the native file-info object even on the early returns
                // inside it; any nonzero result from InitManaged rejects the file.
                using (VelsaDex.CFMediaPlayerFileInfoManaged FI = new VelsaDex.CFMediaPlayerFileInfoManaged())
                {
                    if (FI.InitManaged(fileNameR) != 0)
                        return false;
                    if (FI.HasVideo())
                    {
                        // These locals, including codecType, which hides the property of the same
                        // name, are filled through pointers; that is why InitProps is unsafe.
                        UInt32 codecType, frameWidth, frameHeight,
                            frameRateScale, frameRateValue, numVidFrames,
                            parX, parY, numStreams, timecode;

                        FI.GetVideoCodecType(&codecType);
                        FI.GetVideoFrameDimensions(&frameWidth, &frameHeight);
                        FI.GetVideoFrameRateAndScale(&frameRateScale, &frameRateValue);
                        FI.GetVideoNumberOfFrames(&numVidFrames);
                        FI.GetVideoNumberOfStreams(&numStreams);
                        FI.GetVideoPixelAspectRatio(&parX, &parY);
                        FI.GetVideoTimecode(&timecode);


                        Byte numHilights;
                        // The tag count is a byte, so at most 255 tags are read, each fetched by
                        // index and appended in order.
                        FI.GetHiLightTagCount(&numHilights);
                        if (numHilights > 0)
                        {
                            for (int h = 0; h < numHilights; h++)
                            {
                                UInt32 tag;
                                FI.GetHiLightTagAtIndex((Byte)h, &tag);
                                hilightTags.Add(tag);
                            }
                        }

                        progressive = FI.IsProgressive();

                        hasAudio = FI.HasAudio();

                        isRAW = false;

                        this.codecType = codecType;

                        this.videoWidth = (int)frameWidth;
                        this.videoHeight = (int)frameHeight;

                        this.videoPAR_x = parX;
                        this.videoPAR_y = parY;

                        // Rate is value over scale rounded to three places, e.g. 60000 / 1001
                        // gives 59.94 and 30000 / 1001 gives 29.97. A zero scale yields an
                        // infinite or NaN rate rather than an exception, because the division is
                        // done in double.
                        videoFrameRate = Math.Round(Convert.ToDouble(frameRateValue) / Convert.ToDouble(frameRateScale), 3);

                        // e.g. a computed 59.92 becomes 59.94, while 59.99 itself is left alone
                        // because the upper bound is exclusive.
                        if (videoFrameRate > 59.9 && videoFrameRate < 59.99)
                        {
                            // frame rates slightly off 59.94 are
                            // snapped to 59.94 so the error
                            // doesn't cascade
                            videoFrameRate = 59.94;
                        }

                        // Holds the number of video streams; for .mts/.m2ts names, is3D treats 2
                        // as a 3D clip.
                        this.videoChannels = numStreams;

                        // Duration uses the rounded rate, e.g. 600 frames at 59.94 fps is about
                        // 10.01 seconds.
                        this.videoDuration = TimeSpan.FromSeconds(Convert.ToDouble(numVidFrames) / Convert.ToDouble(videoFrameRate));

                        this.videoFrames = (UInt64)numVidFrames;

                        this.inPoint = 0;
                        this.outPoint = (UInt64)Utils.FramesToMilliseconds(this.videoFrames, this.videoFrameRate);

                        this.framesSinceMidnight = (UInt64)timecode;

                        this.bIsJalteTor = FI.IsSupportedJalteTorSourceFile();

                    }
                    else
                    {
                        return false;
                    }
                }
                if (!IsSupportedSource())
                {
                    return false;
                }
                videoThumbnail = new Image();
                try
                {
                    // The thumbnail defaults to 128x72 and narrows to 96x72 when the display shape
                    // is exactly 4:3. Example: 1440x1080 at PAR 4:3 gives 1440*3*4 = 17280 against
                    // 1080*4*3 = 12960, so it stays 128; 640x480 at PAR 1:1 gives 1920 against
                    // 1920, so it becomes 96.
                    UInt32 tWidth = (UInt32)128;
                    UInt32 tHeight = (UInt32)72;
                    if (videoWidth * 3 * videoPAR_x == videoHeight * 4 * videoPAR_y)
                    {
                        tWidth = (UInt32)96;
                    }
                    // Frame 0 is used. If the thumbnail call throws, a stock unavailable image
                    // replaces it and the item still counts as valid.
                    UInt32 frame = 0;
                    videoThumbnail.Source = Utils.Get8BitBGRAThumbnail(fileNameR, frame, tWidth, tHeight);
                }
                catch (Exception)
                {
                    videoThumbnail.Source = new BitmapImage(new Uri(@"UIIcons/thumbnailunavailable.png", UriKind.Relative));
                }
                return true;
            }

            else
            {
                return false;
            }
        }

        /// <summary>
        /// Matches both main names case-insensitively. For JPG items it also checks every file of
        /// both sequences, so asking about any frame in the folder finds the item that covers it.
        /// </summary>
        public Boolean ContainsFile(String fileName)
        {
            if (fileNameL.Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
                fileNameR.Equals(fileName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (fileNameL.EndsWith("JPG", StringComparison.OrdinalIgnoreCase))
            {
                foreach (String file in this.filesInSequenceL)
                {
                    if (file.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                foreach (String file in this.filesInSequenceR)
                {
                    if (file.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A clip is 3D when the left and right names differ (case-sensitive) for .jpg, .mp4 and
        /// .mxf names. For .mts/.m2ts names, two video streams also count. Any other extension,
        /// .mov included, is 2D.
        /// </summary>
        public Boolean is3D
        {
            get
            {
                if (System.IO.Path.GetExtension(this.fileNameR).Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    return ((this.fileNameL != null) && (this.fileNameR != null) && this.fileNameL != this.fileNameR);
                }
                if (System.IO.Path.GetExtension(this.fileNameR).Equals(".mp4", StringComparison.OrdinalIgnoreCase) ||
                    System.IO.Path.GetExtension(this.fileNameR).Equals(".mxf", StringComparison.OrdinalIgnoreCase))
                {
                    return ((this.fileNameL != null) && (this.fileNameR != null) && this.fileNameL != this.fileNameR);
                }
                if (System.IO.Path.GetExtension(this.fileNameR).Equals(".mts", StringComparison.OrdinalIgnoreCase) ||
                    System.IO.Path.GetExtension(this.fileNameR).Equals(".m2ts", StringComparison.OrdinalIgnoreCase))
                {
                    return (((this.fileNameL != null) && (this.fileNameR != null) && this.fileNameL != this.fileNameR) || this.videoChannels == 2);
                }
                return false;
            }
        }

        public Visibility pair3Dvisible
        {
            get
            {
                return (!this.is3D && this.IsJalteTorSource()) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Both this and showSecondName also require differing names, so an .mts clip that is 3D
        /// only through its two streams shows neither. showSecondName hides rather than collapses,
        /// so the second name keeps its layout space.
        /// </summary>
        public Visibility split3Dvisible
        {
            get
            {
                return (this.is3D && this.fileNameL != this.fileNameR) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility showSecondName
        {
            get
            {
                return (this.is3D && this.fileNameL != this.fileNameR) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility showHighlightTagIcon
        {
            get
            {
                return (this.hilightTags.Count > 0) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public String linkHeader
        {
            get
            {
                return (!this.is3D) ? "Find Pair..." : "Already a 3D clip";
            }
        }


        private bool selected;

        /// <summary>
        /// The only property that raises change notifications; bindings to the other properties do
        /// not refresh when their values change.
        /// </summary>
        public bool isSelected
        {
            get { return selected; }
            set
            {
                selected = value;
                if (cp != null)
                    cp(this, new PropertyChangedEventArgs("isSelected"));
            }
        }

        /// <summary>
        /// Delegate storage behind the custom PropertyChanged accessors; it stays null until a
        /// subscriber attaches, hence the check before invoking.
        /// </summary>
        private PropertyChangedEventHandler cp;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { cp += value; }
            remove { cp -= value; }
        }
    }

    /// <summary>
    /// Flat form of an ImportItem for saving; the ImportItem(SerialImportItem) constructor reads
    /// these fields back.
    /// </summary>
    public class SerialImportItem
    {
        public String[] Path;
        public UInt64 filesize;
        public bool flipped;
        public double framerate;
        public bool goprosource;
        public int height;
        public int width;
        public int sourcetype;
        public UInt64 inpoint, outpoint, framessincemidnight, lastposition;
        public int cliptype = 1; // 0 is 2d, 1 is 3d

        public SerialImportItem() { }
        public SerialImportItem(ImportItem item)
        {
            // A 3D item stores left then right; a 2D item stores only its right name, which the
            // restoring constructor copies to both sides.
            if (item.is3D)
            {
                this.Path = new String[] { item.fileNameL, item.fileNameR };
                this.cliptype = 1;
            }
            else
            {
                this.Path = new String[] { item.fileNameR };
                this.cliptype = 0;
            }

            // filesize receives the frame count, and the restoring constructor reads it back into
            // videoFrames.
            this.filesize = item.videoFrames;
            this.flipped = item.bFlip;
            this.framerate = item.videoFrameRate;
            this.goprosource = item.bIsJalteTor;
            this.height = item.videoHeight;
            this.width = item.videoWidth;
            this.sourcetype = (int)item.type;
            this.inpoint = item.inPoint;
            this.outpoint = item.outPoint;
            this.framessincemidnight = item.framesSinceMidnight;
            this.lastposition = item.lastPosition;

        }
    }
}
