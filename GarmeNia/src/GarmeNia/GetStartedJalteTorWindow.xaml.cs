/*
 * Shows a start-up prompt whose Launch button looks up an install folder in the registry, starts
 * an executable from that folder and shuts the application down, while the No Thanks button only
 * closes the window. The window serves as its own data context, and DontShowAgain raises
 * PropertyChanged so XAML bindings to it stay in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for GetStartedJalteTorWindow.xaml
    /// </summary>
    public partial class GetStartedJalteTorWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        bool _dontShowAgain = false;
        public bool DontShowAgain
        {
            get { return _dontShowAgain; }
            set { _dontShowAgain = value; OnPropertyChanged( "DontShowAgain" ); }
        }

        [DllImport( "advapi32.dll", CharSet = CharSet.Unicode )]
        static extern uint RegOpenKeyEx( UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult );

        [DllImport( "advapi32.dll", CharSet = CharSet.Unicode )]
        public static extern Int32 RegQueryValueEx( Int32 hKey, String sValueName, Int32 Reserved, ref uint uiType, IntPtr pData, ref uint uiData );

        public GetStartedJalteTorWindow()
        {
            InitializeComponent();

            // Binding to the window itself lets the XAML reach DontShowAgain without a separate
            // view model.
            DataContext = this;
        }

        private void buttonNoThanks_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void buttonLaunchJalteTor_Click( object sender, RoutedEventArgs e )
        {
            // Passed to RegOpenKeyEx as the root key handle, so the subkey is opened under that
            // root. On any non-zero status the method returns and the window stays open.
            UIntPtr regKeyHandle = new UIntPtr( 0x80000002 );
            int regKeyValue = 0;
            uint status = RegOpenKeyEx( regKeyHandle,
                                        "SOFTWARE\\JalteTor\\InstallSpots",
                                        0,
                                        0x101,  //SAM_FLAG == KEY_QUERY_VALUE(0x0001) | KEY_WOW64_64KEY(0x0100)
                                        out regKeyValue );

            if( status != 0 )
            {
                return;
            }

            uint type = 0;
            uint size = 0;
            IntPtr value = IntPtr.Zero;
            // The first query passes a null buffer, so the call only reports the value's byte size
            // in size. The buffer is then allocated to that size and the value is read a second
            // time.
            Int32 ret = RegQueryValueEx( regKeyValue, "JalteTorDesktopApp", 0, ref type, value, ref size );
            if( ret != 0 )
            {
                return;
            }

            value = Marshal.AllocHGlobal( (int)size );
            ret = RegQueryValueEx( regKeyValue, "JalteTorDesktopApp", 0, ref type, value, ref size );
            if( ret != 0 )
            {
                return;
            }
            // The value is read as a UTF-16 string and the file name is appended with no separator
            // added, so the stored folder must already end in a path separator.
            string gpfolder = Marshal.PtrToStringUni( value );

            Process process = new Process();
            ProcessStartInfo info = new ProcessStartInfo( gpfolder + "Quik.exe" );
            info.WorkingDirectory = gpfolder;
            process.StartInfo = info;
            process.Start();

            // The window is closed and the buffer freed before the whole application shuts down.
            // The started process keeps running on its own.
            Close();
            Marshal.FreeHGlobal( value );

            Application.Current.Shutdown();
        }


        // Boilerplate for updating data bindings
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( string propertyName )
        {
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( propertyName ) );
            }
        }
    }
}
