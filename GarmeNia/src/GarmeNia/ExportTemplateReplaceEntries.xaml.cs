/*
 * Modal yes/no dialog that reports how many entries need replacing; the Yes and No handlers set
 * DialogResult, which closes the window and returns true or false to ShowDialog.
 */
namespace GarmeNia
{
    using System.Windows;
    using System.Windows.Controls;

	public partial class ExportTemplateReplaceEntries : Window
	{
		public ExportTemplateReplaceEntries(int numOfEntries)
		{
			InitializeComponent();
			TextBlockMessage.Text = string.Format("{0} entries need replacing", numOfEntries);
		}

        private void LoadTemplateButton_YesButtonClick(object sender, RoutedEventArgs e)
        {
			this.DialogResult = true;
        }

        private void LoadTemplateButton_NoButtonClick(object sender, RoutedEventArgs e)
        {
			this.DialogResult = false;
        }
    }
}
