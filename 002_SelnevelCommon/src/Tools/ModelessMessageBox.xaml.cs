/*
 * Shows a non-blocking message window. Show sets wrapping, caption, text, topmost, the visible
 * buttons with their default, an icon and the system message font, then calls Window.Show and
 * returns at once. Every button closes the window through one shared handler, so the caller learns
 * nothing about which button was pressed.
 */
using System.Windows;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ModelessMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ModelessMessageBox : Window
    {
        public ModelessMessageBox()
        {
            InitializeComponent();
        }

        // 表示テキストの作成
        public void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            this.Show(messageBoxText, caption, button, icon, false);    // 従来通りの、ModelessMessageBoxのサイズ制限のままだと見切れる状態を容認する
        }
        public void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, bool isTextWrap)
        {
            // テキストの折り返し
            if (isTextWrap == true)
            {
                // Together with the width cap, a long message breaks onto new lines at 600
                // device-independent units instead of widening the window further.
                Control_TextBlock_Message.TextWrapping = TextWrapping.Wrap;
                Control_TextBlock_Message.MaxWidth = 600d; // ModelessMessageBoxの可変幅の上限値。MessageBoxEx.ShowModelessの適用都合
            }
            else
            {
                Control_TextBlock_Message.TextWrapping = TextWrapping.NoWrap;
                // Both properties are set in each branch, so an earlier call on the same window
                // cannot leave the wrap setting or width cap in place.
                Control_TextBlock_Message.MaxWidth = double.PositiveInfinity;  // テキスト折り返しの指定を外した場合に、最大幅によるサイズ制御を解除する
            }

            Title = caption;
            Control_TextBlock_Message.Text = messageBoxText;

            // 表示中のウィンドウ最前面にする
            Topmost = true;

            // ボタン表示
            switch (button)
            {
                // Buttons are only ever made visible here, never hidden, so buttons not listed for
                // a choice keep whatever visibility the XAML gives them. IsDefault lets Enter
                // press OK or Yes.
                case MessageBoxButton.OK:
                    Control_Button_OK.Visibility = Visibility.Visible;
                    Control_Button_OK.IsDefault = true;
                    break;
                case MessageBoxButton.OKCancel:
                    Control_Button_OK.Visibility = Visibility.Visible;
                    Control_Button_Cancel.Visibility = Visibility.Visible;
                    Control_Button_OK.IsDefault = true;
                    break;
                case MessageBoxButton.YesNoCancel:
                    Control_Button_Yes.Visibility = Visibility.Visible;
                    Control_Button_No.Visibility = Visibility.Visible;
                    Control_Button_Cancel.Visibility = Visibility.Visible;
                    Control_Button_Yes.IsDefault = true;
                    break;
                case MessageBoxButton.YesNo:
                    Control_Button_Yes.Visibility = Visibility.Visible;
                    Control_Button_No.Visibility = Visibility.Visible;
                    Control_Button_Yes.IsDefault = true;
                    break;
            }

            // アイコン表示
            switch (icon)
            {
                // Same mapping as the exception dialog: aliases such as Exclamation or Hand land
                // on these cases, while Question and None set no image.
                case MessageBoxImage.Warning:
                    Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Error:
                    Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Information:
                    Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            // フォント設定
            Background = System.Windows.SystemColors.ControlBrush;
            // Uses the system message font settings so the text looks like a native message box.
            FontSize = System.Windows.SystemFonts.MessageFontSize;
            FontStyle = System.Windows.SystemFonts.MessageFontStyle;
            FontWeight = System.Windows.SystemFonts.MessageFontWeight;
            FontFamily = System.Windows.SystemFonts.MessageFontFamily;

            // ウィンドウ表示
            this.Show();
        }

        /// <summary>
        /// Shared by all buttons; the sender is not examined, so every button simply closes the
        /// window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
