/*
 * Shows loading progress in a WPF window, with a progress bar and labels for the current file or
 * left and right file pair. SetProgress updates the bar, SetCurrentFile or SetCurrentFiles update
 * the labels, and Refresh passes this window to Refresh on every control.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for LoadingProgress.xaml
    /// </summary>
    public partial class LoadingProgressWindow : Window
    {
        public string fileNameL { get; set; }
        public string fileNameR { get; set; }
        public int progress { get; set; }

        public LoadingProgressWindow()
        {
            InitializeComponent();

            fileNameL = fileNameR = "";
            progress = 0;

        }

        /// <summary>
        /// Same as the parameterless constructor, but also replaces the loading label's text with
        /// windowText.
        /// </summary>
        public LoadingProgressWindow(string windowText)
        {
            InitializeComponent();

            LoadingLabel.Content = windowText;

            fileNameL = fileNameR = "";
            progress = 0;
        }

        public void SetProgress(int prog)
        {

            LoadingProgressBar.Value = prog;
            LoadingProgressBar.Refresh(this);
        }

        /// <summary>
        /// The single-file case clears the right name but leaves the right-eye label unchanged, so
        /// it still shows any name an earlier SetCurrentFiles set.
        /// </summary>
        public void SetCurrentFile(string _name)
        {
            fileNameL = _name;
            fileNameR = ""; // no _R for 2d files
            FileStatusLabel.Content = "2D or no right eye found";
            LoadingFileLabel.Content = fileNameL;

        }

        /// <summary>
        /// In the paired case, both names are shown and the status reports 3D.
        /// </summary>
        public void SetCurrentFiles(string _nameL, string _nameR)
        {
            fileNameL = _nameL;
            fileNameR = _nameR;
            FileStatusLabel.Content = "3D: right eye found...";
            LoadingFileLabel.Content = fileNameL;
            LoadingFileLabelR.Content = fileNameR;

        }

        public void Refresh()
        {
            LoadingProgressBar.Refresh(this);
            FileStatusLabel.Refresh(this);
            LoadingFileLabel.Refresh(this);
            LoadingFileLabelR.Refresh(this);
        }
    }
}
