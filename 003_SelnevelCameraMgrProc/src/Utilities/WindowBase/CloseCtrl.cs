/*
 * Enables or greys the Close command in a WPF window's system menu by calling user32 on the
 * window's native handle. No state is kept between calls, so each call sets the state again from
 * isEnable.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Selnevel.CameraMgrProc.Utilities.WindowBase
{
    public class CloseCtrl
    {
        #region Win32API.

        /// <summary>
        /// MF_BYCOMMAND and MF_ENABLED are both zero, so enabling passes no flag bits, and SC_CLOSE
        /// is read as a command identifier in both branches.
        /// </summary>
        private static readonly uint MF_BYCOMMAND = 0x00000000;
        private static readonly uint MF_GRAYED = 0x00000001;
        private static readonly uint MF_ENABLED = 0x00000000;
        private static readonly uint SC_CLOSE = 0xF060;
        private const int WM_SHOWWINDOW = 24;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_CLOSE = 0x0010;
        
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);  
        #endregion
        
        public void CtrlWindow(Window window, bool isEnable)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // A zero menu handle, for example before the window has a native handle, leaves the
            // menu unchanged without error.
            IntPtr hMenu = GetSystemMenu(hwnd, false);
            if (hMenu != IntPtr.Zero)
            {            
                // False greys the Close item and true enables it again, so a caller can toggle the
                // item repeatedly on the same window.
                if(!isEnable)
                    EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
                else
                    EnableMenuItem(hMenu, SC_CLOSE, MF_ENABLED);
            }
        }
    }
}
