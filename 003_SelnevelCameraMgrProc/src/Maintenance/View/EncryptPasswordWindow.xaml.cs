/*
 * A modal dialog for entering an encryption password. The constructor builds the label text from
 * resource strings and the 32-character limit. The OK and Cancel handlers only set DialogResult,
 * which tells the caller of ShowDialog which button was pressed. The window icon is removed once
 * the native window exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.CameraMgrProc.Utilities;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// EncryptPassword.xaml の相互作用ロジック
    /// </summary>
    public partial class EncryptPasswordWindow : Window
    {
        // 暗号化パスワードの長さ
        private const int m_PasswordLength = 32;

        /// <summary>
        /// 暗号化パスワードウインドウ クラスのコンストラクタです。
        /// </summary>
        public EncryptPasswordWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            try
            {
                // The label reads as the localized caption, three spaces, then the limit text,
                // with "32" passed as the format argument. If a lookup or the format throws, the
                // exception is swallowed and the label keeps its XAML content.
                this.Control_Label_EncryptionPassword.Content = Utils.GetResourceString("Control_Label_EncryptionPassword") + "   " + string.Format(Utils.GetResourceString("Control_Less_Than_Characters"), m_PasswordLength.ToString());
            }
            catch { }

        }

        /// <summary>
        /// 暗号化パスワードのOKボタンをクリックした時に処理を行います
        /// </summary>
        /// <param name="sender">イベントセンダー</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns true.
            this.DialogResult = true;
        }

        /// <summary>
        /// EncryptPasswordのキャンセルボタンをクリックした時に処理を行います
        /// </summary>
        /// <param name="sender">イベントセンダー</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// ウインドウのアイコンを削除
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // OnSourceInitialized runs after the native window handle has been created, which is
            // when the icon can be changed.
            IconHelper.RemoveIcon(this, true);
        }

    }
}
