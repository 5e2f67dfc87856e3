/*
 * Shows a debug window, but only when a marker file exists under the local application data
 * folder. Otherwise _window stays null and both public methods do nothing, so callers can use them
 * unconditionally.
 */
using System;
using System.IO;

namespace GarmeNia
{
    public class DebugMessageController
    {
        private readonly DebugStatusWindow _window;

        public DebugMessageController()
        {
            // Combines the LocalApplicationData folder with a fixed relative path.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "JalteTor\\Debug\\com.jaltetor.debugmessages.json");

            // Only the file's existence is checked; its contents are never read here.
            if(!File.Exists(path))
                return;

            // The window receives this controller, so it can call back into it.
            _window = new DebugStatusWindow(this);
            ShowDebugWindow();
        }

        public void ShowDebugWindow()
        {
            if(_window == null)
                return;

            _window.Show();
        }

        public void AddDebugMessage(string message)
        {
            if(_window == null)
                return;

            _window.AddNewMessage(message);
        }
    }

    public class DebugNotification
    {
        public DateTime When { get; set;}
        public string Message { get; set; }
    }
}
