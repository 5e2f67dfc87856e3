using System.Windows;
using System.Windows.Controls;

namespace WellaRen
{
    /// <summary>
    /// DataContext of the tray icon (App.xaml). Init fills the tray menu with what the importer
    /// offers from there: its preferences, its about box, and leaving the program.
    /// </summary>
    public class TaskbarIconViewModel
    {
        public void Init(ContextMenu contextMenu)
        {
            contextMenu.Items.Clear();
            contextMenu.Items.Add(NewMenuItem("Preferences", MenuItemPreferences_Click));
            contextMenu.Items.Add(NewMenuItem("About", MenuItemAbout_Click));
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(NewMenuItem("Exit", MenuItemExit_Click));
        }

        private static MenuItem NewMenuItem(string header, RoutedEventHandler click)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = header;
            menuItem.Click += click;
            return menuItem;
        }

        private void MenuItemPreferences_Click(object sender, RoutedEventArgs e)
        {
            // Shows the saved settings, not edits left from a cancelled visit
            Builder.PreferencesWindow.UpdateControls();
            Builder.PreferencesWindow.Show();
            Builder.PreferencesWindow.Activate();
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            Builder.AboutWindow.Show();
            Builder.AboutWindow.Activate();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
