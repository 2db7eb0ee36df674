using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace TaltaLin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // MainWindow.WndProc shows the window again when this message arrives.
        internal const int WM_SHOWTALTALIN = 2457;

        // Held for the life of the process, so a second start finds it taken.
        private static Mutex single;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool createdNew;
            single = new Mutex(true, "TaltaLin", out createdNew);
            if (!createdNew)
            {
                // The running copy's window carries the title "TaltaLin", even while it is hidden
                // to the tray.
                IntPtr hwnd = FindWindow(null, "TaltaLin");
                if (hwnd != IntPtr.Zero)
                    PostMessage(hwnd, WM_SHOWTALTALIN, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }
            new MainWindow().Show();
        }
    }
}
