/*
 * Starts the WPF application only when SingleInstance reports this process as the first one under
 * the Unique key. Otherwise Main returns without creating a window. SignalExternalCommandLineArgs
 * is the ISingleInstanceApp callback that raises the main window and forwards arguments to
 * MainWindow.ProcessCommandArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Shell;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Key that identifies the single instance; changing it lets a copy started under the old
        /// key run alongside.
        /// </summary>
        private const string Unique = "GarmeNia";
        
        [STAThread]
        public static void Main() 
        {
            // Only the first instance builds and runs App; a later launch leaves Main at once.
            if(SingleInstance<App>.InitializeAsFirstInstance(Unique)) 
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
                // Runs only after Run returns, when the application has shut down.
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// Returns true in every path; the cast below throws if the main window is not a
        /// MainWindow.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Bring window to foreground
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // Minimizing first and then restoring at the end forces the window to be shown and
            // brought forward, even if it was hidden or already normal.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.ShowInTaskbar = true;
            Application.Current.MainWindow.WindowState = WindowState.Normal;

            // A list with one entry or none is not forwarded.
            if(args.Count > 1) {
                // Handle command-line arguments of 2nd call in original process
                ((MainWindow)Application.Current.MainWindow).ProcessCommandArgs(args.ToArray());
            }
            return true;
        }
    }
}
