/*
 * Shows a WPF save dialog and returns the chosen full path through FileName, adding the Ext
 * extension when needed. OpenSaveFileDialog requires Ext and picks the starting folder the same
 * way as the open dialog: the caller's folder, else AppData's last folder, else a default. It
 * copies the filter, file name and OverwritePrompt, and raises AppData's child-window flag around
 * the modal call, lowering it in finally. FileDialog_FileOk refuses paths of MAX_PATH characters
 * or more while the dialog is open. On a PathTooLongException, MsgCode is shown and the error is
 * logged. Any other exception closes windows owned by ParentWindow through
 * EnumerateWindowsForFileDialogError and shows a save-failure message.
 */
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Data;
using System.IO;
using System;
using Microsoft;
using System.Windows;
using Selnevel.CameraMgrProc.Utilities.Log;
using System.ComponentModel;
using Microsoft.Win32;

namespace Selnevel.CameraMgrProc.Utilities.FileDlg
{
    /// <summary>
    /// CCMT用ファイル保存ダイアログクラス
    /// </summary>
    public class CameraMgrSaveFileDialog
    {
        /// <summary> 
        /// 保存ファイルダイアログ
        /// </summary>
        protected Microsoft.Win32.SaveFileDialog fileDialog;

        /// <summary>
        /// フィルター
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// 拡張子
        /// </summary>
        public string Ext { get; set; }

        /// <summary>
        /// 初期パス
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 親画面
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// 存在した場合に新規作成／上書き確認メッセージを表示する
        /// </summary>
        public bool OverwritePrompt { get; set; }

        /// <summary>
        /// 長すぎエラー時表示メッセージコード
        /// </summary>
        public CameraMgrMessageBox.MessageCode MsgCode { get; set; }

        #region #1 コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraMgrSaveFileDialog()
        {
            // Ext and OverwritePrompt are not set here. Ext stays null, so OpenSaveFileDialog
            // returns null until the caller assigns it, and OverwritePrompt defaults to false.
            this.fileDialog = new Microsoft.Win32.SaveFileDialog();
            this.FileName = string.Empty;
            this.InitialDirectory = string.Empty;
            this.Filter = string.Empty;
            this.MsgCode = CameraMgrMessageBox.MessageCode.None;
            this.ParentWindow = null;
        }
        #endregion

