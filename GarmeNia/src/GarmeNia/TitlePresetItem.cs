/*
 * Describes a title-text preset (font, size, fill, stroke, background, opacity, baseline and
 * kerning) and renders a 160 by 90 BGRA thumbnail of sample text for it through the managed
 * media-player wrappers. Each of the three constructors first sets the fields, from defaults, from
 * arguments or from a SerialTitlePresetItem. It then runs the same sequence: a placeholder string
 * attribute on a fixed font, a visual title entry, a 1920 by 1080 storyboard asset, a second
 * string attribute built from the preset, and finally the thumbnail. SerialTitlePresetItem is the
 * flat JSON copy, storing each color as four double components and loading or saving itself with
 * Json.NET.
 */
using VelsaDex;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

using Path = System.IO.Path;
using File = System.IO.File;
using Dir = System.IO.Directory;
using Newtonsoft.Json;

namespace GarmeNia
{
    public class TitlePresetItem : PresetItem
    {
        [DllImport( "shell32.dll" )]
        private static extern bool SHGetSpecialFolderPath( IntPtr hwndOwner,
                                                           [Out] StringBuilder lpszPath,
                                                           int nFolder,
                                                           bool fCreate );

        const int CSIDL_FONTS = 0x0014;

        /// <summary>
        /// Sample text drawn in the thumbnail. It is not part of SerialTitlePresetItem, so it does
        /// not survive a save and load.
        /// </summary>
        protected string titleText = "Aa";
        public string fontPath = "ariblk.ttf";
        public string fontName = "Arial Black";
        /// <summary>
        /// Size in points. 72 is the reference size the constructors scale the stroke width
        /// against.
        /// </summary>
        public double fontSize = 72.0;
        public Color fillColor = Colors.White;
        public Color strokeColor = Colors.Black;
        public Color backgroundColor = Colors.Black;
        public double strokeWidth = 1.0;
        /// <summary>
        /// Percent, 0 to 100; divided by 100 before it reaches the storyboard asset.
        /// </summary>
        public double opacity = 100.0;
        public double baseline = 1.0;
        /// <summary>
        /// Has no initializer, so it starts at 0.0.
        /// </summary>
        public double kerning;

        /// <summary>
        /// stringAttribute is recreated in each constructor and, like entryVisualTitle, only feeds
        /// the thumbnail build.
        /// </summary>
        CFMediaPlayerStringAttributeManaged stringAttribute = new CFMediaPlayerStringAttributeManaged();
        CFMediaPlayerPlayListEntryVisualTitleManaged entryVisualTitle = new CFMediaPlayerPlayListEntryVisualTitleManaged();

