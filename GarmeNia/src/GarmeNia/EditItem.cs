/*
 * Wraps one media-bin clip (video, audio or title) as a bindable item for the editing UI, and
 * converts it to and from a plain record for saving. A new item is built either from a file path
 * or from a saved SerialEditItem. The path constructor probes the file as video first and then as
 * audio, fills the dimension and frame-rate fields, and builds the thumbnail, the icon and the
 * timeline playlist object. The SerialEditItem constructor rebuilds the playlist from serialized
 * bytes and restores the stored metadata file. SerialEditItem runs the reverse path, copying
 * fields, metadata file contents and the serialized playlist into plain data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VelsaDex;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows;


namespace GarmeNia
{
    /// <summary>
    /// Clip entry shown in the bin. Most properties are computed read-only views over the raw
    /// fields for data binding, and only isSelected raises PropertyChanged, so other properties
    /// changed after binding are not pushed to the UI by this class.
    /// </summary>
    public class EditItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Timeline playlist object for the clip. It is built by InitializePlaylistData or
        /// GetAudioFileInfo, or deserialized from a SerialEditItem, and it stays null when none of
        /// these succeeds.
        /// </summary>
        public CFMediaPlayerPlayListAssetEditingManaged assetEditingPlaylist { set; get; }

        /// <summary>
        /// Set only by GetAudioFileInfo from the playlist's out point; durationString returns it
        /// for audio items.
        /// </summary>
        public string audioDurationString;
        public bool canLink;
        public bool canSplit;
        public EditItemType itemType { set; get; }
        public string fileName { set; get; }
        public string titleString { set; get; }
        /// <summary>
        /// Display name: the title text for title items, otherwise the full file path.
        /// </summary>
        public string inputNames
        {
            get
            {
                if (EditItemType.Title == itemType)
                    return titleString;
                else
                    return fileName;
            }
        }
        public uint videoWidth { set; get; }
        public uint videoHeight { set; get; }
        public uint videoPAR_x { set; get; }
        public uint videoPAR_y { set; get; }
        public uint videoRate { set; get; }
        public uint videoScale { set; get; }
        public double videoFrameRate { set; get; }
        public uint videoFrames { set; get; }
        public uint fourcc { set; get; }
        /// <summary>
        /// True when the codec code read by GetFileInfo equals one of four fixed values.
        /// </summary>
        public bool isCF
        {
            get { return ((fourcc == 0x44484643) || (fourcc == 0x43464844) || (fourcc == 0x64686663) || (fourcc == 0x63666864)); }
        }
        public ulong inPoint { set; get; }
        public ulong outPoint { set; get; }
        public ulong framesSinceMidnight { set; get; }
        public ulong lastPosition { set; get; }
        public System.TimeSpan videoDuration { set; get; }
        /// <summary>
        /// Video items get a timecode computed from videoFrames and videoFrameRate. Audio items get
        /// the string captured by GetAudioFileInfo. Titles and unknown types get null, and unknown
        /// types also log a message.
        /// </summary>
        public String durationString
        {
            get
            {
                switch (this.itemType)
                {
                    case EditItemType.Video:
                        return Utils.GetTimecodeFromFrames(this.videoFrames, this.videoFrameRate);
                    case EditItemType.Audio:
                        return this.audioDurationString;
                    case EditItemType.Title:
                        return null;
                    default:
                        Console.WriteLine("Unknown item type");
                        return null;
                }
            }
        }

        public String dimensionsString
        {
            get
            {
                if (this.itemType == EditItemType.Video)
                { 
                    return this.videoWidth.ToString() + " x " + this.videoHeight.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// File name with its extension upper-cased, for example "C:\clips\shot.mov" becomes
        /// "shot.MOV"; title items return the title text instead.
        /// </summary>
        public String clipNameR
        {
            get
            {
                if (EditItemType.Title == itemType)
                    return titleString;
                else
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    string ext = System.IO.Path.GetExtension(fileName).ToUpper();

                    return name + ext;
                }

            }
        }
        /// <summary>
        /// Builds the same string as clipNameR: the title text for titles, otherwise the base name
        /// plus the upper-cased extension.
        /// </summary>
        public String clipNameL
        {
            get
            {  
                if (EditItemType.Title == itemType)
                    return titleString;
                else
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    string ext = System.IO.Path.GetExtension(fileName).ToUpper();
                
                    return name + ext;
                }
            }
        }
        /// <summary>
        /// Reads through to the thumbnail Image, so it needs thumbnail to be non-null; both
        /// non-default constructors create it.
        /// </summary>
        public System.Windows.Media.ImageSource thumbnailImage { get{ return this.thumbnail.Source; } }
        public Image thumbnail;
        public Image icon { set; get; }
        /// <summary>
        /// Null-safe view of the icon's image, since icon stays null when a constructor returns
        /// before CreateIcon.
        /// </summary>
        public System.Windows.Media.ImageSource iconSource
        {
            get 
            {
                if (icon != null)
                    return icon.Source;
                else
                    return null;  
            }
        }

        /// <summary>
        /// Wide pixels (PAR x greater than y) stretch to fill the thumbnail box. Square or tall
        /// pixels keep their aspect with Uniform.
        /// </summary>
        public System.Windows.Media.Stretch thumbnailStretch
        {
            get
            {
                if (this.videoPAR_x <= this.videoPAR_y)
                {
                    return System.Windows.Media.Stretch.Uniform;
                }
                else
                {
                    return System.Windows.Media.Stretch.Fill;
                }
            }
        }
        public MediaElement videoSource { set; get; }
        /// <summary>
        /// Dereferences videoSource, which is not assigned anywhere in this class.
        /// </summary>
        public Uri videoSourceUri { get { return videoSource.Source; } }
        /// <summary>
        /// "2D" or "3D" for video items, based on is3D; null for every other type.
        /// </summary>
        public string stereoStatus
        {
            get
            {
                if (this.itemType == EditItemType.Video)
                {
                    if (!this.is3D)
                    {
                        return "2D";
                    }
                    else
                    {
                        return "3D";
                    }
                }
                return null;
            }
        }

        public string frameRateString
        {
            get
            {
                if (this.itemType == EditItemType.Video)
                {
                    // Uses the default double formatting, so 29.97 becomes "29.97 fps".
                    return this.videoFrameRate.ToString() + " fps";
                }
                return null;
            }
        }

        /// <summary>
        /// Starts as an empty list, so the Count checks below do not need a null guard unless the
        /// field is replaced.
        /// </summary>
        public List<uint> hilightTags = new List<uint>();
 
        public string highlightTagsToolTipString
        {
            get
            {
                // Singular and plural wording: 0 gives "No HiLights", 1 gives "1 HiLight", 5 gives
                // "5 HiLights".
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
                    return this.hilightTags.Count.ToString() + " HiLights";
                }
            }
        }

        /// <summary>
        /// Falls back to 0 when the item has no metadata, for example an unrecognized file left by
        /// the path constructor.
        /// </summary>
        public double defaultVertical
        {
            get
            {
                if (this.metadata != null)
                {
                    return this.metadata.defaultVertical;
                }
                return 0;
            }
        }

        public double defaultHorizontal
        {
            get
            {
                if (this.metadata != null)
                {
                    return this.metadata.defaultHorizontal;
                }
                return 0;
            }
        }

        public System.Windows.Media.Brush backgroundBrush { set; get; }
        public System.Windows.Media.Brush mainFontColorBrush { set; get; }
        public System.Windows.Media.Brush secondaryFontColorBrush { set; get; }

        public System.Windows.Visibility ManualImportVisibility
        {
            get { return Visibility.Collapsed; }
        }
        public Visibility pair3Dvisible
        {
            get { return Visibility.Collapsed; }
        }
        public Visibility split3Dvisible
        {
            get { return Visibility.Collapsed; }
        }
        public Visibility showSecondName
        {
            get { return Visibility.Hidden; }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the icon's layout space is kept even when there are no
        /// tags.
        /// </summary>
        public Visibility showHighlightTagIcon
        {
            get
            {
                if (this.hilightTags.Count > 0)
                {
                    return Visibility.Visible;
                }
                
                return Visibility.Hidden;
            }
        }

        public ClipMetadata metadata { set; get; }

        /// <summary>
        /// Square-pixel video narrower than 1.4:1 gets a 24-unit left inset. For example, 1440x1080
        /// (1.33) gets 24 and 1920x1080 (1.78) gets 8. With a height of 0 the ratio is infinity or
        /// NaN, the comparison fails, and the margin is 8.
        /// </summary>
        public Thickness thumbnailMargin
        {
            get
            {
                switch (this.itemType)
                {
                    case EditItemType.Video:
                        {
                            if (videoPAR_x == 1 && videoPAR_y == 1 && (((double)videoWidth / (double)videoHeight) < 1.4))
                            {
                                return new Thickness(24.0, 8.0, 0, 12.0);
                            }
                            else
                            {
                                return new Thickness(8.0, 8.0, 0, 12.0);
                            }
                        }
                    case EditItemType.Audio:
                        {
                            return new Thickness(8.0, 8.0, 0.0, 0.0);
                        }
                    case EditItemType.Title:
                        {
                            return new Thickness(8.0, 8.0, 0.0, 0.0);
                        }
                    default:
                        Console.WriteLine("Unknown item type");
                        return new Thickness(8.0, 8.0, 0.0, 0.0);

                }
            }
        }

        /// <summary>
        /// Stereo side-by-side clips count as 3D. Missing metadata counts as 2D.
        /// </summary>
        public bool is3D
        {
            get 
            {
                if (this.metadata == null)
                    return false;
                else
                    return (this.metadata.clipChannels == GlobalMeta.GlobalMetaPropertiesInputFrameFormat.GM_STEREO_SBS);
            }
        }
        /// <summary>
        /// Reads metadata directly with no null check, unlike is3D; true only when clipIsLoaded
        /// equals 1.
        /// </summary>
        public bool isLicensed
        {
            get{ return (this.metadata.clipIsLoaded == 1); }
        }

        private bool selected;
        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool isSelected
        {
            get { return selected; }
            set
            {  
                selected = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("isSelected"));
                }
           }
       }
        public event PropertyChangedEventHandler PropertyChanged;
            
        
        /// <summary>
        /// Parameterless constructor. It creates empty metadata and sets the default brushes, but
        /// leaves thumbnail, icon and file fields unset.
        /// </summary>
        public EditItem()
        {
            this.metadata = new ClipMetadata();
            
                // naturalFraming is width divided by height, or 0 when the height is 0, which
                // avoids a division by zero.
                if (this.videoHeight > 0)
                {
                    this.metadata.naturalFraming = (((double)videoWidth / (double)videoHeight));
                }
                else
                {
                    this.metadata.naturalFraming = 0.0;
                }
  

            this.assetEditingPlaylist = null;
            this.backgroundBrush = null;
            this.mainFontColorBrush = UIBrushes.ActiveText;
            this.secondaryFontColorBrush = UIBrushes.InactiveText;
        }

        /// <summary>
        /// create EditItem from file
        /// </summary>
        /// <param name="_fname">file path and name</param>
        public EditItem(string _fname)
        {
            // TypeUnknown remains the type if the file is neither readable video nor valid audio.
            itemType = EditItemType.TypeUnknown;
            fileName = _fname;
            thumbnail = new Image();
            inPoint = lastPosition = 0;
            // Video probing comes first, so a file with both video and audio tracks becomes a
            // Video item.
            if (GetFileInfo())
            {
                itemType = EditItemType.Video;
                this.metadata = new ClipMetadata(_fname);
                
                // Derives naturalFraming from the probed size, for example 1920/1080 = 1.777…,
                // then converts any pending sample value into imageFramingSample. When both X and
                // Y are positive, the X branch runs second and its result wins. Both inputs are
                // then zeroed so they are consumed only once.
                if (this.videoHeight > 0)
                {
                    this.metadata.naturalFraming = (((double)videoWidth / (double)videoHeight));
                    if (this.metadata.imageFramingSampleY > 0.0)
                    {
                        this.metadata.imageFramingSample = this.metadata.naturalFraming / this.metadata.imageFramingSampleY;
                    }
                    if (this.metadata.imageFramingSampleX > 0.0)
                    {
                        this.metadata.imageFramingSample = this.metadata.naturalFraming * this.metadata.imageFramingSampleX;
                    }
                    this.metadata.imageFramingSampleX = this.metadata.imageFramingSampleY = 0.0;
                }
                else
                {
                    this.metadata.naturalFraming = 0.0;
                }
                
                try
                {
                    // The default thumbnail is 128x72, narrowed to 96 wide for 4:3 frames: 640x480
                    // gives 640*3 == 480*4, so w is 96.
                    uint w = 128; uint h = 72;
                    if (videoWidth * 3 == videoHeight * 4) w = 96;
                    // Any failure to decode the first frame is swallowed, which leaves the
                    // thumbnail with no Source.
                    thumbnail.Source = (Utils.Get8BitBGRAThumbnail(_fname, 0, w, h));
                }
                catch (Exception e)
                {
                }
            }
            else if (GetAudioFileInfo())
            {
                itemType = EditItemType.Audio;
                // Audio gets a fixed bin icon image instead of a decoded frame.
                thumbnail.Source = new BitmapImage(new Uri("UIIcons/audio_bin_icon.png", UriKind.Relative));
                videoFrameRate = 29.97;
            }
            else
            {
                // Unrecognized files return here with itemType TypeUnknown, metadata null and icon
                // null, and they skip the brushes and the playlist.
                return;
            }

            this.backgroundBrush = null;
            this.mainFontColorBrush = UIBrushes.ActiveText;
            this.secondaryFontColorBrush = UIBrushes.InactiveText;
            CreateIcon();
            // For audio this rebuilds the playlist that GetAudioFileInfo has already assigned. If
            // validation fails there, the earlier playlist is kept.
            InitializePlaylistData(_fname);
        }

       /// <summary>
       /// Rebuilds an item from saved data. The playlist is deserialized first, because the audio
       /// and title branches below depend on it. The delegates are passed through to the playlist
       /// deserializer.
       /// </summary>
       public EditItem(SerialEditItem item, CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQueryDelegate, CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertyDelegate)
        {
            itemType = item.itemType;
            fileName = item.moviepath;
            ArrayList arrayList = new ArrayList();
            if (item.PlayListByteArray != null)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder is paired with the BinaryFormatter used in SerialEditItem's
                // constructor; the two must stay compatible to read saved bytes.
                formatter.Binder = new PlayListSerializationBinder();
                MemoryStream stream = new MemoryStream(item.PlayListByteArray);
                arrayList = (ArrayList)formatter.Deserialize(stream);
            }
            CFMediaPlayerSerializationObjectManaged objectSerializer = new CFMediaPlayerSerializationObjectManaged();
            // Deserializing the playlist only runs when the serialization object accepts the array
            // (status 0). Otherwise assetEditingPlaylist stays null, and later branches may
            // rebuild it from the file.
            if (objectSerializer.InitManaged(arrayList) == 0)
            { 
                CFMediaPlayerPlayListDeserializerManaged deserializer = new CFMediaPlayerPlayListDeserializerManaged();
                // The as-cast yields null if the deserialized object is not an asset-editing
                // playlist.
                this.assetEditingPlaylist = deserializer.DeserializePlayList(objectSerializer, fileNameQueryDelegate, fontPropertyDelegate) as CFMediaPlayerPlayListAssetEditingManaged;
            }

            thumbnail = new Image();
            inPoint = lastPosition = 0;
            if (this.itemType == EditItemType.Video)
            {  
                // When the media file cannot be probed, the saved width, height, rate and frame
                // count are used. Duration comes from Utils.FramesToMilliseconds. The return skips
                // the in/out points, brushes and icon, which keep their defaults.
                if (!GetFileInfo())
                {
                    this.videoWidth = item.width;
                    this.videoHeight = item.height;
                    this.videoFrameRate = item.framerate;
                    this.videoFrames = (uint)item.clipduration;
                    this.videoDuration = TimeSpan.FromMilliseconds(Utils.FramesToMilliseconds(this.videoFrames, this.videoFrameRate));
                    return;
                }
                else
                {
                    // When saved metadata is present, it is written to the per-database file named
                    // by the uppercase GUID before ClipMetadata reads it.
                    if (item.metadatadata != null)
                    {
                        //save metadata to storage first
                        string filename = MainWindow.LUTsPath + "\\" + MainWindow.activeDB + "\\" + item.GUID.ToUpper() + ".colr";
                        byte [] array = Utils.GetStringToBytes(item.metadatadata);
                        if (System.IO.File.Exists(filename))
                        {
                           var lastwrite = System.IO.File.GetLastWriteTime(filename);;
                           // Overwrites an existing file only when it is older than the saved
                           // timestamp, so a newer local edit is preserved.
                           if (lastwrite < item.metadataTimeStamp)
                           {
                              System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                              stream.Write(array, 0, array.Length);
                              stream.Close();
                           }
                        }
                        else
                        {
                            System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                            stream.Write(array, 0, array.Length);
                            stream.Close();
                        }
                        
                        // Loads metadata after the write above, so it picks up the restored file.
                        this.metadata = new ClipMetadata(fileName);
                    }
                    else
                    {
                  
                        // Without saved metadata, the metadata is rebuilt from the file, and
                        // naturalFraming uses the saved record's dimensions rather than the probed
                        // ones.
                        this.metadata = new ClipMetadata(fileName);
                        if (item.height > 0)
                        {
                            this.metadata.naturalFraming = (((double)item.width / (double)item.height));
                        }
                        else
                        {
                            this.metadata.naturalFraming = 0.0;
                        }
                        
                        this.metadata.UpdateClipMetadata();
                    }


                    try
                    {
                        uint w = 128; uint h = 72;
                        // Narrows the thumbnail to 96 wide when pixels are wider than tall. This
                        // test differs from the 4:3 check in the path constructor.
                        if (videoPAR_x > videoPAR_y) w = 96;
                        thumbnail.Source = (Utils.Get8BitBGRAThumbnail(fileName, 0, w, h));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception getting thumbnail: " + e.Message);
                    }

                    // The playlist is rebuilt from the media file only when deserialization did
                    // not produce one.
                    if (this.assetEditingPlaylist == null)
                        InitializePlaylistData(fileName);
                }
                
            }
            else if (this.itemType == EditItemType.Audio)
            {
                // GetAudioFileInfo replaces assetEditingPlaylist with a fresh object, so the
                // deserialized playlist is saved here and put back afterwards; the call is still
                // needed for audioDurationString.
                CFMediaPlayerPlayListAssetEditingManaged savedPlaylist = this.assetEditingPlaylist;
                GetAudioFileInfo();
                if (savedPlaylist != null)
                    this.assetEditingPlaylist = savedPlaylist;
                thumbnail.Source = new BitmapImage(new Uri("UIIcons/audio_bin_icon.png", UriKind.Relative));
                if (this.assetEditingPlaylist == null)
                    InitializePlaylistData(fileName);
            }
            else if ((this.itemType == EditItemType.Title) && (this.assetEditingPlaylist != null))
            {
                thumbnail = new Image();
                // Renders a 160x90 thumbnail from the title playlist. The same cast result then
                // supplies the title text through a ref parameter.
                thumbnail.Source = CFMediaPlayerThumbnailUtilities.Get8BitBGRATitleThumbnail((this.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged), 160, 90);
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged titleSource = (this.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged);
                string titleString = "";
                titleSource.GetTitleString(ref titleString);
                this.titleString = titleString;
            }

            // Restores the edit points and playhead position from the saved record. Only the Video
            // fallback path returns before this.
            this.inPoint = item.inPoint;
            this.outPoint = item.outPoint;
            this.framesSinceMidnight = item.framesSinceMidnight;
            this.lastPosition = item.currentposition;

            this.backgroundBrush = null;
            this.mainFontColorBrush = UIBrushes.ActiveText;
            this.secondaryFontColorBrush = UIBrushes.InactiveText;
            CreateIcon();
            
            
        }

        /// <summary>
        /// Probes the file for video stream properties through pointer out-parameters. It returns
        /// false when the file cannot be opened, has no video, or throws.
        /// </summary>
        unsafe private bool GetFileInfo()
        {
            // The pixel aspect ratio is preset to 1:1 and everything else to 0, so a value the
            // reader leaves untouched counts as missing.
            uint videoCodec, fourCC, originalVideoWidth, originalVideoHeight, videoPar_x = 1, videoPar_y = 1, videoStreamRate, videoStreamScale, videoDurationFrames, originalVideoIsInterlaced;
            videoCodec = fourCC = originalVideoWidth = originalVideoHeight = videoStreamRate = videoStreamScale = videoDurationFrames = originalVideoIsInterlaced = 0;

            try
            {
                CFMediaPlayerFileInfoManaged fileInfo = new CFMediaPlayerFileInfoManaged();
                int status = fileInfo.InitManaged(fileName);

                if (status != 0)
                {
                    return false;
                }


                if (fileInfo.HasVideo())
                {
                    fileInfo.GetVideoCodecType(&videoCodec);
                    fileInfo.GetVideoFrameDimensions(&originalVideoWidth, &originalVideoHeight);
                    fileInfo.GetVideoFrameRateAndScale(&videoStreamRate, &videoStreamScale);
                    fileInfo.GetVideoNumberOfFrames(&videoDurationFrames);
                    fileInfo.GetVideoPixelAspectRatio(&videoPar_x, &videoPar_y);
                }
                else
                {
                    return false;
                }

                // Each field is copied only when the reader returned a non-zero value, so earlier
                // values survive a partial read, for example after SetNewFileName.
                if (videoCodec != 0)
                    fourcc = videoCodec;

                if (originalVideoWidth != 0)
                    videoWidth = originalVideoWidth;

                if (originalVideoHeight != 0)
                    videoHeight = originalVideoHeight;

                if (videoStreamRate != 0)
                    videoRate = videoStreamRate;

                if (videoStreamScale != 0)
                    videoScale = videoStreamScale;

                if (videoDurationFrames != 0)
                    videoFrames = videoDurationFrames;

                if (videoPar_x != 0)
                    videoPAR_x = videoPar_x;

                if (videoPar_y != 0)
                    videoPAR_y = videoPar_y;

                // Duration in milliseconds is frames * rate / (scale / 1000). For 300 frames, rate
                // 1001 and scale 30000, that is 300*1001/30 = 10010 ms.
                uint duration = (uint)((double)videoFrames * (double)videoRate / (Convert.ToDouble(videoScale) / 1000.0));

                // videoFrameRate is scale divided by rate, rounded to three places. For scale
                // 30000 and rate 1001 it is 29.970.
                double actualVideoRate = (double)videoScale / (double)videoRate;

                videoFrameRate = Math.Round((double)actualVideoRate, 3);

                videoDuration = new System.TimeSpan(0, 0, 0, 0, (int)duration);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Treats the file as audio when an audio entry and its playlist both validate. It stores
        /// that playlist and reads the duration string from its out point.
        /// </summary>
        private bool GetAudioFileInfo()
        {
            // Validate file first
            CFMediaPlayerPlayListEntryAudibleAudioManaged audibleAudioManaged = null;
            audibleAudioManaged = new CFMediaPlayerPlayListEntryAudibleAudioManaged();
            audibleAudioManaged.InitManaged(fileName, 0);
            
            if (!audibleAudioManaged.IsValid())
            {
                return false;
            }

            // Now get playlist object
            CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged newPlaylist = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged();
            // The playlist is created with fixed numeric parameters, the same ones used in
            // InitializePlaylistData's audio branches.
            newPlaylist.InitManagedWithSourceBinAsset(audibleAudioManaged, 1920, 1080, 1001, 30000);

            // Validate playlist
            if (!newPlaylist.IsValid())
            {
                return false;
            }

            // The playlist is assigned before the cast check below, so it stays on the item even
            // when the method returns false.
            this.assetEditingPlaylist = newPlaylist;

            CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged thisAsset = this.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged;
            if (thisAsset == null)
                 return false;

            string timeString = null;
            // The out point's time string becomes the displayed audio duration; it is null if the
            // call leaves the ref untouched.
            thisAsset.GetPointOut(1, ref timeString);
            this.audioDurationString = timeString;

            return true;
        }

        /// <summary>
        /// Set a new file name and regenerate properties
        /// </summary>
        /// <param name="newname">new file name</param>
        public void SetNewFileName(string newname)
        {
            // Only GetFileInfo's fields are refreshed. Metadata, thumbnail and playlist are not,
            // and the ignored result means the old values remain when the new file cannot be
            // probed.
            fileName = newname;
            GetFileInfo();
        }

        /// <summary>
        /// Initializes the playlist object that represents the asset on the timeline 
        /// </summary>
        /// <param name="fileName"></param>
        private void InitializePlaylistData(string fileName)
        {
            CFMediaPlayerFileInfoManaged fileInfo = null;
            fileInfo = new CFMediaPlayerFileInfoManaged();
            int status = fileInfo.InitManaged(fileName);

            if (status == 0)
            {
                if (fileInfo.HasVideo())
                {
                    CFMediaPlayerPlayListEntryVisualVideoManaged visualVideoManaged = null;
                    CFMediaPlayerPlayListEntryAudibleAudioManaged audibleAudioManaged = null;

                    visualVideoManaged = new CFMediaPlayerPlayListEntryVisualVideoManaged();
                    visualVideoManaged.InitManaged(fileName);

                    // Validate video first
                    if (!visualVideoManaged.IsValid())
                    {
                        return;
                    }

                    // Audio is optional here: a video file without an audio track passes a null
                    // audio entry to the playlist.
                    if (fileInfo.HasAudio())
                    {
                        audibleAudioManaged = new CFMediaPlayerPlayListEntryAudibleAudioManaged();
                        audibleAudioManaged.InitManaged(fileName, 0);

                        if (!audibleAudioManaged.IsValid())
                        {
                            return;
                        }
                    }

                    // Now get playlist object
                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged newPlaylist = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged();
                    newPlaylist.InitManagedWithSourceBinAsset(visualVideoManaged, audibleAudioManaged);

                    // Validate playlist
                    if (!newPlaylist.IsValid())
                    {
                        return;
                    }

                    assetEditingPlaylist = newPlaylist;
                }
                else if (fileInfo.HasAudio())
                {
                    CFMediaPlayerPlayListEntryAudibleAudioManaged audibleAudioManaged = null;
                    audibleAudioManaged = new CFMediaPlayerPlayListEntryAudibleAudioManaged();
                    audibleAudioManaged.InitManaged(fileName, 0);

                    // Validate file first
                    if (!audibleAudioManaged.IsValid())
                    {
                        return;
                    }

                    // Now get playlist object
                    CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged newPlaylist = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged();
                    newPlaylist.InitManagedWithSourceBinAsset(audibleAudioManaged, 1920, 1080, 1001, 30000);

                    // Validate playlist
                    if (!newPlaylist.IsValid())
                    {
                        return;
                    }

                    assetEditingPlaylist = newPlaylist;
                }
            }
            else
            {
                // Even when the info reader rejects the file, it is still tried as audio-only.
                CFMediaPlayerPlayListEntryAudibleAudioManaged audibleAudioManaged = null;
                audibleAudioManaged = new CFMediaPlayerPlayListEntryAudibleAudioManaged();
                audibleAudioManaged.InitManaged(fileName, 0);

                // Validate file first
                if (!audibleAudioManaged.IsValid())
                {
                    return;
                }

                // Now get playlist object
                CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged newPlaylist = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged();
                newPlaylist.InitManagedWithSourceBinAsset(audibleAudioManaged, 1920, 1080, 1001, 30000);

                // Validate playlist
                if (!newPlaylist.IsValid())
                {
                    return;
                }

                assetEditingPlaylist = newPlaylist;
            }
            // This log line is reached only when no branch returned early, for example for an
            // opened file with neither track, and only if no earlier playlist exists.
            if (assetEditingPlaylist == null)
                Debug.WriteLine("Could not create playlist object from fileName: " + fileName);
         
        }

        /// <summary>
        /// Delegates to the metadata and requires it to be non-null.
        /// </summary>
        public void UpdateMetadata()
        {
            this.metadata.UpdateClipMetadata();
        }

        /// <summary>
        /// Picks the type icon. Unknown types keep an empty Image, whose Source is null.
        /// </summary>
        private void CreateIcon()
        {
            icon = new Image();
            switch (itemType)
            {   
                case EditItemType.Video:
                    {
                        icon = new Image();
                        BitmapImage img = new BitmapImage(new Uri("/UIIcons/videoICON.png", UriKind.Relative));
                        icon.Source = img;
                        break;
                    }
                case EditItemType.Audio:
                    {
                        icon = new Image();
                        BitmapImage img = new BitmapImage(new Uri("/UIIcons/audioICON.png", UriKind.Relative));
                        icon.Source = img;
                        break;
                    }
                case EditItemType.Title:
                    {
                        icon = new Image();
                        BitmapImage img = new BitmapImage(new Uri("/UIIcons/titleICON.png", UriKind.Relative));
                        icon.Source = img;
                        break;
                    }
                default:
                    Console.WriteLine("Unknown item type");
                    break;
            }
        }

        /// <summary>
        /// Make an xml for background saving
        /// </summary>
        /// <param name="xWriter">xml writer</param>
        public void WriteToXml(System.Xml.XmlWriter xWriter)
        {
            if (xWriter == null)
            {
                return;
            }

            try
            {
                xWriter.WriteStartElement("dict");

                xWriter.WriteElementString("key", "ItemType");
                xWriter.WriteElementString("string", System.Xml.XmlConvert.ToString((uint)this.itemType));

                xWriter.WriteElementString("key", "GUID");
                // Writes an empty GUID string when the item has no metadata.
                xWriter.WriteElementString("string", this.metadata != null ? System.Xml.XmlConvert.ToString(this.metadata.fileGUID) : "");
 
                xWriter.WriteElementString("key", "moviepath");
                xWriter.WriteElementString("string", this.fileName);

                xWriter.WriteElementString("key", "clipduration");
                xWriter.WriteElementString("integer", System.Xml.XmlConvert.ToString(this.videoFrames));

                xWriter.WriteElementString("key", "clipis3d");
                // Booleans are written as an empty element whose name is the value, for example
                // <true/>, rather than as key text.
                xWriter.WriteElementString(System.Xml.XmlConvert.ToString(this.is3D), null);

                xWriter.WriteElementString("key", "currentposition");
                xWriter.WriteElementString("integer", System.Xml.XmlConvert.ToString(this.lastPosition));

                xWriter.WriteElementString("key", "inPoint");
                xWriter.WriteElementString("integer", System.Xml.XmlConvert.ToString(this.inPoint));

                xWriter.WriteElementString("key", "outPoint");
                xWriter.WriteElementString("integer", System.Xml.XmlConvert.ToString(this.outPoint));

                xWriter.WriteElementString("key", "flipped");
                xWriter.WriteElementString("false", null);

                xWriter.WriteElementString("key", "framerate");
                // The value is the display string with its " fps" suffix, and it is null for
                // non-video items.
                xWriter.WriteElementString("real", this.frameRateString);

                xWriter.WriteElementString("key", "width");
                xWriter.WriteElementString("integer", System.Xml.XmlConvert.ToString(this.videoWidth));

                xWriter.WriteElementString("key", "height");
                xWriter.WriteElementString("integer", System.Xml.XmlConvert.ToString(this.videoHeight));

                xWriter.WriteEndElement();

            }
            catch
            {
                System.Console.WriteLine("XML writer error.");
            }
        }
    }

    /// <summary>
    /// Plain data record of an EditItem for saving. It carries the metadata file contents and the
    /// playlist as serialized bytes, and EditItem's SerialEditItem constructor reverses it.
    /// </summary>
    public class SerialEditItem
    {
        public string moviepath = "";
        public EditItemType itemType = EditItemType.TypeUnknown;
        public string GUID = "";
        public ulong clipduration = 0;
        public double framerate = 29.97;
        public bool clipis3d = false;
        public uint height = 0;
        public uint width = 0;
        public uint videoPAR_x = 1;
        public uint videoPAR_y = 1;
        /// <summary>
        /// Default start timecode; it is not filled from the EditItem here.
        /// </summary>
        public string starttimecode = "00:00:00.00";
        public ulong inPoint = 0;
        public ulong outPoint = 0;
        public ulong framesSinceMidnight = 0;
        public ulong currentposition = 0;
        /// <summary>
        /// Text form of the metadata file bytes from Utils.GetBytesToString; the restore path turns
        /// it back into bytes with Utils.GetStringToBytes.
        /// </summary>
        public String metadatadata;
        /// <summary>
        /// The metadata file's last write time when it was captured; the restore path compares
        /// against it before overwriting.
        /// </summary>
        public DateTime metadataTimeStamp = new DateTime();

        public Byte[] PlayListByteArray;

        public SerialEditItem(){}

        /// <summary>
        /// Copies the scalar fields first, then the metadata file contents, then the serialized
        /// playlist.
        /// </summary>
        public SerialEditItem(EditItem item)
        {
            this.itemType = item.itemType;
            this.moviepath = item.fileName;
            this.clipduration = item.videoFrames;
            this.framerate = item.videoFrameRate;
            this.height = item.videoHeight;
            this.width = item.videoWidth;
            this.inPoint = item.inPoint;
            this.outPoint = item.outPoint;
            this.framesSinceMidnight = item.framesSinceMidnight;
            this.currentposition = item.lastPosition;

            try
            {
                // Reads the whole metadata file into memory. Any I/O exception is swallowed, which
                // can leave GUID set while metadatadata stays null.
                if (item.metadata != null)
                {
                    GUID = item.metadata.fileGUID.ToString();

                    System.IO.FileStream stream = new System.IO.FileStream(item.metadata.filenameGUID, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    byte[] buff = new byte[stream.Length];
                    stream.Read(buff, 0, (int)stream.Length);
                    stream.Close();

                    metadatadata = Utils.GetBytesToString(buff);
                    metadataTimeStamp = System.IO.File.GetLastWriteTime(item.metadata.filenameGUID);
                }
                else
                {
                    GUID = null;
                    metadatadata = null;
                    metadataTimeStamp = new DateTime();
                }
            }
            catch (Exception e)
            {
            }

            CFMediaPlayerSerializationObjectManaged objectSerializer = new CFMediaPlayerSerializationObjectManaged();

            // Bytes are produced only when the playlist exists and both Serialize and GetArrayList
            // return 0; otherwise PlayListByteArray stays null, and the restore path then starts
            // from an empty list.
            if(item.assetEditingPlaylist != null && item.assetEditingPlaylist.Serialize(ref objectSerializer) == 0)
            {
                ArrayList array = new ArrayList();

                if (objectSerializer.GetArrayList(ref array) == 0)
                {
                    BinaryFormatter formatter = new BinaryFormatter();

                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The ArrayList is written with BinaryFormatter, and the restore path
                        // reads it back with the same formatter plus PlayListSerializationBinder.
                        formatter.Serialize(stream, array);

                        this.PlayListByteArray = stream.ToArray();
                    }
                }
            }
        }
    }
}
