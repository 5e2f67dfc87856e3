/*
 * Copies a ConversionItem into plain public fields, flattening its settings, frames and source
 * into one object. The field initializers are the defaults for the parameterless constructor. The
 * converting constructor overwrites almost all of them.
 */
using System;
using FirmwareUpdaterLib;

namespace GarmeNia {
    public class SerialConversionItem {
        public string destinationpath;
        public bool flipped;
        /// <summary>
        /// Overwritten by the converting constructor; the value 2 applies only to parameterless
        /// construction.
        /// </summary>
        public uint quality = 2;
        public double framerate;
        public bool lefteyeaudio = true;
        public bool maintainpitch = true;
        public bool progressive = true;
        public bool deinterlace;
        public bool removePulldown;
        public bool videoToTimelapse;
        public int dropFrames = 1;
        public bool blendFrames;
        public bool deflicker = true;
        public bool autodevelop = true;
        public int lensCorrectMode;
        public int lensCorrectFOV;
        public bool bBlackLevel;
        public bool bDenoiseLevel;
        public bool bCrop;
        public double blackLevel;
        public double denoiseLevel;
        /// <summary>
        /// Fixed lengths of 12 and 4 match the copy loops in the converting constructor.
        /// </summary>
        public float[] colorMatrix = new float[12];
        public float[] whiteBalance = new float[4];
        public double encodingCurve = 113;
        public double decodingCurve = 113;
        public uint height;
        public uint width;
        public int x;
        public int y;
        /// <summary>
        /// Defaults of 1920 by 1080; the converting constructor replaces them, together with x and
        /// y, with the settings values.
        /// </summary>
        public int w = 1920;
        public int h = 1080;
        public int sourcetype;
        public uint timecode;
        public uint timecodeBase;
        public ulong inframe;
        public ulong outframe;
        public ulong lastposition;
        public ulong status;
        public int format;
        public MacConversionSettings conversionsettings;
        public SerialImportItem source;

        /// <summary>
        /// Leaves every field at its initializer, and source and conversionsettings at null.
        /// </summary>
        public SerialConversionItem() {

        }   // SerialConversionItem()

        public SerialConversionItem(ConversionItem item) {
            this.destinationpath = item.fileNameOut;
            this.flipped = item.mySettings.bFlipImage;
            this.quality = item.mySettings.quality;

            // An override rate is rounded to three decimals, so 29.97002997 becomes 29.97;
            // otherwise the clip's own rate is used unchanged.
            if (item.mySettings.bOverrideRate)
                this.framerate = Math.Round(item.mySettings.newRate, 3);
            else
                this.framerate = item.videoFrameRate;

            this.timecode = (uint)item.videoTimecode;
            this.timecodeBase = (uint)item.videoTimecodeBase;

            // The source arrays must hold at least 12 and 4 elements, or the loops throw
            // IndexOutOfRangeException.
            for(int n = 0; n < 12; n++)
                colorMatrix[n] = item.videoColorMatrix[n];
            for(int n = 0; n < 4; n++)
                whiteBalance[n] = item.videoWhiteBalance[n];

            // With scaling on, the new size is taken as is; otherwise the video size is cast to
            // uint.
            if (item.mySettings.bScale) {
                this.height = item.mySettings.newHeight;
                this.width = item.mySettings.newWidth;
            } else {
                this.height = (uint)item.videoHeight;
                this.width = (uint)item.videoWidth;
            }

            // In and out points are converted with the clip's videoFrameRate, even when framerate
            // above was overridden.
            this.inframe = (ulong)Utils.MillisecondsToFrames(item.inPoint.TotalMilliseconds, item.videoFrameRate);
            this.outframe = (ulong)Utils.MillisecondsToFrames(item.outPoint.TotalMilliseconds, item.videoFrameRate);
            this.lastposition = item.lastPosition;
            // Must follow the frame computation, since it is built from the inframe and outframe
            // just set.
            this.conversionsettings = new MacConversionSettings(this.inframe, this.outframe);

            this.lefteyeaudio = item.mySettings.bLeftEyeAudio;
            this.maintainpitch = item.mySettings.bMaintainPitch;
            this.progressive = item.mySettings.bProgressive;
            this.deinterlace = item.mySettings.bDeinterlace;
            this.removePulldown = item.mySettings.bRemovePulldown;
            this.videoToTimelapse = item.mySettings.bVideoToTimelapse;
            this.dropFrames = item.mySettings.dropFrames;
            this.blendFrames = item.mySettings.bFrameBlend;
            this.deflicker = item.mySettings.bDeflicker;
            this.autodevelop = item.mySettings.bAutoDevelop;
            this.lensCorrectMode = item.mySettings.lensCorrectMode;
            this.lensCorrectFOV = item.mySettings.lensCorrectFOV;
            this.bBlackLevel = item.mySettings.bBlackLevel;
            this.bDenoiseLevel = item.mySettings.bDenoiseLevel;
            this.bCrop = item.mySettings.bCrop;
            this.blackLevel = item.mySettings.blackLevel;
            this.denoiseLevel = item.mySettings.denoiseLevel;
            this.encodingCurve = item.mySettings.encodingCurve;
            this.decodingCurve = item.mySettings.decodingCurve;

            this.x = item.mySettings.x;
            this.y = item.mySettings.y;
            this.w = item.mySettings.w;
            this.h = item.mySettings.h;

            this.status = (ulong)item.status;

            // When the item has a source, it is copied. Otherwise a source is assembled from the
            // item's own file names and video properties.
            if (item.sourceItem != null)
                this.source = new SerialImportItem(item.sourceItem);
            else {
                this.source = new SerialImportItem();
                this.source.Path = new string[] { item.fileNameL, item.fileNameR };
                this.source.height = item.videoHeight;
                this.source.width = item.videoWidth;
                // filesize receives the duration converted to frames with the same helper and rate
                // as the in and out points.
                this.source.filesize = (ulong)Utils.MillisecondsToFrames(item.videoDuration.TotalMilliseconds, item.videoFrameRate);
                this.source.flipped = item.mySettings.bFlipImage;
                // Equal left and right names, compared ordinally without case, give cliptype 0.
                // Different names give 1. A null fileNameL throws.
                this.source.cliptype = item.fileNameL.Equals(item.fileNameR, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
            }
        }
    }
}
