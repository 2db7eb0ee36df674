using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace TaltaLin.HelpFunc
{
    public class GKeyEventArgs : EventArgs
    {
        public Key key;
        public bool ctrl;
        public bool alt;
        public bool shift;
        public bool writable;

        public GKeyEventArgs(Key key, bool ctrl, bool alt, bool shift)
        {
            this.key = key;
            this.ctrl = ctrl;
            this.alt = alt;
            this.shift = shift;
        }
    }

    class KeyHook
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;
        private const int VK_MENU = 0x12;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        // Windows calls this delegate from native code, so it is kept in a field to stop the
        // garbage collector from freeing it while the hook is installed.
        private LowLevelKeyboardProc hookProc;
        private IntPtr hookId = IntPtr.Zero;

        public Key BoostKey { get; set; }
        public Key RestoreKey { get; set; }

        public event EventHandler<GKeyEventArgs> BoostKeyPress;
        public event EventHandler<GKeyEventArgs> RestoreKeyPress;

        public void StartHook()
        {
            // A global low-level hook, because a game has the focus when the hotkeys are pressed.
            hookProc = HookCallback;
            using (Process process = Process.GetCurrentProcess())
            using (ProcessModule module = process.MainModule)
            {
                hookId = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(module.ModuleName), 0);
            }
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
            {
                // The first field of KBDLLHOOKSTRUCT is the virtual-key code. Both keys are tested
                // on their own, since they may share a key with other modifiers. Keys that WPF has
                // no name for read as Key.None, the value of a hotkey not yet set, and match neither.
                Key key = KeyInterop.KeyFromVirtualKey(Marshal.ReadInt32(lParam));
                if (key != Key.None && key == BoostKey)
                    OnKeyPress(BoostKeyPress, key);
                if (key != Key.None && key == RestoreKey)
                    OnKeyPress(RestoreKeyPress, key);
            }
            // The key is always handed on, so the program with the focus still gets it.
            return CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        private void OnKeyPress(EventHandler<GKeyEventArgs> handler, Key key)
        {
            if (handler != null)
            {
                // This window does not have the focus, so the modifiers are read from the
                // physical key state.
                handler(this, new GKeyEventArgs(key, IsDown(VK_CONTROL), IsDown(VK_MENU), IsDown(VK_SHIFT)));
            }
        }

        private static bool IsDown(int vKey)
        {
            return (GetAsyncKeyState(vKey) & 0x8000) != 0;
        }
    }
}
