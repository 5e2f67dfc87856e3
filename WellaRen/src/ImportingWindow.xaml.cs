namespace WellaRen
{
    /// <summary>
    /// Holds one control per importing device, stacked; ImportController puts each device's
    /// current step in StackPanelImporting.
    /// </summary>
    public partial class ImportingWindow
    {
        public ImportingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing only hides the window; the imports go on and the next step shows it again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
