/*
 * Captures the frame at the current playhead of the playlist this window was given, renders it
 * again at a preset height, and saves it as a JPEG with maker and model metadata. It then records
 * the export path in a new sidecar file. The owner calls SetPlayList or SetPlayListAssetEditing
 * before the window is shown. The export button maps the checked radio button to a size and runs
 * DoExport. DoExport writes the preset into the shared AppSettings record and, after a successful
 * save, the chosen directory as well.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization;


using Microsoft.Win32;

namespace GarmeNia
{
	/// <summary>
	/// Persisted export choices: the last-used preset and the folder of the last successful save.
	/// </summary>
	public class ExportStillSettings
	{
		/// <summary>
		/// Set by DoExport from the saved file's folder, and only after the JPEG is written. Both
		/// constructors leave it null. The save dialog uses it as its starting folder.
		/// </summary>
		public string exportStillDirectory;
		public ExportStillPreset exportStillPreset = ExportStillPreset.Actual;

		public ExportStillSettings()
		{
		}

		/// <summary>
		/// Reads the window's radio buttons in Small, Medium, Large, Actual order and takes the
		/// first checked one. If none is checked, Actual from the field initializer stays.
		/// </summary>
		public ExportStillSettings(ExportStillWindow window)
		{

			if( true == window.PresetRadio_Small.IsChecked )
			{
				exportStillPreset = ExportStillPreset.Small;
			}
			else if( true == window.PresetRadio_Medium.IsChecked )
			{
				exportStillPreset = ExportStillPreset.Medium;
			}
			else if( true == window.PresetRadio_Large.IsChecked )
			{
				exportStillPreset = ExportStillPreset.Large;
			}
			else if( true == window.PresetRadio_Actual.IsChecked )
			{
				exportStillPreset = ExportStillPreset.Actual;
			}
		}
	}

	/// <summary>
	/// Interaction logic for ExportStillWindow.xaml
	/// </summary>

	public partial class ExportStillWindow : Window
	{
		/// <summary>
		/// DoExport reads dimensions from playList first, but captures the frame from
		/// playListAssetEditing first when both are set.
		/// </summary>
		private VelsaDex.CFMediaPlayerPlayListStoryboardManaged playList;
		private VelsaDex.CFMediaPlayerPlayListAssetEditingManaged playListAssetEditing;
		/// <summary>
		/// Required by LoadPreviousSettings and DoExport. The parameterless constructor leaves it
		/// null, so those paths only work on a window built with the AppSettings constructor.
		/// </summary>
		private AppSettings appSettings;

		public ExportStillWindow()
		{
			this.InitializeComponent();
		}

		public ExportStillWindow( AppSettings _appSettings )
		{
			this.InitializeComponent();

			appSettings = _appSettings;

			LoadPreviousSettings();
		}

		/// <summary>
		/// Checks the radio button that matches the stored preset. A value that matches none of the
		/// compared presets leaves the radio buttons as the XAML declares them.
		/// </summary>
		private void LoadPreviousSettings()
		{
			if( 0 == appSettings.exportStillSettings.exportStillPreset )
			{
				PresetRadio_Small.IsChecked = true;
			} 
			else if( ExportStillPreset.Medium == appSettings.exportStillSettings.exportStillPreset )
			{
				PresetRadio_Medium.IsChecked = true;
			}
			else if( ExportStillPreset.Large == appSettings.exportStillSettings.exportStillPreset )
			{
				PresetRadio_Large.IsChecked = true;
			}
			else if( ExportStillPreset.Actual == appSettings.exportStillSettings.exportStillPreset )
			{
				PresetRadio_Actual.IsChecked = true;
			}
		}

		/// <summary>
		/// The reverse of LoadPreviousSettings. If no radio button is checked, the stored preset is
		/// left unchanged.
		/// </summary>
		private void StoreSettings()
		{
			if( PresetRadio_Small.IsChecked == true )
			{
				appSettings.exportStillSettings.exportStillPreset = ExportStillPreset.Small;
			}
			else if( PresetRadio_Medium.IsChecked == true )
			{
				appSettings.exportStillSettings.exportStillPreset = ExportStillPreset.Medium;
			}
			else if( PresetRadio_Large.IsChecked == true )
			{
				appSettings.exportStillSettings.exportStillPreset = ExportStillPreset.Large;
			}
			else if( PresetRadio_Actual.IsChecked == true )
			{
				appSettings.exportStillSettings.exportStillPreset = ExportStillPreset.Actual;
			}
		}

		public void SetPlayList(VelsaDex.CFMediaPlayerPlayListStoryboardManaged _playlist)
		{
			playList = _playlist;
		}

		public VelsaDex.CFMediaPlayerPlayListStoryboardManaged GetPlayList()
		{
			return playList;
		}

		/// <summary>
		/// The argument must be a CFMediaPlayerPlayListAssetEditingStoryboardManaged; any other
		/// subtype makes the cast throw InvalidCastException.
		/// </summary>
		public void SetPlayListAssetEditing(VelsaDex.CFMediaPlayerPlayListAssetEditingManaged _aepl)
		{
			playListAssetEditing = (VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardManaged)_aepl;
		}

		public VelsaDex.CFMediaPlayerPlayListAssetEditingManaged GetPlayListAssetEditing()
		{
			return playListAssetEditing;
		}

		/// <summary>
		/// Clearing both references means both getters return null after a cancel. The export
		/// button does not clear them.
		/// </summary>
		private void CancelExportButton_Click(object sender, RoutedEventArgs e)
		{
			playList = null;
			playListAssetEditing = null;

			this.Close();
		}

		private enum ExportSize
		{
			Small = 0,
			Medium = 1,
			Large = 2,
			Actual = 3
		}

		/// <summary>
		/// Runs the whole export synchronously: save dialog, frame render, BMP round trip, JPEG
		/// encode, then sidecar. A failed player call returns without any message. Only the JPEG
		/// stage catches exceptions and shows them to the user.
		/// </summary>
		private unsafe void DoExport( ExportSize exportsize ) 
		{
			// Stored before the dialog opens, so the chosen preset is kept even if the user
			// cancels the save.
			StoreSettings();

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = "Untitled";
			saveFileDialog.InitialDirectory = appSettings.exportStillSettings.exportStillDirectory;
			saveFileDialog.Filter = "JPEG (*.jpg)|*.jpg";
			saveFileDialog.DefaultExt = ".jpg";
			saveFileDialog.FilterIndex = 0;

			// ShowDialog returns a nullable bool. Anything other than true ends the export with
			// nothing written.
			Nullable<bool> result = saveFileDialog.ShowDialog();

			if( ( result == true ) ) 
			{
				int err = VelsaDex.CFMediaPlayerManaged.OK;

				string fileName = saveFileDialog.FileName;

				// Fallbacks used when neither playlist is set: a 1920x1080 frame and a 30000/1001
				// rate pair.
				UInt32 playlist_ActualWidth = 1920;
				UInt32 playlist_ActualHeight = 1080;
				UInt32 playlist_PlayRateScale = 30000;
				UInt32 playlist_PlayRateRate = 1001;

				if( playList != null )
				{
					err = playList.GetFrameDimensions( &playlist_ActualWidth, &playlist_ActualHeight );
					err = playList.GetPlayRateAndScale( &playlist_PlayRateScale, &playlist_PlayRateRate );
				}
				else if( playListAssetEditing != null )
				{
					err = playListAssetEditing.GetFrameDimensions( &playlist_ActualWidth, &playlist_ActualHeight );
					err = playListAssetEditing.GetPlayRateAndScale( &playlist_PlayRateScale, &playlist_PlayRateRate );
				}

				UInt32 exportedPlaylist_Width;
				UInt32 exportedPlaylist_Height;

				exportedPlaylist_Width = playlist_ActualWidth;
				exportedPlaylist_Height = playlist_ActualHeight;

				// The non-Actual presets fix the height and derive the width from this ratio,
				// truncating. For 1920x1080 the ratio is about 1.778, so Medium gives 1280x720 and
				// Small gives 853x480 (853.33 truncated).
				double aspectRatio = (double)playlist_ActualWidth / (double)playlist_ActualHeight;

				switch( exportsize )
				{
				case ExportSize.Actual:
					exportedPlaylist_Height = playlist_ActualHeight;
					exportedPlaylist_Width = playlist_ActualWidth;
					break;
				case ExportSize.Large:
					exportedPlaylist_Height = 1080;
					exportedPlaylist_Width = (UInt32)(exportedPlaylist_Height * aspectRatio);
					break;
				case ExportSize.Medium:
					exportedPlaylist_Height = 720;
					exportedPlaylist_Width = (UInt32)(exportedPlaylist_Height * aspectRatio);
					break;
				case ExportSize.Small:
					exportedPlaylist_Height = 480;
					exportedPlaylist_Width = (UInt32)(exportedPlaylist_Height * aspectRatio);
					break;
				}

				// A new storyboard is built from the source playlist at the export size, so the
				// captured frame comes out at the preset dimensions.
				VelsaDex.CFMediaPlayerPlayListStoryboardManaged exportPlayList = new VelsaDex.CFMediaPlayerPlayListStoryboardManaged();
				VelsaDex.CFMediaPlayerImageManaged exportImage = new VelsaDex.CFMediaPlayerImageManaged();

				if( playListAssetEditing != null )
				{
					// The asset-editing source is located by a normalized playhead position and
					// read with GetSubframe. The storyboard source below uses an integer frame
					// index with GetFrame.
					double playHead = 0.0;
					err = playListAssetEditing.GetNormalizedPlayHeadLocation( &playHead );
					if( err != VelsaDex.CFMediaPlayerManaged.OK )
					{
						return;
					}
					err = exportPlayList.InitManaged( playListAssetEditing, exportedPlaylist_Width, exportedPlaylist_Height,
														playlist_PlayRateScale, playlist_PlayRateRate,
														48000, 1.0 );
					if( err != VelsaDex.CFMediaPlayerManaged.OK )
					{
						return;
					}
					err = VelsaDex.CFMediaPlayerManaged.GetSubframe( exportPlayList, playHead, 6, 8, 8, exportImage );
					if( err != VelsaDex.CFMediaPlayerManaged.OK )
					{
						return;
					}
				}
				else if( playList != null )
				{
					UInt32 frameIndex = 0;
					err = playList.GetFrameIndexPlayHeadLocation( &frameIndex );
					if( err != VelsaDex.CFMediaPlayerManaged.OK )
					{
						return;
					}
					err = exportPlayList.InitManaged( playList, exportedPlaylist_Width, exportedPlaylist_Height,
														playlist_PlayRateScale, playlist_PlayRateRate,
														48000, 1.0 );
					if( err != VelsaDex.CFMediaPlayerManaged.OK )
					{
						return;
					}
					err = VelsaDex.CFMediaPlayerManaged.GetFrame( exportPlayList, frameIndex, 6, 8, 8, exportImage );
					if( err != VelsaDex.CFMediaPlayerManaged.OK )
					{
						return;
					}
				}

				IntPtr bufferPtr = System.IntPtr.Zero;
				double dpiX = 72.0;
				double dpiY = 72.0;
				UInt32 width;
				UInt32 height;
				UInt32 stride;
				UInt32 imageSize;

				//Create a WPF BitmapSource with the jaltetor CFPImageBuffer
				//Extract the Image from the jaltetor image buffer and provide it to
				//the WPF bitmapsource
				//
				bufferPtr = new System.IntPtr( exportImage.Buffer() );

				// Width, height and pitch describe the row layout of the native buffer. imageSize
				// is pitch times height: for example, a 1280x720 BGRA frame with pitch 5120 gives
				// 3,686,400 bytes.
				exportImage.GetWidth( &width );
				exportImage.GetHeight( &height );
				exportImage.GetPitch( &stride );
				imageSize = stride * height;

				// A null buffer ends the export, so no JPEG and no sidecar are written.
				if( bufferPtr == System.IntPtr.Zero )
				{
					exportImage.Dispose();
					return;
				}
			
				// The pixels are read as 32-bit BGRA at 72 dpi. The pitch, not width times four,
				// is passed as the stride, so padded rows are read correctly.
				BitmapSource frameBitmap =
					   BitmapSource.Create((int)width,
										   (int)height,
										   dpiX,
										   dpiY,
										   System.Windows.Media.PixelFormats.Bgra32,
										   null,
										   bufferPtr,
										   (int)imageSize,
										   (int)stride );

				// The native image is released once the BitmapSource has been built from its
				// buffer.
				exportImage.Dispose();


				//First encode as BMP with Windows Media classes
				//Then take those bytes and give them to
				//the System.Drawing to encode as JPEG instead.
				//
				Bitmap bmp = null;
				using( MemoryStream stream = new MemoryStream() )
				{
					BitmapEncoder encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder(); 
					encoder.Frames.Add(BitmapFrame.Create(frameBitmap)); 
					encoder.Save(stream); 
					// A GDI+ Bitmap loaded from a stream needs that stream to stay open, so it is
					// copied into bmp before the MemoryStream is disposed.
					using( Bitmap streamBmp = new Bitmap(stream) )
					{
						bmp = new Bitmap(streamBmp);
					}
				}

				if( bmp == null )
				{
					return;
				}
				try
				{
					// The metadata is set on this separate copy. bmp itself is disposed after the
					// try block whether or not the save succeeds.
					Bitmap jpegBmp = new System.Drawing.Bitmap( bmp );
					ImageCodecInfo jpgEncoder = Utils.GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
					System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);
					EncoderParameter myEncoderParameter ;
					// Actual exports use JPEG quality 99 and resized presets use 90, on GDI+'s 0
					// to 100 scale.
					if( exportsize == ExportSize.Actual )
					{
						myEncoderParameter = new EncoderParameter(myEncoder, 99L);
					}
					else
					{
						myEncoderParameter = new EncoderParameter(myEncoder, 90L);
					}
					myEncoderParameters.Param[0] = myEncoderParameter;

					//Add metadata to the JPEG exported image
					//
					PropertyItem pMaker = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
					// PropertyItem has no public constructor, hence GetUninitializedObject. Each
					// item carries an EXIF tag id, type 2, and a NUL-terminated ASCII value whose
					// Len includes the terminator.
					System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();

					pMaker.Id = 0x010f; //Maker
					pMaker.Value = enc.GetBytes("JalteTor\0");
					pMaker.Len = pMaker.Value.Length;
					pMaker.Type = 2; //ASCII string
					jpegBmp.SetPropertyItem(pMaker);

					PropertyItem pModel = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
					pModel.Id = 0x0110; //Model
					pModel.Value = enc.GetBytes("Studio Win\0");
					pModel.Len = pModel.Value.Length;
					pModel.Type = 2; //ASCII string
					jpegBmp.SetPropertyItem(pModel);

					// An existing file at this path is overwritten.
					jpegBmp.Save(fileName, jpgEncoder, myEncoderParameters);
					jpegBmp.Dispose();

					// Only a successful save updates the remembered folder, so the next dialog
					// opens where this file went.
					appSettings.exportStillSettings.exportStillDirectory = Path.GetDirectoryName(fileName);
				}
				catch( System.Exception e )
				{
					System.Console.WriteLine( e.ToString() );
					MessageBox.Show(this, "An error occurred during export - " + e.Message, "Export Error", MessageBoxButton.OK);
				}

				bmp.Dispose();

				// Reached even when the JPEG save threw. CreateSidecarFile checks that the file
				// exists before recording it.
				CreateSidecarFile(fileName);
			} 
		}

		/// <summary>
		/// Actual is the default when no radio button is checked. The window closes after DoExport
		/// whatever the outcome, including a cancelled save dialog.
		/// </summary>
		private void ExportButton_Click(object sender, RoutedEventArgs e)
		{
			ExportSize exportSize = ExportSize.Actual;
			if( PresetRadio_Small.IsChecked == true )
			{
				exportSize = ExportSize.Small;
			}
			else if( PresetRadio_Medium.IsChecked == true )
			{
				exportSize = ExportSize.Medium;
			}
			else if( PresetRadio_Large.IsChecked == true )
			{
				exportSize = ExportSize.Large;
			}
			else if( PresetRadio_Actual.IsChecked == true )
			{
				exportSize = ExportSize.Actual;
			}

			DoExport( exportSize );
			this.Close();
		}

		/// <summary>
		/// Records each export in its own GUID-named file under the data root's exports folder.
		/// Every failure is only written to the console and never reaches the caller.
		/// </summary>
		void CreateSidecarFile(string currentExportPath)
		{
			//Locate a valid directory
			string sidecarfilePath = Path.Combine( Utils.GetJalteTorDataRootPath(), "JalteTor\\Exports");

			try
			{
				if(!Directory.Exists(sidecarfilePath))
				{
					Directory.CreateDirectory(sidecarfilePath);
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(string.Format( "Unable to create directory for side car files: {0}", e.Message ) );
				sidecarfilePath = "";
			}

			if(Directory.Exists(sidecarfilePath) != true)
			{
				System.Console.WriteLine( "Unable to locate side car file directory." );
			}

			//Write a new sidecar file
			try
			{
				if( File.Exists(currentExportPath))
				{
					if( Directory.Exists(sidecarfilePath))
					{
						// A new GUID on every call means repeated exports of the same path produce
						// separate sidecar files rather than overwriting one.
						Guid myGuid = Guid.NewGuid();
						string guidString = myGuid.ToString();

						string filename = guidString + ".gdascfile";
						FileStream sidecarStream = File.Create(Path.Combine( sidecarfilePath, filename ));
						StreamWriter sidecarWriter = new StreamWriter(sidecarStream);
						// The sidecar holds one line: the full path of the exported JPEG.
						sidecarWriter.WriteLine(currentExportPath);
						sidecarWriter.Close();
					}
				}
				else
				{
					System.Console.WriteLine( "Export succeeded but exported file path is invalid." );
				}
			}
			catch(Exception)
			{
				System.Console.WriteLine( "Unable to write side car file." );
			}
		}

	}
}
