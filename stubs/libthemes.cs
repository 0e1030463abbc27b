// Replacement for the parts of the theme library that the page uses: the window drag through
// user32, and a digital clock text.
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace libthemes.Shells
{
    /// <summary>Window commands of the system.</summary>
    public static class SysCommands
    {
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 2;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>Starts a drag of the window, as if its caption were pressed.</summary>
        /// <param name="hWnd">The window handle.</param>
        public static void WindowDragMove(IntPtr hWnd)
        {
            ReleaseCapture();
            SendMessage(hWnd, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
        }
    }

    /// <summary>Digital clock showing HH:mm:ss.</summary>
    public class DigitalClock : TextBlock
    {
        private int _hours, _minutes, _seconds;

        public int Hours { get => _hours; set { _hours = value; Show(); } }
        public int Minutes { get => _minutes; set { _minutes = value; Show(); } }
        public int Seconds { get => _seconds; set { _seconds = value; Show(); } }

        private void Show() => Text = $"{_hours:00}:{_minutes:00}:{_seconds:00}";
    }
}
