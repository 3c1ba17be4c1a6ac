/*
 * Adjusts the browser window that hosts the application. SetWindowOption hides the browser's
 * address, menu, status and tool bars unless the registry marks Internet Explorer as full screen.
 * SetWindowSize resizes the top-level window so the given content size fits inside fixed border
 * and title allowances.
 */
using System;
using System.Runtime.InteropServices;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Tools
{
    //! @addtogroup CCMT_CCMTCOMMON
    //! @{ 

    //! @class Selnevel::Common::Tools::WindowLayout
    //! @brief This class sets the browser options and the size of the window.
    //!
    public class WindowLayout
    {
        private const int HWND_TOP = 0;
        private const int SWP_NOMOVE = 0x2;
        /// <summary>
        /// Border allowance per side and title bar height in pixels, added around the requested
        /// content size.
        /// </summary>
        private const int WINDOW_BAR_THICKNESS = 10;
        private const int WINDOW_TITLE_THICKNESS = 32;

        /// <summary>
        /// Sets the window option.
        /// </summary>
        public static void SetWindowOption()
        {
            object fullScreenValue = RegistryControlForVBAdminTools.ReadRegistryValue(@"Software\Microsoft\Internet Explorer\Main", "FullScreen");
            // A missing or non-string FullScreen value also counts as not full screen, so the bars
            // are hidden; nothing happens when no browser object is found.
            if (!((fullScreenValue is string) && ((string)fullScreenValue).Equals("yes", StringComparison.OrdinalIgnoreCase)))
            {
                SHDocVw.IWebBrowser2 browser = XbapFTHelper.GetWebBrowser();
                if (null != browser)
                {
                    browser.AddressBar = false;
                    browser.MenuBar = false;
                    browser.StatusBar = false;
                    browser.ToolBar = 0;
                }
            }
        }

        /// <summary>
        /// Sets the size of the window.
        /// </summary>
        /// <param name="hWnd">The window interop control.</param>
        /// <param name="width">The minimum width.</param>
        /// <param name="height">The minimum height.</param>
        public static void SetWindowSize(IntPtr hWnd, int width, int height)
        {
            // For example, 800 x 600 content gives an 820 x 642 window: 10 pixels added on each
            // side horizontally, and 32 + 10 vertically.
            int barThickness = WINDOW_BAR_THICKNESS * 2;
            int titleThickness = WINDOW_TITLE_THICKNESS + WINDOW_BAR_THICKNESS;

            // GA_ROOT walks up to the root window, so the outer frame is resized rather than the
            // child window holding the content.
            IntPtr topLevelWindow = NativeMethods.GetAncestor(hWnd, 2 /* GA_ROOT */);
            if (IntPtr.Zero != topLevelWindow)
            {
                // SWP_NOMOVE makes Windows ignore the 0, 0 position, so only the size changes.
                NativeMethods.SetWindowPos(topLevelWindow, new IntPtr(HWND_TOP), 0, 0, width + barThickness, height + titleThickness, SWP_NOMOVE);
            }
        }

        private class NativeMethods
        {
            [DllImport("user32", CharSet = CharSet.Auto)]
            public static extern IntPtr GetAncestor(IntPtr hwnd, int flags);
            [DllImport("user32", CharSet = CharSet.Auto)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
        }
    }
}
