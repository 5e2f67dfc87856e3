/*
 * Declares the keyboard commands, registry and folder locations, delegate types and drag payload
 * that the partial MainWindow class shares, plus a helper that walks the WPF visual tree. All of
 * these are static fields or nested types, except the tree helper, which is an instance method.
 * The path fields are built once, when the class is first initialized, from
 * Utils.GetRalneRioDataRootPath. FindVisualChildren is a lazy iterator, so it walks the tree only
 * while its caller enumerates the results.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using VelsaDex;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        //
        // Define keyboard commands
        //

        public static RoutedCommand CustomPasteCommand = new RoutedCommand();

        /// <summary>
        /// Each RoutedCommand is a shared static identity with no execute logic of its own; it does
        /// something only once a CommandBinding somewhere along the routed-event path handles it.
        /// </summary>
        public static RoutedCommand ImportCommand = new RoutedCommand();

        public static RoutedCommand LoadTemplateCommand = new RoutedCommand();

        public static RoutedCommand SetInPointCommand = new RoutedCommand();

        public static RoutedCommand SetOutPointCommand = new RoutedCommand();

        public static RoutedCommand GotoInPointCommand = new RoutedCommand();

        public static RoutedCommand GotoOutPointCommand = new RoutedCommand();

        public static RoutedCommand ForwardCommand = new RoutedCommand();

        public static RoutedCommand BackCommand = new RoutedCommand();

        public static RoutedCommand JKeyCommand = new RoutedCommand();

        public static RoutedCommand KKeyCommand = new RoutedCommand();

        public static RoutedCommand LKeyCommand = new RoutedCommand();

        public static RoutedCommand BeginningCommand = new RoutedCommand();

        public static RoutedCommand EndCommand = new RoutedCommand();

        public static RoutedCommand PlayPauseCommand = new RoutedCommand();

        public static RoutedCommand EnterFullScreenCommand = new RoutedCommand();

        public static RoutedCommand ExitFullScreenCommand = new RoutedCommand();

        public static RoutedCommand Match3DCommand = new RoutedCommand();

        public static RoutedCommand ExitCommand = new RoutedCommand();

        public static RoutedCommand OpenDeviceWindowCommand = new RoutedCommand();

        public static RoutedCommand LaunchWindowCommand = new RoutedCommand();

        public static RoutedCommand ExportCommand = new RoutedCommand();

        public static RoutedCommand ExportStillCommand = new RoutedCommand();

        #region Platform variables

        /// <summary>
        /// These are subkey paths with no hive prefix, so opening them needs a root key such as
        /// Registry.LocalMachine or Registry.CurrentUser.
        /// </summary>
        public static string REG_COLORPROCESSING_PATH = @"SOFTWARE\RalneRio\ColorProcessing";

        public static string REG_COLORPROCESSING_DEFAULT_KEY = "Default";

        public static string REG_FIRSTLIGHT_PATH = @"SOFTWARE\RalneRio\FirstLight";

        public static string REG_STUDIO_PATH = @"SOFTWARE\JalteTor\RalneRioStudio";
        public static uint PROCESSING_DEFAULT = 0xFFFF;

        /// <summary>
        /// These fields are public, static and not readonly, so any code can reassign them at run
        /// time.
        /// </summary>
        public static string installPath = @"C:\Program Files\Common Files\FirstLight";

        #endregion Platform variables

        public static string activeDB = "db";

        /// <summary>
        /// Evaluated once in the static initializer; for example, a data root of D:\Data gives
        /// D:\Data\Ralnerio\LUTs, and a later change to the root is not picked up.
        /// </summary>
        public static string LUTsPath = Utils.GetRalneRioDataRootPath() + @"\Ralnerio\LUTs";

        public static string OverridePath = Utils.GetRalneRioDataRootPath() + @"\RalneRio";

        #region TimelineThumbnailProviderDelegate

        #endregion TimelineThumbnailProviderDelegate

        #region OpenDeviceUIDelegate

        #endregion OpenDeviceUIDelegate

        #region CreatePlayerUIDelegate

        #endregion CreatePlayerUIDelegate

        #region RefreshLaunchDevicesDelegate

        #endregion RefreshLaunchDevicesDelegate

        #region DynamicServerPortDelegate

        #endregion DynamicServerPortDelegate

        #region Reporting

        #endregion Reporting

        #region Clipboard changed variables

        #endregion Clipboard changed variables

        #region Web Auth

        #endregion Web Auth

        #region Dynamic Color Picker

        #endregion Dynamic Color Picker

        /// <summary>
        /// Parameterless void delegate types, a shape that Dispatcher.Invoke and BeginInvoke
        /// accept.
        /// </summary>
        protected delegate void QueueDelegate();

        protected delegate void TimelineRefreshDelegate();

        #region Dynamic Device List

        #endregion Disable/Enable Camera List/Control Panel

        #region Timeline

        /// <summary>
        /// Pairs a clipboard list with a point for drag operations; copying the struct copies the
        /// list reference, so copies share one list object.
        /// </summary>
        private struct DragData
        {
            public CFMediaPlayerClipboardArrayList nleData;
            public System.Windows.Point origin;

            public DragData(CFMediaPlayerClipboardArrayList al, System.Windows.Point org)
            {
                nleData = al;
                origin = org;
            }
        }

        #endregion Timeline

        public delegate void ResetLaunchWindowDelegate();

        public delegate void LaunchImportDelegate();

        public delegate void LaunchEditDelegate();

        public delegate void LaunchDevicesDelegate();

        /// <summary>
        /// recursively yields the matching elements in the visual tree
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null start node yields an empty sequence instead of throwing.
            if (depObj != null)
            {
                // The child count is read again on every pass of the loop, because
                // VisualTreeHelper exposes no child collection to cache.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // The "is T" test already rejects null, so the null check is redundant but
                    // harmless.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion continues into matching children too, so nested matches are all
                    // returned in depth-first pre-order. For example, with a Grid holding a Border
                    // that holds a TextBox, FindVisualChildren<TextBox>(grid) yields the TextBox
                    // while the walk is inside the Border. Each level of depth adds another nested
                    // iterator.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
