/*
 * Uploads every file found under a chosen work folder, including all subfolders, to each camera in
 * SupportCameraList, along with an input path string. Clicking OK validates both text boxes,
 * collects the file paths through recursive GetFromFiles, and asks the user to confirm. It then
 * locks the dialog and the parent's close button, uploads to each camera in turn, records each
 * camera's result and shows one summary message. The finally block restores the controls and, once
 * the upload has started, closes the dialog through the Cancel handler with a false result. The
 * caller must set SupportCameraList before OK is clicked.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.FileDlg;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities.WindowBase;
using Selnevel.CameraMgrProc.Utilities.Log;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.Maintenance.View
{
    /// <summary>
    /// Interaction logic for FileUpload.xaml
    /// </summary>
    public partial class FileUpload : Window
    {
        /// <summary>
        /// Set by the caller; it is read only in the OK handler, once per camera.
        /// </summary>
        public List<CameraBase> SupportCameraList { get; set; }
        /// <summary>
        /// Holds full file paths as strings; it is cleared at each OK click and then filled by
        /// GetFromFiles.
        /// </summary>
        private ArrayList fromFiles;

        /// <summary>
        ///　コンストラクタ
        /// </summary>
        public FileUpload()
        {
            InitializeComponent();
            fromFiles = new ArrayList();
        }

        /// <summary>
        ///　「×」が押下された場合、イベント発生
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ダイアログボックスのキャンセルボタンがEnabledでない場合はクローズしない
            e.Cancel = !this.Control_Button_Cancel.IsEnabled;
        }

        /// <summary>
        /// OKボタンのClickイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // マウスポインタを砂時計に
            Cursor oldCursor = this.Cursor;
            // Every exit path restores oldCursor: the early returns before the try block do it
            // themselves, and the finally block covers every return inside the try.
            this.Cursor = Cursors.Wait;

            String workFolder = this.Control_TextBox_WorkFolder.Text;      //アップロード元
            String inputPath = this.Control_TextBox_InputPath.Text;

            // 入力チェック
            if ((workFolder == "") || (inputPath == ""))
            {
                // 入力値が正しくないメッセージを表示する
                this.Cursor = oldCursor;
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_InputFileUpload, false);
                return;
            }

            // This check only rejects a missing folder; an existing but empty folder is caught
            // later by the file count check.
            if (!Directory.Exists(workFolder))
            {
                // 入力値が正しくないメッセージを表示する
                this.Cursor = oldCursor;
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
                return;
            }

            // Separates returns before confirmation, where the dialog stays open for another try,
            // from returns after it, where the finally block closes the dialog.
            bool uploadStarted = false;
            try
            {
                // Fileリストの取得
                fromFiles.Clear();
                // Any exception from enumerating folders, such as a denied directory, goes to the
                // catch block and shows the generic failure message.
                GetFromFiles(workFolder);

                // File存在チェック
                string[] fromFiles_string = (String[])fromFiles.ToArray(typeof(String));
                // A folder tree that holds only subfolders and no files also ends here, and the
                // dialog stays open.
                if (fromFiles_string.Count() < 1)
                {
                    // 入力値が正しくないメッセージを表示する
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_NotExistFileUpload, false);
                    return;
                }

                // アップロード前メッセージ表示
                if (MessageBoxResult.Yes != CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_BeforeFileUpload, false))
                {
                    // If the user declines, the finally block re-enables buttons that are already
                    // enabled, and uploadStarted stays false, so the dialog does not close.
                    return;
                }

                uploadStarted = true;
                // ボタンを選択不可にする
                this.Control_Button_SelectFolder.IsEnabled = false;
                this.Control_ButtonOK.IsEnabled = false;
                // Disabling Cancel also blocks the window's own close, because Window_Closing
                // cancels the close whenever this button is disabled.
                this.Control_Button_Cancel.IsEnabled = false;
                CloseCtrl closeCtrl = new CloseCtrl();
                if (null != closeCtrl)
                {
                    closeCtrl.CtrlWindow(this, false);   // 上の階層のビューの「×」ボタンを無効にする
                }

                // カメラ台数分ループする
                bool bDiffResult = false;       // 全カメラアップロード結果不一致フラグ
                Int32 uploadResult = 0;
                // Cameras are handled one after another on the UI thread, so the window does not
                // respond until the last camera has finished.
                for (int index = 0; index < SupportCameraList.Count; index++)
                {
                    // アップロード先の対象カメラを取得
                    CameraBase camera = this.SupportCameraList[index];
                    // アップロードFile情報を設定
                    camera.UploadFromFiles = fromFiles_string;
                    // アップロード実行
                    Int32 retCode = camera.FileUpload(inputPath, workFolder);
                    // 一台目or一つ前のカメラ結果と不一致か
                    if (0 == index)
                    {
                        // Later codes are compared with the first camera's code, not with the
                        // previous camera's; for example, codes 0, 5, 0 set the mismatch flag at
                        // index 1.
                        uploadResult = retCode;
                    }
                    else
                    {
                        if (uploadResult != retCode)
                        {
                            bDiffResult = true;
                        }
                    }
                    // エラーの場合はエラーログを出力する
                    if (retCode != 0)
                    {
                        // エラーログを出力する
                        Log.PutLog(Log.LogLevel.INFO, retCode, "FUPL", camera.CamData.GetValidIPAddress(false, false), "File Upload Failed.");

                        // アップロード結果として失敗を保管する
                        String msg = Utils.GetResourceString("Other_Other_FileUpload");
                        // Each camera records a failure or success under the same resource text,
                        // whatever its nonzero code.
                        camera.SetExecAppResult(msg, false);
                    }
                    else
                    {
                        String msg = Utils.GetResourceString("Other_Other_FileUpload");
                        camera.SetExecAppResult(msg, true);
                    }
                }

                // A mismatch shows a warning whichever codes occurred. A uniform 0 means success,
                // a uniform 302 shows the authentication warning, and any other uniform code shows
                // the generic failure. An empty camera list leaves uploadResult at 0, so the
                // success message is shown.
                if (bDiffResult)
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_AfterFileUpload, false);
                    // ログを出力する ※成功点はバッチでのログ出力ができないためFileUpload実施完了ログを出力している
                    Log.PutLog(Log.LogLevel.INFO, 0, "FUPL", "", "File Upload Finished.");
                }
                else if (0 == uploadResult)                   //成功
                {
                    // アップロード成功メッセージ表示
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Information_AfterFileUpload, false);
                    // ログを出力する ※成功点はバッチでのログ出力ができないためFileUpload実施完了ログを出力している
                    Log.PutLog(Log.LogLevel.INFO, 0, "FUPL", "", "File Upload Finished.");
                }

                // アップロード失敗メッセージ表示
                else if (302 == uploadResult)        // カメラ認証エラー
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Warning_CameraAuthentication, false);
                }
                else
                {
                    CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_FailedFileUpload, false);
                }

                return;
            }
            catch
            {
                // 失敗メッセージ表示
                CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_FailedFileUpload, false);
                // エラーログを出力する
                Log.PutLog(Log.LogLevel.INFO, 0, "FUPL", "", "File Upload Exception Failed.");
                // An exception partway through the loop also closes the dialog in finally, because
                // uploadStarted is already true by then.
                return;
            }
            finally
            {
                this.Cursor = oldCursor;
                this.Control_Button_SelectFolder.IsEnabled = true;
                this.Control_ButtonOK.IsEnabled = true;
                // Cancel must be enabled again before the close below, or Window_Closing would
                // cancel it.
                this.Control_Button_Cancel.IsEnabled = true;
                CloseCtrl closeCtrl = new CloseCtrl();
                if (null != closeCtrl)
                {
                    closeCtrl.CtrlWindow(this, true);     // 上の階層のビューの「×」ボタンを有効にする
                }
                // The finally block runs on every path, and only this flag decides whether the
                // dialog closes.
                if (uploadStarted)
                {
                    // Calling the Cancel handler directly sets DialogResult to false, which closes
                    // the modal dialog even after a successful upload.
                    Control_Button_Cancel_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Fileリストの取得
        /// </summary>
        /// <param name="searchPath">検索Directory</param>
        private void GetFromFiles(String searchPath)
        {
            try
            {
                // Fileリストの取得
                String[] files = Directory.GetFiles(searchPath);
                // Each folder's files are added before its subfolders are searched, so the list is
                // built depth-first with a parent folder's files first.
                for (int i = 0; i < files.Count(); i++)
                {
                    this.fromFiles.Add(files[i]);
                }

                // 配下Directory取得
                String[] dirs = Directory.GetDirectories(searchPath);

                // 再帰
                for (int i = 0; i < dirs.Count(); i++)
                {
                    // Recursion depth follows the folder nesting; the exception is rethrown to the
                    // OK handler's catch block.
                    GetFromFiles(dirs[i]);
                }
            }
            catch { throw; }
        }

        /// <summary>
        ///　Cancelボタンの押下イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A null cursor returns the window to its default pointer.
            this.Cursor = null;
            // Setting DialogResult closes a window shown with ShowDialog and returns false to the
            // caller.
            DialogResult = false;
        }

        /// <summary>
        ///　アップロードFolderボタン押下イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            CameraMgrFolderBrowserDialog cameraMgrFolderBrowserDialog = new CameraMgrFolderBrowserDialog();

            // フォルダブラウズダイアログのテキストを決定
            cameraMgrFolderBrowserDialog.Description = Utils.GetResourceString("Other_SelectUploadFromFolder");
            // アップロード元ファイルのおいてあるディレクトリ
            string defaultDirPath = AppData.PreservationDirPath;
            // When no saved path exists, the dialog opens at the folder from
            // Utils.GetDefaultDirPath. Otherwise it opens at the saved path with the Desktop as
            // its root.
            if (string.IsNullOrEmpty(defaultDirPath))
            {
                // 初期表示は往信フォルダとする
                defaultDirPath = Utils.GetDefaultDirPath("", false);
                cameraMgrFolderBrowserDialog.SelectedPath = defaultDirPath;
            }
            else
            {
                cameraMgrFolderBrowserDialog.SelectedPath = defaultDirPath;
                cameraMgrFolderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
            }

            // The folder browser uses the Windows Forms DialogResult type, not the WPF one.
            if (System.Windows.Forms.DialogResult.OK == cameraMgrFolderBrowserDialog.OpenFolderBrowserDialog())
            {
                // Only OK updates the text box, so cancelling the browser keeps the previous
                // folder.
                this.Control_TextBox_WorkFolder.Text = cameraMgrFolderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// OnSourceInitializedイベント
        /// </summary>
        /// <param name="e">イベントデータ</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // アイコンを削除する
            IconHelper.RemoveIcon(this, true);
        }
    }
}
