using System.Windows;

namespace GarmeNia
{
    /// <summary>
    /// Store all settings from our settings page
    /// </summary>
    public class Settings
    {
        public bool bOverrideRate= false;
        /// <summary>
        /// This is the output frame rate used when bOverrideRate is true.
        /// </summary>
        public float newRate = 29.970f;
        public int rateIndex  = 0;
        public uint quality   = 2;
        public uint newWidth  = 1920;
        public uint newHeight = 1080;
        public FileFormat format;
        public bool bLeftEyeAudio       = true;
        public bool bScale              = false;
        public bool bMaintainPitch      = true;
        public bool bOverwriteExisting  = true;
        public bool bProgressive        = true;
        public int  dropFrames          = 1;
        public bool bFrameBlend         = true;
        public bool bDeflicker          = true;
        public bool bAutoDevelop        = true;
        public uint newScaleIndex       = 0;
        public bool bFlipImage          = false;
        public bool bRememberSettings   = false;
        /// <summary>
        /// w and h are kept apart from newWidth and newHeight, and are used only for thumbnail
        /// sizes.
        /// </summary>
        public int w = 1920, h = 1080;            // Used for the new thumbnail sizes that need to be passed on to GPLib
        public double encodingCurve = 113;
        public double decodingCurve = 113;
        public bool  bMake16x9           = false;

        public string newDimensionsString 
        { 
            get 
            {
                // This is read-only in effect, because the setter ignores the value.
                return "" + newWidth + "x" + newHeight; 
            }
            // Assigning the property does nothing. Set newWidth and newHeight instead.
            set {;}
        }

        // Fix for 23294: Retain De-Interlace Settings
        public bool bDeinterlace = false;
        // Fix for 23294: Always save remove pulldown details
        public bool bRemovePulldown = false;
        // Fix for 23289: save the Settings for Time lapse
        public bool bVideoToTimelapse = false;

        // Black Level and Curve controls
        public bool bBlackLevel  = false;
        public bool bDenoiseLevel = false;
        public double blackLevel   = 0;
        public double denoiseLevel = 0;

        public int lensCorrectMode         = 0;         //DewarpRemap::Off
        public int lensCorrectFOV      = 0;         //DewarpRemap::Off
        public int x = 0, y = 0;

        // Crop control
        public bool bCrop = false;
    }
}
