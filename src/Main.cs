using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace belreren
{
    /// <summary>Whether the player fills the screen.</summary>
    public enum ScreenState { Normal, Fullscreen }

    /// <summary>Frameless main window; maximized, it fills the screen.</summary>
    public class Main : Window
    {
        /// <summary>Handle of the window, for the drag through the system.</summary>
        public static IntPtr HWnd { get; private set; }

        public Main()
        {
            WindowStyle = WindowStyle.None;
            Background = Brushes.Black;
            Width = 960;
            Height = 540;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HWnd = new WindowInteropHelper(this).Handle;
        }
    }
}
