using System;
using System.Windows;

namespace belreren.Helpers
{
    public static class DispatcherHelper
    {
        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void CheckInvokeOnUI(Action action) => Application.Current.Dispatcher.Invoke(action);

        /// <summary>Runs the action at once when already on the UI thread, else queues it there.</summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