        public TitlePresetItem()
        {
            // These defaults name the same Arial Black file that the constructors also hard-code
            // for the placeholder attribute and the font metrics.
            fontPath = "C:\\Windows\\Fonts\\ariblk.ttf";
            fontName = "Arial Black";

            stringAttribute = new CFMediaPlayerStringAttributeManaged();
            string path = @"C:/Windows/Fonts/ariblk.ttf";
            // Font metrics always come from this fixed Arial Black file, not from fontPath, so the
            // text size computed below uses its Height whatever font the preset names.
            GlyphTypeface font = new GlyphTypeface(new Uri(path, UriKind.Absolute));
            // Placeholder attribute: fixed font path, RGBA 0, 0, 0, 1, size 300, and a stroke
            // color of all ones with width 10. The preset's own styling is applied later through
            // strAttr.
            stringAttribute.InitManaged( path,
                                         0.0f, 0.0f, 0.0f, 1.0f,
                                         300.0f,
                                         1, 1, 1, 1,
                                         10.0f );

            // The entry takes the sample text and the placeholder attribute, and its validity
            // gates every remaining thumbnail step.
            entryVisualTitle.InitManaged( titleText, stringAttribute );

            // When the entry is invalid the whole thumbnail step is skipped and thumbnailSource is
            // left as it was.
            if( entryVisualTitle.IsValid())
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged playList = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged();
                // A 1920 by 1080 canvas. The 160 by 90 thumbnail requested at the end keeps the
                // same 16:9 ratio.
                playList.InitManagedWithSourceBinAsset( entryVisualTitle, (uint)1920, (uint)1080 );

                // Returning here ends the constructor early. The fields set above remain; only the
                // thumbnail is missing.
                if( !playList.IsValid())
                {
                    return;
                }

                CFMediaPlayerStringAttributeManaged strAttr = new CFMediaPlayerStringAttributeManaged();
                // Colors are passed as scRGB float components. Text size is font.Height times
                // fontSize, so a Height of 1.2 with fontSize 72 gives 86.4. Stroke width scales
                // with size relative to 72 points: fontSize 36 and strokeWidth 2 give 36 / 72 * 2
                // = 1.0.
                strAttr.InitManaged( fontPath,
                                    (float)fillColor.ScR, (float)fillColor.ScG, (float)fillColor.ScB, (float)fillColor.ScA,
                                    (float)( ( font.Height ) * fontSize ),
                                    (float)strokeColor.ScR, (float)strokeColor.ScG, (float)strokeColor.ScB, (float)strokeColor.ScA,
                                    (float)( fontSize / 72.0 * strokeWidth ) );

                // baseline is passed as stored, as the title editor passes its baseline slider.
                strAttr.SetBaselineOffset( (float)baseline );
                strAttr.SetKerning( (float)kerning );
                playList.SetStringAttribute( strAttr );
                // Opacity 100 becomes 1.0, and 50 becomes 0.5.
                playList.SetOpacity( opacity / 100.0 );

                // The background color, including its alpha, is always set on the asset, whether
                // or not a backplate is drawn.
                playList.SetBackgroundColor( (double)backgroundColor.ScR, (double)backgroundColor.ScG, (double)backgroundColor.ScB, (double)backgroundColor.ScA );

                // A backplate is drawn only if red, green or blue exceeds 0.05 in scRGB. Alpha
                // plays no part in the test, and the backplate is always given alpha 1. Black (0,
                // 0, 0) draws none, while ScR 0.1 draws one.
                if( backgroundColor.ScR > 0.05 || backgroundColor.ScG > 0.05 || backgroundColor.ScB > 0.05 )
                {
                    playList.SetExplicitColorBackplateColor( backgroundColor.ScR, backgroundColor.ScG, backgroundColor.ScB, (float)1 );
                    playList.RenderExplicitColorBackplate( true );
                }
                else
                {
                    playList.RenderExplicitColorBackplate( false );
                }

                // This is the only place in the class where thumbnailSource is assigned, so later
                // setter calls do not refresh it.
                thumbnailSource = CFMediaPlayerThumbnailUtilities.Get8BitBGRATitleThumbnail( playList, 160, 90 );
            }
        }

