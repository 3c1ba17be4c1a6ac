/*
 * Shows the utility's messages through a MessageBoxEx. Each text is looked up in the application
 * resources by the message code's name, and the icon is chosen from the name's prefix. Every
 * public method runs the dialog on the application dispatcher, so callers on any thread get a
 * blocking dialog on the UI thread. Each method also swallows any failure, so a missing resource
 * or dispatcher problem never reaches the caller.
 */
using System;
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// 録画映像ユーティリティのメッセージ表示クラス
    /// メッセージコード名がリソースキー、接頭辞(Error/Warning)がアイコンを決める
    /// </summary>
    public class RecordedVideoUtilityMessageBox
    {
        /// <summary>
        /// メッセージ一覧（名前はリソースキー）
        /// </summary>
        public enum MessageCode
        {
            /// <summary>
            /// None must stay first at 0. Later members take consecutive values from 1, so the
            /// debug window's 1-based list position maps back to the same member. Each name must
            /// exist as a resource key, or FindResource throws.
            /// </summary>
            None = 0,
            Error_Other,                                // その他のエラー
            Error_OutOfMemory,                          // メモリ不足
            Error_Connection,                           // 通信エラー
            Error_ConnectionDestinationNotSafe,         // 接続先を確認できない（はい/いいえ）
            Error_ConnectingCameraFailed,               // カメラとの通信に失敗
            Error_File,                                 // ファイルエラー
            Error_UpdateFailed,                         // 更新に失敗
            Error_DownloadFolderCreateFailed,           // 保存フォルダを作成できない
            Warning_NotInstalledDotNetFramework3_5,     // .NET Framework 3.5 SP1 未インストール
            Warning_UrgedRestart,                       // 再起動を促す
            Warning_TooEarlierDate,                     // 終了日時が開始日時より前
            Warning_OverwritingDifferentFormatImage,    // 別形式の画像で上書きされた
            Warning_NotFoundDownloadData,               // 取り込みデータが見つからない
            Warning_CouldNotConnect,                    // 接続できない
            Warning_CameraAuthentication,               // カメラ認証失敗
            Warning_InsifficientPrivilege,              // 権限不足
            Warning_NotFoundSDData,                     // SDカードのデータが見つからない
            Warning_WriteProtectionOnSD,                // SDカードが書き込み禁止
            Warning_NoSD,                               // SDカードが使用できない
            Warning_CameraAction,                       // カメラがSDカードを操作中
            Warning_SDManagedInfoUnusual,               // SDカードの管理情報に異常
            Warning_DownloadLimit,                      // 一覧の上限を超えた
        }

        /// <summary>
        /// 使用許諾契約のリソースキー
        /// </summary>
        private const string LICENSE_RESOURCE_KEY = "Other_License";

        /// <summary>
        /// メッセージを表示する
        /// </summary>
        /// <param name="msgBoxEx">表示に使うMessageBoxEx</param>
        /// <param name="msgCode">メッセージコード</param>
        /// <returns>OK/はい/いいえ。表示できなかった場合はNone</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode)
        {
            // Only Error_ConnectionDestinationNotSafe asks a yes/no question; every other code
            // gets a single OK button.
            MessageBoxButton button = (msgCode == MessageCode.Error_ConnectionDestinationNotSafe) ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            // Stays None if the text lookup, the dispatcher call or the dialog throws, which is
            // how callers see that nothing was shown.
            MessageBoxResult result = MessageBoxResult.None;
            try
            {
                string text = GetText(msgCode.ToString());
                // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so result is
                // assigned before the return below, even when called from a worker thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    result = msgBoxEx.ShowOnCurrentApplication(text, button, GetIcon(msgCode));
                }));
            }
            catch
            {
                // nop.
            }
            return result;
        }

        /// <summary>
        /// エラー情報付きでメッセージを表示する
        /// </summary>
        /// <param name="msgBoxEx">表示に使うMessageBoxEx</param>
        /// <param name="msgCode">メッセージコード</param>
        /// <param name="errorInfo">エラー情報</param>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            try
            {
                string text = GetText(msgCode.ToString());
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    msgBoxEx.ShowExcept(text, GetIcon(msgCode), errorInfo);
                }));
            }
            catch
            {
                // nop.
            }
        }

        /// <summary>
        /// 使用許諾契約を表示する
        /// </summary>
        /// <param name="msgBoxEx">表示に使うMessageBoxEx</param>
        public static void ShowLicense(MessageBoxEx msgBoxEx)
        {
            try
            {
                string text = GetText(LICENSE_RESOURCE_KEY);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The license is shown with an OK button and no icon.
                    msgBoxEx.ShowOnCurrentApplication(text, MessageBoxButton.OK, MessageBoxImage.None);
                }));
            }
            catch
            {
                // nop.
            }
        }

        /// <summary>
        /// リソースから文言を取得する（"{0}"は改行）
        /// </summary>
        private static string GetText(string resourceKey)
        {
            // string.Format replaces each {0} in the resource text with a line feed. Brace
            // sequences that are not valid format items throw FormatException, which every public
            // caller swallows.
            return string.Format((string)Application.Current.FindResource(resourceKey), "\n");
        }

        /// <summary>
        /// メッセージコードの接頭辞からアイコンを決める
        /// </summary>
        private static MessageBoxImage GetIcon(MessageCode msgCode)
        {
            string name = msgCode.ToString();
            // Prefix match on the enum name: Error_ members get the error icon, Warning_ members
            // the warning icon, and None falls through to no icon.
            if (name.StartsWith("Error"))
            {
                return MessageBoxImage.Error;
            }
            if (name.StartsWith("Warning"))
            {
                return MessageBoxImage.Warning;
            }
            return MessageBoxImage.None;
        }
    }
}
