/*
 * Removes the icon from a WPF window's title bar and can grey out its resize commands, working on
 * the window's native handle through user32 calls. RemoveIcon adds the dialog-modal-frame extended
 * style, clears both window icons, and then forces a frame recalculation so the new style is
 * drawn. When isNoResize is true, it also greys the maximize, minimize, restore and size items in
 * the window's system menu. Any failure is swallowed, so callers cannot tell whether the change
 * took effect.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Selnevel.CameraMgrProc.Utilities
{
    /// <summary>
    /// Holds no state; the constants and imports are private, so RemoveIcon is the only entry
    /// point.
    /// </summary>
    public static class IconHelper
    {
        /// <summary>Remove title of icon.</summary>
        /// <param name="window"> remove target window. </param>
        /// <param name="isNoResize"> If true,you remove the resize button. </param>
        public static void RemoveIcon(Window window, bool isNoResize = false)
        {
            // Every exception from the interop calls is caught and ignored, so the method never
            // throws; on failure the window just keeps its icon.
            try
            {
                // WindowInteropHelper.Handle is zero until the native window exists, so a call
                // made before the window is shown or its source is initialized gives the calls
                // below no window to act on.
                IntPtr hwnd = new WindowInteropHelper(window).Handle;

                // Reads the current extended style first and ORs in WS_EX_DLGMODALFRAME (0x1), so
                // the existing extended style bits are kept rather than replaced.
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                SetWindowLong(hwnd, GWL_EXSTYLE,  extendedStyle | WS_EX_DLGMODALFRAME);
                
                // WM_SETICON with wParam 0 and then 1 clears the small and the big icon, because a
                // zero icon handle is passed as lParam; both are cleared so neither size stays in
                // the caption or task switcher.
                SendMessage(hwnd, WM_SETICON, (IntPtr)0, IntPtr.Zero);
                SendMessage(hwnd, WM_SETICON, (IntPtr)1, IntPtr.Zero);

                // The style change is not redrawn until the frame is recalculated;
                // SWP_FRAMECHANGED forces that, while NOSIZE, NOMOVE and NOZORDER make the zero
                // position, size and insert-after arguments ignored, and NOACTIVATE leaves focus
                // where it was.
                SetWindowPos(hwnd,      
                            IntPtr.Zero,
                            0,0,0,0,
                            (uint)(SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED) | SWP_NOACTIVATE
                            );

                // Resize commands are touched only on request, so by default the window keeps its
                // maximize, minimize and sizing behaviour.
                if (isNoResize)
                {
                    // Passing false returns the system menu currently in use, which can be
                    // modified; a zero handle means there is no menu, and the greying is skipped.
                    IntPtr hMenu = GetSystemMenu(hwnd, false);
                    if (hMenu != IntPtr.Zero)
                    {
                        // MF_GRAYED is passed alone; because MF_BYCOMMAND is zero, the SC_ values
                        // are read as command identifiers rather than menu positions.
                        EnableMenuItem(hMenu, SC_MAXIMIZE, MF_GRAYED);
                        EnableMenuItem(hMenu, SC_MINIMIZE, MF_GRAYED);
                        EnableMenuItem(hMenu, SC_RESTORE, MF_GRAYED);
                        EnableMenuItem(hMenu, SC_SIZE, MF_GRAYED);
                    }
                }
            }
            catch
            {
                // Do nothing.
            }
        }

        #region Win32API.
        /// <summary>
        /// The values below are the user32 constants named after them; GWL_EXSTYLE selects the
        /// extended-style slot for GetWindowLong and SetWindowLong.
        /// </summary>
        private static readonly int GWL_EXSTYLE = -20;
        private static readonly int WS_EX_DLGMODALFRAME = 0x00000001;
        private static readonly int SWP_NOSIZE = 0x0001;
        private static readonly int SWP_NOMOVE = 0x0002;
        private static readonly int SWP_NOZORDER = 0x0004;
        private static readonly int SWP_FRAMECHANGED = 0x0020;
        private static readonly uint WM_SETICON = 0x0080u;
        private static readonly uint SWP_NOACTIVATE = 0x0010u;

        /// <summary>
        /// MF_BYCOMMAND is zero, so leaving it out of a flag set still selects menu items by
        /// command identifier.
        /// </summary>
        private static readonly uint MF_BYCOMMAND = 0x00000000;
        private static readonly uint MF_GRAYED = 0x00000001;
        private static readonly uint SC_MAXIMIZE = 0xF030;
        private static readonly uint SC_MINIMIZE = 0xF020;
        private static readonly uint SC_RESTORE = 0xF120;
        private static readonly uint SC_SIZE = 0xF000;


        /// <summary>
        /// GetWindowLong and SetWindowLong exchange the style as a 32-bit int, which holds the
        /// extended style bits read and written here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        /// <summary>Sends the specified message to a window or windows.</summary>
        /// <param name="hwnd">A handle to the window whose window procedure will receive the message.</param>
        /// <param name="msg">The message.</param>
        /// <param name="wParam">Additional message-specific information.</param>
        /// <param name="lParam">Additional message-specific information.</param>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        ///        The GetSystemMenu function allows the application to access the window menu (also known as the system menu or the control menu) for copying and modifying.
        /// </summary>
        /// <param name="hWnd">[in] Handle to the window that will own a copy of the window menu.</param>
        /// <param name="bRevert">[in] Specifies the action to be taken. If this parameter is FALSE, GetSystemMenu returns a handle to the copy of the window menu currently in use. 
        ///  The copy is initially identical to the window menu, but it can be modified.If this parameter is TRUE, GetSystemMenu resets the window menu back to the default 
        ///  state. The previous window menu, if any, is destroyed.</param>
        /// <returns>The return value is a handle to a copy of the window menu. If the
        ///                bRevert parameter is TRUE, the return value is NULL.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// 
        ///    The EnableMenuItem function enables, disables, or grays the specified menu item.
        /// </summary>
        /// <param name="hMenu">[in] Handle to the menu. This handle must be obtained by calling the GetMenu function or the GetSystemMenu function.</param>
        /// <param name="uIDEnableItem">[in] Specifies the menu item to be enabled, disabled, or grayed, as determined by the uEnable parameter. This parameter specifies an item in 
        /// a menu bar, menu, or submenu. uEnable [in] Controls the interpretation of the uIDEnableItem parameter and indicates whether the menu item is enabled, disabled, or grayed.
        /// If this parameter is MF_BYCOMMAND or zero, uIDEnableItem gives the identifier of the menu item. If neither the MF_BYCOMMAND flag nor the MF_BYPOSITION flag is specified, 
        /// the MF_BYCOMMAND flag is the default flag.</param>
        /// <param name="uEnable"> If this parameter is MF_BYPOSITION, uIDEnableItem gives the zero-based relative position.
        /// And you can use one of the following values. MF_ENABLED / MF_DISABLED / MF_GRAYED </param>
        /// <returns>The return value specifies the previous state of the menu item.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        #endregion
    }
}
