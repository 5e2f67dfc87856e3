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
        /// Commands are static, so one instance is shared by every window and binding. Reassigning
        /// a field would leave bindings made earlier attached to the old instance.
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
        /// Verbatim strings keep the backslashes literal. These are subkey paths, so the registry
        /// hive has to be chosen where they are opened.
        /// </summary>
        public static string REG_COLORPROCESSING_PATH = @"SOFTWARE\RalneRio\ColorProcessing";

        public static string REG_COLORPROCESSING_DEFAULT_KEY = "Default";

        public static string REG_FIRSTLIGHT_PATH = @"SOFTWARE\RalneRio\FirstLight";

        public static string REG_STUDIO_PATH = @"SOFTWARE\JalteTor\RalneRioStudio";
        /// <summary>
        /// Public, static and not readonly, so any code can change this value for the whole
        /// process.
        /// </summary>
        public static uint PROCESSING_DEFAULT = 0xFFFF;

        /// <summary>
        /// A fixed absolute path. It does not follow the system's actual Program Files location.
        /// </summary>
        public static string installPath = @"C:\Program Files\Common Files\FirstLight";

        #endregion Platform variables

        public static string activeDB = "db";

        /// <summary>
        /// Static field initialisers run once, before the class is first used, so the path is fixed
        /// for the life of the process. If the root-path call throws there, the type fails to
        /// initialise and later uses fail as well.
        /// </summary>
        public static string LUTsPath = Utils.GetRalneRioDataRootPath() + @"\Ralnerio\LUTs";

        /// <summary>
        /// Built on the same root as LUTsPath, which therefore lies inside this folder.
        /// </summary>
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

        protected delegate void QueueDelegate();

        protected delegate void TimelineRefreshDelegate();

        #region Dynamic Device List

        #endregion Disable/Enable Camera List/Control Panel

        #region Timeline

        /// <summary>
        /// A value type, so copies are independent for origin, but nleData is a reference and every
        /// copy points at the same clipboard list.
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
            // A null root yields an empty sequence instead of throwing. The body runs lazily, so
            // nothing here executes until the caller starts enumerating.
            if (depObj != null)
            {
                // The child count is read again on every pass, so the walk follows the tree as it
                // stands while the caller enumerates. Changing the tree while iterating can skip
                // or repeat children.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // The match is yielded before its subtree is searched. A caller that stops at
                    // the first result therefore gets the shallowest match along the first branch.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion continues into a child even after it matched, so a T nested inside
                    // another T is also returned. Results come out depth-first, each parent before
                    // its descendants.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        #region Style connectors

        [System.Diagnostics.DebuggerNonUserCodeAttribute, System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            // Each connectionId must agree with the id given to the element or style in the window
            // markup. Renumbering one side without the other attaches handlers to the wrong
            // target. An id with no case is ignored silently.
            switch (connectionId)
            {
                // The cast assumes the target for this id is a MenuItem. Any other type throws
                // InvalidCastException while the window is being built.
                case 2:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OpenFileButton_Click);
                    break;
                case 3:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ManualImportMenuItem_Click);
                    break;
                case 4:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RemoveImportItem_Click);
                    break;
                // Ids 5 and 11 share this handler, so the handler has to work out which list the
                // clicked item belongs to from the sender or its data context.
                case 5:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RevealItemInExplorer_Click);
                    break;
                case 6:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Match3DPair_Click);
                    break;
                case 7:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Split3DPair_Click);
                    break;
                case 8:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ConversionQueueItemReset_Click);
                    break;
                case 9:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ConversionQueueItemRestart_Click);
                    break;
                case 10:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ConversionQueueItemRemove_Click);
                    break;
                case 11:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RevealItemInExplorer_Click);
                    break;
                case 12:

                    // The setters go onto a Style rather than one control, so every element using
                    // that style gets both handlers. Preview events tunnel down from the root, so
                    // these run before the slider reacts to the press itself.
                    System.Windows.EventSetter w1Setter = new System.Windows.EventSetter();
                    w1Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w1Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w1Setter);

                    // Down and up are attached together so each press has a matching release.
                    // Dropping either setter from one style would leave that style's sliders out
                    // of step with the others.
                    System.Windows.EventSetter w2Setter = new System.Windows.EventSetter();
                    w2Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w2Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w2Setter);
                    break;
                case 13:

                    // Ids 13 to 25 repeat the slider hookup for further styles. Each style needs
                    // its own EventSetter objects, because setters are not shared once a style is
                    // in use.
                    System.Windows.EventSetter w3Setter = new System.Windows.EventSetter();
                    w3Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w3Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w3Setter);

                    System.Windows.EventSetter w4Setter = new System.Windows.EventSetter();
                    w4Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w4Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w4Setter);
                    break;
                case 14:

                    System.Windows.EventSetter w5Setter = new System.Windows.EventSetter();
                    w5Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w5Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w5Setter);

                    System.Windows.EventSetter w6Setter = new System.Windows.EventSetter();
                    w6Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w6Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w6Setter);
                    break;
                case 15:

                    System.Windows.EventSetter w7Setter = new System.Windows.EventSetter();
                    w7Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w7Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w7Setter);

                    System.Windows.EventSetter w8Setter = new System.Windows.EventSetter();
                    w8Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w8Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w8Setter);
                    break;
                case 16:

                    System.Windows.EventSetter w9Setter = new System.Windows.EventSetter();
                    w9Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w9Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w9Setter);

                    System.Windows.EventSetter w10Setter = new System.Windows.EventSetter();
                    w10Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w10Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w10Setter);
                    break;
                case 17:

                    System.Windows.EventSetter w11Setter = new System.Windows.EventSetter();
                    w11Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w11Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w11Setter);

                    System.Windows.EventSetter w12Setter = new System.Windows.EventSetter();
                    w12Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w12Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w12Setter);
                    break;
                case 18:

                    System.Windows.EventSetter w13Setter = new System.Windows.EventSetter();
                    w13Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w13Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w13Setter);

                    System.Windows.EventSetter w14Setter = new System.Windows.EventSetter();
                    w14Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w14Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w14Setter);
                    break;

                case 19:

                    System.Windows.EventSetter w15Setter = new System.Windows.EventSetter();
                    w15Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w15Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w15Setter);

                    System.Windows.EventSetter w16Setter = new System.Windows.EventSetter();
                    w16Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w16Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w16Setter);
                    break;
                case 20:

                    System.Windows.EventSetter w17Setter = new System.Windows.EventSetter();
                    w17Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w17Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w17Setter);

                    System.Windows.EventSetter w18Setter = new System.Windows.EventSetter();
                    w18Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w18Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w18Setter);
                    break;
                case 21:

                    System.Windows.EventSetter w19Setter = new System.Windows.EventSetter();
                    w19Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w19Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w19Setter);

                    System.Windows.EventSetter w20Setter = new System.Windows.EventSetter();
                    w20Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w20Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w20Setter);
                    break;
                case 22:

                    System.Windows.EventSetter w21Setter = new System.Windows.EventSetter();
                    w21Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w21Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w21Setter);

                    System.Windows.EventSetter w22Setter = new System.Windows.EventSetter();
                    w22Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w22Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w22Setter);
                    break;
                case 23:

                    System.Windows.EventSetter w23Setter = new System.Windows.EventSetter();
                    w23Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w23Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w23Setter);

                    System.Windows.EventSetter w24Setter = new System.Windows.EventSetter();
                    w24Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w24Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w24Setter);
                    break;
                case 24:

                    System.Windows.EventSetter w25Setter = new System.Windows.EventSetter();
                    w25Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w25Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w25Setter);

                    System.Windows.EventSetter w26Setter = new System.Windows.EventSetter();
                    w26Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w26Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w26Setter);
                    break;
                case 25:

                    System.Windows.EventSetter w27Setter = new System.Windows.EventSetter();
                    w27Setter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
                    w27Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseDownEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w27Setter);

                    System.Windows.EventSetter w28Setter = new System.Windows.EventSetter();
                    w28Setter.Event = System.Windows.UIElement.PreviewMouseUpEvent;
                    w28Setter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.Slider_PreviewMouseUpEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w28Setter);
                    break;
                case 26:

                    // Focus events are hooked through the style, so every text box using it
                    // reports both gaining and losing focus. Gain and loss must stay paired for
                    // the same reason as the slider press and release.
                    System.Windows.EventSetter w29Setter = new System.Windows.EventSetter();
                    w29Setter.Event = System.Windows.UIElement.GotFocusEvent;
                    w29Setter.Handler = new System.Windows.RoutedEventHandler(this.TextBox_GotFocusEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w29Setter);

                    System.Windows.EventSetter w30Setter = new System.Windows.EventSetter();
                    w30Setter.Event = System.Windows.UIElement.LostFocusEvent;
                    w30Setter.Handler = new System.Windows.RoutedEventHandler(this.TextBox_LostFocusEventHandler);
                    ((System.Windows.Style)(target)).Setters.Add(w30Setter);
                    break;
            }
        }

        #endregion Color sliders event hookup event handlers
    }
}
