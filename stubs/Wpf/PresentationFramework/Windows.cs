// Stand-in for the WPF types of PresentationFramework.dll (a UI framework that Mono lacks) that the tested
// camera-manager paths touch at run time; plain, as a program with no window and outside a browser sees them.
namespace System.Windows
{
    public class Window
    {
    }

    public class Application
    {
        /// <summary>The running WPF application: none.</summary>
        public static Application Current { get { return null; } }

        /// <summary>The application's resources: none here.</summary>
        public object TryFindResource(object resourceKey)
        {
            return null;
        }

        public object FindResource(object resourceKey)
        {
            throw new InvalidOperationException("'" + resourceKey + "' resource not found.");
        }
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
    }

    public enum MessageBoxImage
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }
}

namespace System.Windows.Interop
{
    public static class BrowserInteropHelper
    {
        /// <summary>The XBAP's address: none outside a browser.</summary>
        public static Uri Source { get { return null; } }
    }
}