        /// <summary>
        /// 保存ファイルダイアログを開く
        /// </summary>
        /// <returns>有効な値：成功　null：失敗</returns>
        public bool? OpenSaveFileDialog()
        {
            // 戻り値
            bool? dialogResult = null;

            // 引数チェック
            if ((this.fileDialog == null) || (string.IsNullOrEmpty(this.Ext)))
            {
                // Both the dialog and a non-empty Ext are required; without them nothing is shown
                // and null is returned.
                return dialogResult;
            }

            try
            {
                // The handler is attached for the duration of the dialog; the matching removal
                // follows the try block.
                this.fileDialog.FileOk += FileDialog_FileOk;

                // 初期パスが指定されていない場合
                if (string.IsNullOrEmpty(this.InitialDirectory))
                {
                    // 送り元画面が指定されていない場合は、最後にアクセスしていたディレクトリとする
                    string initialDirectory = AppData.PreservationDirPath;
                    if (string.IsNullOrEmpty(initialDirectory))
                    {
                        // This falls back to the default folder when no folder has been remembered
                        // yet.
                        initialDirectory = Utils.GetDefaultDirPath("");
                    }
                    // 最後の文字が'\'で終わらない場合、'\'を付加する
                    if ((initialDirectory.LastIndexOf('\\') + 1) != initialDirectory.Length)
                    {
                        // This ensures a trailing backslash. For C:\Backup the last backslash is
                        // at index 2, and 3 differs from the length 9, so the path becomes
                        // C:\Backup\.
                        initialDirectory += @"\";
                    }

                    // 初期パスに設定
                    this.fileDialog.InitialDirectory = initialDirectory;
                }
                else
                {
                    // A caller-supplied folder is used exactly as given.
                    this.fileDialog.InitialDirectory = this.InitialDirectory;
                }

                // この引数がnullか、空文字の場合、初期値として「ファイルの種類」を選択した状態で画面が起動する
                // Filterには、コードにて、予め「ファイルの種類」に選択されたいファイルのフィルター情報を設定すれば、
                // 何も選択しない状態で画面には表示されるが、予め指定したファイルフィルター情報を選択した状態になる
                if (!string.IsNullOrEmpty(this.Filter))
                {
                    // An empty Filter leaves the dialog's own filter in place.
                    this.fileDialog.Filter = this.Filter;
                }

                // 初期ファイル名
                if (!string.IsNullOrEmpty(this.FileName))
                {
                    this.fileDialog.FileName = this.FileName;
                }

                // 存在した場合に新規作成／上書き確認メッセージを表示する
                this.fileDialog.OverwritePrompt = this.OverwritePrompt;

                // 子画面の終了待ちをする
                AppData.IsChildWindowExists = true;

                // Save gives true and Cancel gives false; the path handling below runs only on
                // true.
                dialogResult = this.fileDialog.ShowDialog();

                // 保存ボタン押下時
                if (dialogResult == true)
                {
                    // OS制限以下
                    if (this.fileDialog.FileName != Path.GetFileName(this.fileDialog.FileName))
                    {
                        // ファイル名、フォルダパス
                        this.FileName = this.fileDialog.FileName;
                    }
                    else if (this.MsgCode != CameraMgrMessageBox.MessageCode.None)
                    {
                        // メッセージ用意し、ダイアログ表示
                        CameraMgrProc.MessageBox.Show(this.MsgCode, false);
                        // This branch is reached when the returned name has no folder part, that
                        // is, when FileName equals Path.GetFileName of itself. With MsgCode set,
                        // the message is shown and false is returned, and the finally block still
                        // lowers the flag. Without MsgCode, FileName keeps its old value and the
                        // extension step still runs.
                        return false;
                    }

                    // 拡張子の編集
                    if ((this.fileDialog.FilterIndex == 1) && (this.FileName.Substring(this.FileName.Length - 4).ToLower() != this.Ext) && (this.Ext != ".XXX"))
                    {
                        // This step runs only when the first filter entry is selected. The last
                        // four characters, lowercased, are compared with Ext, and an Ext of .XXX
                        // skips the step. For C:\cam\setting with Ext .csv, the tail "ting"
                        // differs, so FileName becomes C:\cam\setting.csv. C:\cam\setting.CSV
                        // lowercases to .csv and is kept as it is.
                        this.FileName += this.Ext;
                    }
                }
            }
            catch (System.IO.PathTooLongException e)
            {
                // The message is shown only when MsgCode is set, while the exception text is
                // always logged at ERROR level.
                if (this.MsgCode != CameraMgrMessageBox.MessageCode.None)
                {
                    // メッセージ用意し、ダイアログ表示
                    CameraMgrProc.MessageBox.Show(this.MsgCode, false);
                }
                // ログ出力
                Log.Log.PutLog(Log.Log.LogLevel.ERROR, 0, "LOG", "", e.Message);
            }
            catch
            {
                // 親画面配下のダイアログを閉じる
                FileDlg.EnumWindows(EnumerateWindowsForFileDialogError, 0);
                // Any other exception first asks EnumerateWindowsForFileDialogError to close
                // windows still open over ParentWindow, then shows the save-failure message.
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_EditCamera_Setting_Complete_Save_File_Fail, false);
            }
            finally
            {
                // 子画面の終了待ちを解除する
                AppData.IsChildWindowExists = false;
            }

            this.fileDialog.FileOk -= FileDialog_FileOk;

            // Null means nothing was shown or an exception came before ShowDialog returned. An
            // exception after that point keeps the dialog's own result.
            return dialogResult;
        }

        /// <summary>
        /// FileOkイベント処理
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        protected void FileDialog_FileOk(object sender, CancelEventArgs e)
        {
            // ダイアログ確定処理
            FileDialog fileDialog = sender as FileDialog;

            // Only FileDialog senders are checked; any other sender is ignored.
            if (fileDialog != null)
            {
                // パス制限超過
                if (fileDialog.FileName.Length >= FileDlg.MAX_PATH)
                {
                    // 保存ダイアログかつメッセージコード指定時
                    if (sender is Microsoft.Win32.SaveFileDialog && MsgCode != CameraMgrMessageBox.MessageCode.None)
                    {
                        // The message is shown only when the sender is a SaveFileDialog and a
                        // message code is set.
                        CameraMgrProc.MessageBox.Show(MsgCode, false);
                        AppData.IsChildWindowExists = true;
                    }

                    // Cancelling FileOk keeps the dialog open. The test is >=, so a path exactly
                    // MAX_PATH long is already refused.
                    e.Cancel = true;
                }
            }
        }

        private int EnumerateWindowsForFileDialogError(IntPtr hwnd, int lParam)
        {
            // With no parent window nothing can match, so the callback returns 1 and the
            // enumeration continues.
            if (ParentWindow == null)
            {
                return 1;
            }

            // Only visible windows are considered.
            int ret = FileDlg.IsWindowVisible(hwnd);

            if (ret != 0)
            {
                // A window matches when its parent handle equals ParentWindow's HWND, obtained
                // through WindowInteropHelper.
                if (FileDlg.GetParent(hwnd).Equals(new System.Windows.Interop.WindowInteropHelper(this.ParentWindow).Handle))
                {
                    // The close request is posted rather than sent, so this call does not wait for
                    // the window to handle it.
                    FileDlg.PostMessage(hwnd, FileDlg.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    // Returning 0 stops at the first matching window, so at most one window is
                    // closed per enumeration.
                    return 0;
                }
            }
            // Returning 1 lets the enumeration move on to the next window.
            return 1;
        }
    }
}
