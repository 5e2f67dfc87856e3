/*
 * Lets the user pick a template to start from: all initialized .gpt templates under a Templates
 * folder in the roaming application data folder are listed, and the user may load one, load none
 * (the blank item), or delete one. Loading records the choice in TemplateInstance and closes the
 * window with DialogResult true, so the caller reads TemplateInstance after ShowDialog returns. A
 * background thread sends a request to the template site and shows the download link only if the
 * reply is OK. The refreshInhibit counter keeps list rebuilds, which also run on every activation,
 * from happening while a deletion is in progress.
 */
namespace GarmeNia
{
    using VelsaDex;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for TemplateBrowserWindow.xaml
    /// </summary>
    public partial class TemplateBrowserWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reentrancy counter for RefreshTemplateList: any value above zero makes a refresh return
        /// at once, so every increment must be matched by exactly one decrement.
        /// </summary>
        private int refreshInhibit = 0;
        /// <summary>
        /// Used both for the reachability probe and as the target opened in the user's web browser.
        /// </summary>
        private string onlineBrowserURL = "http://vendor.example/studio-templates-download?referral=studio_app&version=FreeWin";
        /// <summary>
        /// Only started by the constructor that takes a parent window; the default constructor
        /// never probes the site.
        /// </summary>
        private Thread pingThread;
        private bool _isPartOfTutorial = false;
        /// <summary>
        /// is invoked during the tutorial
        /// </summary>
        public bool IsPartOfTutorial
        {
            get { return _isPartOfTutorial; }
            set
            {
                _isPartOfTutorial = value;
                OnPropertyChanged("IsPartOfTutorial");
                // Shows the first tutorial step text only while the window is part of the
                // tutorial.
                Step1TextBlock.Visibility = _isPartOfTutorial ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public EditTemplate TemplateInstance { get; set; }
        public string templatePath { get; set; }
        public string currentTemplateFile { get; set; }
        private MainWindow parentWindow;

        /// <summary>
        /// The single collection bound to the list box; it is cleared and refilled in place on
        /// every refresh instead of being replaced.
        /// </summary>
        private ObservableCollection<TemplateBrowserItem> templateList = new ObservableCollection<TemplateBrowserItem>();

        private string localTemplateDirectoryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalteTor\\Templates");
                    
        /// <summary>
        /// Default ctor
        /// </summary>
        public TemplateBrowserWindow()
        {
            InitializeComponent();
            Setup();
        }

        public TemplateBrowserWindow(MainWindow window)
        {
            InitializeComponent();
            
            // Started before Setup so the network request runs alongside the first list load; the
            // thread marshals its result back through the dispatcher.
            pingThread = new Thread(CanDownloadTemplates);
            pingThread.Name = "Template Browser Window Ping Thread";
            pingThread.Start();

            Setup();
            parentWindow = window;

            // Keeps the browser no taller than its parent: if it would be, it is shrunk to the
            // parent's height and aligned to the parent's top edge.
            if (this.Height > window.ActualHeight)
            {
                this.Height = window.ActualHeight;
                this.Top = window.Top;
            }

            // Stays disabled until a template or the blank item is selected.
            LoadTemplateButton.IsEnabled = false;
        }

        /// <summary>
        /// Populate the grid of templates
        /// </summary>
        private void RefreshTemplateList()
        {
            // Skips the rebuild while another refresh or a deletion holds the counter.
            if (refreshInhibit > 0)
                return;
            refreshInhibit++;
            // Remembered so the same position can be reselected after the list is rebuilt.
            int selectedIndex = TemplateListBox.SelectedIndex;
            try
            {
                // Detaching the source before clearing the collection; if the call comes from
                // another thread, the change is marshaled onto the list box's dispatcher.
                if (TemplateListBox.Dispatcher.CheckAccess())
                    TemplateListBox.ItemsSource = null;
                else
                    TemplateListBox.Dispatcher.Invoke(() => { TemplateListBox.ItemsSource = null; });
            }
            catch (Exception)
            {
            }

            try
            {
                templateList.Clear();
                // Searches subfolders too, and skips any path containing __MACOSX so those
                // folders' copies are not listed.
                List<string> filenames = Directory.GetFiles(localTemplateDirectoryPath, "*.gpt", SearchOption.AllDirectories).Where(fn => !fn.Contains("__MACOSX")).ToList();
                // Shows the files in the reverse of the order the directory search returned them.
                filenames.Reverse();
                foreach (string filename in filenames)
                {
                    TemplateBrowserItem tbi = new TemplateBrowserItem(filename);
                    // Files that did not load as valid templates are left out of the list.
                    if (tbi.isInitialized)
                    {
                        // The template currently open cannot be deleted; the match ignores case,
                        // and a null current file leaves every template deletable.
                        tbi.isDeletable = !filename.Equals(currentTemplateFile, StringComparison.OrdinalIgnoreCase);
                        templateList.Add(tbi);
                    }
                }
            }
            catch (Exception)
            {
                // If the folder cannot be read, the counter is released and the list box keeps no
                // items source.
                refreshInhibit--;
                return;
            }
            TemplateListBox.ItemsSource = templateList;
            // A saved index of -1 (nothing selected) stays -1.
            TemplateListBox.SelectedIndex = (selectedIndex >= 0) ? selectedIndex : -1;
            refreshInhibit--;
        }

        public void Setup()
        {
            RefreshTemplateList();
        }

        private void CanDownloadTemplates()
        {
            try
            {
                // Any failure, including the WebException that GetResponse throws for an error
                // status, lands in the catch and hides the link.
                HttpWebRequest request = WebRequest.Create(onlineBrowserURL) as HttpWebRequest;
                request.Method = "GET";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                // Invoke blocks this worker until the UI thread has applied the visibility.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { DownloadMoreText.Visibility = (response.StatusCode == HttpStatusCode.OK) ? Visibility.Visible : Visibility.Collapsed; }));

                // Of course this will not test if the user actually is online at the apparent site, which is 
                // what we're really concerned with. This also does not fail if there is an online proxy or captive intranet in place that
                // blocks undesired access. Such measures are countered by all the other assumptions about opening the web browser
                // and making this kind of message well defined, which is happening anyway. We just don't want to advertise it if 
                // it's not possible for whatever reason.
            }
            catch (Exception e)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { DownloadMoreText.Visibility = Visibility.Collapsed; }));
            }
        }

        private void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ICommand command = e.Command;

            if (command == ApplicationCommands.Help)
            {
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The default constructor leaves no parent window, so in that case the preference is
            // not written back.
            if (parentWindow != null)
                parentWindow.ShowTemplateBrowser = this.ShowOnStartCheckBox.IsChecked.Value;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Guards against activation before the named controls are assigned.
            if (TemplateListBox == null)
                return;
            // Rebuilding on each activation picks up templates added or removed while the window
            // was in the background.
            RefreshTemplateList();
            if (parentWindow != null)
                ShowOnStartCheckBox.IsChecked = parentWindow.ShowTemplateBrowser;
        }

        private void TemplateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselect anything that was previously selected
            TemplateBrowserItem selectedTemplateBrowserItem = (TemplateBrowserItem)TemplateListBox.SelectedItem;
            // Choosing a list template removes the highlight from the blank item so only one
            // choice looks active.
            if (selectedTemplateBrowserItem != null)
            {
                DeselectBlankTemplateItem();
                selectedTemplateBrowserItem.isSelected = true;
            }
            // Clears the flag on every other item so only one template is marked selected.
            foreach (TemplateBrowserItem tbi in templateList)
            {
                // Only one template chosen at a time.
                if (tbi != selectedTemplateBrowserItem)
                    tbi.isSelected = false;
            }
            // The load button is enabled exactly when the list has a selection; the blank item
            // re-enables it separately.
            if (TemplateListBox.SelectedItem == null)
            {
                this.LoadTemplateButton.IsEnabled = false;
            }
            else
            {
                this.LoadTemplateButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Selects the blank template item and clears the template selection; a double click
        /// loads without a template.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlankTemplateGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double click loads with no template instead of only selecting the blank item.
            if (e.ClickCount == 2)
            {
                LoadTemplate(null);
                return;
            }
            // Order matters: clearing the selection fires SelectionChanged, which disables the
            // load button, and SelectBlankTemplateItem then enables it again.
            TemplateListBox.SelectedItem = null;
            SelectBlankTemplateItem();
        }

        /// <summary>
        /// Highlights the blank template item
        /// </summary>
        private void SelectBlankTemplateItem()
        {
            this.BlankTemplateBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#009FDF");
            this.BlankTemplateBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#009FDF");
            this.BlankTemplateText.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");

            // Loading is allowed with the blank item chosen, even though the list has no
            // selection.
            this.LoadTemplateButton.IsEnabled = true;
        }

        /// <summary>
        /// Lowlights the blank template item
        /// </summary>
        private void DeselectBlankTemplateItem()
        {
            this.BlankTemplateBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F2F2F");
            this.BlankTemplateBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1C1C1C");
            this.BlankTemplateText.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
        }
       
        private void DeleteTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // Held for the whole deletion and released inside DeleteTemplate on every return path,
            // so a refresh fired meanwhile cannot rebuild the list under it.
            refreshInhibit++;
            TemplateBrowserItem tbi = (TemplateBrowserItem)TemplateListBox.SelectedItem;
            DeleteTemplate(tbi);
        }

        private void DeleteTemplate(TemplateBrowserItem tbi)
        {
            // Also overwrites TemplateInstance, the same property LoadTemplate sets for the
            // caller.
            TemplateInstance = tbi.templateInstance;
            if (TemplateInstance == null)
            {
                refreshInhibit--;
                return;
            }

            // While this modal box is open and after it closes, activation can fire a refresh; the
            // counter held by the caller makes that refresh return early.
            MessageBoxResult mbr = MessageBox.Show(string.Format("Are you sure you want to delete template \"{0}\"?", TemplateInstance.TemplateName), "Delete template", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (mbr == MessageBoxResult.Cancel)
            {
                refreshInhibit--;
                return;
            }

            try
            {
                // Removes the template's whole folder, not just the .gpt file; on failure an error
                // is shown and the item is still removed from the list below.
                Directory.Delete(TemplateInstance.TemplatePath, true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to delete template.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            int i = templateList.IndexOf(tbi);
            // If the item is no longer in the collection, the counter is released first so the
            // refresh that follows is not blocked.
            if (i == -1)
            {
                refreshInhibit--;
                RefreshTemplateList();
                return;
            }
            templateList.Remove(tbi);
            if (templateList.Count > 0)
            {
                // Selection moves to the previous entry, so deleting index 3 selects index 2,
                // while deleting index 0 clears the selection; an emptied list gets no selection
                // change.
                if (i > 0)
                    TemplateListBox.SelectedIndex = i - 1;
                else
                    TemplateListBox.SelectedIndex = -1;
            }
            refreshInhibit--;
        }

        /// <summary>
        /// Launches the website for more template bundles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoreTemplatesButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo p = new ProcessStartInfo();
            // The address is passed as the file name, so the shell opens it with the default
            // handler.
            p.FileName = onlineBrowserURL;
            p.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            new Process() { StartInfo = p }.Start();

            // Exit
            this.Close();
       }
        
        private void LoadTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // Set the template and push the "load" event
            LoadTemplate((TemplateBrowserItem)TemplateListBox.SelectedItem);
        }

        private void LoadTemplate(TemplateBrowserItem tbi)
        {
            // A null item means load with no template, which is how the blank item and the
            // no-template button are handled.
            if (tbi != null)
                TemplateInstance = tbi.templateInstance;
            else
                TemplateInstance = null;
            // Setting DialogResult requires the window to have been opened with ShowDialog; the
            // caller then reads TemplateInstance.
            this.DialogResult = true;
            Close();
        }

        private void RemoveTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The per-item button's DataContext is the bound item; any failure here, including
                // in the deletion, is swallowed.
                TemplateBrowserItem tbi = (TemplateBrowserItem)((Button)sender).DataContext;
                // Taken here because DeleteTemplate releases one count on each of its returns.
                refreshInhibit++;
                DeleteTemplate(tbi);
            }
            catch (Exception)
            { }
        }

        private void PlayTemplateButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TemplateBrowserItemGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                try
                {
                    // A double click on an item's grid loads that item directly, without using the
                    // load button.
                    TemplateBrowserItem tbi = (TemplateBrowserItem)((Grid)sender).DataContext;
                    LoadTemplate(tbi);
                }
                catch(Exception)
                { }
            }
        }

        private void NoTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            LoadTemplate(null);
        }

        private void DownloadMoreButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchTemplateSiteInWebBrowser();
        }

        private void LaunchTemplateSiteInWebBrowser()
        {
            ProcessStartInfo p = new ProcessStartInfo();
            p.FileName = onlineBrowserURL;
            p.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            new Process() { StartInfo = p }.Start();
        }

        #region INotifyPropertyChanged stuff
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means an unsubscribe on another thread between the check
            // and the call cannot leave a null delegate being invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            // Depth-first search: each child is tested and then searched down into before its next
            // sibling, so the first match in that order wins; null means no match anywhere below
            // obj.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
   
        /// <summary>
        /// When the download link on the left ("First thing you need to do...") is clicked
        /// then launch the browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadMoreText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same action as the download button, so either link opens the template site in a
            // normal browser window.
            LaunchTemplateSiteInWebBrowser();
        }
    }

}
