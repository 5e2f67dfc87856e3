/*
 * Supplies image files to the player layer through two callbacks: one reports a file's size and
 * pixel layout, the other copies its pixels into a buffer the caller provides. The constructor
 * acquires the static image-access state and registers both callbacks. PrepareForAppTermination
 * unregisters them and then releases that state. Both callbacks report through an optional error
 * pointer: OK, 1 for a load failure or layout mismatch, 2 for an unsupported format, 3 for a null
 * buffer, 4 for a copy failure, and 5 for a bitmap failure. They accept only 24-bit RGB and 32-bit
 * RGB, ARGB or PARGB images.
 */
using System;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;

namespace VelsaDex
{
	class CFMediaPlayerUILayerEnabledImageAccessFulfillment
	{
		/// <summary>
		/// memcpy from the C runtime copies the raw rows; count is in bytes.
		/// </summary>
		[DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count); 

		/// <summary>
		/// Held in fields so the registered delegates stay reachable until PrepareForAppTermination
		/// clears the registration.
		/// </summary>
		private CFMediaPlayer_ImagePropertiesQuery_ProcedureDelegate imagePropertiesQueryDelegate = null;
		private CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate imageLoadPixelDataDelegate = null;

		public unsafe CFMediaPlayerUILayerEnabledImageAccessFulfillment()
		{
			CFMediaPlayerUILayerEnabledImageAccessManaged.AcquireStatics();

			imagePropertiesQueryDelegate = new CFMediaPlayer_ImagePropertiesQuery_ProcedureDelegate( this.ImagePropertiesDelegate );
			CFMediaPlayerUILayerEnabledImageAccessManaged.SetImagePropertiesQueryDelegate( imagePropertiesQueryDelegate );

			imageLoadPixelDataDelegate = new CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate( this.ImageLoadPixelDataDelegate );
			CFMediaPlayerUILayerEnabledImageAccessManaged.SetImageLoadPixelDataDelegate( imageLoadPixelDataDelegate );
		}

		/// <summary>
		/// Clears both callbacks before the shared static state is released.
		/// </summary>
		public void PrepareForAppTermination()
		{
			CFMediaPlayerUILayerEnabledImageAccessManaged.SetImagePropertiesQueryDelegate( null );
			CFMediaPlayerUILayerEnabledImageAccessManaged.SetImageLoadPixelDataDelegate( null );
			CFMediaPlayerUILayerEnabledImageAccessManaged.ReleaseStatics();
		}



		/// <summary>
		/// Loads the file only to inspect it. Every output pointer may be null, and a null one is
		/// skipped. After a successful load, the image is disposed on every path.
		/// </summary>
		public unsafe void ImagePropertiesDelegate( string filename, UInt32 *width, UInt32 *height, Int32 *cSpcEnum, Int32 *bdEnum, UInt32 *numAC, UInt32 *imgBufferSize, Int32 *error )
		{
			System.Drawing.Image img = null;
			UInt32 bytesPerPixel = 0;
			UInt32 numChannels = 0;

			if(error != null)
			{
				*error = CFMediaPlayerManaged.OK;
			}

			try
			{
				img = System.Drawing.Image.FromFile(filename);
			}
			catch
			{
				if(error != null)
				{
					*error = 1;
				}
				return;
			}

			if(img == null)
			{
				if(error != null)
				{
					*error = 1;
				}
				return;
			}


			// 24-bit RGB reports cSpcEnum 5, depth 8, no alpha channel and 3 bytes per pixel. The
			// 32-bit formats report 6, 8, one alpha channel and 4 bytes per pixel.
			// ImageLoadPixelDataDelegate expects exactly these values back.
			switch(img.PixelFormat)
			{
			case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
				if(cSpcEnum != null)
				{
					*cSpcEnum = 5;
				}
				if(bdEnum != null)
				{
					*bdEnum = 8;
				}
				if(numAC != null)
				{
					*numAC = 0;
				}
				bytesPerPixel = 3;
				numChannels = 1;
				break;
			case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
				if(cSpcEnum != null)
				{
					*cSpcEnum = 6;
				}
				if(bdEnum != null)
				{
					*bdEnum = 8;
				}
				if(numAC != null)
				{
					*numAC = 1;
				}
				bytesPerPixel = 4;
				numChannels = 1;
				break;
			default:
				img.Dispose();
				if(error != null)
				{
					*error = 2;
				}
				return;
			}

			if(width != null)
			{
				*width = (UInt32)img.Width;
			}
			if(height != null)
			{
				*height = (UInt32)img.Height;
			}
			// Computed in long so large images cannot overflow int before the cast. Rows are
			// counted without padding: for example, 641x480 at 24 bits gives 641*3*480 = 923,040
			// bytes.
			if(imgBufferSize != null)
			{
				*imgBufferSize = (UInt32)((long)img.Width * img.Height * bytesPerPixel * numChannels);
			}

			img.Dispose();
		}

