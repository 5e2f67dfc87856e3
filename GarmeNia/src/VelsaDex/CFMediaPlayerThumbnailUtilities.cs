/*
 * Turns thumbnails produced by the media player library into WPF BitmapSource objects: one method
 * for an editing-storyboard title and two for a frame of a file, one of which also passes importer
 * user data. Each method asks for 8-bit interleaved BGRA in the player's global shared buffer,
 * reads the buffer pointer, width, height and pitch from the returned image, and wraps them with
 * BitmapSource.Create as Bgra32 at 72 DPI. A null buffer gives a null result, and in either case
 * the image object is disposed before returning.
 */
using System;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using VelsaDex;


namespace VelsaDex
{
    internal class CFMediaPlayerThumbnailUtilities
    {
        #region Public Functions
        public static unsafe BitmapSource Get8BitBGRATitleThumbnail(CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged title, uint requestedWidth, uint requestedHeight)
        {
            CFMediaPlayerImageManaged image = new CFMediaPlayerImageManaged();

            // The requested format must stay BGRA interleaved because the bitmap below is built as
            // Bgra32; any other format would be misread.
            title.GetThumbnail(requestedWidth, requestedHeight,
                               (uint)CFMediaPlayerConstantsManaged.CFMEDIAPLAYER_CONSTANTS_IMAGE_FORMAT_ID_8_BIT_BGRA_INTERLEAVED,
                               (uint)CFMediaPlayerConstantsManaged.CFMEDIAPLAYER_CONSTANTS_IMAGE_FLAG_GLOBAL_PLAYER_SHARED_BUFFER,
                               image);

            IntPtr thumbBuffer = IntPtr.Zero;

            uint width, height, imageBufferSize, pitch;
            double hres = 72.0;
            double vres = 72.0;

            // We do not want to dispose of the underlying image buffer so do not pass the
            // image to a disposable object.
            thumbBuffer = new IntPtr(image.Buffer());
            image.GetWidth(&width);
            image.GetHeight(&height);
            image.GetPitch(&pitch);
            // Pitch is bytes per row and can exceed width times 4, so the size uses pitch; for
            // example, pitch 1280 and height 180 give 230400 bytes.
            imageBufferSize = pitch * height;

            // Width, height and pitch have already been read, but with no buffer there is nothing
            // to wrap, so only the image is released.
            if (thumbBuffer == IntPtr.Zero)
            {
                image.Dispose();
                return null;
            }

            BitmapSource imageSource =  BitmapSource.Create((int)width, (int)height, hres, vres,
                                                     System.Windows.Media.PixelFormats.Bgra32,
                                                     null, thumbBuffer, (int)imageBufferSize, (int)pitch);

            // The image is released only after Create has used the buffer, since the buffer
            // pointer came from this image.
            image.Dispose();
            thumbBuffer = new IntPtr(0);
            return imageSource;
        }

        public static unsafe BitmapSource Get8BitBGRAThumbnail(String fileName, uint frameIndex, uint requestedWidth, uint requestedHeight)
        {
            CFMediaPlayerImageManaged image = new CFMediaPlayerImageManaged();

            // Same steps as the title method, but the thumbnail comes from frame frameIndex of the
            // named file.
            CFMediaPlayerManaged.GetThumbnail(fileName, frameIndex, requestedWidth, requestedHeight,
                                                   (uint)CFMediaPlayerConstantsManaged.CFMEDIAPLAYER_CONSTANTS_IMAGE_FORMAT_ID_8_BIT_BGRA_INTERLEAVED,
                                                   (uint)CFMediaPlayerConstantsManaged.CFMEDIAPLAYER_CONSTANTS_IMAGE_FLAG_GLOBAL_PLAYER_SHARED_BUFFER,
                                                    image);

            IntPtr thumbBuffer = IntPtr.Zero;

            uint width, height, imageBufferSize, pitch;
            double hres = 72.0;
            double vres = 72.0;

            // We do not want to dispose of the underlying image buffer so do not pass the
            // image to a disposable object.
            thumbBuffer = new IntPtr(image.Buffer());
            image.GetWidth(&width);
            image.GetHeight(&height);
            image.GetPitch(&pitch);
            imageBufferSize = pitch * height;

            if (thumbBuffer == IntPtr.Zero)
            {
                image.Dispose();
                return null;
            }

            BitmapSource imageSource = BitmapSource.Create((int)width, (int)height, hres, vres,
                                                     System.Windows.Media.PixelFormats.Bgra32,
                                                     null, thumbBuffer, (int)imageBufferSize, (int)pitch);

            image.Dispose();
            thumbBuffer = new IntPtr(0);
            return imageSource;
        }

        public static unsafe BitmapSource Get8BitBGRAThumbnail(String fileName, uint frameIndex, uint requestedWidth, uint requestedHeight, ref CFMediaPlayerImporterUserDataManaged userData)
        {
            CFMediaPlayerImageManaged image = new CFMediaPlayerImageManaged();

            // This overload differs only in passing userData, taken by ref, to the library call.
            CFMediaPlayerManaged.GetThumbnail(fileName, frameIndex, requestedWidth, requestedHeight,
                                                        (uint)CFMediaPlayerConstantsManaged.CFMEDIAPLAYER_CONSTANTS_IMAGE_FORMAT_ID_8_BIT_BGRA_INTERLEAVED,
                                                        (uint)CFMediaPlayerConstantsManaged.CFMEDIAPLAYER_CONSTANTS_IMAGE_FLAG_GLOBAL_PLAYER_SHARED_BUFFER,
                                                        userData, image);

            IntPtr thumbBuffer = IntPtr.Zero;

            uint width, height, imageBufferSize, pitch;
            double hres = 72.0;
            double vres = 72.0;

            // We do not want to dispose of the underlying image buffer so do not pass the
            // image to a disposable object.
            thumbBuffer = new IntPtr(image.Buffer());
            image.GetWidth(&width);
            image.GetHeight(&height);
            image.GetPitch(&pitch);
            imageBufferSize = pitch * height;

            if (thumbBuffer == IntPtr.Zero)
            {
                image.Dispose();
                return null;
            }

            BitmapSource imageSource = BitmapSource.Create((int)width, (int)height, hres, vres,
                                                     System.Windows.Media.PixelFormats.Bgra32,
                                                     null, thumbBuffer, (int)imageBufferSize, (int)pitch);

            image.Dispose();
            thumbBuffer = new IntPtr(0);
            return imageSource;
        }
        #endregion Public Functions

        #region Import
        [DllImport("Kernel32")]
        private static extern bool CloseHandle(IntPtr handle);
        #endregion Import
    }
}
