/*
 * A dialog that pairs a left-eye and a right-eye ImportItem into one stereo source and lets the
 * caller read back the chosen pair. Constructors fill one or both slots, and the browse buttons
 * and drag-and-drop replace a single slot. After every change UpdateUI redraws both panels at the
 * shared frameNumber. It colours mismatched fields and enables OK and AutoPair only when type,
 * width, height, frame rate and whole-second duration agree. The caller reads leftItem, rightItem
 * and bAutoPair after the dialog closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using Path = System.IO.Path;
using GarmeNia;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for Match3DWindow.xaml
    /// </summary>

    public partial class Match3DWindow : Window
    {
        /// <summary>
        /// Set to true only by AutoPair_Clck. A caller that sees DialogResult true uses it to tell
        /// the AutoPair button from OK.
        /// </summary>
        public bool bAutoPair = false;
        /// <summary>
        /// leftItem and rightItem are the public result of the dialog. Either may be null until a
        /// file is chosen, and UpdateUI treats null as an empty panel.
        /// </summary>
        public ImportItem leftItem;
        public ImportItem rightItem;

        /// <summary>
        /// Preview position shared by both panels. It is an index into the sequence file arrays, or
        /// the frame passed to the video thumbnailer. Every path that replaces a slot resets it to
        /// 0.
        /// </summary>
        private UInt32 frameNumber = 0;

        /// <summary>
        /// Leaves both slots null and never calls UpdateUI, so all controls keep their XAML state.
        /// </summary>
        public Match3DWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens with both slots empty. UpdateUI then clears both panels and disables OK, AutoPair
        /// and the skip buttons.
        /// </summary>
        public Match3DWindow(string initialDirectory)
        {
            InitializeComponent();

            UpdateUI();
            
        }

        /// <summary>
        /// Chooses the slot from the upper-cased fileNameL. For example, "3d_r0001.jpg" starts with
        /// "3D_R" and "clip_r.mp4" ends with "_R.MP4", so both go right. Any other name goes left.
        /// </summary>
        public Match3DWindow(ImportItem existing)
        {
            InitializeComponent();

            if (existing.fileNameL.ToUpper().StartsWith("3D_R") || existing.fileNameL.ToUpper().EndsWith("_R.MP4"))
            {
                rightItem = existing;
            }
            else
            {
                leftItem = existing;
            }

            UpdateUI();
        }

        /// <summary>
        /// Both slots are taken as given, without checking which eye each one is. UpdateUI reports
        /// any mismatch.
        /// </summary>
        public Match3DWindow(ImportItem left, ImportItem right)
        {
            InitializeComponent();

            leftItem = left;
            rightItem = right;

            UpdateUI();
        }

        /// <summary>
        /// Redraws the left panel, then the right, then compares the two items to colour fields and
        /// set button states. An early return in a panel's switch skips everything after it.
        /// </summary>
        void UpdateUI()
        {
            // The thumbnail height is fixed at 162. A 960-high source gets width 216 (216/162 =
            // 4/3) and any other height gets 288 (288/162 = 16/9).
            UInt32 thumbWidthLeft;
            UInt32 thumbWidthRight;

            #region Left

            if (leftItem != null)
            {
                LeftFileNameText.Text = leftItem.fileNameL;
                thumbWidthLeft = 288;
                if (leftItem.videoHeight == 960)
                    thumbWidthLeft = 216;

                // Each type sets its own fields and visibilities. Only the left item's type sets
                // the AutoPair and skip button visibility, because the right switch never touches
                // them.
                switch (leftItem.type)
                {
                    case ImportItemType.StillImage:
                        LeftThumbImage.Source = new BitmapImage(new Uri(leftItem.fileNameL));
                        LeftTypeText.Text = "Single Photo";
                        LeftDurationText.Text = "1 frame";
                        LeftDimensionsText.Text = leftItem.dimensionsString;
                        LeftRateStack.Visibility = Visibility.Collapsed;
                        LeftStartFrameStack.Visibility = Visibility.Collapsed;
                        LeftEndFrameStack.Visibility = Visibility.Collapsed;
                        AutoPairButton.Visibility = Visibility.Hidden;
                        SkipBackButton.Visibility = SkipForwardButton.Visibility = Visibility.Visible;
                        break;
                    case ImportItemType.ImageSequence:
                        LeftTypeText.Text = "Image Sequence";
                        // If frameNumber is past the end of the sequence, the whole of UpdateUI
                        // returns here. The right panel, colours and button states then keep their
                        // previous values.
                        if (frameNumber >= leftItem.filesInSequenceL.Length)
                            return;
                        LeftThumbImage.Source = new BitmapImage(new Uri(leftItem.filesInSequenceL[frameNumber]));
                        LeftDurationText.Text = leftItem.frameRateString;
                        LeftDimensionsText.Text = leftItem.dimensionsString;
                        LeftRateStack.Visibility = Visibility.Collapsed;
                        LeftStartFrameStack.Visibility = Visibility.Visible;
                        LeftEndFrameStack.Visibility = Visibility.Visible;
                        LeftStartFrameText.Text = Path.GetFileName(leftItem.firstFrameInSequenceL);
                        LeftEndFrameText.Text = Path.GetFileName(leftItem.lastFrameInSequenceL);
                        AutoPairButton.Visibility = Visibility.Hidden;
                        SkipBackButton.Visibility = SkipForwardButton.Visibility = Visibility.Visible;
                        break;
                    case ImportItemType.RAWSequence:
                        LeftTypeText.Text = "RAW Sequence";
                        // A RAW sequence sets no thumbnail, so LeftThumbImage keeps whatever image
                        // it last showed. The skip buttons are hidden because there is no preview
                        // to step through.
                        if (frameNumber >= leftItem.filesInSequenceL.Length)
                            return;
                        LeftDurationText.Text = leftItem.frameRateString;
                        LeftDimensionsText.Text = leftItem.dimensionsString;
                        LeftRateStack.Visibility = Visibility.Collapsed;
                        LeftStartFrameStack.Visibility = Visibility.Visible;
                        LeftEndFrameStack.Visibility = Visibility.Visible;
                        LeftStartFrameText.Text = Path.GetFileName(leftItem.firstFrameInSequenceRawL);
                        LeftEndFrameText.Text = Path.GetFileName(leftItem.lastFrameInSequenceRawL);
                        SkipBackButton.Visibility = SkipForwardButton.Visibility = Visibility.Hidden;
                        AutoPairButton.Visibility = Visibility.Hidden;
                        break;
                    // Video is also the fallback for any type not listed. The thumbnail at
                    // frameNumber is decoded at the computed width and a height of 162.
                    case ImportItemType.Video:
                    default:
                        LeftTypeText.Text = "Video";
                        LeftThumbImage.Source = Utils.Get8BitBGRAThumbnail(leftItem.fileNameL, frameNumber, thumbWidthLeft, 162);
                        // Keeps the first eight characters of the TimeSpan text, the hh:mm:ss
                        // part. For example, "00:01:05.5000000" becomes "00:01:05".
                        LeftDurationText.Text = leftItem.videoDuration.ToString().Substring(0, 8);
                        LeftFrameRateText.Text = leftItem.frameRateString;
                        LeftDimensionsText.Text = leftItem.dimensionsString;
                        LeftRateStack.Visibility = Visibility.Visible;
                        LeftStartFrameStack.Visibility = Visibility.Collapsed;
                        LeftEndFrameStack.Visibility = Visibility.Collapsed;
                        AutoPairButton.Visibility = Visibility.Visible;
                        SkipBackButton.Visibility = SkipForwardButton.Visibility = Visibility.Hidden;
                        break;
                }
            }
            else
            {
                // An empty side clears only these texts and the thumbnail. Type text and panel
                // visibilities keep their last values.
                LeftFileNameText.Text = LeftDurationText.Text = LeftFrameRateText.Text = LeftDimensionsText.Text = "";
                LeftThumbImage.Source = null;
            }
            #endregion

            #region Right
            if (rightItem != null)
            {
                // The right panel mirrors the left but reads the R-suffixed fields (fileNameR,
                // filesInSequenceR and so on).
                RightFileNameText.Text = rightItem.fileNameR;
                thumbWidthRight = 288;
                if (rightItem.videoHeight == 960)
                    thumbWidthRight = 216;

                switch (rightItem.type)
                {
                    case ImportItemType.StillImage:
                        RightThumbImage.Source = new BitmapImage(new Uri(rightItem.fileNameR));
                        RightTypeText.Text = "Single Photo";
                        RightDurationText.Text = "1 frame";
                        RightDimensionsText.Text = rightItem.dimensionsString;
                        RightRateStack.Visibility = Visibility.Collapsed;
                        RightStartFrameStack.Visibility = Visibility.Collapsed;
                        RightEndFrameStack.Visibility = Visibility.Collapsed;
                        break;
                    case ImportItemType.ImageSequence:
                        if (frameNumber >= rightItem.filesInSequenceR.Length)
                            return;
                        RightThumbImage.Source = new BitmapImage(new Uri(rightItem.filesInSequenceR[frameNumber]));
                        RightTypeText.Text = "Image Sequence";
                        RightDurationText.Text = rightItem.frameRateString;
                        RightDimensionsText.Text = rightItem.dimensionsString;
                        RightRateStack.Visibility = Visibility.Collapsed;
                        RightStartFrameStack.Visibility = Visibility.Visible;
                        RightEndFrameStack.Visibility = Visibility.Visible;
                        RightStartFrameText.Text = Path.GetFileName(rightItem.firstFrameInSequenceR);
                        RightEndFrameText.Text = Path.GetFileName(rightItem.lastFrameInSequenceR);
                        break;
                    case ImportItemType.RAWSequence:
                        if (frameNumber >= rightItem.filesInSequenceR.Length)
                            return;
                        RightTypeText.Text = "RAW Sequence";
                        RightDurationText.Text = rightItem.frameRateString;
                        RightDimensionsText.Text = rightItem.dimensionsString;
                        RightRateStack.Visibility = Visibility.Collapsed;
                        RightStartFrameStack.Visibility = Visibility.Visible;
                        RightEndFrameStack.Visibility = Visibility.Visible;
                        RightStartFrameText.Text = Path.GetFileName(rightItem.firstFrameInSequenceRawR);
                        RightEndFrameText.Text = Path.GetFileName(rightItem.lastFrameInSequenceRawR);
                        break;
                    case ImportItemType.Video:
                    default:
                        RightThumbImage.Source = Utils.Get8BitBGRAThumbnail(rightItem.fileNameR, frameNumber, thumbWidthRight, 162);
                        RightTypeText.Text = "Video";
                        RightDurationText.Text = rightItem.videoDuration.ToString().Substring(0, 8);
                        RightFrameRateText.Text = rightItem.frameRateString;
                        RightDimensionsText.Text = rightItem.dimensionsString;
                        RightRateStack.Visibility = Visibility.Visible;
                        RightStartFrameStack.Visibility = Visibility.Collapsed;
                        RightEndFrameStack.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            else
            {
                RightFileNameText.Text = RightDurationText.Text = RightFrameRateText.Text = RightDimensionsText.Text = "";
                RightThumbImage.Source = null;
            }
            #endregion            

            // With a slot empty, the step disables all four buttons and returns before any
            // comparison, so the field colours stay as last set.
            if (leftItem == null || rightItem == null)
            {
                AutoPairButton.IsEnabled = OKButton.IsEnabled = SkipForwardButton.IsEnabled = SkipBackButton.IsEnabled = false;
                OKButton.ToolTip = "Please select a matching file to proceed.";
                return;
            }

            // Red marks a mismatch that blocks OK. The same comparisons are repeated in the
            // enabling condition below.
            if (leftItem.type != rightItem.type)
                LeftTypeText.Foreground = RightTypeText.Foreground = Brushes.Red;
            else
                LeftTypeText.Foreground = RightTypeText.Foreground = Brushes.White;

            if (leftItem.videoHeight != rightItem.videoHeight || leftItem.videoWidth != rightItem.videoWidth)
                LeftDimensionsText.Foreground = RightDimensionsText.Foreground = Brushes.Red;
            else
                LeftDimensionsText.Foreground = RightDimensionsText.Foreground = Brushes.White;

            if (leftItem.videoFrameRate != rightItem.videoFrameRate)
                LeftFrameRateText.Foreground = RightFrameRateText.Foreground = Brushes.Red;
            else
                LeftFrameRateText.Foreground = RightFrameRateText.Foreground = Brushes.White;


            // How durations are judged depends on the left item's type. A still image matches no
            // case, so its duration colour and tooltip are left unchanged.
            switch (leftItem.type)
            {
                case ImportItemType.Video:
                    // Truncated whole seconds may differ by at most one. For example, 65.9 s and
                    // 66.2 s give 65 and 66, which pass, while 65.9 s and 67.0 s give 65 and 67,
                    // which turn red.
                    if (((int)leftItem.videoDuration.TotalSeconds - 1 == (int)rightItem.videoDuration.TotalSeconds) ||
                        ((int)leftItem.videoDuration.TotalSeconds == (int)rightItem.videoDuration.TotalSeconds) ||
                        ((int)leftItem.videoDuration.TotalSeconds + 1 == (int)rightItem.videoDuration.TotalSeconds))
                    {
                        LeftDurationText.Foreground = RightDurationText.Foreground = Brushes.White;
                        LeftDurationStack.ToolTip = RightDurationStack.ToolTip = null;
                    }
                    else
                    {
                        LeftDurationText.Foreground = RightDurationText.Foreground = Brushes.Red;
                        LeftDurationStack.ToolTip = RightDurationStack.ToolTip = null;
                    }
                    break;

                case ImportItemType.ImageSequence:
                case ImportItemType.RAWSequence:
                    // For sequences the frame counts are compared. A difference only turns the
                    // duration yellow with a warning tooltip and does not by itself disable OK.
                    if (leftItem.videoFrames == rightItem.videoFrames)
                    {
                        LeftDurationText.Foreground = RightDurationText.Foreground = Brushes.White;
                        LeftDurationStack.ToolTip = RightDurationStack.ToolTip = null;
                    }
                    else
                    {
                        LeftDurationText.Foreground = RightDurationText.Foreground = Brushes.Yellow;
                        LeftDurationStack.ToolTip = RightDurationStack.ToolTip = "Sequence length does not match. Sequence will be cut short during conversion.";
                    }
                    break;
            }

            // Stepping back is possible from any frame above 0.
            SkipBackButton.IsEnabled = frameNumber != 0;

            // Stepping forward needs frameNumber below both items' frame counts, so the shorter
            // source sets the limit.
            SkipForwardButton.IsEnabled = (frameNumber < leftItem.videoFrames && frameNumber < rightItem.videoFrames);

            // OK and AutoPair need the same type, width, height and frame rate, and videoDuration
            // whole seconds within one of each other. This duration test is applied to every type,
            // not only Video.
            if (leftItem != null && rightItem != null && leftItem.type == rightItem.type && leftItem.videoHeight == rightItem.videoHeight &&
                leftItem.videoWidth == rightItem.videoWidth && leftItem.videoFrameRate == rightItem.videoFrameRate &&
                (((int)leftItem.videoDuration.TotalSeconds - 1 == (int)rightItem.videoDuration.TotalSeconds) ||
                 ((int)leftItem.videoDuration.TotalSeconds == (int)rightItem.videoDuration.TotalSeconds) ||
                 ((int)leftItem.videoDuration.TotalSeconds + 1 == (int)rightItem.videoDuration.TotalSeconds)))
            {
                AutoPairButton.IsEnabled = OKButton.IsEnabled = true;
            }
            else
            {
                AutoPairButton.IsEnabled = OKButton.IsEnabled = false;
            }

            // The tooltip explains a disabled OK. An enabled OK gets no tooltip.
            if (OKButton.IsEnabled == false)
                OKButton.ToolTip = "Files are incompatible. See fields marked in red.";
            else
                OKButton.ToolTip = null;
            
        }

        private void RightBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenRightFile();
            UpdateUI();
        }

        /// <summary>
        /// Repeats the file dialog while rightItem is still null and returns false as soon as the
        /// dialog is cancelled. On success it replaces rightItem and rewinds the preview to frame
        /// 0.
        /// </summary>
        bool OpenRightFile()
        {
            do
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Title = "Find Right Eye Flie";
                dlg.Multiselect = false;
                dlg.Filter = "JalteTor Files (*.mp4, *.jpg)|*.mp4;*.jpg";
                // Starts browsing in the folder of the left file when one is set, so the partner
                // file is usually one click away.
                if (leftItem != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(leftItem.fileNameL);
                }

                if (dlg.ShowDialog() == true)
                {
                    if (dlg.FileName != null)
                    {
                        rightItem = new ImportItem(dlg.FileName);
                        frameNumber = 0;
                    }
                    else return false;
                }
                else return false;
            }
            while (rightItem == null);

            return true;
        }

        private void LeftBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenLeftFile();
            UpdateUI();
        }

        /// <summary>
        /// Mirror of OpenRightFile for the left slot. The starting folder comes from the right
        /// item's fileNameL.
        /// </summary>
        bool OpenLeftFile()
        {
            do
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Title = "Find Left Eye File";
                dlg.Multiselect = false;
                dlg.Filter = "JalteTor Files (*.mp4, *.jpg)|*.mp4;*.jpg";
                if (rightItem != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(rightItem.fileNameL);
                }

                if (dlg.ShowDialog() == true)
                {
                    if (dlg.FileName != null)
                    {
                        leftItem = new ImportItem(dlg.FileName);
                        frameNumber = 0;
                    }
                    else return false;
                }
                else return false;
            }
            while (leftItem == null);

            return true;
        }

        /// <summary>
        /// Closing with DialogResult true hands leftItem and rightItem back to the caller.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes with DialogResult false, leaving the caller to ignore the items.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Swaps the two eyes and keeps frameNumber, so both panels redraw at the same position.
        /// </summary>
        private void SwapEyesButton_Click(object sender, RoutedEventArgs e)
        {
            ImportItem temp = leftItem;
            leftItem = rightItem;
            rightItem = temp;
            UpdateUI();
        }

        /// <summary>
        /// If either side is a video, the step is 30 frames, otherwise 1. Because frameNumber is
        /// unsigned, the 30-frame step clamps at 0: from frame 20 it goes to 0 instead of wrapping
        /// to a huge value.
        /// </summary>
        private void SkipBackButton_Click(object sender, RoutedEventArgs e)
        {
            if (frameNumber == 0) return;

            if ((leftItem != null && leftItem.type == ImportItemType.Video) ||
                (rightItem != null && rightItem.type == ImportItemType.Video))
            {
                if (frameNumber >= 30)
                    frameNumber -= 30;
                else
                    frameNumber = 0;
            }
            else
            {
                frameNumber--;
            }

            UpdateUI();
        }

        /// <summary>
        /// Advances by 30 frames when either side is a video, otherwise by 1. The guard stops
        /// stepping once frameNumber is already past either item's frame count.
        /// </summary>
        private void SkipForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (frameNumber > leftItem.videoFrames || frameNumber > rightItem.videoFrames) return;

            if ((leftItem != null && leftItem.type == ImportItemType.Video) ||
                (rightItem != null && rightItem.type == ImportItemType.Video))
            {
                frameNumber += 30;
            }
            else
            {
                frameNumber++;
            }

            UpdateUI();
        }

        /// <summary>
        /// Takes the first existing dropped file that IsJalteTorSource accepts; if none is accepted,
        /// leftItem ends up null even if a file was set before the drop.
        /// </summary>
        private void LeftStack_Drop(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
            {
                // The progress window stays up while ImportItem is built for each dropped file,
                // since building one may take a while.
                LoadingProgressWindow w = new LoadingProgressWindow();
                w.Show();
                foreach (string file in ((DataObject)e.Data).GetFileDropList())
                {
                    if (File.Exists(file))
                    {
                        // Each existing file is tried in drop order. A rejected one sets leftItem
                        // back to null before the next file is tried.
                        leftItem = new ImportItem(file);
                        if (leftItem.IsJalteTorSource())
                            break;
                        else leftItem = null;
                    }
                }
                w.Close();
                // Rewinds the preview even if no file was accepted, so both panels restart at
                // frame 0.
                frameNumber = 0;

                UpdateUI();
            }
        }

        /// <summary>
        /// Mirror of LeftStack_Drop for the right slot: the first dropped file that
        /// IsJalteTorSource accepts wins, and otherwise rightItem ends up null.
        /// </summary>
        private void RightStack_Drop(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
            {
                LoadingProgressWindow w = new LoadingProgressWindow();
                w.Show();
                foreach (string file in ((DataObject)e.Data).GetFileDropList())
                {
                    if (File.Exists(file))
                    {
                        rightItem = new ImportItem(file);
                        if (rightItem.IsJalteTorSource())
                            break;
                        else rightItem = null;
                    }
                }
                w.Close();
                frameNumber = 0;

                UpdateUI();
            }
        }

        /// <summary>
        /// Closes like OK but first sets bAutoPair so the caller can tell the two buttons apart.
        /// The button is only enabled when OK would be.
        /// </summary>
        private void AutoPair_Clck(object sender, RoutedEventArgs e)
        {
            bAutoPair = true;
            DialogResult = true;
            Close();
        }
    }
}
