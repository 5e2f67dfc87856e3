/*
 * Holds one entry of a template list as a bindable object. An entry can be blank, read from a
 * template file, folder or .gptz package, or copied from a SerialTemplateItem, and only the path
 * route reads the template's JSON and sets isInitialized. Setting isSelected swaps six brush
 * properties between a normal and a selected static palette. Each brush setter raises
 * PropertyChanged, so bound controls recolour. SerialTemplateItem carries the same list metadata
 * as plain fields and can be built from a browser item or turned back into one.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.IO;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace GarmeNia
{

    public class TemplateBrowserItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Not assigned by any constructor here, so it stays false and VideoPreviewVisibility
        /// reports Collapsed.
        /// </summary>
        bool bSupportVideoPreview;
        /// <summary>
        /// Length in seconds, set only by the path constructor from the template; Duration formats
        /// it.
        /// </summary>
        int templateDuration;


        /// <summary>
        /// Placeholder entry: only blankItem is set, and every other field keeps its default.
        /// </summary>
        public TemplateBrowserItem()
        {
            blankItem = true;
        }
        /// <summary>
        /// Accepts a .gptz package, a template folder or a template file. Any exception along the
        /// way is caught and leaves isInitialized false instead of failing the caller.
        /// </summary>
        public TemplateBrowserItem(string templatePath)
        { 
            blankItem = false;
            
            try
            {
                if(System.IO.Path.GetExtension(templatePath).Equals(".gptz", StringComparison.OrdinalIgnoreCase))
                {
                    // The archive is extracted first and the returned .gpt path is handled like
                    // any other template file below. A null result means the package held no
                    // .gpt, so the item stays uninitialized.
                    templatePath = EditTemplate.ExtractTemplate(templatePath);
                    if (templatePath == null) return;
                }
                
                string templateDir, utDirectory, templateBasename, thumbnailDirectory;

                if (Directory.Exists(templatePath))
                {
                    // The folder's own name becomes the base name for both files. For example,
                    // "C:\T\Intro\" is trimmed to "C:\T\Intro", giving "Intro" and then Intro.jpg
                    // and Intro.gpt inside it. GetFileNameWithoutExtension also strips a dotted
                    // suffix, so a folder named "My.Clip" gives "My".
                    templateDir = Path.GetFileNameWithoutExtension(templatePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    utDirectory = templatePath;
                    thumbnailUri = new Uri(System.IO.Path.Combine(utDirectory, templateDir + ".jpg"));
                    templateFilePath = System.IO.Path.Combine(utDirectory, templateDir + ".gpt");
                }
                else if(File.Exists(templatePath))
                {
                    // The thumbnail is the sibling .jpg with the same base name, so "D:\x\a.gpt"
                    // gives "D:\x\a.jpg".
                    templateBasename = Path.GetFileNameWithoutExtension(templatePath);
                    thumbnailDirectory = Path.GetDirectoryName(templatePath);
                    thumbnailUri = new Uri(Path.Combine(thumbnailDirectory, templateBasename + ".jpg"));
                    templateFilePath = templatePath;
                }
                else
                {
                    // Leaves isInitialized at its default of false without throwing.
                    return; // neither the directory nor the file exists.
                }
                
                //read template contents.
                var fileStream = new FileStream(templateFilePath, FileMode.Open, FileAccess.Read);
                var strReader = new StreamReader(fileStream);

                // JSON text reading "null" deserializes to null, and the next line then throws
                // into the catch below.
                templateInstance = JsonConvert.DeserializeObject<EditTemplate>(strReader.ReadToEnd());
                templateInstance.TemplatePath = Path.GetDirectoryName(templatePath);

                // Metadata is copied into the item's own properties so that bindings and
                // SerialTemplateItem do not depend on templateInstance.
                templateName = templateInstance.TemplateName;
                editorName = templateInstance.EditorName;
                artistName = templateInstance.ArtistName;
                songTitle = templateInstance.SongTitle;
                musicTempo = templateInstance.MusicTempo;
                numberOfClips = templateInstance.NumberOfClips;
                templateDescriptionString = templateInstance.TemplateDescriptionString;
                templateDuration = templateInstance.TemplateDuration;

                // Reached only when reading, deserialising and copying all succeed.
                isInitialized = true;

                strReader.Close();
                fileStream.Close();
            }
            catch(Exception)
            {
                isInitialized = false;
                
            }
            
        }

        /// <summary>
        /// Builds an entry from stored list metadata without touching disk. templateInstance,
        /// thumbnailUri and templateDuration stay at their defaults, and isInitialized stays false.
        /// </summary>
        public TemplateBrowserItem(SerialTemplateItem sti)
        {
            blankItem = false;

            templateName = sti.TemplateName;
            templateDescriptionString = sti.TemplateDescription;
            artistName = sti.ArtistName;
            songTitle = sti.SongTitle;
            musicTempo = sti.MusicTempo;
            editorName = sti.EditorName;
            numberOfClips = sti.NumberOfClips;
            tags = sti.Tags;
        }

        /// <summary>
        /// True only when the parameterless constructor built the item.
        /// </summary>
        public bool blankItem { get; set; } 
        public bool isInitialized { get; set; }
        private bool _isSelected;
        

        public EditTemplate templateInstance { get; set; }
        private string editorName;
        public string templateFilePath { get; set; }
        public string templateName { get; set; }
        /// <summary>
        /// Upper-cased name for display. It throws NullReferenceException when templateName is
        /// null, as on a blank item.
        /// </summary>
        public string TemplateNameString
        {
            get
            { return templateName.ToUpper(); }
            
        }
        public string templateDescriptionString { get; set; }
        public Visibility VideoPreviewVisibility
        {
            get
            {
                if (!bSupportVideoPreview) return Visibility.Collapsed;
                else return Visibility.Visible;
            }
        }
        public string artistName { get; set; }
        public string songTitle { get; set; }
        public string musicTempo { get; set; }
        public int numberOfClips { get; set; }
        /// <summary>
        /// Not set by any constructor. Neither it nor deleteButtonVisibility raises
        /// PropertyChanged, so a change made after binding is not announced.
        /// </summary>
        public bool isDeletable { get; set; }
        public Visibility deleteButtonVisibility
        {
            get
            {
                if (!isDeletable) return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }
        /// <summary>
        /// TimeSpan.ToString gives "hh:mm:ss" and Substring(3) drops the "hh:" part. For example,
        /// 95 seconds gives "00:01:35", shown as "01:35".
        /// </summary>
        public string Duration
        { 
            get { return TimeSpan.FromSeconds((double)(templateDuration)).ToString().Substring(3); } 
        }
        /// <summary>
        /// The setter assigns all six brush properties and each one notifies the UI. isSelected
        /// itself raises no PropertyChanged.
        /// </summary>
        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;

                if (_isSelected)
                {
                    TemplateBrowserBorderColorBrushBinding = TemplateBrowserBorderColorBrushSelected;
                    TemplateBrowserBackgroundColorBrushBinding = TemplateBrowserBackgroundColorBrushSelected;
                    TemplateClipInfoTextColorBrushBinding = TemplateClipInfoTextColorBrushSelected;
                    TemplateDescriptionTextColorBrushBinding = TemplateDescriptionTextColorBrushSelected;
                    TemplateNameTextColorBrushBinding = TemplateNameTextColorBrushSelected;
                    TemplateSongInfoTextColorBrushBinding = TemplateSongInfoTextColorBrushSelected;
                }
                else
                {
                    TemplateBrowserBorderColorBrushBinding = TemplateBrowserBorderColorBrush;
                    TemplateBrowserBackgroundColorBrushBinding = TemplateBrowserBackgroundColorBrush;
                    TemplateClipInfoTextColorBrushBinding = TemplateClipInfoTextColorBrush;
                    TemplateDescriptionTextColorBrushBinding = TemplateDescriptionTextColorBrush;
                    TemplateNameTextColorBrushBinding = TemplateNameTextColorBrush;
                    TemplateSongInfoTextColorBrushBinding = TemplateSongInfoTextColorBrush;
                }
            }
        }

        /// <summary>
        /// Set only by the path constructor. thumbnailImage loads from it on every read.
        /// </summary>
        private Uri thumbnailUri { get; set; }
        public string[] tags { get; set; }

        /// <summary>
        /// The static brushes further down are initialised before any instance exists, so each
        /// brush field starts with the unselected colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _TemplateNameTextColorBrushBinding = TemplateBrowserItem.TemplateNameTextColorBrush;
        public System.Windows.Media.SolidColorBrush TemplateNameTextColorBrushBinding
        {
            get
            {
                return _TemplateNameTextColorBrushBinding;
            }
            set
            {
                _TemplateNameTextColorBrushBinding = value;
                OnPropertyChanged("TemplateNameTextColorBrushBinding");
            }
        }

        private System.Windows.Media.SolidColorBrush _TemplateSongInfoTextColorBrushBinding = TemplateBrowserItem.TemplateSongInfoTextColorBrush;
        public System.Windows.Media.SolidColorBrush TemplateSongInfoTextColorBrushBinding
        {
            get
            {
                return _TemplateSongInfoTextColorBrushBinding;
            }
            set
            {
                _TemplateSongInfoTextColorBrushBinding = value;
                OnPropertyChanged("TemplateSongInfoTextColorBrushBinding");
            }
        }

        private System.Windows.Media.SolidColorBrush _TemplateDescriptionTextColorBrushBinding = TemplateBrowserItem.TemplateDescriptionTextColorBrush;
        public System.Windows.Media.SolidColorBrush TemplateDescriptionTextColorBrushBinding
        {
            get
            {
                return _TemplateDescriptionTextColorBrushBinding;
            }
            set
            {
                _TemplateDescriptionTextColorBrushBinding = value;
                OnPropertyChanged("TemplateDescriptionTextColorBrushBinding");
            }
        }

        private System.Windows.Media.SolidColorBrush _TemplateClipInfoTextColorBrushBinding = TemplateBrowserItem.TemplateClipInfoTextColorBrush;
        public System.Windows.Media.SolidColorBrush TemplateClipInfoTextColorBrushBinding
        {
            get
            {
                return _TemplateClipInfoTextColorBrushBinding;
            }
            set
            {
                _TemplateClipInfoTextColorBrushBinding = value;
                OnPropertyChanged("TemplateClipInfoTextColorBrushBinding");
            }
        }

        private System.Windows.Media.SolidColorBrush _TemplateBrowserBorderColorBrushBinding = TemplateBrowserItem.TemplateBrowserBorderColorBrush;
        public System.Windows.Media.SolidColorBrush TemplateBrowserBorderColorBrushBinding
        {
            get
            {
                return _TemplateBrowserBorderColorBrushBinding;
            }
            set
            {
                _TemplateBrowserBorderColorBrushBinding = value;
                OnPropertyChanged("TemplateBrowserBorderColorBrushBinding");
            }
        }

        private System.Windows.Media.SolidColorBrush _TemplateBrowserBackgroundColorBrushBinding = TemplateBrowserItem.TemplateBrowserBackgroundColorBrush;
        public System.Windows.Media.SolidColorBrush TemplateBrowserBackgroundColorBrushBinding
        {
            get
            {
                return _TemplateBrowserBackgroundColorBrushBinding;
            }
            set
            {
                _TemplateBrowserBackgroundColorBrushBinding = value;
                OnPropertyChanged("TemplateBrowserBackgroundColorBrushBinding");
            }
        }

        /// <summary>
        /// Null parts concatenate as empty strings, so an item without song data shows " by ".
        /// </summary>
        public string ArtistAndSongTitle
        {
            get
            {
                return songTitle + " by " + artistName;
            }
        }
        public string EditorName
        {
            get
            {
                return editorName;
            }
            set
            {
                editorName = value;
            }
        }
        /// <summary>
        /// Joins the tags with ", ", so {"pop","fast"} gives "pop, fast". A null or empty array
        /// gives "".
        /// </summary>
        public string tagsToString
        {
            get
            {
                String TagStr = "";

                int i=0;

                if (tags != null)
                {
                    foreach (string tag in tags)
                    {
                        if (i!=0)
                        {
                            TagStr += ", ";
                        }
                        TagStr += tag;
                        i++;
                    }
                }

                return TagStr;
            }
        }

        /// <summary>
        /// Unselected palette shared by every item; the selected palette follows below and
        /// isSelected swaps between the two.
        /// </summary>
        public static SolidColorBrush TemplateNameTextColorBrush = 
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFF"));
        public static SolidColorBrush TemplateSongInfoTextColorBrush = 
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#EBEAEA"));
        public static SolidColorBrush TemplateDescriptionTextColorBrush =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#898989"));
        public static SolidColorBrush TemplateClipInfoTextColorBrush = 
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#C9C8C8"));
        public static SolidColorBrush TemplateBrowserBorderColorBrush = 
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#2F2F2F"));
        public static SolidColorBrush TemplateBrowserBackgroundColorBrush =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#1C1C1C"));

        public static SolidColorBrush TemplateNameTextColorBrushSelected = 
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#000000"));
        public static SolidColorBrush TemplateSongInfoTextColorBrushSelected =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#000000"));
        public static SolidColorBrush TemplateDescriptionTextColorBrushSelected =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#000000"));
        public static SolidColorBrush TemplateClipInfoTextColorBrushSelected =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#000000"));
        public static SolidColorBrush TemplateBrowserBorderColorBrushSelected =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#009FDF"));
        public static SolidColorBrush TemplateBrowserBackgroundColorBrushSelected =
                    (SolidColorBrush)(new BrushConverter().ConvertFrom("#009FDF"));

        /// <summary>
        /// A new BitmapImage is built on every read. CacheOption.OnLoad decodes the whole file
        /// during EndInit, so the .jpg is not held open afterwards. A missing file or a null
        /// thumbnailUri makes BitmapImage throw, and the getter then returns null.
        /// </summary>
        public ImageSource thumbnailImage
        {
            
            get
            {
                try
                {

                    BitmapImage thumbnailImage = new BitmapImage();
                    thumbnailImage.BeginInit();
                    thumbnailImage.CacheOption = BitmapCacheOption.OnLoad;
                    thumbnailImage.UriSource = thumbnailUri;
                    thumbnailImage.EndInit();
                    return thumbnailImage;
                }
                catch(Exception)
                {
                    return null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so that an unsubscribe between the null check and
        /// the call cannot leave a null delegate being invoked.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }
    }

    /// <summary>
    /// List metadata as public fields with no WPF types. Strings default to "" and Tags to an empty
    /// array, so an instance built with the parameterless constructor holds no nulls.
    /// </summary>
    public class SerialTemplateItem
    {
        
        public Int32 NumberOfClips;
        public string TemplateName = "";
        public string TemplateDescription = "";
        public string ArtistName = "";
        public string SongTitle = "";
        public string MusicTempo = "";
        public string EditorName = "";
        public string[] Tags = new string[] { };
        

        public SerialTemplateItem()
        { }

        /// <summary>
        /// Copies the list fields from a browser item.
        /// </summary>
        public SerialTemplateItem(TemplateBrowserItem tbi)
        {
            // Null values from the browser item overwrite the non-null defaults. Tags copies the
            // array reference, so both objects share one array.
            TemplateName = tbi.templateName;
            TemplateDescription = tbi.templateDescriptionString;
            ArtistName = tbi.artistName;
            SongTitle = tbi.songTitle;
            MusicTempo = tbi.musicTempo;
            EditorName = tbi.EditorName;
            NumberOfClips = tbi.numberOfClips;
            Tags = tbi.tags;
        }

        /// <summary>
        /// Every field keeps its initialiser value here; the file name is not read.
        /// </summary>
        public SerialTemplateItem(string templateFileName)
        {

        }
    }
}
