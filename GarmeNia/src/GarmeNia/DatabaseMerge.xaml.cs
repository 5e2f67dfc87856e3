/*
 * A dialog that asks how to handle a database name that clashes: overwrite, merge, cancel or
 * rename. The OK handler turns the checked radio button into a Selection, records the new-name
 * text and closes. The caller reads GetSelection and GetName after the window closes. Closing by
 * any other route leaves the selection at Cancel and the name null.
 */
using VelsaDex;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace GarmeNia
{
    public partial class DatabaseMerge : Window
    {
        /// <summary>
        /// Starts at Cancel, so a window dismissed without OK reports Cancel.
        /// </summary>
        private Selection select = Selection.Cancel;
        private string name;
        
        public enum Selection
        {
            Overwrite,
            Merge,
            Cancel,
            Rename
        };

        public DatabaseMerge()
        {
            InitializeComponent();
        }

        public Selection GetSelection()
        {
            return select;
        }

        public string GetName()
        {
            return name;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Falls through with no assignment if no radio button is checked, so select keeps its
            // previous value, Cancel by default.
            if (true == Overwrite.IsChecked)
                select = Selection.Overwrite;
            else if (true == Merge.IsChecked)
                select = Selection.Merge;
            else if (true == Cancel.IsChecked)
                select = Selection.Cancel;
            else if (true == Rename.IsChecked)
                select = Selection.Rename;

            // The text is captured whatever the choice, so GetName returns the box contents even
            // for Overwrite or Merge.
            name = NewDBText.Text;

            Close();
        }

        /// <summary>
        /// Focusing the new-name box checks Rename, so typing a name implies the rename choice
        /// without a separate click.
        /// </summary>
        private void NewDBText_GotFocus(object sender, RoutedEventArgs e)
        {
            Rename.IsChecked = true;
        }
    }
}
