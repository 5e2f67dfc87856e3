/*
 * Keeps a newest-first list of timestamped debug messages, shown in a window that is its own data
 * context. AddNewMessage may be called from another thread: it hands the insert to the application
 * dispatcher, then raises a property change. Closing only hides the window, so the same instance
 * and its list can be shown again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace GarmeNia
{
    public partial class DebugStatusWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound through DataContext. Index 0 always holds the most recent message, because
        /// AddNewMessage inserts at the front.
        /// </summary>
        public ObservableCollection<DebugNotification> Notifications { get; private set; }

        public DebugStatusWindow(DebugMessageController debugMessageController)
        {
            this.InitializeComponent();

            this.Notifications = new ObservableCollection<DebugNotification>();

            // Assign the ViewModel as the data context
            this.DataContext = this;
        }

        /// <summary>
        /// When the user tries to close the window, hide it and cancel the close request
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A closed WPF window cannot be shown again, so the close is cancelled and the window
            // is hidden instead.
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Move window by dragging header
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OnMouseLeftButtonDown(e);
            // DragMove requires the left mouse button to be down, and this handler only runs while
            // it is.
            this.DragMove();
        }

        /// <summary>
        /// Clear all items
        /// </summary>
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            this.Notifications.Clear();
        }

        public void AddNewMessage(string message)
        {
            var newNotification = new DebugNotification { When = DateTime.Now, Message = message };
            // Invoke runs the insert on the UI thread and waits for it to finish. The bound
            // collection may only be changed on the thread that owns it.
            Application.Current.Dispatcher.Invoke(
                new Action(() => { Notifications.Insert(0, newNotification); }));
            OnPropertyChanged("Notifications");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The event is null when nothing has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
