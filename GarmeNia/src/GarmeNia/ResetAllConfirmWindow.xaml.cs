/*
 * A yes/no confirmation for resetting everything, reported through DialogResult. Yes also records
 * in dontAsk whether the "don't ask" box was ticked. No leaves dontAsk at its default of false.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeNia
{
    public partial class ResetAllConfirmWindow : Window
    {
        public bool dontAsk;

        public ResetAllConfirmWindow()
        {
            InitializeComponent();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats the unchecked and
            // indeterminate states alike as false.
            dontAsk = DontAskCheckbox.IsChecked == true;
            this.DialogResult = true;
            this.Close();
        }
    }
}
