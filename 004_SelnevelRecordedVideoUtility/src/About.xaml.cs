using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility {
    public partial class AboutWindow : Window {

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutWindow() {
            InitializeComponent();
            TextFormattingModeSetup.SetTextFormattingMode( this );

            /// DialogWindow assign to taskbar, no care.

            ShowInTaskbar = false;

            /// Setup application information

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location );

            // The image is loaded from a pack URI, so it is read from a resource compiled into the
            // "record" assembly rather than from disk.
            const string recordingUtlIcon = "pack://application:,,,/record;component/Image/RecordingUTL.png";

            Control_Image_AppIcon.Source = BitmapFrame.Create( new Uri( recordingUtlIcon, UriKind.RelativeOrAbsolute ) );
            Control_Label_ApplicationName.Content = ( string )Application.Current.FindResource( "Other_ApplicationName" );
            // The label text is the resource header, one space, then ProductVersion. A missing
            // resource key makes FindResource throw instead of leaving the label blank.
            Control_Label_ApplicationVersion.Content = ( string )Application.Current.FindResource( "Other_ApplicationVersionHeader" ) + " " + versionInfo.ProductVersion;
            Control_Label_Copyright.Content = versionInfo.LegalCopyright;
        }

        #region Private event handlers

        /// <summary>
        /// Called when [OK click].
        /// </summary>
        private void Control_Button_OK_Click( object sender, RoutedEventArgs e ) {
            // On a window shown with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        #endregion //Private event handlers
    }
}
