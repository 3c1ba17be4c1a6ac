using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Drawing;
using System.Reflection;

namespace Selnevel.Common.NetWork
{
    //! @addtogroup CCMT_CCMTCOMMON
    //! @{ 

    //! @class Selnevel::Common::NetWork::XbapFTHelper
    //! @brief This class provides the information for browsers.
    //!
    public class XbapFTHelper
    {
        /// <summary>
        /// From the WebBrowser object associated with the Web Window on which the current application is running, return that object's IWebBrowser2
        /// </summary>
        /// <returns>If the browser is Internet Explorer: WebBrowser2</returns>
        public static SHDocVw.IWebBrowser2 GetWebBrowser()
        {
            try
            {
                if (BrowserInteropHelper.ClientSite == null)
                    return null;
                // QueryService(SID_SWebBrowserApp, ...)
                IntPtr ppvClientSite = Marshal.GetIUnknownForObject(BrowserInteropHelper.ClientSite);
                Guid iidServiceProvider = typeof(IServiceProvider).GUID;
                IntPtr ppvServiceProvider;
                Marshal.QueryInterface(ppvClientSite, ref iidServiceProvider, out ppvServiceProvider);
                Marshal.Release(ppvClientSite);
                IServiceProvider serviceProvider = (IServiceProvider)Marshal.GetObjectForIUnknown(ppvServiceProvider);
                Marshal.Release(ppvServiceProvider);
                Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = typeof(SHDocVw.IWebBrowser2).GUID;
                IntPtr ppvWebBrowser = serviceProvider.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2);
                try
                {
                    return (SHDocVw.IWebBrowser2)Marshal.GetObjectForIUnknown(ppvWebBrowser);
                }
                finally
                {
                    Marshal.Release(ppvWebBrowser);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the host window.
        /// </summary>
        /// <returns>If the host window is get successfully, the host window is returned. If not, it returns null.</returns>
        public static Object GetHostWindow()
        {
            SHDocVw.IWebBrowser2 host = GetWebBrowser();
            if (host == null)
                return null;
            Object hostWindow = host.Parent;
            // Are we running in Frame Mode? (If so, hostWindow will be the WebBrowser object, and we have to move on)
            if (hostWindow == host)
                return null;
            try
            {
                Type windowType = Type.GetTypeFromProgID(@"mhtmlfile");
                Object mhtml = windowType.InvokeMember(@"parentWindow", BindingFlags.GetProperty, null, hostWindow, null);
                Object htmlWindow = windowType.InvokeMember(@"parent", BindingFlags.GetProperty, null, mhtml, null);
                return htmlWindow;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the host name.
        /// </summary>
        /// <returns>Host name which the exchange is done.</returns>
        public static string GetHostName()
        {
            SHDocVw.IWebBrowser2 host = GetWebBrowser();
            if (host == null)
                return string.Empty;
            Uri hostWebBrowserUri = new Uri(host.LocationURL);
            return hostWebBrowserUri.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Gets the dpi.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="dpiX">Horizontal resolution.</param>
        /// <param name="dpiY">Vertical resolution.</param>
        public static void GetDpi(Window window, ref float dpiX, ref float dpiY)
        {
            if (window != null)
            {
                var helper = new WindowInteropHelper(window);
                if (helper != null)
                {
                    var hwndsource = HwndSource.FromHwnd(helper.Handle);
                    if (hwndsource != null)
                    {
                        using (Graphics gr = Graphics.FromHwnd(hwndsource.Handle))
                        if (gr != null)
                        {
                            dpiX = gr.DpiX;
                            dpiY = gr.DpiY;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the type of the browser is IE.
        /// </summary>
        /// <returns>If the type of browser is IE, returns true. If not, returns false.</returns>
        public static bool IsBrowserTypeIE()
        {
            return (null != GetWebBrowser());
        }

        /// <summary>
        /// Sets the text on the IE status bar.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void SetStatusBarText(string message)
        {
            SHDocVw.IWebBrowser2 tmp = GetWebBrowser();
            if (tmp != null)
                tmp.StatusText = message;
        }

        private static readonly Guid SID_SWebBrowserApp = new Guid(@"0002DF05-0000-0000-C000-000000000046");
    }
}
