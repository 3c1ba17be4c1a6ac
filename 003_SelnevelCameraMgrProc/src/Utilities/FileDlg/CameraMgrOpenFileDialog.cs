/*
 * Shows a WPF file open dialog and returns the chosen full path through FileName.
 * OpenOpenFileDialog picks the starting folder: the caller's InitialDirectory, else the last used
 * folder from AppData, else a default folder. It then applies the filter and raises AppData's
 * child-window flag around the modal call, always lowering it in a finally block. While the dialog
 * is open, FileDialog_FileOk is attached to refuse any path of FileDlg.MAX_PATH characters or more,
 * showing MsgCode first when one is set. The handler is attached at the start of each call and
 * detached at the end.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities.Msg;
using Selnevel.CameraMgrProc.Utilities.Log;

namespace Selnevel.CameraMgrProc.Utilities.FileDlg
{
    /// <summary>
    /// CCMT用読込ファイルダイアログクラス
    /// </summary>
    public class CameraMgrOpenFileDialog
    {
        /// <summary> 
        /// 読込ファイルダイアログ
        /// </summary>
        protected Microsoft.Win32.OpenFileDialog fileDialog;

        /// <summary>
        /// フィルター
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// 初期パス
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 長すぎエラー時表示メッセージコード
        /// </summary>
        public CameraMgrMessageBox.MessageCode MsgCode { get; set; }

        /// <summary>
        /// 親画面
        /// </summary>
        public Window ParentWindow { get; set; }

        #region #1 コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraMgrOpenFileDialog()
        {
            // Properties start empty and MsgCode starts at None, so no message is shown for an
            // over-long path unless the caller sets a code.
            this.fileDialog = new Microsoft.Win32.OpenFileDialog();
            this.FileName = string.Empty;
            this.InitialDirectory = string.Empty;
            this.Filter = string.Empty;
            this.MsgCode = CameraMgrMessageBox.MessageCode.None;
            this.ParentWindow = null;
        }
        #endregion
        /// <summary>
        /// 読込ファイルダイアログを開く
        /// </summary>
        /// <returns>有効な値：成功　null：失敗</returns>
        public bool? OpenOpenFileDialog()
        {
            // 戻り値
            bool? dialogResult = null;

            // 引数チェック
            if (this.fileDialog == null)
            {
                // Null is returned before anything is shown.
                return dialogResult;
            }
            try
            {
                // The handler is attached per call and removed after the try block, so repeated
                // calls do not stack handlers.
                this.fileDialog.FileOk += FileDialog_FileOk;

                // 初期パス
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
                        // This ensures a trailing backslash. For C:\Data the last backslash is at
                        // index 2, and 2 + 1 = 3 differs from the length 7, so the path becomes
                        // C:\Data\. C:\Data\ gives 8 = 8 and is left alone.
                        initialDirectory += @"\";
                    }

                    // 初期パスに設定
                    this.fileDialog.InitialDirectory = initialDirectory;
                }
                else
                {
                    // A caller-supplied folder is used as given, without the trailing-backslash
                    // step.
                    this.fileDialog.InitialDirectory = this.InitialDirectory;
                }

                // フィルター
                if (!string.IsNullOrEmpty(this.Filter))
                {
                    // An empty Filter leaves the dialog's current filter in place.
                    this.fileDialog.Filter = this.Filter;
                }

                // 子画面の終了待ちをする
                AppData.IsChildWindowExists = true;

                // ShowDialog returns true for Open and false for Cancel; FileName is replaced only
                // on true.
                dialogResult = this.fileDialog.ShowDialog();

                // 開くボタン押下時
                if (dialogResult == true)
                {
                    // ファイル名、フォルダパス
                    this.FileName = this.fileDialog.FileName;
                }
            }
            catch(Exception)
            {
                // メッセージ用意し、ダイアログ表示
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
            }
            finally
            {
                // 子画面の終了待ちを解除する
                AppData.IsChildWindowExists = false;
            }

            this.fileDialog.FileOk -= FileDialog_FileOk;

            // Null means the dialog was not shown or an exception came before ShowDialog returned.
            // The exception case also shows an information message.
            return dialogResult;
        }
        /// <summary>
        /// FileOkイベント処理
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト  </param>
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
                    // 読込ダイアログかつメッセージコード指定時
                    if (sender is Microsoft.Win32.OpenFileDialog && MsgCode != CameraMgrMessageBox.MessageCode.None)
                    {
                        // The message appears only for an open dialog with a message code set;
                        // otherwise the long path is refused without a message.
                        CameraMgrProc.MessageBox.Show(this.MsgCode, false);
                        // The child-window flag is raised again once the message box has been shown.
                        AppData.IsChildWindowExists = true;
                    }

                    // Cancelling the FileOk event keeps the dialog open so a shorter path can be
                    // chosen. The test is >=, so a path exactly MAX_PATH long is already refused.
                    e.Cancel = true;
                }
            }
        }

        private int EnumerateWindowsForFileDialogError(IntPtr hwnd, int lParam)
        {
            if (ParentWindow == null)
            {
                return 1;
            }

            int ret = FileDlg.IsWindowVisible(hwnd);

            if (ret != 0)
            {
                if (FileDlg.GetParent(hwnd).Equals(new System.Windows.Interop.WindowInteropHelper(this.ParentWindow).Handle))
                {
                    FileDlg.PostMessage(hwnd, FileDlg.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    return 0;
                }
            }
            return 1;
        }
    }
}
