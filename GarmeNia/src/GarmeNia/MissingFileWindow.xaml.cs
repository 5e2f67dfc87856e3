/*
 * A dialog shown when a clip's file cannot be found. SetClipInfo fills the labels from the clip
 * before the window is shown. Each button stores its MissingFileReturnResult in result and closes,
 * and the caller reads result afterwards. When SetClipInfo returns false, result is already
 * SkipFile, so the caller can act on it without showing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GarmeNia
{
    public partial class MissingFileWindow : Window
    {
        /// <summary>
        /// Keeps its default value unless a button handler or SetClipInfo assigns it.
        /// </summary>
        public MissingFileReturnResult result;

        public MissingFileWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accepts null, an ImportItem or an EditItem, and copies the path plus the frame-rate,
        /// dimensions and duration strings into the labels. For example, an EditItem fills all four
        /// labels and returns true. An item of any other type leaves the labels alone, sets
        /// SkipFile and returns false.
        /// </summary>
        public bool SetClipInfo(String path, object item)
        {
            // With no item, only the path is shown and the other three labels are blanked. The
            // call still counts as success.
            if (null == item)
            {
                FileNameText.Text = path;
                FileFrameRateText.Text = "";
                FileDimensionsText.Text = "";
                FileDurationText.Text = "";
                return true;
            }

            // Compares exact runtime types, so an instance of a class derived from ImportItem or
            // EditItem does not match and falls to the else branch.
            if (item.GetType().Equals(new ImportItem().GetType()))
            {
                ImportItem iitem = (ImportItem)item;
                FileNameText.Text = path;
                FileFrameRateText.Text = iitem.frameRateString;
                FileDimensionsText.Text = iitem.dimensionsString;
                FileDurationText.Text = iitem.durationString;
            }
            else if (item.GetType().Equals(new EditItem().GetType()))
            {
                EditItem eitem = (EditItem)item;
                FileNameText.Text = path;
                FileFrameRateText.Text = eitem.frameRateString;
                FileDimensionsText.Text = eitem.dimensionsString;
                FileDurationText.Text = eitem.durationString;
            }
            else
            { 
                result = MissingFileReturnResult.SkipFile; 
                return false;
            }

            return true;
        }

        private void FindFileButton_Click(object sender, RoutedEventArgs e)
        {
            result = MissingFileReturnResult.FindFile;
            Close();
        }

        private void SkipFileButton_Click(object sender, RoutedEventArgs e)
        {
            result = MissingFileReturnResult.SkipFile;
            Close();
        }

        private void SkipFolderButton_Click(object sender, RoutedEventArgs e)
        {
            result = MissingFileReturnResult.SkipFolder;
            Close();
        }

        private void SkipAllButton_Click(object sender, RoutedEventArgs e)
        {
            result = MissingFileReturnResult.SkipAll;
            Close();
        }
    }
}