		/// <summary>
		/// Reloads the file, checks that the format parameters match what ImagePropertiesDelegate
		/// reported for it, and copies the pixels into pixelBuffer. It writes at most
		/// pixelBufferSize bytes.
		/// </summary>
		unsafe private void ImageLoadPixelDataDelegate( string filename, void *pixelBuffer, UInt32 width, UInt32 height, Int32 cSpcEnum, Int32 bdEnum, UInt32 numAC, UInt32 pixelBufferSize, Int32 *error )
		{
			System.Drawing.Image img = null;
			UInt32 bytesPerPixel = 0;
			UInt32 numChannels = 0;

			if(error != null)
			{
				*error = CFMediaPlayerManaged.OK;
			}

			IntPtr pixelBufferPtr = new System.IntPtr( pixelBuffer );
			// Checked before the file is loaded, so a null target fails at once with error 3.
			if(pixelBufferPtr == System.IntPtr.Zero)
			{
				if(error != null)
				{
					*error = 3;
				}
				return;
			}

			try
			{
				img = System.Drawing.Image.FromFile(filename);
			}
			catch
			{
				if(error != null)
				{
					*error = 1;
				}
				return;
			}

			if(img == null)
			{
				if(error != null)
				{
					*error = 1;
				}
				return;
			}


			switch(img.PixelFormat)
			{
			case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
				// A requested layout that differs from the file's own is refused with error 1
				// rather than converted.
				if(	cSpcEnum != 5 ||
					bdEnum != 8 ||
					numAC != 0 )
				{
					img.Dispose();
					if(error != null)
					{
						*error = 1;
					}
					return;
				}
				bytesPerPixel = 3;
				numChannels = 1;
				break;
			case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
				if(	cSpcEnum != 6 ||
					bdEnum != 8 ||
					numAC != 1 )
				{
					img.Dispose();
					if(error != null)
					{
						*error = 1;
					}
					return;
				}
				bytesPerPixel = 4;
				numChannels = 1;
				break;
			default:
				img.Dispose();
				if(error != null)
				{
					*error = 2;
				}
				return;
			}

			UInt32 bufferSize = (UInt32)((long)img.Width * img.Height * bytesPerPixel * numChannels);
			UInt32 copySize = bufferSize;
			// Clamping to the caller's size bounds the copy. A 921,600-byte image copied into a
			// 900,000-byte buffer copies only 900,000 bytes, and the last rows come out short.
			if(pixelBufferSize < copySize)
			{
				copySize = pixelBufferSize;
			}

			System.Drawing.Bitmap myBitmap = null;
			try
			{
				myBitmap = new System.Drawing.Bitmap(img);
				// The lock is released after the copy even when the copy throws, because the inner
				// catch absorbs the exception.
				System.Drawing.Imaging.BitmapData myBitmapData = myBitmap.LockBits(new System.Drawing.Rectangle(0, 0, img.Width, img.Height),
																					System.Drawing.Imaging.ImageLockMode.ReadOnly,
																					img.PixelFormat);
				try
				{
					// A positive stride means top-down rows, so rows are copied in order and any
					// row padding is skipped.
					if(myBitmapData.Stride > 0)
					{
						// Source rows advance by Stride, which can include padding, while
						// destination rows advance by the unpadded rowBytes. For width 641 at 24
						// bits, rowBytes is 1923 and the GDI+ stride is 1924.
						UInt32 rowBytes = (UInt32)img.Width * bytesPerPixel * numChannels;
						UInt32 remaining = copySize;
						byte* src = (byte*)(void *)myBitmapData.Scan0;
						byte* dest = (byte*)(void *)pixelBufferPtr;
						// The loop ends at the last row or once copySize bytes have been copied,
						// so the final row may be partial.
						for(int y = 0; y < myBitmapData.Height && remaining > 0; y++)
						{
							UInt32 rowSize = rowBytes < remaining ? rowBytes : remaining;
							memcpy(new System.IntPtr( dest ), new System.IntPtr( src ), (UIntPtr)rowSize);
							remaining -= rowSize;
							src += myBitmapData.Stride;
							dest += rowBytes;
						}
					}
					else
					{
						unsafe
						{
							// Rows are stored bottom to top: copy them one at a time
							int stride = -myBitmapData.Stride;
							UInt32 remaining = copySize;

							byte* src = (byte*)(void *)myBitmapData.Scan0;
							byte* dest = (byte*)(void *)pixelBufferPtr;

							for(uint y = 0; y < myBitmapData.Height && remaining > 0; y++)
							{
								UInt32 rowSize = (UInt32)stride;
								if(remaining < rowSize)
								{
									rowSize = remaining;
								}
								IntPtr src_p = new System.IntPtr( src );
								IntPtr dst_p = new System.IntPtr( dest );
								memcpy(dst_p, src_p, (UIntPtr)rowSize);
								remaining -= rowSize;
								src -= stride;
								dest += stride;
							}
						}
					}
				}
				catch
				{
					if(error != null)
					{
						*error = 4;
					}
				}

				//unlock Bitmap bytes
				myBitmap.UnlockBits(myBitmapData);
			}
			catch
			{
				// Error 5 covers a failure in creating the bitmap copy, locking it, or unlocking
				// it.
				if(error != null)
				{
					*error = 5;
				}
			}

			// Both images are disposed on every path that reaches here, including after errors 4
			// and 5.
			if(myBitmap != null)
			{
				myBitmap.Dispose();
			}
			img.Dispose();
		}
	}
}
