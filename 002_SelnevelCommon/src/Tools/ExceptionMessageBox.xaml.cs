/*
 * Shows a modal dialog with a message, an optional system icon and optional error details that the
 * user can reveal. Show fills in the caption, text and icon, then shows the error text box's
 * content or hides the toggle, forces the window topmost with the system message font and control
 * background, and blocks in ShowDialog. The toggle handler reveals the details and the OK handler
 * closes the window, which lets Show return.
 */
using System;
using System.Windows;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ExceptionMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ExceptionMessageBox : Window
    {
        public ExceptionMessageBox()
        {
            InitializeComponent();
        }

        // 表示テキストの作成
        public void Show(string messageBoxText, string caption, MessageBoxImage icon, string errorInfo)
        {
            Title = caption;
            Control_TextBlock_Message.Text = messageBoxText;

            // アイコン表示
            switch (icon)
            {
                // Only Warning, Error and Information get an image, and their enum aliases
                // (Exclamation, Hand, Stop, Asterisk) share these values and land here too;
                // Question and None leave the icon source as the XAML sets it.
                case MessageBoxImage.Warning:
                    // Converts the GDI system icon handle into a WPF bitmap at its full size,
                    // since Int32Rect.Empty selects no cropping.
                    Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Error:
                    Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Information:
                    Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            // 例外表示
            if (!String.IsNullOrEmpty(errorInfo))
            {
                Control_TextBox_Exception.Text = errorInfo;
            }
            else
            {
                // With no details to reveal, the toggle is hidden and OK is centred in its place.
                Control_ToggleButton_ShowException.Visibility = Visibility.Collapsed;
                Control_Button_OK.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // 表示中のウィンドウ最前面にする
            Topmost = true;

            // フォント設定
            Background = System.Windows.SystemColors.ControlBrush;
            FontSize = System.Windows.SystemFonts.MessageFontSize;
            FontStyle = System.Windows.SystemFonts.MessageFontStyle;
            FontWeight = System.Windows.SystemFonts.MessageFontWeight;
            FontFamily = System.Windows.SystemFonts.MessageFontFamily;

            // ウィンドウ表示
            this.ShowDialog();
        }

        /// <summary>
        /// Makes the error text visible and disables the toggle, so the details can be shown once
        /// and not hidden again from this handler.
        /// </summary>
        private void Control_ToggleButton_ShowException_Click(object sender, RoutedEventArgs e)
        {
            Control_TextBox_Exception.Visibility = Visibility.Visible;
            Control_ToggleButton_ShowException.IsEnabled = false; 
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Closing ends the ShowDialog call, so the blocked Show call returns to its caller.
            this.Close();
        }
    }
}
