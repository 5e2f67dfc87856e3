/*
 * Holds one clip-correction preset as public fields that Json.NET reads and writes, grouped into
 * sections that each have an apply flag: curves, color matrix, 3D, white balance, primaries,
 * framing, vignette and looks. A preset is built either from a ClipMetadata snapshot, which takes
 * the first element of each per-clip array, or from a JSON file by LoadFromFile. LoadFromFile
 * deserializes into a temporary instance and copies its fields across. SaveToFile writes the
 * instance back as indented JSON after renaming it after the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using VelsaDex;
using Path = System.IO.Path;
using File = System.IO.File;
using Dir = System.IO.Directory;

using Newtonsoft.Json;

namespace GarmeNia
{
    public class SerialMetadataPresetItem
    {
        public string presetName = "unnamed";
        public bool applyCurves = false;
        /// <summary>
        /// Field initializers are the values used for keys missing from a loaded file, because
        /// Json.NET builds the temporary instance through the parameterless constructor before
        /// filling in what the JSON holds.
        /// </summary>
        public uint inputCurve = Curve.CURVE_DEFAULT;
        public uint outputCurve = Curve.CURVE_DEFAULT;

        public bool applyColorMatrixSel = false;
        public uint colorMatrixSel = 0;

        public bool apply3Dcorrections = false;
        public double vertical = 0.0;
        public double horizontal = 0.0;
        public double skew = 0.0;
        public double dzoom = 0.0;
        public double keystone = 0.0;
        public double depthtilt = 0;
        public double maskl = 0.0;
        public double maskr = 0.0;
        public int swapLR = 0;

        public bool applyWB = false;
        public double wbR = 0.0;
        public double wbG = 0.0;
        public double wbB = 0.0;

        public bool applyPrimaries = false;
        public double exposure = 0.0;
        public double contrast = 0.0;
        public double saturation = 0.0;
        public double sharpen = 0.0;
        /// <summary>
        /// Fixed at nine entries. The ClipMetadata constructor fills exactly these nine from row 0
        /// of the source's two-dimensional array, while LoadFromFile replaces the array with
        /// whatever length the JSON held.
        /// </summary>
        public double[] primaries = new double[9];
        public double satClipPoint = 0.0;

        public bool applyFraming = false;
        public double offsetZ = 0.0;
        public double offsetX = 0.0;
        public double offsetY = 0.0;
        public double offsetR = 0.0;
        public double offsetH = 0.0;
        public double offsetD = 0.0;
        public double offsetDC = 0.0;
        public double offsetDW = 0.0;

        public bool applyVignette = false;
        public double vignetteR = 0.0;
        public double vignetteW = 0.3;
        public double vignetteL = 0.0;
        public int lensStyleSel = 0;
        /// <summary>
        /// Six entries each. Array.Copy into these arrays throws if a source array is longer than
        /// six.
        /// </summary>
        public double[] lensCustomSRC = new double[6];
        public double[] lensCustomDST = new double[6];

        public double offsetF = 0.0;
        public double imageFramingSample = 0;

        public bool applyLooks = false;
        public string lookName = "None";
        public uint lookCRC = 0;

        public SerialMetadataPresetItem()
        {

        }

        public SerialMetadataPresetItem( ClipMetadata clipmetadata )                                    ///< Fill an instance of this class with the currently recorded settings on the given clip metadata
        {

            // The preset is named after the clip's filenameGUID until SaveToFile renames it.
            presetName = clipmetadata.filenameGUID;

            // Curves and color matrix are always marked as applied, while the other sections take
            // their enable flags from the clip.
            applyCurves = true;
            // ComputeCurve turns the curve, negative and power values into the single uint stored
            // here. The output curve passes 0 in the negative slot.
            inputCurve = Curve.ComputeCurve( clipmetadata.inputCurve, clipmetadata.inputCurveNegative, clipmetadata.inputCurvePower );
            outputCurve = Curve.ComputeCurve( clipmetadata.outputCurve, 0, clipmetadata.outputCurvePower );
            applyColorMatrixSel = true;
            colorMatrixSel = clipmetadata.colorMatrixSel;

            apply3Dcorrections = clipmetadata.Enable3D;
            // Only element 0 of each of these clip arrays is captured.
            vertical = clipmetadata.vertical[0];
            horizontal = clipmetadata.horizontal[0];
            skew = clipmetadata.skew[0];
            dzoom = clipmetadata.dzoom[0];
            keystone = clipmetadata.keystone[0];
            depthtilt = clipmetadata.depthtilt[0];
            maskl = clipmetadata.maskl;
            maskr = clipmetadata.maskr;
            swapLR = clipmetadata.swapLR;

            applyWB = clipmetadata.EnableWB;
            wbR = clipmetadata.wbR[0];
            wbG = clipmetadata.wbG[0];
            wbB = clipmetadata.wbB[0];

            applyPrimaries = clipmetadata.EnableIM;
            exposure = clipmetadata.exposure[0];
            contrast = clipmetadata.contrast[0];
            saturation = clipmetadata.saturation[0];
            sharpen = clipmetadata.sharpen[0];

            for( int i = 0; i < primaries.Length; i++ )
            {
                primaries[i] = clipmetadata.primaries[0,i];
            }

            satClipPoint = clipmetadata.satClipPoint;

            applyFraming = clipmetadata.EnableFR;
            offsetX = clipmetadata.offsetX;
            offsetY = clipmetadata.offsetY;
            offsetZ = clipmetadata.offsetZ;

            offsetR = clipmetadata.offsetR;
            offsetH = clipmetadata.offsetH;
            offsetD = clipmetadata.offsetD;
            offsetDC = clipmetadata.offsetDC;
            offsetDW = clipmetadata.offsetDW;

            // Vignette takes the same flag as framing (EnableFR), so both start out equal and are
            // only told apart by the checks below.
            applyVignette = clipmetadata.EnableFR;
            vignetteR = clipmetadata.vignetteR;
            vignetteW = clipmetadata.vignetteW;
            vignetteL = clipmetadata.vignetteL;
            lensStyleSel = clipmetadata.lensStyleSel;
            Array.Copy( clipmetadata.lensCustomSRC, lensCustomSRC, clipmetadata.lensCustomSRC.Length );
            Array.Copy( clipmetadata.lensCustomDST, lensCustomDST, clipmetadata.lensCustomDST.Length );

            offsetF = clipmetadata.offsetF;
            imageFramingSample = clipmetadata.imageFramingSample;

            // Runs only when that shared flag is on. A zero vignette radius turns the vignette off
            // and leaves framing on. Otherwise, if every framing offset holds its neutral value
            // (Z, H, D and F at 1.0; X, Y and R at 0.0), framing is turned off and the vignette is
            // kept. Example: EnableFR true, vignetteR 0.3 and all offsets neutral give
            // applyFraming false and applyVignette true. DC and DW take no part in the neutral
            // test.
            if( applyVignette )
            {
                if( vignetteR == 0.0 )
                {
                    applyVignette = false;
                }
                else if( offsetZ == 1.0 && offsetX == 0.0 && offsetY == 0.0 && offsetR == 0.0 && offsetH == 1.0 && offsetD == 1.0 && offsetF == 1.0 )
                {
                    applyFraming = false;
                }
            }

            applyLooks = clipmetadata.EnableLK;
            lookName = clipmetadata.lookName;
            lookCRC = clipmetadata.lookCRC;
        }

        public SerialMetadataPresetItem( string filename )                                              ///< Construct an instance of this class with settings given in the file with the given name
        {
            LoadFromFile( filename );
        }

        public void LoadFromFile( string filename )                                         ///< Load a preset to recreate a given "set" of settings that would be applied onto a clip
        {
            // Reads the whole file as text, then closes the reader and the stream before copying
            // anything. A missing file throws from the FileStream constructor.
            FileStream fileStream = new FileStream( filename, FileMode.Open, FileAccess.Read );
            StreamReader streamReader = new StreamReader( fileStream );

            string json = streamReader.ReadToEnd();
            SerialMetadataPresetItem tmpObj = JsonConvert.DeserializeObject<SerialMetadataPresetItem>( json );

            streamReader.Close();
            fileStream.Close();

            // A file with no presetName key keeps the initializer value "unnamed", which is not
            // null. Only an explicit null falls back to the file name, so a file named Warm.json
            // gives "Warm".
            if( tmpObj.presetName == null )
            {
                presetName = Path.GetFileNameWithoutExtension( filename );
            }
            else
            {
                presetName = tmpObj.presetName;
            }

            applyCurves = tmpObj.applyCurves;
            inputCurve = tmpObj.inputCurve;
            outputCurve = tmpObj.outputCurve;

            applyColorMatrixSel = tmpObj.applyColorMatrixSel;
            apply3Dcorrections = tmpObj.apply3Dcorrections;
            vertical = tmpObj.vertical;
            horizontal = tmpObj.horizontal;
            skew = tmpObj.skew;
            dzoom = tmpObj.dzoom;
            keystone = tmpObj.keystone;
            depthtilt = tmpObj.depthtilt;
            maskl = tmpObj.maskl;
            maskr = tmpObj.maskr;
            swapLR = tmpObj.swapLR;

            applyWB = tmpObj.applyWB;
            wbR = tmpObj.wbR;
            wbG = tmpObj.wbG;
            wbB = tmpObj.wbB;

            applyPrimaries = tmpObj.applyPrimaries;
            exposure = tmpObj.exposure;
            contrast = tmpObj.contrast;
            saturation = tmpObj.saturation;
            sharpen = tmpObj.sharpen;
            // primaries takes over the deserialized array itself, while the two lens arrays below
            // are copied element by element into this instance's existing six-entry arrays.
            primaries = tmpObj.primaries;
            satClipPoint = tmpObj.satClipPoint;

            applyFraming = tmpObj.applyFraming;
            offsetX = tmpObj.offsetX;
            offsetY = tmpObj.offsetY;
            offsetZ = tmpObj.offsetZ;

            offsetR = tmpObj.offsetR;
            offsetH = tmpObj.offsetH;
            offsetD = tmpObj.offsetD;
            offsetDC = tmpObj.offsetDC;
            offsetDW = tmpObj.offsetDW;

            applyVignette = tmpObj.applyVignette;
            vignetteR = tmpObj.vignetteR;
            vignetteW = tmpObj.vignetteW;
            vignetteL = tmpObj.vignetteL;
            lensStyleSel = tmpObj.lensStyleSel;
            Array.Copy( tmpObj.lensCustomSRC, lensCustomSRC, tmpObj.lensCustomSRC.Length );
            Array.Copy( tmpObj.lensCustomDST, lensCustomDST, tmpObj.lensCustomDST.Length );

            offsetF = tmpObj.offsetF;
            imageFramingSample = tmpObj.imageFramingSample;

            applyLooks = tmpObj.applyLooks;
            lookName = tmpObj.lookName;
            lookCRC = tmpObj.lookCRC;
            colorMatrixSel = tmpObj.colorMatrixSel;
        }

        public void SaveToFile( string filename )                                  ///< Save a preset to contain the "set" that would be applied onto a clip
        {
            // FileMode.Create truncates an existing file of the same name.
            FileStream fileStream = new FileStream( filename, FileMode.Create, FileAccess.ReadWrite );
            StreamWriter streamWriter = new StreamWriter( fileStream );

            // presetName is overwritten with the file name before serializing, so a saved file
            // always carries a name matching its own file name, and this instance is renamed as
            // well.
            presetName = Path.GetFileNameWithoutExtension( filename );
            streamWriter.Write( JsonConvert.SerializeObject( this, Newtonsoft.Json.Formatting.Indented ) );

            streamWriter.Close();
            fileStream.Close();
        }

        public void DeleteFile( string filename )
        {
        }

    }
}
