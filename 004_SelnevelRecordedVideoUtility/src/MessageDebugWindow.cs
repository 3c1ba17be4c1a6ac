/*
 * Builds a non-resizable debug window, 600 wide and sized to its content's height, hosting a
 * MessageDebugPage that lists every message text from the application resources and shows the
 * chosen one through RecordedVideoUtilityMessageBox with the application's MessageBoxEx.
 */
using System;
using System.Linq;
using System.Windows;
using Selnevel.Common.Control;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// 全メッセージを一覧から選んで表示できるメッセージデバッグウィンドウ
    /// </summary>
    public class MessageDebugWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MessageDebugWindow()
        {
            App app = (App)Application.Current;
            // None(0)を除いたメッセージコード順の文言。一覧の位置(1始まり)がそのままメッセージコードになる
            string[] messages = Enum.GetNames(typeof(RecordedVideoUtilityMessageBox.MessageCode)).Skip(1)
                .Select(name => (string)app.FindResource(name)).ToArray();
            MessageDebugPage page = new MessageDebugPage(app.MsgBoxEx, messages, null);
            // The page reports the chosen position as msgCode, which is cast straight to
            // MessageCode; the status message argument is ignored.
            page.ShowMessage = (msgBoxEx, msgCode, statusMessage) =>
                RecordedVideoUtilityMessageBox.ShowMessage(msgBoxEx, (RecordedVideoUtilityMessageBox.MessageCode)msgCode);

            this.Title = app.MsgBoxEx.Caption;
            this.Width = 600.0D;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.Content = page;
        }
    }
}
