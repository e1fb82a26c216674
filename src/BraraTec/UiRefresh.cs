/*
 * Forces pending WPF rendering to run by synchronously dispatching an empty delegate.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace BraraTec
{
    public static class UiRefresh
    {
        //usage: objUI.Refresh();
        public static void Refresh(this UIElement uiElement)
        {
            // Blocks until queued work at Render priority or higher, including rendering, has run.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        private static Action EmptyDelegate = delegate { };
    }
}
