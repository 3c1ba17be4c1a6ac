/*
 * Shows a modal text dialog whose text is read from a license file in a per-language folder under
 * the startup directory, falling back to the en folder. Show builds the path from the current UI
 * culture and loads the file into the text box. It then applies the system message font, runs
 * ShowDialog while disabling the main window, and turns DialogResult into a MessageBoxResult.
 * Setting DialogResult to true happens only in the OK handler, and only that makes Show return
 * Yes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Text;
using System.IO;
using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility {
    public partial class H264H265EULAWindow : Window {
        /// <summary>
        /// The same file name is looked up in each language subfolder.
        /// </summary>
        public const string EULA_FILENAME = "H264H265EULA.txt";

        /// <summary>
        /// Constructor
        /// </summary>
        public H264H265EULAWindow() {
            InitializeComponent();
            TextFormattingModeSetup.SetTextFormattingMode( Control_TextBox_EULA );

            /// DialogWindow assign to taskbar, no care.

            ShowInTaskbar = false;
        }

        /// <summary>
        /// Show Window
        /// </summary>
        public MessageBoxResult Show( string caption ) {
            MessageBoxResult resultStatus = MessageBoxResult.None;

            Title = caption;
            // Owning the dialog by the main window keeps it above that window.
            Owner = Application.Current.MainWindow;

            /// 言語別のファイルへのパスを組み立てる。

            string language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            // The two-letter code names the subfolder. A Chinese UI culture uses the
            // ViewLanguage.ZH_HANS folder instead of the plain code.
            if( language.Equals( ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase ) ) {
                language = ViewLanguage.ZH_HANS;
            }

            /// 言語別のファイルがなければ、英文とする。

            string path = string.Empty;
            // Each test assigns path before checking it. If the language file is missing, the
            // second test overwrites path with the en file. If neither file exists, the text box
            // keeps its designer content.
            if( File.Exists( path = System.Windows.Forms.Application.StartupPath + @"\" + language + @"\" + EULA_FILENAME ) ||
                File.Exists( path = System.Windows.Forms.Application.StartupPath + @"\en\" + EULA_FILENAME ) ) {

                /// 言語別のサブフォルダに、EULAファイルを格納する。

                Encoding encoding = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.Equals( ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase ) ? Encoding.GetEncoding( "GB18030" ) : Encoding.UTF8;
                FileInfo fileInfo = new FileInfo( path );
                using( FileStream fs = fileInfo.OpenRead() ) {
                    // The reader uses GB18030 when the UI culture is Chinese and UTF-8 otherwise,
                    // whichever folder was found.
                    using( StreamReader sr = new StreamReader( fs, encoding ) ) {
                        Control_TextBox_EULA.Text = sr.ReadToEnd();
                    }
                }
            }

            /// Dialog フォント設定

            this.Background = SystemColors.ControlBrush;
            // The dialog copies the system message-box font so its text looks like a standard
            // message box.
            this.FontSize = SystemFonts.MessageFontSize;
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            /// 自分自身が起動したモーダルダイアログからも、起動できるように、
            /// IsEnabledが有効ならFalseにして、起動し、戻ってきたらTrueに戻す。

            if( Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsEnabled == true ) {
                // The main window is re-enabled only if this code disabled it. When an outer modal
                // dialog already disabled it, the else branch leaves it disabled on return.
                Application.Current.MainWindow.IsEnabled = false;
                ShowDialog();
                Application.Current.MainWindow.IsEnabled = true;
            }
            else {
                ShowDialog();
            }

            /// Set Messagebox result value.

            if( DialogResult.HasValue ) {
                // Only OK sets true, giving Yes. Any other way of closing gives No, whether
                // DialogResult is false or unset.
                if( DialogResult.Value == true ) {
                    resultStatus = MessageBoxResult.Yes;
                }
                else {
                    resultStatus = MessageBoxResult.No;
                }
            }
            else {
                resultStatus = MessageBoxResult.No;
            }

            return resultStatus;
        }
        #region Private event handlers
        /// <summary>
        /// Called when [OK click].
        /// </summary>
        private void Control_Button_OK_Click( object sender, RoutedEventArgs e ) {
            DialogResult = true;
        }
        #endregion //Private event handlers

    }
}
