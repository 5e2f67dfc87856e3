using System;
using System.Windows;

namespace GarmeNia
{
    public partial class TranscodingProgressWindow : Window
    {
        private int progress;

        public TranscodingProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Percent done, 0 to 100. It may be set from any thread; the bar is updated on the
        /// window's own dispatcher without waiting for it.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                Dispatcher.BeginInvoke(new Action(() => { TranscodingProgressBar.Value = value; }));
            }
        }
    }
}
