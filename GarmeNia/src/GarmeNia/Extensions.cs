using System;
using System.Windows;
using System.Windows.Threading;

namespace GarmeNia
{
    public static class Extensions
    {
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Lets the window redraw the element now, while the caller still holds the UI thread
        /// (for example inside a long loading loop): the window's dispatcher runs everything
        /// queued down to Render priority before this returns.
        /// </summary>
        public static void Refresh(this UIElement uiElement, Window window)
        {
            uiElement.InvalidateVisual();
            window.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