        public TitlePresetItem( string _presetName,
                                string _fontPath,
                                double _fontSize,
                                Color _fillColor,
                                Color _strokeColor,
                                Color _backgroundColor,
                                double _strokeWidth,
                                double _opacity,
                                double _baseline,
                                double _kerning)
        {
            // Argument values replace the field defaults. titleText keeps "Aa", and fontName is
            // derived below rather than taken from an argument.
            presetName = _presetName;
            fontPath = _fontPath;
            fontSize = _fontSize;
            fillColor = _fillColor;
            strokeColor = _strokeColor;
            backgroundColor = _backgroundColor;
            strokeWidth = _strokeWidth;
            opacity = _opacity;
            baseline = _baseline;
            kerning = _kerning;

            stringAttribute = new CFMediaPlayerStringAttributeManaged();
            string path = @"C:/Windows/Fonts/ariblk.ttf";
            GlyphTypeface font = new GlyphTypeface(new Uri(path, UriKind.Absolute));
            // fontName is built from the fixed Arial Black file's first family name and first face
            // name joined by a space, not from _fontPath.
            fontName = font.FamilyNames.Values.ElementAt( 0 ) + " " + font.FaceNames.Values.ElementAt( 0 );
            stringAttribute.InitManaged( path,
                                         0.0f, 0.0f, 0.0f, 1.0f,
                                         300.0f,
                                         1, 1, 1, 1,
                                         10.0f );

            entryVisualTitle.InitManaged( titleText, stringAttribute );


            // From here the thumbnail steps match the parameterless constructor line for line,
            // using the field values just set.
            if( entryVisualTitle.IsValid())
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged playList = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged();
                playList.InitManagedWithSourceBinAsset( entryVisualTitle, (uint)1920, (uint)1080 );

                if( !playList.IsValid())
                {
                    return;
                }

                CFMediaPlayerStringAttributeManaged strAttr = new CFMediaPlayerStringAttributeManaged();
                strAttr.InitManaged( fontPath,
                                    (float)fillColor.ScR, (float)fillColor.ScG, (float)fillColor.ScB, (float)fillColor.ScA,
                                    (float)( ( font.Height ) * fontSize ),
                                    (float)strokeColor.ScR, (float)strokeColor.ScG, (float)strokeColor.ScB, (float)strokeColor.ScA,
                                    (float)( fontSize / 72.0 * strokeWidth ) );

                strAttr.SetBaselineOffset( (float)baseline );
                strAttr.SetKerning( (float)kerning );
                playList.SetStringAttribute( strAttr );
                playList.SetOpacity( opacity / 100.0 );

                playList.SetBackgroundColor( (double)backgroundColor.ScR, (double)backgroundColor.ScG, (double)backgroundColor.ScB, (double)backgroundColor.ScA );

                if( backgroundColor.ScR > 0.05 || backgroundColor.ScG > 0.05 || backgroundColor.ScB > 0.05 )
                {
                    playList.SetExplicitColorBackplateColor( backgroundColor.ScR, backgroundColor.ScG, backgroundColor.ScB, (float)1 );
                    playList.RenderExplicitColorBackplate( true );
                }
                else
                {
                    playList.RenderExplicitColorBackplate( false );
                }

                thumbnailSource = CFMediaPlayerThumbnailUtilities.Get8BitBGRATitleThumbnail( playList, 160, 90 );
            }
        }

        public TitlePresetItem( SerialTitlePresetItem item )
        {
            presetName = item.PresetName;
            fontName = item.FontName;
            fontPath = item.FontPath;
            fontSize = item.FontSize;
            // Each color starts from default(Color) and gets its four scRGB components from the
            // stored doubles, narrowed to float.
            fillColor = new Color();
            fillColor.ScR = (float)item.FillColorR;
            fillColor.ScG = (float)item.FillColorG;
            fillColor.ScB = (float)item.FillColorB;
            fillColor.ScA = (float)item.FillColorA;
            strokeColor = new Color();
            strokeColor.ScR = (float)item.StrokeColorR;
            strokeColor.ScG = (float)item.StrokeColorG;
            strokeColor.ScB = (float)item.StrokeColorB;
            strokeColor.ScA = (float)item.StrokeColorA;
            backgroundColor = new Color();
            backgroundColor.ScR = (float)item.BackgroundColorR;
            backgroundColor.ScG = (float)item.BackgroundColorG;
            backgroundColor.ScB = (float)item.BackgroundColorB;
            backgroundColor.ScA = (float)item.BackgroundColorA;
            strokeWidth = item.StrokeWidth;
            opacity = item.Opacity;
            kerning = item.Kerning;
            baseline = item.Baseline;

            stringAttribute = new CFMediaPlayerStringAttributeManaged();
            string path = @"C:/Windows/Fonts/ariblk.ttf";
            GlyphTypeface font = new GlyphTypeface(new Uri(path, UriKind.Absolute));
            // Overwrites the FontName just copied from item with the name read from the fixed
            // Arial Black file, so a stored font name does not survive this constructor.
            fontName = font.FamilyNames.Values.ElementAt( 0 ) + " " + font.FaceNames.Values.ElementAt( 0 );
            stringAttribute.InitManaged( path,
                                         0.0f, 0.0f, 0.0f, 1.0f,
                                         300.0f,
                                         1, 1, 1, 1,
                                         10.0f );

            entryVisualTitle.InitManaged( titleText, stringAttribute );


            // Runs the same thumbnail steps as the other constructors, on the values restored from
            // item.
            if( entryVisualTitle.IsValid())
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged playList = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged();
                playList.InitManagedWithSourceBinAsset( entryVisualTitle, (uint)1920, (uint)1080 );

                if( !playList.IsValid())
                {
                    return;
                }

                CFMediaPlayerStringAttributeManaged strAttr = new CFMediaPlayerStringAttributeManaged();
                strAttr.InitManaged( fontPath,
                                    (float)fillColor.ScR, (float)fillColor.ScG, (float)fillColor.ScB, (float)fillColor.ScA,
                                    (float)( ( font.Height ) * fontSize ),
                                    (float)strokeColor.ScR, (float)strokeColor.ScG, (float)strokeColor.ScB, (float)strokeColor.ScA,
                                    (float)( fontSize / 72.0 * strokeWidth ) );

                // baseline is passed as stored, the same way as in the other two constructors.
                strAttr.SetBaselineOffset( (float)baseline );
                strAttr.SetKerning( (float)kerning );
                playList.SetStringAttribute( strAttr );
                playList.SetOpacity( opacity / 100.0 );

                playList.SetBackgroundColor( (double)backgroundColor.ScR, (double)backgroundColor.ScG, (double)backgroundColor.ScB, (double)backgroundColor.ScA );

                if( backgroundColor.ScR > 0.05 || backgroundColor.ScG > 0.05 || backgroundColor.ScB > 0.05 )
                {
                    playList.SetExplicitColorBackplateColor( backgroundColor.ScR, backgroundColor.ScG, backgroundColor.ScB, (float)1 );
                    playList.RenderExplicitColorBackplate( true );
                }
                else
                {
                    playList.RenderExplicitColorBackplate( false );
                }

                thumbnailSource = CFMediaPlayerThumbnailUtilities.Get8BitBGRATitleThumbnail( playList, 160, 90 );
            }
        }

        /// <summary>
        /// The setters only store a value. Nothing rebuilds the thumbnail, so the preset keeps the
        /// picture made from its constructor values.
        /// </summary>
        public void SetPresetName( string _presetName )
        {
            presetName = _presetName;
        }

        public void SetTitleText( string _titleText )
        {
            titleText = _titleText;
        }

        public void SetFont( string _fontPath )
        {
            fontPath = _fontPath;
        }

        public void SetFontSize( double _fontSize )
        {
            fontSize = _fontSize;
        }

        public void SetFillColor( Color _fillColor )
        {
            fillColor = _fillColor;
        }

        public void SetStrokeColor( Color _strokeColor )
        {
            strokeColor = _strokeColor;
        }

        public void SetBackgroundColor( Color _backgroundColor )
        {
            backgroundColor = _backgroundColor;
        }

        public void SetStrokeWidth( double _strokeWidth )
        {
            strokeWidth = _strokeWidth;
        }

        public void SetOpacity( double _opacity )
        {
            opacity = _opacity;
        }

        public void SetBaseline( double _baseline )
        {
            baseline = _baseline;
        }

        public void SetKerning( double _kerning )
        {
            kerning = _kerning;
        }
    }

    /// <summary>
    /// Flat copy of a TitlePresetItem with colors split into double components, so Json.NET writes
    /// them as plain numbers. titleText is not carried.
    /// </summary>
    public class SerialTitlePresetItem
    {
        public string PresetName;             
        public string FontName;
        public string FontPath;
        public double FontSize;
        public double FillColorR;
        public double FillColorG;
        public double FillColorB;
        public double FillColorA;
        public double StrokeColorR;
        public double StrokeColorG;
        public double StrokeColorB;
        public double StrokeColorA;
        public double BackgroundColorR;
        public double BackgroundColorG;
        public double BackgroundColorB;
        public double BackgroundColorA;
        public double StrokeWidth; 
        public double Opacity;
        public double Kerning;
        public double Baseline;

        public SerialTitlePresetItem()
        {

        }

        /// <summary>
        /// Widens each float scRGB component to double; the TitlePresetItem(SerialTitlePresetItem)
        /// constructor narrows them back.
        /// </summary>
        public SerialTitlePresetItem( TitlePresetItem item )
        {
            PresetName = item.presetName;
            FontName = item.fontName;
            FontPath = item.fontPath;
            FontSize = item.fontSize;
            FillColorR = item.fillColor.ScR;
            FillColorG = item.fillColor.ScG;
            FillColorB = item.fillColor.ScB;
            FillColorA = item.fillColor.ScA;
            StrokeColorR = item.strokeColor.ScR;
            StrokeColorG = item.strokeColor.ScG;
            StrokeColorB = item.strokeColor.ScB;
            StrokeColorA = item.strokeColor.ScA;
            BackgroundColorR = item.backgroundColor.ScR;
            BackgroundColorG = item.backgroundColor.ScG;
            BackgroundColorB = item.backgroundColor.ScB;
            BackgroundColorA = item.backgroundColor.ScA;
            StrokeWidth = item.strokeWidth;
            Opacity = item.opacity;
            Kerning = item.kerning;
            Baseline = item.baseline;
        }

      

        public void LoadFromFile( string filename )
        {
            // Reads the whole file as text, deserializes it into a temporary instance, closes the
            // streams, then copies every field. PresetName is taken as stored and never replaced
            // by the file name.
            FileStream fileStream = new FileStream( filename, FileMode.Open, FileAccess.Read );
            StreamReader streamReader = new StreamReader( fileStream );

            string json = streamReader.ReadToEnd();
            // If the JSON is the literal null, tmpObj is null and the first copy below throws.
            SerialTitlePresetItem tmpObj = JsonConvert.DeserializeObject<SerialTitlePresetItem>( json );

            streamReader.Close();
            fileStream.Close();

            PresetName = tmpObj.PresetName;
            FontName = tmpObj.FontName;
            FontPath = tmpObj.FontPath;
            FontSize = tmpObj.FontSize;
            FillColorR = tmpObj.FillColorR;
            FillColorG = tmpObj.FillColorG;
            FillColorB = tmpObj.FillColorB;
            FillColorA = tmpObj.FillColorA;
            StrokeColorR = tmpObj.StrokeColorR;
            StrokeColorG = tmpObj.StrokeColorG;
            StrokeColorB = tmpObj.StrokeColorB;
            StrokeColorA = tmpObj.StrokeColorA;
            BackgroundColorR = tmpObj.BackgroundColorR;
            BackgroundColorG = tmpObj.BackgroundColorG;
            BackgroundColorB = tmpObj.BackgroundColorB;
            BackgroundColorA = tmpObj.BackgroundColorA;
            StrokeWidth = tmpObj.StrokeWidth;
            Opacity = tmpObj.Opacity;
            Kerning = tmpObj.Kerning;
            Baseline = tmpObj.Baseline;
        }

        public void SaveToFile( string filename )
        {
            // FileMode.Create truncates an existing file. Unlike the metadata preset, PresetName
            // is written as it stands, with no renaming after the file.
            FileStream fileStream = new FileStream( filename, FileMode.Create, FileAccess.ReadWrite );
            StreamWriter streamWriter = new StreamWriter( fileStream );

            streamWriter.Write( JsonConvert.SerializeObject( this, Formatting.Indented ) );

            streamWriter.Close();
            fileStream.Close();
        }
    }
}
